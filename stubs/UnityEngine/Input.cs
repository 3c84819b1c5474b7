// Stand-in for the Unity engine: Input (pointer, touches and keys, set by the host or a test), Touch,
// KeyCode, Cursor.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, A, B, I, J, K, O, P, X, Y, Minus, Plus, UpArrow, DownArrow, LeftArrow, RightArrow,
        Keypad1, Keypad2, Keypad3, Keypad4, Keypad6, Keypad7, Keypad8, Keypad9
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
    }

    public static class Input
    {
        static readonly bool[] sCur = new bool[3], sPrev = new bool[3], sDown = new bool[3], sUp = new bool[3];
        static readonly HashSet<KeyCode> sKeys = new HashSet<KeyCode>();
        static Touch[] sTouches = new Touch[0];

        public static Vector3 mousePosition { get; set; }

        // Stand-in setters: the pointer and keys as a user would move them.
        public static void SetMouseButton(int button, bool down) { sCur[button] = down; }
        public static void SetKey(KeyCode key, bool down) { if (down) sKeys.Add(key); else sKeys.Remove(key); }

        // The fingers on the screen (none: no touch). As on a touch device, the first touch also
        // drives the mouse: its position and button 0.
        public static void SetTouches(params Vector2[] screenPositions)
        {
            sTouches = new Touch[screenPositions.Length];
            for (int i = 0; i < screenPositions.Length; i++) sTouches[i].position = screenPositions[i];
            if (screenPositions.Length > 0) mousePosition = screenPositions[0];
            sCur[0] = screenPositions.Length > 0;
        }

        public static int touchCount { get { return sTouches.Length; } }
        public static Touch GetTouch(int index) { return sTouches[index]; }

        public static bool GetMouseButton(int button) { return sCur[button]; }
        public static bool GetMouseButtonDown(int button) { return sDown[button]; }
        public static bool GetMouseButtonUp(int button) { return sUp[button]; }
        public static bool GetKey(KeyCode key) { return sKeys.Contains(key); }

        // Edges against the state of the previous frame.
        internal static void beginFrame()
        {
            for (int i = 0; i < sCur.Length; i++)
            {
                sDown[i] = sCur[i] && !sPrev[i];
                sUp[i] = !sCur[i] && sPrev[i];
                sPrev[i] = sCur[i];
            }
        }

        internal static void reset()
        {
            for (int i = 0; i < sCur.Length; i++) sCur[i] = sPrev[i] = sDown[i] = sUp[i] = false;
            sKeys.Clear();
            sTouches = new Touch[0];
            mousePosition = new Vector3(0f, 0f, 0f);
        }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }
}
