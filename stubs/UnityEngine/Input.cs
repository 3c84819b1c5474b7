// Stand-in for the Unity engine: Input (pointer and keys, set by the host or a test), KeyCode, Cursor.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, A, B, I, J, K, O, P, X, Y, Minus, Plus, UpArrow, DownArrow, LeftArrow, RightArrow,
        Keypad1, Keypad2, Keypad3, Keypad4, Keypad6, Keypad7, Keypad8, Keypad9
    }

    public static class Input
    {
        static readonly bool[] sCur = new bool[3], sPrev = new bool[3], sDown = new bool[3], sUp = new bool[3];
        static readonly HashSet<KeyCode> sKeys = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }

        // Stand-in setters: the pointer and keys as a user would move them.
        public static void SetMouseButton(int button, bool down) { sCur[button] = down; }
        public static void SetKey(KeyCode key, bool down) { if (down) sKeys.Add(key); else sKeys.Remove(key); }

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
            mousePosition = new Vector3(0f, 0f, 0f);
        }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }
}
