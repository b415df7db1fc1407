// Stand-in for the legacy UnityEngine.Input (engine input): keys and mouse buttons are pressed and released by the host or a test; there is no touch screen.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Minus = 45,
        Equals = 61,
        LeftBracket = 91,
        RightBracket = 93,
        J = 106,
        K = 107,
        O = 111,
        P = 112,
        R = 114,
        T = 116,
        Keypad0 = 256,
        Keypad1 = 257,
        Keypad2 = 258,
        Keypad3 = 259,
        Keypad4 = 260,
        Keypad5 = 261,
        Keypad6 = 262,
        Keypad7 = 263,
        Keypad8 = 264,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        RightCommand = 309,
        LeftCommand = 310,
        Mouse0 = 323
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        public static int touchCount => 0;

        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>(), released = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => held.Contains(key);
        /// <summary>True during the frame the key was pressed in (a press between frames counts for the next frame).</summary>
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
        public static bool GetKeyUp(KeyCode key) => released.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);

        /// <summary>The host's (or a test's) driving point, in place of a keyboard: the key goes down and stays held until Release.</summary>
        public static void Press(KeyCode key)
        {
            if (held.Add(key)) pressed.Add(key);
        }

        public static void Release(KeyCode key)
        {
            if (held.Remove(key)) released.Add(key);
        }

        /// <summary>Mouse button 0 (left), 1 (right), 2 (middle), as GetMouseButton numbers them.</summary>
        public static void PressMouseButton(int button) => Press(KeyCode.Mouse0 + button);
        public static void ReleaseMouseButton(int button) => Release(KeyCode.Mouse0 + button);

        /// <summary>At the end of each frame: presses and releases are no longer new.</summary>
        internal static void EndFrame()
        {
            pressed.Clear();
            released.Clear();
        }

        internal static void Reset()
        {
            held.Clear();
            EndFrame();
        }

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= touchCount) throw new ArgumentException("Index out of bounds.", nameof(index));
            return default;
        }
    }
}
