/*
 * Publishes this object's Canvas and CanvasScaler as statics in Awake, so other code reads root
 * size and reference resolution.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasInstance : MonoBehaviour {

    public static Canvas Active;
    public static CanvasScaler ActiveScale;


    /// <summary>
    /// Returns null until some instance has awakened.
    /// </summary>
    public static RectTransform instance { get { return Active ? Active.transform as RectTransform : null; } }
    public static Vector2 referenceResolution { get { return ActiveScale.referenceResolution; } }
    /// <summary>
    /// Half the root's sizeDelta, e.g. 1920x1080 gives 960x540.
    /// </summary>
    public static Vector2 HalfDimentions { get { return instance.sizeDelta / 2f; } }

    private void Awake() {
        Active = GetComponent<Canvas>();
        ActiveScale = GetComponent<CanvasScaler>();
    }

}
