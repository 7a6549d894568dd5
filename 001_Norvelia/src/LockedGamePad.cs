/*
 * Splits touch input across the screen: a press left of this rect's pivot starts a floating
 * joystick at the touch point, and a press to the right fires a blast. JoyStickID ties the stick
 * to one pointer, and InvalidateDrag resets it along with Velocity and the visuals. Velocity holds
 * the stick's unit direction, which getMovement maps into world space. Tutorial state gates the
 * blast and is advanced by holding the stick.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class LockedGamePad : GameInput
{
    public GameObject FingerSprite;
    public GameObject Center;
    public Vector2 Velocity = Vector2.zero;
    private Vector2 Max;
    private float MaxMag;
    private bool DragValid = true;
    /// <summary>
    /// -10 means no finger owns the stick.
    /// </summary>
    private int JoyStickID = -10;
    private Canvas Parent;
    private float SecondsDown;
    void Start()
    {
        Parent = GetComponentInParent<Canvas>();
        // The clamp radius is half the Center rect's width; the height only matters through Max in
        // JoyStickDrag.
        Max = (Center.transform as RectTransform).sizeDelta;
        Max.x /= 2;
        Max.y /= 2;
        MaxMag = Max.x;

        InvalidateDrag();
    }

    bool DidReachThreshold;
    void Update()
    {
        // Once the stick is held for more than two seconds in total since JoyStickBegin zeroed
        // SecondsDown, tutorial level 50 is reached and the check stops applying.
        if (DragValid && SaveData.TutorialLevel < 50)
        {
            SecondsDown += Time.deltaTime;
            DidReachThreshold = DidReachThreshold || SecondsDown > 2;
            if (DidReachThreshold)
            {
                SaveData.TutorialLevel = 50;
            }
        }
    }
    public override void ClearInput() {
        Velocity = Vector2.zero;
    }

    private Vector3 LocalPoint(Vector2 ScreenPoint)
    {
        // The result has z of zero, so the Vector3 holds only the rect-local point.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, ScreenPoint, Parent.worldCamera, out Vector2 point);
        return point;
    }

    private void JoyStickBegin(PointerEventData eventData)
    {

        if (TutorialPauseMenu.State == 0)
        {
            TutorialPauseMenu.State = 1;
        }

        GameMenuTutorialInstance.self.Moved();

        JoyStickID = eventData.pointerId;
        DragValid = true;
        FingerSprite.transform.localPosition = Vector2.zero;
        Center.transform.localPosition = LocalPoint(eventData.position); ;
        SecondsDown = 0;
        Center.gameObject.SetActive(true);
        if (Player.Local != null)
        {
            Player.Local.Component.Player.props.FingerDown = true;
        }
    }

    private void JoyStickDrag(PointerEventData eventData)
    {
        if (!DragValid)
            return;

        Vector2 p = (Vector2)LocalPoint(eventData.position) - (Vector2)Center.transform.localPosition;
        // Velocity is always unit length, or zero when the finger sits on the center.
        Velocity = p.normalized;
        if (p.sqrMagnitude > MaxMag * MaxMag)
        {
            // Beyond the radius the sprite is pinned to the edge; with Max (50,50) and Velocity
            // (0.6,0.8) it sits at (30,40).
            p = Vector2.Scale(Max, Velocity);
        }

        FingerSprite.transform.localPosition = p;
    }

    private void JoyStickEnd(PointerEventData eventData)
    {
        InvalidateDrag();
    }

    private void Boom()
    {
        // The blast does nothing until the tutorial state reaches 4 or the tutorial level reaches
        // 500.
        if (TutorialPauseMenu.State < 4 && SaveData.TutorialLevel < 500) {
            return;
        }
        if (TutorialPauseMenu.State == 4) {
            TutorialPauseMenu.State = 5;
        }

        GameMenuTutorialInstance.self.ResetBlast();
        if (Player.Local != null) {
            Player.Local.Component.BoomBlast();
        }
    }

    public override void InvalidateDrag()
    {
        JoyStickID = -10;
        DragValid = false;
        Velocity = Vector2.zero;
        FingerSprite.transform.localPosition = Vector2.zero;
        Center.gameObject.SetActive(false);
        if (Player.Local != null)
        {
            Player.Local.Component.Player.props.FingerDown = false;
        }
    }

    public override Vector3 getMovement(Matrix4x4 ScreenToWorld)
    {
        // As Velocity is unit or zero, sqrMagnitude acts only as an on/off factor; y is zeroed to
        // keep movement flat.
        Vector3 toRet = ScreenToWorld.MultiplyVector(Velocity) * Velocity.sqrMagnitude;
        toRet.y = 0;
        return toRet;
    }

    public override void OnDrag(PointerEventData eventData)
    {
        // Only the finger that started the stick can move it.
        if (eventData.pointerId != JoyStickID)
        {
            return;
        }
        if (!DragValid)
        {
            return;
        }
        JoyStickDrag(eventData);
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        Vector3 el = LocalPoint(eventData.position);
        // A second left-side press while the stick is held is ignored, and a press exactly on x =
        // 0 does neither action.
        if (el.x < 0 && JoyStickID == -10)
        {
            JoyStickBegin(eventData);
        }
        else if (el.x > 0)
        {
            Boom();
        }
        if (Player.Local != null)
        {
            Player.Local.Component.Player.props.FingerDown = true;
        }
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        if (eventData.pointerId == JoyStickID)
        {
            JoyStickEnd(eventData);
        }
        // A stick finger still held keeps the finger down.
        if (Player.Local != null)
        {
            Player.Local.Component.Player.props.FingerDown = JoyStickID != -10;
        }
    }
}
