// Stand-in for Unity's input, screen and immediate-mode GUI (not Unity itself). It draws nothing:
// each OnGUI pass records its labels, slider and buttons, so a host can print the last frame, and a
// host can press a key, click a button or move the slider for the next frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Escape = 27, E = 101 }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) { return pressed.Contains(key); }
        /// <summary>The key reads as pressed down during the next frame.</summary>
        public static void Press(KeyCode key) { pressed.Add(key); }
    }

    public static class Screen
    {
        public static int width { get; } = 1920;
        public static int height { get; } = 1080;
    }

    public enum FontStyle { Bold }
    public sealed class GUIStyleState { public Color textColor = Color.white; }
    public sealed class GUIStyle
    {
        public int fontSize;
        public FontStyle fontStyle;
        public bool wordWrap;
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { fontSize = other.fontSize; fontStyle = other.fontStyle; wordWrap = other.wordWrap; normal.textColor = other.normal.textColor; }
    }
    public sealed class GUISkin { public GUIStyle label = new GUIStyle(); }

    public static class GUI
    {
        private static List<string> pass = new List<string>();
        private static string click;
        private static float? slide;
        public static Matrix4x4 matrix;
        public static Color color = Color.white;
        public static bool enabled = true;
        public static GUISkin skin { get; } = new GUISkin();
        /// <summary>What the last complete OnGUI pass drew, one line an element.</summary>
        public static IReadOnlyList<string> Drawn { get; private set; } = new string[0];

        /// <summary>The host's click: the enabled button with this text returns true next frame.</summary>
        public static void Click(string text) { click = text; }
        /// <summary>The host's drag: the enabled slider returns this value next frame.</summary>
        public static void Slide(float value) { slide = value; }

        internal static void BeginPass() { pass = new List<string>(); }
        internal static void EndPass() { Drawn = pass; click = null; slide = null; }
        internal static void Reset() { Drawn = new string[0]; click = null; slide = null; enabled = true; }

        public static void DrawTexture(Rect position, Texture image) { }
        public static void Label(Rect position, string text, GUIStyle style) { pass.Add("label: " + text); }
        public static bool Button(Rect position, string text)
        {
            pass.Add("button: " + text + (enabled ? "" : " (disabled)"));
            return enabled && click == text;
        }
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            if (enabled && slide.HasValue) value = slide.Value;
            value = Mathf.Clamp(value, leftValue, rightValue);
            pass.Add("slider: " + value + " (" + leftValue + " to " + rightValue + ")" + (enabled ? "" : " (disabled)"));
            return value;
        }
    }
}
