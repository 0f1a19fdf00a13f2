// Stand-in for Unity's IMGUI styles and skins (GUIStyle, GUIStyleState, GUISkin, GUIContent) and text enums: plain size estimates.
using System;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum TextAlignment { Left, Center, Right }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }


    public class GUIContent
    {
        public string text;
        public Texture image;
        public string tooltip;

        public GUIContent() { text = ""; tooltip = ""; }
        public GUIContent(string text) : this(text, null) { }
        public GUIContent(Texture image) : this("", image) { }
        public GUIContent(string text, Texture image) { this.text = text ?? ""; this.image = image; tooltip = ""; }
    }

    [Serializable]
    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = new Color(0f, 0f, 0f, 1f);
    }

    [Serializable]
    public class GUIStyle
    {
        static readonly Regex s_richTags = new Regex("</?(color|b|i|size|material|quad)(=[^>]*)?>");

        public string name = "";
        public GUIStyleState normal = new GUIStyleState();
        public RectOffset border = new RectOffset();
        public RectOffset padding = new RectOffset();
        public RectOffset overflow = new RectOffset();
        public int fontSize;            // 0: the default size, 12
        public TextAnchor alignment;
        public bool wordWrap;
        public bool richText = true;
        public float fixedWidth;        // 0: not fixed
        public float fixedHeight;

        /// <summary>
        /// Each character is taken as 0.6 times the font size and each line as 1.2 times, unlike
        /// Unity, which measures glyphs with the font: at the default size 12, "Hi" on one line
        /// comes to 14.4 by 14.4 before padding.
        /// </summary>
        float CharWidth { get { return (fontSize > 0 ? fontSize : 12) * 0.6f; } }
        float LineHeight { get { return (fontSize > 0 ? fontSize : 12) * 1.2f; } }

        string PlainText(GUIContent content)
        {
            string t = content != null && content.text != null ? content.text : "";
            return richText ? s_richTags.Replace(t, "") : t;
        }

        // Width of the longest line, height of all lines, plus padding; an image without text gives the image's size.
        public Vector2 CalcSize(GUIContent content)
        {
            string text = PlainText(content);
            float w, h;
            if (text.Length == 0 && content != null && content.image != null)
            {
                w = content.image.width;
                h = content.image.height;
            }
            else
            {
                string[] lines = text.Split('\n');
                int longest = 0;
                foreach (string l in lines) longest = Math.Max(longest, l.Length);
                w = longest * CharWidth;
                h = lines.Length * LineHeight;
            }
            w += padding.left + padding.right;
            h += padding.top + padding.bottom;
            return new Vector2(fixedWidth > 0f ? fixedWidth : w, fixedHeight > 0f ? fixedHeight : h);
        }

        // Height of the text in that width: lines wrapped at word boundaries when wordWrap is set.
        public float CalcHeight(GUIContent content, float width)
        {
            if (fixedHeight > 0f) return fixedHeight;
            string text = PlainText(content);
            int perLine = Math.Max(1, (int)((width - padding.left - padding.right) / CharWidth));
            int lines = 0;
            foreach (string paragraph in text.Split('\n'))
            {
                lines++;
                if (!wordWrap) continue;
                int cur = 0;
                foreach (string word in paragraph.Split(' '))
                {
                    int need = cur == 0 ? word.Length : cur + 1 + word.Length;
                    if (need <= perLine || cur == 0) cur = need;
                    else { lines++; cur = word.Length; }
                    while (cur > perLine) { lines++; cur -= perLine; }
                }
            }
            return lines * LineHeight + padding.top + padding.bottom;
        }

        // Draws the style's background: recorded as a Box without text.
        public void Draw(Rect position, bool isHover, bool isActive, bool on, bool hasKeyboardFocus)
        {
            // The hover, active, on and focus flags are ignored and nothing is drawn, only
            // recorded, whereas Unity draws the background of the state those flags select.
            GUI.Record("Box", position, "");
        }
    }

    public class GUISkin : ScriptableObject
    {
        public GUIStyle box = new GUIStyle { name = "box" };
        public GUIStyle button = new GUIStyle { name = "button" };
        public GUIStyle toggle = new GUIStyle { name = "toggle" };
        public GUIStyle label = new GUIStyle { name = "label" };
        public GUIStyle textField = new GUIStyle { name = "textfield" };
        public GUIStyle textArea = new GUIStyle { name = "textarea" };
        public GUIStyle horizontalSlider = new GUIStyle { name = "horizontalslider" };
        public GUIStyle horizontalScrollbar = new GUIStyle { name = "horizontalscrollbar" };
        public GUIStyle verticalScrollbar = new GUIStyle { name = "verticalscrollbar" };
        public GUIStyle verticalScrollbarThumb = new GUIStyle { name = "verticalscrollbarthumb" };
        public GUIStyle verticalScrollbarUpButton = new GUIStyle { name = "verticalscrollbarupbutton" };
        public GUIStyle verticalScrollbarDownButton = new GUIStyle { name = "verticalscrollbardownbutton" };
        public GUIStyle[] customStyles = new GUIStyle[0];

        // A built-in style by its Unity name ("Label", "box", ...), else a custom style by its name; case-insensitive.
        public GUIStyle GetStyle(string styleName)
        {
            GUIStyle[] builtIn = { box, button, toggle, label, textField, textArea, horizontalSlider, horizontalScrollbar,
                verticalScrollbar, verticalScrollbarThumb, verticalScrollbarUpButton, verticalScrollbarDownButton };
            string[] names = { "box", "button", "toggle", "label", "textfield", "textarea", "horizontalslider", "horizontalscrollbar",
                "verticalscrollbar", "verticalscrollbarthumb", "verticalscrollbarupbutton", "verticalscrollbardownbutton" };
            for (int i = 0; i < names.Length; i++)
                if (string.Equals(names[i], styleName, StringComparison.OrdinalIgnoreCase) && builtIn[i] != null) return builtIn[i];
            if (customStyles != null)
                foreach (GUIStyle s in customStyles)
                    if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
            // A name that matches nothing gives a new style under that name, unlike Unity, which
            // logs that the style is missing and returns its error style.
            return new GUIStyle { name = styleName };
        }

        // The skin used when none is set: Unity's default borders and paddings, wrapping labels and text areas.
        internal static GUISkin CreateDefault()
        {
            GUISkin s = new GUISkin();
            s.name = "Default Skin";
            s.box.border = new RectOffset(6, 6, 6, 6);
            s.box.padding = new RectOffset(4, 4, 4, 4);
            s.button.border = new RectOffset(6, 6, 4, 4);
            s.button.padding = new RectOffset(6, 6, 3, 3);
            s.label.padding = new RectOffset(2, 2, 1, 2);
            s.label.wordWrap = true;
            s.textField.padding = new RectOffset(3, 3, 3, 3);
            s.textArea.padding = new RectOffset(3, 3, 3, 3);
            s.textArea.wordWrap = true;
            return s;
        }
    }
}
