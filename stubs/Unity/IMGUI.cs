// Stand-in for the Unity engine, written from what this game calls; it is not Unity's code.
// Immediate-mode GUI: windows call their function at once, layout calls return their input, and
// the labels, buttons and boxes of a frame are kept for the host's screen. A button returns true
// once when the host has asked to press the button with that text.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum FontStyle
    {
        Normal,
        Bold
    }

    public enum TextAnchor
    {
        UpperLeft,
        MiddleCenter
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            padding = other.padding;
            fontStyle = other.fontStyle;
            wordWrap = other.wordWrap;
            alignment = other.alignment;
            richText = other.richText;
        }

        public int fontSize { get; set; }
        public RectOffset padding { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool wordWrap { get; set; }
        public TextAnchor alignment { get; set; }
        public bool richText { get; set; }
    }

    public sealed class GUISkin
    {
        public GUIStyle window { get; } = new GUIStyle();
        public GUIStyle label { get; } = new GUIStyle();
        public GUIStyle button { get; } = new GUIStyle();
        public GUIStyle box { get; } = new GUIStyle();
    }

    public sealed class GUILayoutOption
    {
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static GUISkin skin { get; } = new GUISkin();

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
        {
            func(id);
            return clientRect;
        }

        public static void DragWindow(Rect position)
        {
        }
    }

    public static class GUILayout
    {
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => Gui.Items.Add(text);

        public static void Box(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            Gui.Items.Add("| " + text.TrimEnd().Replace("\n", "\n| "));
        }

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            string folded = Gui.Fold(text);
            Gui.Items.Add("(" + folded + ")");
            if (Gui.PendingPress != folded)
                return false;

            Gui.PendingPress = null;
            return true;
        }

        public static void Space(float pixels)
        {
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;

        public static void EndScrollView()
        {
        }

        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption();
        public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption();
    }

    internal static class Gui
    {
        internal static List<string> Items = new List<string>();
        internal static List<string> LastFrame = new List<string>();
        internal static string PendingPress;

        internal static string Fold(string text) => Regex.Replace(text ?? string.Empty, @"\s+", " ").Trim();

        internal static void BeginFrame() => Items = new List<string>();

        /// <summary>A press that no button of this frame took is dropped.</summary>
        internal static void EndFrame()
        {
            LastFrame = Items;
            PendingPress = null;
        }
    }
}
