// Stand-in for the engine's scripting API (not the engine itself): the GUI event of the current
// OnGUI pass. The frame loop sets one per frame; tests may set their own.

namespace UnityEngine
{
    /// <summary>
    /// Kinds of GUI events.
    /// </summary>
    public enum EventType
    {
        MouseDown,
        MouseUp,
        MouseDrag,
        KeyDown,
        KeyUp,
        Repaint,
        Layout,
        Used
    }

    /// <summary>
    /// A GUI event: what happened, which key, where the mouse is.
    /// </summary>
    public class Event
    {
        private static Event currentEvent = new Event();

        /// <summary>
        /// The event being handled; never null (setting null gives a fresh Repaint event).
        /// </summary>
        public static Event current
        {
            get { return currentEvent; }
            set { currentEvent = value ?? new Event(); }
        }

        /// <summary>What happened (Repaint for a new event).</summary>
        public EventType type { get; set; } = EventType.Repaint;

        /// <summary>The key of a key event, else KeyCode.None.</summary>
        public KeyCode keyCode { get; set; } = KeyCode.None;

        /// <summary>Mouse position in GUI coordinates.</summary>
        public Vector2 mousePosition { get; set; }

        /// <summary>How far the mouse moved since the last mouse event.</summary>
        public Vector2 delta { get; set; }

        private static Event pendingMouse;
        private static Vector2 lastMouse;

        /// <summary>
        /// The host's mouse: the next frame's event is this mouse event (down, drag or up) at
        /// this screen position.
        /// </summary>
        public static void Mouse(EventType type, Vector2 position)
        {
            pendingMouse = new Event();
            pendingMouse.type = type;
            pendingMouse.mousePosition = position;
            pendingMouse.delta = position - lastMouse;
            lastMouse = position;
        }

        /// <summary>
        /// Called by the frame loop before OnGUI: KeyCode.None gives a Repaint event, any other key
        /// a KeyDown event with that key.
        /// </summary>
        public static void SetForFrame(KeyCode keyDown)
        {
            Event frameEvent = pendingMouse ?? new Event();
            pendingMouse = null;
            if (keyDown != KeyCode.None)
            {
                frameEvent.type = EventType.KeyDown;
                frameEvent.keyCode = keyDown;
            }
            current = frameEvent;
        }
    }
}
