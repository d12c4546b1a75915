// Stand-in for the Unity engine (UnityEngine), which can't be had here: immediate-mode GUI.
// No pixels are drawn: each call is recorded for the frame with its on-screen rectangle, through
// GUI.matrix and the open groups, and buttons, toggles and text fields answer the frame's event.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Records each GUI call as a line of text (kind, screen rectangle, text or texture name)
    /// during a Repaint event instead of drawing it. Buttons, toggles and text fields answer a
    /// MouseDown on their mapped rectangle, and GUILayout stacks fixed-height lines without
    /// measuring any style.
    /// </summary>
    public enum EventType { MouseDown = 0, MouseMove = 2, MouseDrag = 3, Repaint = 7 }
    public enum ScaleMode { StretchToFill = 0 }
    public enum TextAnchor { MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5 }
    public enum FontStyle { Normal = 0 }

    public sealed class Event
    {
        public EventType type { get; set; }
        public Vector2 mousePosition { get; set; }
        /// <summary>
        /// Unity's Event.current is null outside an OnGUI call, but here it starts as a Repaint
        /// event.
        /// </summary>
        public static Event current { get; internal set; } = new Event { type = EventType.Repaint };
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public sealed class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            font = other.font; fontStyle = other.fontStyle; fontSize = other.fontSize; alignment = other.alignment;
            normal.textColor = other.normal.textColor; hover.textColor = other.hover.textColor; active.textColor = other.active.textColor; focused.textColor = other.focused.textColor;
            onNormal.textColor = other.onNormal.textColor; onHover.textColor = other.onHover.textColor; onActive.textColor = other.onActive.textColor; onFocused.textColor = other.onFocused.textColor;
        }
        public Font font { get; set; }
        public FontStyle fontStyle { get; set; }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();
        public GUIStyleState hover { get; } = new GUIStyleState();
        public GUIStyleState active { get; } = new GUIStyleState();
        public GUIStyleState focused { get; } = new GUIStyleState();
        public GUIStyleState onNormal { get; } = new GUIStyleState();
        public GUIStyleState onHover { get; } = new GUIStyleState();
        public GUIStyleState onActive { get; } = new GUIStyleState();
        public GUIStyleState onFocused { get; } = new GUIStyleState();
    }

    public sealed class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle();
    }

    public static class GUI
    {
        /// <summary>What the last repaint drew: kind, on-screen rectangle and text or texture name.</summary>
        internal static readonly List<string> Drawn = new List<string>();
        /// <summary>Text typed this frame into the text field clicked last.</summary>
        internal static string Typed;
        private static readonly Stack<Vector2> groups = new Stack<Vector2>();
        private static int focusedField = -1, fieldCount;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static Color color { get; set; } = Color.white;
        public static GUISkin skin { get; } = new GUISkin();

        /// <summary>Starts one OnGUI pass: the event, and the matrix, colour and groups reset.</summary>
        internal static void BeginPass(Event e)
        {
            Event.current = e; matrix = Matrix4x4.identity; color = Color.white; groups.Clear(); fieldCount = 0;
            GUILayout.Reset();
            if (e.type == EventType.Repaint) Drawn.Clear();
        }
        internal static void Forget() { focusedField = -1; Typed = null; Drawn.Clear(); }
        /// <summary>The bounding box on screen of a rectangle in the current group and matrix.</summary>
        internal static Rect ToScreen(Rect r)
        {
            Vector2 o = groups.Count > 0 ? groups.Peek() : Vector2.zero;
            var corners = new[] { new Vector2(r.xMin, r.yMin), new Vector2(r.xMax, r.yMin), new Vector2(r.xMin, r.yMax), new Vector2(r.xMax, r.yMax) }
                .Select(c => matrix.MultiplyPoint3x4(c + o)).ToList();
            return Rect.MinMaxRect(corners.Min(c => c.x), corners.Min(c => c.y), corners.Max(c => c.x), corners.Max(c => c.y));
        }
        private static void Record(string kind, Rect r, string what)
        {
            if (Event.current.type == EventType.Repaint && !string.IsNullOrEmpty(what)) Drawn.Add(kind + " " + ToScreen(r) + " " + what.Replace("\n", " | "));
        }
        /// <summary>
        /// This reports the press on MouseDown, while Unity's GUI.Button returns true when the
        /// mouse is released over the button.
        /// </summary>
        private static bool Pressed(Rect r) => Event.current.type == EventType.MouseDown && ToScreen(r).Contains(Event.current.mousePosition);

        public static void Label(Rect position, string text, GUIStyle style) { Record("text", position, text); }
        public static bool Button(Rect position, string text, GUIStyle style) { Record("button", position, text); return Pressed(position); }
        public static void Box(Rect position, string text) { Record("box", position, text); }
        public static void DrawTexture(Rect position, Texture image) { Record("texture", position, image?.name); }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { Record("texture", position, image?.name); }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect, Color color, float borderWidth, float borderRadius) { Record("texture", position, image?.name); }
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { Record("texture", position, image?.name); }
        /// <summary>
        /// Only the offset is kept: unlike Unity's groups, nothing outside the group's rectangle is
        /// clipped.
        /// </summary>
        public static void BeginGroup(Rect position) { groups.Push((groups.Count > 0 ? groups.Peek() : Vector2.zero) + new Vector2(position.x, position.y)); }
        public static void EndGroup() { groups.Pop(); }
        internal static bool Toggle(Rect position, bool value, string text)
        {
            Record("toggle", position, (value ? "[x] " : "[ ] ") + text);
            return Pressed(position) ? !value : value;
        }
        internal static string TextField(Rect position, string text)
        {
            int id = fieldCount++;
            Record("field", position, text);
            // No key events are handled: a MouseDown moves the focus, and the focused field
            // returns Typed in place of its text.
            if (Event.current.type == EventType.MouseDown) focusedField = Pressed(position) ? id : focusedField == id ? -1 : focusedField;
            return id == focusedField && Typed != null ? Typed : text;
        }
    }

    public sealed class GUILayoutOption
    {
        internal readonly float Width;
        internal GUILayoutOption(float width) { Width = width; }
    }

    /// <summary>Each control takes the next line of its area, or the next slot of a horizontal row.</summary>
    public static class GUILayout
    {
        /// <summary>
        /// Every control gets this fixed height. Unity sizes controls from their style and content.
        /// </summary>
        private const float Line = 18f;
        private sealed class Area
        {
            public Rect Rect;
            public Vector2 Scroll;
            public float Cursor, RowX;
            public bool Horizontal;
        }
        private static readonly Stack<Area> areas = new Stack<Area>();
        internal static void Reset() { areas.Clear(); }
        private static Rect Next(string text, GUILayoutOption[] options)
        {
            Area a = areas.Peek();
            float? set = options.Length > 0 ? options[0].Width : (float?)null;
            if (a.Horizontal)
            {
                float width = set ?? text.Length * 8f + 12f;
                var slot = new Rect(a.Rect.x + a.RowX - a.Scroll.x, a.Rect.y + a.Cursor - a.Scroll.y, width, Line);
                a.RowX += width + 4f;
                return slot;
            }
            var line = new Rect(a.Rect.x - a.Scroll.x, a.Rect.y + a.Cursor - a.Scroll.y, set ?? a.Rect.width, Line);
            a.Cursor += Line;
            return line;
        }
        public static GUILayoutOption Width(float width) => new GUILayoutOption(width);
        public static void BeginArea(Rect screenRect) { areas.Push(new Area { Rect = screenRect }); }
        public static void EndArea() { areas.Pop(); }
        public static void BeginHorizontal(params GUILayoutOption[] options) { Area a = areas.Peek(); a.Horizontal = true; a.RowX = 0f; }
        public static void EndHorizontal() { Area a = areas.Peek(); a.Horizontal = false; a.Cursor += Line; }
        /// <summary>
        /// The position is handed back unchanged, with no clipping. Unity's scroll view can move it
        /// in response to wheel or drag input.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { areas.Peek().Scroll = scrollPosition; return scrollPosition; }
        public static void EndScrollView() { }
        public static void Label(string text, params GUILayoutOption[] options) { GUI.Label(Next(text, options), text, GUI.skin.label); }
        public static bool Button(string text, params GUILayoutOption[] options) => GUI.Button(Next(text, options), text, GUI.skin.label);
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => GUI.Toggle(Next("[x] " + text, options), value, text);
        public static string TextField(string text, params GUILayoutOption[] options) => GUI.TextField(Next(text, options), text);
    }
}
