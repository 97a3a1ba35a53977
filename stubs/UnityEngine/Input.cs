// Stand-in for the engine's scripting API (not the engine itself): the keyboard, pressed by the
// host. A key that goes down is seen by GetKeyDown in that frame and by GetKey while it is held.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// The keys the scripts and the host name.
    /// </summary>
    public enum KeyCode
    {
        None,
        Backspace,
        Tab,
        Return,
        Escape,
        Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow,
        DownArrow,
        RightArrow,
        LeftArrow,
        LeftShift,
        RightShift,
        LeftControl,
        RightControl
    }

    /// <summary>
    /// Keyboard state for this frame. The host presses keys with Press, Hold and Release.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly List<KeyCode> down = new List<KeyCode>();
        private static readonly List<KeyCode> pendingDown = new List<KeyCode>();
        private static readonly List<KeyCode> pendingUp = new List<KeyCode>();
        private static readonly List<KeyCode> upAfterNext = new List<KeyCode>();

        /// <summary>
        /// The key goes down in the next frame and up after it.
        /// </summary>
        public static void Press(string key)
        {
            KeyCode code = Parse(key);
            pendingDown.Add(code);
            upAfterNext.Add(code);
        }

        /// <summary>
        /// The key goes down in the next frame and stays down until released.
        /// </summary>
        public static void Hold(string key)
        {
            pendingDown.Add(Parse(key));
        }

        public static void Release(string key)
        {
            pendingUp.Add(Parse(key));
        }

        /// <summary>
        /// A key by the name that the scripts use: left, right, up, down, space, return, letters,
        /// digits, or a KeyCode name such as LeftControl (leftctrl also works).
        /// </summary>
        public static KeyCode Parse(string key)
        {
            string k = key.Trim().ToLowerInvariant();
            switch (k)
            {
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "space": return KeyCode.Space;
                case "return": case "enter": return KeyCode.Return;
                case "escape": return KeyCode.Escape;
                case "leftctrl": case "left ctrl": return KeyCode.LeftControl;
                case "rightctrl": case "right ctrl": return KeyCode.RightControl;
                case "left shift": return KeyCode.LeftShift;
            }
            if (k.Length == 1 && k[0] >= 'a' && k[0] <= 'z')
            {
                return KeyCode.A + (k[0] - 'a');
            }
            if (k.Length == 1 && k[0] >= '0' && k[0] <= '9')
            {
                return KeyCode.Alpha0 + (k[0] - '0');
            }
            foreach (KeyCode code in Enum.GetValues(typeof(KeyCode)))
            {
                if (code.ToString().ToLowerInvariant() == k)
                {
                    return code;
                }
            }
            throw new ArgumentException("Unknown key: " + key);
        }

        public static bool GetKeyDown(string name)
        {
            return down.Contains(Parse(name));
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return down.Contains(key);
        }

        public static bool GetKey(string name)
        {
            return held.Contains(Parse(name));
        }

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        internal static KeyCode FirstKeyDown()
        {
            return down.Count > 0 ? down[0] : KeyCode.None;
        }

        internal static void BeginFrame()
        {
            down.Clear();
            foreach (KeyCode k in pendingUp)
            {
                held.Remove(k);
            }
            pendingUp.Clear();
            foreach (KeyCode k in pendingDown)
            {
                if (held.Add(k))
                {
                    down.Add(k);
                }
            }
            pendingDown.Clear();
            pendingUp.AddRange(upAfterNext);
            upAfterNext.Clear();
        }

        internal static void Reset()
        {
            held.Clear();
            down.Clear();
            pendingDown.Clear();
            pendingUp.Clear();
            upAfterNext.Clear();
        }
    }
}
