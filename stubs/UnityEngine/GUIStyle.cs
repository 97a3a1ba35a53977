// Stand-in for the engine's scripting API (not the engine itself): GUI styles, skins and content.
// Styles only hold values; sizes come from a fixed character grid, not from fonts.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Where a control's content sits inside it.
    /// </summary>
    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    /// <summary>
    /// A font asset (only its name).
    /// </summary>
    public class Font : Object
    {
        /// <summary>A font without a name.</summary>
        public Font()
        {
        }

    }

    /// <summary>
    /// An asset holding data rather than living in the scene.
    /// </summary>
    public class ScriptableObject : Object
    {
    }

    /// <summary>
    /// Spacing around or inside a control, in pixels.
    /// </summary>
    public class RectOffset
    {
        /// <summary>Left edge.</summary>
        public int left { get; set; }

        /// <summary>Right edge.</summary>
        public int right { get; set; }

        /// <summary>Top edge.</summary>
        public int top { get; set; }

        /// <summary>Bottom edge.</summary>
        public int bottom { get; set; }

        /// <summary>All edges zero.</summary>
        public RectOffset()
        {
        }

        /// <summary>The given edges.</summary>
        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }
    }

    /// <summary>
    /// How a style looks in one state: text colour and background texture.
    /// </summary>
    public class GUIStyleState
    {
        /// <summary>Colour of the text (black by default).</summary>
        public Color textColor { get; set; } = Color.black;

        /// <summary>Background texture, or null.</summary>
        public Texture2D background { get; set; }
    }

    /// <summary>
    /// What a control shows: a text or an image.
    /// </summary>
    public class GUIContent
    {
        /// <summary>The text ("" when none).</summary>
        public string text { get; set; } = "";

        /// <summary>The image, or null.</summary>
        public Texture image { get; set; }

        /// <summary>Text content.</summary>
        public GUIContent(string text)
        {
            this.text = text;
        }

        /// <summary>Image content.</summary>
        public GUIContent(Texture image)
        {
            this.image = image;
        }
    }

    /// <summary>
    /// How a control looks. Only values are kept; <see cref="CalcSize"/> measures on a fixed grid.
    /// </summary>
    public class GUIStyle
    {
        /// <summary>The style's name, used by <see cref="GUISkin.FindStyle"/>.</summary>
        public string name { get; set; } = "";

        /// <summary>The normal state.</summary>
        public GUIStyleState normal { get; set; } = new GUIStyleState();

        /// <summary>The font, or null for the skin's font.</summary>
        public Font font { get; set; }

        /// <summary>Space outside the control.</summary>
        public RectOffset margin { get; set; } = new RectOffset();

        /// <summary>Space between the control's edge and its content.</summary>
        public RectOffset padding { get; set; } = new RectOffset();

        /// <summary>Where the content sits.</summary>
        public TextAnchor alignment { get; set; }

        /// <summary>Whether long text wraps.</summary>
        public bool wordWrap { get; set; }

        /// <summary>An empty style.</summary>
        public GUIStyle()
        {
        }

        /// <summary>A copy of <paramref name="other"/> with its own state and offsets.</summary>
        public GUIStyle(GUIStyle other)
        {
            if (other == null)
            {
                return;
            }
            name = other.name;
            normal = new GUIStyleState();
            if (other.normal != null)
            {
                normal.textColor = other.normal.textColor;
                normal.background = other.normal.background;
            }
            font = other.font;
            margin = Copy(other.margin);
            padding = Copy(other.padding);
            alignment = other.alignment;
            wordWrap = other.wordWrap;
        }

        /// <summary>
        /// The style named <paramref name="str"/> in GUI.skin (null when the skin has none).
        /// </summary>
        public static implicit operator GUIStyle(string str)
        {
            return GUI.skin.FindStyle(str);
        }

        /// <summary>
        /// Size of the content: 8 px per character of its longest line by 20 px per line; an image
        /// is 64 x 64.
        /// </summary>
        public Vector2 CalcSize(GUIContent content)
        {
            if (content == null)
            {
                return Vector2.zero;
            }
            if (content.image != null)
            {
                return new Vector2(64, 64);
            }
            string text = (content.text ?? "").Replace("\r\n", "\n");
            string[] textLines = text.Split('\n');
            int longest = 0;
            foreach (string line in textLines)
            {
                longest = Math.Max(longest, line.Length);
            }
            return new Vector2(longest * 8, textLines.Length * 20);
        }

        /// <summary>The style's name.</summary>
        public override string ToString()
        {
            return name;
        }

        private static RectOffset Copy(RectOffset offset)
        {
            if (offset == null)
            {
                return new RectOffset();
            }
            return new RectOffset(offset.left, offset.right, offset.top, offset.bottom);
        }
    }

    /// <summary>
    /// A set of styles: the built-in ones plus named custom styles.
    /// </summary>
    public class GUISkin : ScriptableObject
    {
        /// <summary>Style of labels, named "label".</summary>
        public GUIStyle label { get; set; } = BuiltIn("label");

        /// <summary>Style of buttons, named "button".</summary>
        public GUIStyle button { get; set; } = BuiltIn("button");

        /// <summary>Style of boxes, named "box".</summary>
        public GUIStyle box { get; set; } = BuiltIn("box");

        /// <summary>Style of text fields, named "textfield".</summary>
        public GUIStyle textField { get; set; } = BuiltIn("textfield");

        /// <summary>Extra styles, found by name.</summary>
        public GUIStyle[] customStyles { get; set; } = new GUIStyle[0];

        /// <summary>
        /// The custom style with this name (case ignored), else the built-in style called so
        /// ("label", "button", "box", "textfield"), else null.
        /// </summary>
        public GUIStyle FindStyle(string styleName)
        {
            if (styleName == null)
            {
                return null;
            }
            if (customStyles != null)
            {
                foreach (GUIStyle style in customStyles)
                {
                    if (style != null && string.Equals(style.name, styleName, StringComparison.OrdinalIgnoreCase))
                    {
                        return style;
                    }
                }
            }
            switch (styleName.ToLowerInvariant())
            {
                case "label":
                    return label;
                case "button":
                    return button;
                case "box":
                    return box;
                case "textfield":
                    return textField;
                default:
                    return null;
            }
        }

        private static GUIStyle BuiltIn(string styleName)
        {
            GUIStyle style = new GUIStyle();
            style.name = styleName;
            style.normal.textColor = Color.white;
            style.margin = new RectOffset(4, 4, 2, 2);
            style.padding = new RectOffset(2, 2, 2, 2);
            return style;
        }
    }
}
