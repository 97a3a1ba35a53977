// Stand-in for the engine's scripting API (not the engine itself): the immediate-mode GUI draws
// no pixels, it writes one line per control into a per-frame record that tests can read.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// The frame loop's and the tests' side of the GUI. The core calls <see cref="BeginFrame"/>
    /// before the frame's OnGUI pass and <see cref="EndFrame"/> after it; every control drawn in
    /// between becomes one line of <see cref="LastFrame"/>, in drawing order:
    /// <list type="bullet">
    /// <item><c>[label] text</c>, <c>[box] text</c>, <c>[button] text</c>: GUI and GUILayout labels, boxes and buttons.</item>
    /// <item><c>[label image] name</c>, <c>[box image] name</c>, <c>[button image] name</c>: the same with a texture as content (its name, "(none)" for a null texture).</item>
    /// <item><c>[toggle on] text</c>, <c>[toggle off] text</c>: a toggle and the state it returns.</item>
    /// <item><c>[textfield N] value</c>: a text field and the text it returns.</item>
    /// <item><c>[slider N] 0.50</c>: a horizontal or vertical slider and the value it returns, two decimals.</item>
    /// <item><c>[scrollbar N] 0.00 size 5.00</c>: GUI.HorizontalScrollbar, its returned value and its thumb size.</item>
    /// <item><c>[window] title (x:10.00, y:540.00, width:400.00, height:250.00)</c>: a window and where it is; the lines its window function draws follow at once, indented two spaces per window level.</item>
    /// </list>
    /// An empty text leaves the bracket alone (<c>[box]</c>); a line break inside a text shows as <c>\n</c>.
    /// N numbers text fields, sliders and scrollbars in one sequence per frame, from 0.
    /// Groups, areas, scroll views, horizontal and vertical blocks and spaces record nothing.
    /// Numbers use the invariant culture.
    /// </summary>
    public static class GUIHost
    {
        private static List<string> lines = new List<string>();
        private static List<string> texts = new List<string>();
        private static IList<string> lastFrame = new List<string>().AsReadOnly();
        private static List<string> lastTexts = new List<string>();
        private static int fieldCount;
        private static int windowDepth;
        private static readonly List<string> pendingClicks = new List<string>();
        private static readonly Dictionary<int, string> pendingTypes = new Dictionary<int, string>();
        private static readonly Dictionary<int, float> pendingSlides = new Dictionary<int, float>();
        private static string focusedControl = "";

        /// <summary>
        /// Starts a fresh record and resets GUI.skin, GUI.color, GUI.backgroundColor and GUI.enabled,
        /// as the engine does before OnGUI. Pending clicks, typing and slides are kept.
        /// </summary>
        public static void BeginFrame()
        {
            lines = new List<string>();
            texts = new List<string>();
            fieldCount = 0;
            windowDepth = 0;
            GUI.ResetState();
        }

        /// <summary>
        /// Makes the record the <see cref="LastFrame"/> and drops clicks, typing and slides that no
        /// control took during the frame.
        /// </summary>
        public static void EndFrame()
        {
            lastFrame = lines.AsReadOnly();
            lastTexts = texts;
            lines = new List<string>();
            texts = new List<string>();
            fieldCount = 0;
            windowDepth = 0;
            pendingClicks.Clear();
            pendingTypes.Clear();
            pendingSlides.Clear();
        }

        /// <summary>
        /// The lines of the last finished frame (see the class summary for the format).
        /// </summary>
        public static IList<string> LastFrame
        {
            get { return lastFrame; }
        }

        /// <summary>
        /// The name last given to GUI.FocusControl, or "" when nothing has focus.
        /// </summary>
        public static string FocusedControl
        {
            get { return focusedControl; }
            internal set { focusedControl = value ?? ""; }
        }

        /// <summary>
        /// The next button or toggle drawn with exactly this text (or texture name) is clicked once:
        /// a button returns true, a toggle the opposite of the value passed in.
        /// </summary>
        public static void Click(string text)
        {
            if (text != null)
            {
                pendingClicks.Add(text);
            }
        }

        /// <summary>
        /// Text field number <paramref name="n"/> of the next frame returns this text, cut to the
        /// field's maxLength where one is given.
        /// </summary>
        public static void Type(int n, string text)
        {
            pendingTypes[n] = text ?? "";
        }

        /// <summary>
        /// Slider or scrollbar number <paramref name="n"/> of the next frame returns this value.
        /// </summary>
        public static void Slide(int n, float value)
        {
            pendingSlides[n] = value;
        }

        /// <summary>
        /// True when the last frame drew a control whose text (texture name, field text, formatted
        /// value, window title) equals or contains <paramref name="text"/>.
        /// </summary>
        public static bool Drew(string text)
        {
            if (text == null)
            {
                return false;
            }
            foreach (string drawn in lastTexts)
            {
                if (drawn.IndexOf(text, StringComparison.Ordinal) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        internal static void Record(string kind, string text)
        {
            string shown = text ?? "";
            string line = new string(' ', windowDepth * 2) + "[" + kind + "]";
            if (shown.Length > 0)
            {
                line += " " + shown.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "\\n");
            }
            lines.Add(line);
            texts.Add(shown);
        }

        internal static void Static(string kind, string text)
        {
            Record(kind, text);
        }

        internal static void Static(string kind, GUIContent content)
        {
            if (IsImage(content))
            {
                Static(kind, content.image);
            }
            else
            {
                Record(kind, content == null ? "" : content.text);
            }
        }

        internal static void Static(string kind, Texture image)
        {
            Record(kind + " image", TextureName(image));
        }

        internal static bool Button(string text)
        {
            Record("button", text);
            return TakeClick(text ?? "");
        }

        internal static bool Button(GUIContent content)
        {
            if (IsImage(content))
            {
                return Button(content.image);
            }
            return Button(content == null ? "" : content.text);
        }

        internal static bool Button(Texture image)
        {
            string name = TextureName(image);
            Record("button image", name);
            return TakeClick(name);
        }

        internal static bool Toggle(bool value, string text)
        {
            bool result = value;
            if (TakeClick(text ?? ""))
            {
                result = !value;
            }
            Record(result ? "toggle on" : "toggle off", text);
            return result;
        }

        internal static string TextField(string text, int maxLength)
        {
            string result = text ?? "";
            int n = fieldCount++;
            string typed;
            if (GUI.enabled && pendingTypes.TryGetValue(n, out typed))
            {
                pendingTypes.Remove(n);
                result = typed;
                if (maxLength >= 0 && result.Length > maxLength)
                {
                    result = result.Substring(0, maxLength);
                }
            }
            Record("textfield " + n, result);
            return result;
        }

        /// <summary>
        /// A slid value stays between the slider's ends, as the engine's slider keeps it.
        /// </summary>
        internal static float Slider(float value, float end1, float end2)
        {
            int n = fieldCount++;
            float result = Mathf.Clamp(TakeSlide(n, value), Mathf.Min(end1, end2), Mathf.Max(end1, end2));
            Record("slider " + n, Format(result));
            return result;
        }

        internal static float Scrollbar(float value, float size)
        {
            int n = fieldCount++;
            float result = TakeSlide(n, value);
            Record("scrollbar " + n, Format(result) + " size " + Format(size));
            return result;
        }

        internal static void EnterWindow()
        {
            windowDepth++;
        }

        internal static void LeaveWindow()
        {
            if (windowDepth > 0)
            {
                windowDepth--;
            }
        }

        private static bool TakeClick(string text)
        {
            if (!GUI.enabled)
            {
                return false;
            }
            int index = pendingClicks.IndexOf(text);
            if (index < 0)
            {
                return false;
            }
            pendingClicks.RemoveAt(index);
            return true;
        }

        private static float TakeSlide(int n, float value)
        {
            float slid;
            if (GUI.enabled && pendingSlides.TryGetValue(n, out slid))
            {
                pendingSlides.Remove(n);
                return slid;
            }
            return value;
        }

        private static bool IsImage(GUIContent content)
        {
            return content != null && string.IsNullOrEmpty(content.text) && content.image != null;
        }

        private static string TextureName(Texture image)
        {
            if (image == null)
            {
                return "(none)";
            }
            return image.name ?? "";
        }

        private static string Format(float value)
        {
            return value.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Controls placed with explicit rectangles. They draw nothing; each one adds a line to the
    /// frame's record (see <see cref="GUIHost"/>).
    /// </summary>
    public static class GUI
    {
        private static GUISkin defaultSkin;
        private static GUISkin currentSkin;

        /// <summary>
        /// The body of a window, called with the window's id.
        /// </summary>
        public delegate void WindowFunction(int id);

        /// <summary>
        /// The skin in use; a default skin when none is set (setting null brings the default back).
        /// </summary>
        public static GUISkin skin
        {
            get
            {
                if (currentSkin != null)
                {
                    return currentSkin;
                }
                if (defaultSkin == null)
                {
                    defaultSkin = new GUISkin();
                }
                return defaultSkin;
            }
            set { currentSkin = value; }
        }

        /// <summary>
        /// Tint for control backgrounds (kept, not used).
        /// </summary>
        public static Color backgroundColor { get; set; } = Color.white;

        /// <summary>
        /// Tint for everything drawn (kept, not used).
        /// </summary>
        public static Color color { get; set; } = Color.white;

        /// <summary>
        /// When false, controls are still recorded but take no clicks, typing or slides.
        /// </summary>
        public static bool enabled { get; set; } = true;

        internal static void ResetState()
        {
            currentSkin = null;
            backgroundColor = Color.white;
            color = Color.white;
            enabled = true;
        }

        /// <summary>A text label with a style.</summary>
        public static void Label(Rect position, string text, GUIStyle style)
        {
            GUIHost.Static("label", text);
        }

        /// <summary>A label showing text or an image.</summary>
        public static void Label(Rect position, GUIContent content)
        {
            GUIHost.Static("label", content);
        }

        /// <summary>A label showing text or an image, with a style.</summary>
        public static void Label(Rect position, GUIContent content, GUIStyle style)
        {
            GUIHost.Static("label", content);
        }

        /// <summary>A label showing a texture.</summary>
        public static void Label(Rect position, Texture image)
        {
            GUIHost.Static("label", image);
        }

        /// <summary>A box with text.</summary>
        public static void Box(Rect position, string text)
        {
            GUIHost.Static("box", text);
        }

        /// <summary>A box with text and a style.</summary>
        public static void Box(Rect position, string text, GUIStyle style)
        {
            GUIHost.Static("box", text);
        }

        /// <summary>A button; true in the pass where it is clicked.</summary>
        public static bool Button(Rect position, string text)
        {
            return GUIHost.Button(text);
        }

        /// <summary>A button with a style; true in the pass where it is clicked.</summary>
        public static bool Button(Rect position, string text, GUIStyle style)
        {
            return GUIHost.Button(text);
        }

        /// <summary>
        /// A horizontal scrollbar; returns <paramref name="value"/>, or the slid value.
        /// </summary>
        public static float HorizontalScrollbar(Rect position, float value, float size, float leftValue, float rightValue)
        {
            return GUIHost.Scrollbar(value, size);
        }

        /// <summary>Starts a group (records nothing).</summary>
        public static void BeginGroup(Rect position)
        {
        }

        /// <summary>Ends a group (records nothing).</summary>
        public static void EndGroup()
        {
        }

        /// <summary>
        /// A window: records the title, then calls <paramref name="func"/> at once so its controls
        /// follow, indented. Returns <paramref name="clientRect"/>, moved by a drag (DragWindow). Key
        /// events go to a window only while one of its controls has the focus; otherwise it sees a
        /// repaint event. Mouse events come in the window's own coordinates.
        /// </summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            GUIHost.Record("window", text + " " + clientRect);
            if (func != null)
            {
                Event frameEvent = Event.current;
                if (frameEvent.type == EventType.KeyDown && GUIHost.FocusedControl == "")
                {
                    Event.current = new Event();
                }
                else if (frameEvent.type == EventType.MouseDown || frameEvent.type == EventType.MouseDrag || frameEvent.type == EventType.MouseUp)
                {
                    // Inside the window the mouse is in the window's own coordinates.
                    Event.current = new Event();
                    Event.current.type = frameEvent.type;
                    Event.current.delta = frameEvent.delta;
                    Event.current.mousePosition = frameEvent.mousePosition - clientRect.position;
                }
                dragBy = Vector2.zero;
                GUIHost.EnterWindow();
                try
                {
                    func(id);
                }
                finally
                {
                    GUIHost.LeaveWindow();
                    Event.current = frameEvent;
                }
                clientRect.x += dragBy.x;
                clientRect.y += dragBy.y;
            }
            return clientRect;
        }

        private static Vector2 dragBy;

        /// <summary>
        /// Makes part of the window draggable: a mouse drag that starts in it moves the window.
        /// </summary>
        public static void DragWindow(Rect position)
        {
            Event e = Event.current;
            if (e.type == EventType.MouseDrag && position.Contains(e.mousePosition - e.delta))
            {
                dragBy = e.delta;
            }
        }

        /// <summary>Names the next control (names are not kept here).</summary>
        public static void SetNextControlName(string name)
        {
        }

        /// <summary>Gives focus to the named control; see <see cref="GUIHost.FocusedControl"/>.</summary>
        public static void FocusControl(string name)
        {
            GUIHost.FocusedControl = name;
        }

        /// <summary>Takes the focus away from every control.</summary>
        public static void UnfocusWindow()
        {
            GUIHost.FocusedControl = "";
        }

    }

    /// <summary>
    /// The screen: a fixed 1280 x 800 window.
    /// </summary>
    public static class Screen
    {
        /// <summary>Width in pixels, always 1280.</summary>
        public static int width
        {
            get { return 1280; }
        }

        /// <summary>Height in pixels, always 800.</summary>
        public static int height
        {
            get { return 800; }
        }

        /// <summary>Whether the game runs full screen (only remembered).</summary>
        public static bool fullScreen { get; set; }
    }
}
