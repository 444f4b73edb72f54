// Stand-in for Unity's Input (DrainPlan runs without Unity): state that the host sets from its commands.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        C = 99, D = 100, E = 101, G = 103, H = 104, I = 105, M = 109, O = 111, Q = 113, R = 114, S = 115, U = 117, Y = 121, Z = 122,
        Delete = 127, KeypadMinus = 269, KeypadPlus = 270, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position => default;
        public TouchPhase phase => TouchPhase.Began;
    }

    public sealed class LocationService
    {
        public void Stop() { }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly bool[] buttons = new bool[3], buttonsDown = new bool[3], buttonsUp = new bool[3];
        static Vector3 mouse;
        static Vector2 scroll;

        public static Vector3 mousePosition => mouse;
        public static Vector2 mouseScrollDelta => scroll;
        /// <summary>
        /// Touch input is fixed to none here, with no touches, unlike Unity, which reports the
        /// device's touches.
        /// </summary>
        public static int touchCount => 0;
        public static Touch[] touches => new Touch[0];
        public static LocationService location { get; } = new LocationService();
        public static Touch GetTouch(int index) => touches[index];

        /// <summary>
        /// Every axis but the scroll wheel reads zero here, unlike Unity, which throws for an axis
        /// name that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? scroll.y * 0.1f : 0f;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButton(int button) => buttons[button];
        public static bool GetMouseButtonDown(int button) => buttonsDown[button];
        public static bool GetMouseButtonUp(int button) => buttonsUp[button];

        internal static void MoveMouse(float x, float y) => mouse = new Vector3(x, y, 0);
        internal static void Scroll(float delta) => scroll = new Vector2(0, delta);

        internal static void Press(KeyCode key)
        {
            if (held.Add(key)) down.Add(key);
        }

        internal static void Release(KeyCode key)
        {
            if (held.Remove(key)) up.Add(key);
        }

        internal static void Button(int button, bool pressed)
        {
            if (buttons[button] == pressed) return;
            buttons[button] = pressed;
            (pressed ? buttonsDown : buttonsUp)[button] = true;
        }

        internal static void EndFrame()
        {
            down.Clear();
            up.Clear();
            System.Array.Clear(buttonsDown);
            System.Array.Clear(buttonsUp);
            scroll = Vector2.zero;
        }

        internal static void Reset()
        {
            held.Clear();
            EndFrame();
            System.Array.Clear(buttons);
            mouse = Vector3.zero;
        }
    }
}
