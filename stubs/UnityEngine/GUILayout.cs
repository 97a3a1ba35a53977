// Stand-in for the engine's scripting API (not the engine itself): automatically laid out
// controls. Nothing is laid out; controls are recorded like GUI's, the blocks record nothing.
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// A size hint for a laid-out control (kept, not used).
    /// </summary>
    public sealed class GUILayoutOption
    {
        private readonly string kind;
        private readonly float value;

        internal GUILayoutOption(string kind, float value)
        {
            this.kind = kind;
            this.value = value;
        }

    }

    /// <summary>
    /// Controls placed by automatic layout. Each control adds a line to the frame's record (see
    /// <see cref="GUIHost"/>); areas, blocks, scroll views and spaces only pass through.
    /// </summary>
    public static class GUILayout
    {
        /// <summary>A text label.</summary>
        public static void Label(string text, params GUILayoutOption[] options)
        {
            GUIHost.Static("label", text);
        }

        /// <summary>A text label with a style (a string names a style of GUI.skin).</summary>
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUIHost.Static("label", text);
        }

        /// <summary>A label showing text or an image.</summary>
        public static void Label(GUIContent content, params GUILayoutOption[] options)
        {
            GUIHost.Static("label", content);
        }

        /// <summary>A label showing text or an image, with a style.</summary>
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            GUIHost.Static("label", content);
        }

        /// <summary>A button; true in the pass where it is clicked.</summary>
        public static bool Button(string text, params GUILayoutOption[] options)
        {
            return GUIHost.Button(text);
        }

        /// <summary>A button with a style; true in the pass where it is clicked.</summary>
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            return GUIHost.Button(text);
        }

        /// <summary>A button with text or an image; true in the pass where it is clicked.</summary>
        public static bool Button(GUIContent content, params GUILayoutOption[] options)
        {
            return GUIHost.Button(content);
        }

        /// <summary>A toggle; returns <paramref name="value"/>, flipped in the pass where it is clicked.</summary>
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            return GUIHost.Toggle(value, text);
        }

        /// <summary>A one-line text field; returns the text, or the typed text.</summary>
        public static string TextField(string text, params GUILayoutOption[] options)
        {
            return GUIHost.TextField(text, -1);
        }

        /// <summary>A text field; typed text is cut to <paramref name="maxLength"/> characters.</summary>
        public static string TextField(string text, int maxLength, params GUILayoutOption[] options)
        {
            return GUIHost.TextField(text, maxLength);
        }

        /// <summary>A text field with a style; returns the text, or the typed text.</summary>
        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            return GUIHost.TextField(text, -1);
        }

        /// <summary>A horizontal slider; returns <paramref name="value"/>, or the slid value.</summary>
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            return GUIHost.Slider(value, leftValue, rightValue);
        }

        /// <summary>A vertical slider; returns <paramref name="value"/>, or the slid value.</summary>
        public static float VerticalSlider(float value, float topValue, float bottomValue, params GUILayoutOption[] options)
        {
            return GUIHost.Slider(value, topValue, bottomValue);
        }

        /// <summary>Empty space (records nothing).</summary>
        public static void Space(float pixels)
        {
        }

        /// <summary>Space that takes what is left (records nothing).</summary>
        public static void FlexibleSpace()
        {
        }

        /// <summary>Starts a row (records nothing).</summary>
        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        /// <summary>Ends a row.</summary>
        public static void EndHorizontal()
        {
        }

        /// <summary>Starts a column (records nothing).</summary>
        public static void BeginVertical(params GUILayoutOption[] options)
        {
        }

        /// <summary>Ends a column.</summary>
        public static void EndVertical()
        {
        }

        /// <summary>Starts a layout area in a fixed rectangle (records nothing).</summary>
        public static void BeginArea(Rect screenRect)
        {
        }

        /// <summary>Ends a layout area.</summary>
        public static void EndArea()
        {
        }

        /// <summary>Starts a scroll view; returns the scroll position unchanged (records nothing).</summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            return scrollPosition;
        }

        /// <summary>Ends a scroll view.</summary>
        public static void EndScrollView()
        {
        }

        /// <summary>A fixed width hint.</summary>
        public static GUILayoutOption Width(float width)
        {
            return new GUILayoutOption("Width", width);
        }

        /// <summary>A fixed height hint.</summary>
        public static GUILayoutOption Height(float height)
        {
            return new GUILayoutOption("Height", height);
        }
    }
}
