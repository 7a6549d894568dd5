// Stand-in for Unity's UI packages (UnityEngine.UI, TextMeshPro): components that keep their
// state; nothing is drawn.
namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;

        /// <summary>
        /// A transform that is not a RectTransform gets one added on first read here; Unity gives
        /// every Graphic one when it is created.
        /// </summary>
        public RectTransform rectTransform => this.transform as RectTransform ?? this.gameObject.AddComponent<RectTransform>();
    }

    public class Image : Graphic
    {
    }

    public class Button : Behaviour
    {
    }

    public class Text : Graphic
    {
        public string text { get; set; }

        public int fontSize { get; set; } = 14;
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight
    }

    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text { get; set; }

        public float fontSize { get; set; } = 36;

        public TextAlignmentOptions alignment { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
