using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Opens screens by name from Resources/UI/Screens on its canvas, each told its data through its
/// Open message and closed through its Dispose message.
/// </summary>
public class CanvasController : MonoBehaviour
{
    public static CanvasController self;

    private readonly List<Transform> open = new List<Transform>();

    private void Awake()
    {
        self = this;
    }

    /// <summary>
    /// Null when the screen's prefab is missing.
    /// </summary>
    public Transform OpenScreen(string name, EasyDictionary data)
    {
        var prefab = Resources.Load<GameObject>("UI/Screens/" + name);
        if (prefab == null)
        {
            DC.Error("No screen " + name, DC.Person.All, "UI");
            return null;
        }
        var screen = Instantiate(prefab, this.transform).transform;
        this.open.Add(screen);
        screen.gameObject.SendMessage("Open", data, SendMessageOptions.DontRequireReceiver);
        return screen;
    }

    /// <summary>
    /// Tells the screen to dispose of itself, then removes it, or only hides it when destroy is
    /// not set.
    /// </summary>
    public void CloseScreen(Transform screen, bool destroy)
    {
        this.open.Remove(screen);
        screen.gameObject.SendMessage("Dispose", SendMessageOptions.DontRequireReceiver);
        if (destroy)
        {
            Destroy(screen.gameObject);
        }
        else
        {
            screen.gameObject.SetActive(false);
        }
    }

    public void CloseCurrent(bool destroy)
    {
        if (this.open.Count > 0)
        {
            this.CloseScreen(this.open[this.open.Count - 1], destroy);
        }
    }
}

/// <summary>
/// Where the player's movement comes from; the one enabled last is current.
/// </summary>
public abstract class GameInput : MonoBehaviour
{
    public static GameInput current;

    protected virtual void OnEnable()
    {
        current = this;
    }

    public virtual void ClearInput()
    {
    }

    public virtual void InvalidateDrag()
    {
    }

    /// <summary>
    /// The movement on the ground, turned by the camera's matrix.
    /// </summary>
    public virtual Vector3 getMovement(Matrix4x4 camera)
    {
        return Vector3.zero;
    }

    public virtual void OnDrag(PointerEventData eventData)
    {
    }

    public virtual void OnPointerDown(PointerEventData eventData)
    {
    }

    public virtual void OnPointerUp(PointerEventData eventData)
    {
    }
}

/// <summary>
/// The game camera: follows the player it looks at, shakes, and tells which boxes it sees.
/// </summary>
[RequireComponent(typeof(Camera))]
public class CameraRampage : MonoBehaviour
{
    public static CameraRampage Instance;

    public PlayerController lookAt;

    /// <summary>
    /// Where the camera sits from the player it looks at.
    /// </summary>
    public Vector3 offset = new Vector3(0, 60, -45);

    public float followSpeed = 5;

    private float shake;

    private void Awake()
    {
        Instance = this;
    }

    private void LateUpdate()
    {
        if (this.lookAt != null)
        {
            this.transform.position = Vector3.Lerp(this.transform.position, this.Target, this.followSpeed * TimeController.CameraTime);
            this.transform.LookAt(this.lookAt.position);
        }
        if (this.shake > 0)
        {
            this.transform.position += Random.insideUnitSphere * this.shake;
            this.shake = Mathf.Max(0, this.shake - TimeController.CameraTime * 4);
        }
    }

    private Vector3 Target => this.lookAt.position + this.offset;

    /// <summary>
    /// Jumps to the player at once.
    /// </summary>
    public void ForceSnap()
    {
        if (this.lookAt != null)
        {
            this.transform.position = this.Target;
            this.transform.LookAt(this.lookAt.position);
        }
    }

    /// <summary>
    /// Shakes by magnitude, less the farther the source is; near forces full strength close by.
    /// </summary>
    public void CameraShake(Vector3 source, float magnitude, bool near)
    {
        float distance = this.lookAt != null ? Vector3.Distance(source, this.lookAt.position) : 0;
        float strength = near && distance < 50 ? magnitude : magnitude * Mathf.Clamp01(1 - distance / 200);
        this.shake = Mathf.Max(this.shake, strength);
    }

    public bool BoundsInPlanes(Bounds bounds)
    {
        var planes = new Unity.Collections.NativeArray<Plane>(GeometryUtility.CalculateFrustumPlanes(this.GetComponent<Camera>()), Unity.Collections.Allocator.Temp);
        return BoundsTest.Evaluate(ref planes, bounds);
    }
}
