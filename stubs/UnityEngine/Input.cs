// Stand-in for Unity's Input: keys, mouse buttons and touches as the host set them (EngineLoop).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Canceled
    }

    public struct Touch
    {
        public Vector2 position { get; set; }

        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        internal static HashSet<KeyCode> s_keysUp = new HashSet<KeyCode>();
        internal static bool[] s_mouse = new bool[3];
        internal static Touch[] s_touches = new Touch[0];
        internal static bool s_touchSupported;

        public static bool GetKeyUp(KeyCode key)
        {
            return s_keysUp.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return s_mouse[button];
        }

        public static bool touchSupported { get { return s_touchSupported; } }

        public static int touchCount { get { return s_touches.Length; } }

        public static Touch GetTouch(int index)
        {
            return s_touches[index];
        }

        internal static void Reset()
        {
            s_keysUp.Clear();
            s_mouse = new bool[3];
            s_touches = new Touch[0];
            s_touchSupported = false;
        }
    }
}
