// Stand-in for the Unity engine's immediate-mode GUI (OnGUI). Nothing is drawn: each frame keeps
// what the OnGUI passes drew, in order, so a host can print the screen; a click on a button by its
// text, or typing into the n-th field, is answered on the next pass.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
        }

        public GUIStyle(string styleName)
        {
        }

        public int fontSize { get; set; }

        public bool wordWrap { get; set; }

        public TextAnchor alignment { get; set; }

        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    public enum ScreenOrientation
    {
        Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation
    }

    public static class Screen
    {
        public static int width => 1040;

        public static int height => 800;

        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
    }

    public static class GUI
    {
        /// <summary>
        /// One thing drawn: its kind (box, label, button, field, password) and its text.
        /// </summary>
        public class Drawn
        {
            public string Kind;
            public string Text;
            public int Field;
        }

        private static List<Drawn> drawing = new List<Drawn>();
        private static string pendingClick;
        private static readonly Dictionary<int, string> pendingTyping = new Dictionary<int, string>();

        /// <summary>
        /// What the last frame's OnGUI passes drew.
        /// </summary>
        public static IReadOnlyList<Drawn> LastScreen { get; private set; } = new List<Drawn>();

        internal static void BeginFrame()
        {
            drawing = new List<Drawn>();
        }

        internal static void EndFrame()
        {
            LastScreen = drawing;
            pendingClick = null;
            pendingTyping.Clear();
        }

        /// <summary>
        /// Queues a press of the button with this text for the next pass; false when the last
        /// screen shows no such button.
        /// </summary>
        public static bool Click(string text)
        {
            if (!LastScreen.Any(d => d.Kind == "button" && d.Text == text))
            {
                return false;
            }
            pendingClick = text;
            return true;
        }

        /// <summary>
        /// Queues the text to replace the value of the field with this number on the last screen.
        /// </summary>
        public static bool Type(int field, string text)
        {
            if (!LastScreen.Any(d => d.Field == field))
            {
                return false;
            }
            pendingTyping[field] = text;
            return true;
        }

        public static string Print()
        {
            var screen = new StringBuilder();
            foreach (var drawn in LastScreen)
            {
                var kind = drawn.Field > 0 ? drawn.Kind + " " + drawn.Field : drawn.Kind;
                screen.AppendFormat("[{0}] {1}\n", kind, drawn.Text.TrimEnd().Replace("\n", "\n    "));
            }
            return screen.ToString();
        }

        public static void Box(Rect position, string text, GUIStyle style)
        {
            Draw("box", text);
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Draw("label", text);
        }

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            Draw("button", text);
            if (pendingClick == text)
            {
                pendingClick = null;
                return true;
            }
            return false;
        }

        public static string TextField(Rect position, string text, GUIStyle style)
        {
            return Field("field", text, null);
        }

        public static string PasswordField(Rect position, string password, char maskChar, GUIStyle style)
        {
            return Field("password", password, maskChar);
        }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            return scrollPosition;
        }

        public static void EndScrollView()
        {
        }

        private static string Field(string kind, string text, char? mask)
        {
            int field = drawing.Count(d => d.Field > 0) + 1;
            if (pendingTyping.TryGetValue(field, out var typed))
            {
                pendingTyping.Remove(field);
                text = typed;
            }
            drawing.Add(new Drawn { Kind = kind, Field = field, Text = mask.HasValue ? new string(mask.Value, text.Length) : text });
            return text;
        }

        private static void Draw(string kind, string text)
        {
            drawing.Add(new Drawn { Kind = kind, Text = text ?? "" });
        }
    }
}
