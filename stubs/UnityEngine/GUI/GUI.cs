// Stand-in for Unity's immediate-mode GUI (UnityEngine.GUI): records each draw for the host and answers the frame's events.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        static GUISkin s_skin;
        static GUISkin s_defaultSkin;
        static Vector2 s_offset;                                   // origin of the innermost group, before the matrix
        static readonly Stack<Vector2> s_groups = new Stack<Vector2>();
        static int s_idBase, s_textCount, s_focus = -1;             // keyboard focus: id of a TextField/TextArea

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public static Color contentColor { get; set; } = new Color(1f, 1f, 1f, 1f);
        public static Color backgroundColor { get; set; } = new Color(1f, 1f, 1f, 1f);
        public static bool enabled { get; set; } = true;
        public static int depth { get; set; }

        public static GUISkin skin
        {
            get { return s_skin ?? (s_skin = DefaultSkin); }
            set { s_skin = value ?? DefaultSkin; }
        }

        internal static GUISkin DefaultSkin
        {
            get { return s_defaultSkin ?? (s_defaultSkin = GUISkin.CreateDefault()); }
        }

        // Unity resets this state before each OnGUI call.
        internal static void ResetForCallback(int callbackIndex, int callbackDepth)
        {
            matrix = Matrix4x4.identity;
            color = contentColor = backgroundColor = new Color(1f, 1f, 1f, 1f);
            enabled = true;
            skin = null;
            depth = callbackDepth;
            s_groups.Clear();
            s_offset = new Vector2(0f, 0f);
            s_idBase = callbackIndex * 10000;
            s_textCount = 0;
            GUILayout.Reset();
        }

        public static void BeginGroup(Rect position)
        {
            s_groups.Push(s_offset);
            s_offset = new Vector2(s_offset.x + position.x, s_offset.y + position.y);
        }

        public static void EndGroup()
        {
            if (s_groups.Count > 0) s_offset = s_groups.Pop();
        }

        public static void Label(Rect position, string text) { Label(position, text, skin.label); }
        /// <summary>
        /// The style argument is ignored in this stub: only the kind, screen rect and text are
        /// recorded, unlike Unity, which draws with the given style.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) { Record("Label", position, text); }

        public static void Box(Rect position, string text) { Box(position, text, skin.box); }
        public static void Box(Rect position, string text, GUIStyle style) { Record("Box", position, text); }

        public static bool Button(Rect position, string text) { return Button(position, text, skin.button); }
        public static bool Button(Rect position, string text, GUIStyle style)
        {
            Record("Button", position, text);
            return Clicked(position);
        }

        public static bool Toggle(Rect position, bool value, string text)
        {
            Record("Toggle", position, text);
            return Clicked(position) ? !value : value;
        }

        public static string TextField(Rect position, string text) { return DoText("TextField", position, text, false); }
        public static string TextArea(Rect position, string text) { return DoText("TextArea", position, text, true); }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            Record("HorizontalSlider", position, "");
            float t;
            if (!Pressed(position, out t)) return value;
            return leftValue + t * (rightValue - leftValue);
        }

        public static float HorizontalScrollbar(Rect position, float value, float size, float leftValue, float rightValue)
        {
            Record("HorizontalScrollbar", position, "");
            float t;
            if (!Pressed(position, out t)) return value;
            float lo = leftValue < rightValue ? leftValue : rightValue;
            float hi = (leftValue < rightValue ? rightValue : leftValue) - size;
            if (hi < lo) hi = lo;
            float v = leftValue + t * (rightValue - leftValue) - size / 2f;
            return v < lo ? lo : v > hi ? hi : v;
        }

        public static void DrawTexture(Rect position, Texture image)
        {
            Record("Texture", position, image != null ? image.name : "");
        }

        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords)
        {
            Record("Texture", position, image != null ? image.name : "");
            if (GUIFrame.s_records != null) GUIFrame.s_records[GUIFrame.s_records.Count - 1].TexCoords = texCoords;
        }

        // Records the element in the Repaint pass; its rect in screen coordinates.
        internal static void Record(string kind, Rect position, string text)
        {
            if (GUIFrame.s_records != null)
                GUIFrame.s_records.Add(new GUIElementRecord { Kind = kind, Rect = ToScreen(position), Text = text ?? "" });
        }

        internal static Rect ToScreen(Rect r)
        {
            Matrix4x4 m = matrix;
            float x0 = r.x + s_offset.x, y0 = r.y + s_offset.y, x1 = x0 + r.width, y1 = y0 + r.height;
            Vector3 a = m.MultiplyPoint3x4(new Vector3(x0, y0, 0f)), b = m.MultiplyPoint3x4(new Vector3(x1, y0, 0f));
            Vector3 c = m.MultiplyPoint3x4(new Vector3(x0, y1, 0f)), d = m.MultiplyPoint3x4(new Vector3(x1, y1, 0f));
            float minX = System.Math.Min(System.Math.Min(a.x, b.x), System.Math.Min(c.x, d.x));
            float maxX = System.Math.Max(System.Math.Max(a.x, b.x), System.Math.Max(c.x, d.x));
            float minY = System.Math.Min(System.Math.Min(a.y, b.y), System.Math.Min(c.y, d.y));
            float maxY = System.Math.Max(System.Math.Max(a.y, b.y), System.Math.Max(c.y, d.y));
            return new Rect(minX, minY, maxX - minX, maxY - minY);
        }

        // A screen point (GUI coordinates, top-left origin) in the current group's coordinates.
        internal static Vector2 ToLocal(Vector2 screen)
        {
            Vector3 p = matrix.inverse.MultiplyPoint3x4(new Vector3(screen.x, screen.y, 0f));
            return new Vector2(p.x - s_offset.x, p.y - s_offset.y);
        }

        static bool MouseIn(Rect position)
        {
            return ToScreen(position).Contains(Event.current.screenMouse);
        }

        // As Unity's button: uses the MouseDown inside it, and the MouseUp inside it is the click.
        static bool Clicked(Rect position)
        {
            Event e = Event.current;
            if (!enabled || e == null || !MouseIn(position)) return false;
            // Any MouseUp inside counts as a click, even if the press began elsewhere, unlike
            // Unity's button, which reports a click only when the mouse was first pressed down on
            // it.
            if (e.type == EventType.MouseDown) e.Use();
            else if (e.type == EventType.MouseUp) { e.Use(); return true; }
            return false;
        }

        // MouseDown or drag inside: t is the mouse's fraction (0..1) across the rect.
        static bool Pressed(Rect position, out float t)
        {
            t = 0f;
            Event e = Event.current;
            // A drag counts only while the mouse is inside the rect, unlike Unity's slider, which
            // keeps following a drag that began on it after the mouse leaves.
            if (!enabled || e == null || (e.type != EventType.MouseDown && e.type != EventType.MouseDrag) || !MouseIn(position))
                return false;
            Rect s = ToScreen(position);
            t = s.width > 0f ? (e.screenMouse.x - s.x) / s.width : 0f;
            t = t < 0f ? 0f : t > 1f ? 1f : t;
            e.Use();
            return true;
        }

        static string DoText(string kind, Rect position, string text, bool multiline)
        {
            int id = s_idBase + (++s_textCount);
            text = text ?? "";
            Record(kind, position, text);
            Event e = Event.current;
            if (!enabled || e == null) return text;
            if (e.type == EventType.MouseDown && MouseIn(position))
            {
                s_focus = id;
                e.Use();
            }
            else if (e.type == EventType.KeyDown && s_focus == id)
            {
                if (e.keyCode == KeyCode.Backspace)
                {
                    if (text.Length > 0) text = text.Substring(0, text.Length - 1);
                    e.Use();
                }
                else if (e.character >= ' ' || (multiline && e.character == '\n'))
                {
                    text += e.character;
                    e.Use();
                }
            }
            return text;
        }
    }
}
