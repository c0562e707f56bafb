// Stand-in for Unity's IMGUI: GUI and GUILayout draw into the Engine's text screen, and a button or
// toggle reports the click that the Engine was given for this frame.
using System;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, KeyDown = 4, Repaint = 7, Layout = 8, Used = 12 }
    public enum TextAnchor { UpperLeft, MiddleLeft, MiddleCenter }
    public enum FontStyle { Normal, Bold }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public class Event
    {
        public static Event current;
        public EventType type;
        public KeyCode keyCode;
        public void Use() { type = EventType.Used; }
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public float fixedHeight, fixedWidth;
        public int fontSize;
        public FontStyle fontStyle;
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            alignment = other.alignment;
            fixedHeight = other.fixedHeight;
            fixedWidth = other.fixedWidth;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            normal.textColor = other.normal.textColor;
            hover.textColor = other.hover.textColor;
        }
    }

    public class GUISkin
    {
        public GUIStyle button = new GUIStyle();
    }

    public class GUILayoutOption { }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static GUISkin skin = new GUISkin();
        public static bool enabled = true;

        /// <summary>
        /// Does nothing here; in Unity it moves keyboard focus to the named control.
        /// </summary>
        public static void FocusControl(string name) { }
        public static void SetNextControlName(string name) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { Engine.Draw("(img:" + image.name + ")"); }
        public static void Box(Rect position, string text) { Engine.Draw("(box:" + text + ")"); }
        public static void DragWindow() { }
    }

    public static class GUILayout
    {
        /// <summary>
        /// Returns the rectangle it was given, whereas Unity returns the window's rectangle after
        /// layout and dragging.
        /// </summary>
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
        {
            Engine.Draw(string.Format("== {0} == ({1},{2} {3}x{4})", text, screenRect.x, screenRect.y, screenRect.width, screenRect.height));
            func(id);
            return screenRect;
        }

        public static void BeginHorizontal(params GUILayoutOption[] options) { Engine.BeginRow(); }
        public static void EndHorizontal() { Engine.EndRow(); }

        public static bool Button(string text, params GUILayoutOption[] options) { return Button(text, null, options); }

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            bool coloured = style != null && style.normal.textColor.a > 0f;
            Engine.Draw(!GUI.enabled ? "(" + text + ")" : coloured ? "[*" + text + "*]" : "[" + text + "]");
            return Engine.Hit(text);
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            Engine.Draw((value ? "[x] " : "[ ] ") + text.Trim());
            return Engine.Hit(text) ? !value : value;
        }

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            Engine.Draw("{" + text + "}");
            // Returns the frame's typed text in place of the whole field, or the old text when
            // nothing was typed, whereas Unity edits the text at the cursor.
            return Engine.Typed ?? text;
        }

        public static void Label(string text, params GUILayoutOption[] options) { Engine.Draw(text); }
        public static void FlexibleSpace() { }
        /// <summary>
        /// Returns the position unchanged, so the view never scrolls here, unlike Unity.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
        public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(); }
    }

    public static class GUILayoutUtility
    {
        public static Rect GetRect(float width, float height, params GUILayoutOption[] options) { return new Rect(0f, 0f, width, height); }
    }
}
