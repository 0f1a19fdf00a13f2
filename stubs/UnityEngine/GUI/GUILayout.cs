// Stand-in for Unity's automatic IMGUI layout (UnityEngine.GUILayout): a plain vertical layout inside areas and scroll views.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
        internal readonly bool isWidth;
        internal readonly float value;
        internal GUILayoutOption(bool isWidth, float value) { this.isWidth = isWidth; this.value = value; }
    }

    public static class GUILayout
    {
        sealed class Area { public float y, width, height; }

        static readonly Stack<Area> s_areas = new Stack<Area>();

        internal static void Reset() { s_areas.Clear(); }

        public static GUILayoutOption Width(float width) { return new GUILayoutOption(true, width); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(false, height); }

        public static void BeginArea(Rect screenRect)
        {
            GUI.BeginGroup(screenRect);
            s_areas.Push(new Area { width = screenRect.width, height = screenRect.height });
        }

        public static void EndArea()
        {
            if (s_areas.Count > 0) s_areas.Pop();
            GUI.EndGroup();
        }

        /// <summary>
        /// The returned position is the one passed in, so neither scrollbars nor the mouse wheel
        /// ever move it, unlike Unity, which returns the position as changed by that input. No
        /// scrollbars are drawn.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            Area outer = Current;
            Rect r = Next(options, outer.height - outer.y);
            GUI.BeginGroup(new Rect(r.x - scrollPosition.x, r.y - scrollPosition.y, r.width, r.height));
            s_areas.Push(new Area { width = r.width, height = r.height });
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            if (s_areas.Count > 0) s_areas.Pop();
            GUI.EndGroup();
        }

        public static string TextArea(string text, params GUILayoutOption[] options)
        {
            GUIStyle style = GUI.skin.textArea;
            float width = Option(options, true, Current.width);
            Rect r = Next(options, style.CalcHeight(new GUIContent(text), width));
            return GUI.TextArea(r, text);
        }

        static Area Current
        {
            get
            {
                if (s_areas.Count == 0) s_areas.Push(new Area { width = Screen.width, height = Screen.height });
                return s_areas.Peek();
            }
        }

        // The next rect of the current area: full width (or the Width option), the Height option or the given height.
        static Rect Next(GUILayoutOption[] options, float defaultHeight)
        {
            Area a = Current;
            Rect r = new Rect(0f, a.y, Option(options, true, a.width), Option(options, false, defaultHeight));
            a.y += r.height;
            return r;
        }

        static float Option(GUILayoutOption[] options, bool isWidth, float fallback)
        {
            if (options != null)
                foreach (GUILayoutOption o in options)
                    if (o != null && o.isWidth == isWidth) return o.value;
            return fallback;
        }
    }
}
