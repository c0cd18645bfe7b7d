// Plain stand-in for the Unity engine's input, written from what the scripts in src/ call. The
// host sets axes, keys, touches and the mouse position; a key's down and up are true for the one
// frame in which it changes.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Space = 32,
        Plus = 43,
        Minus = 45,
        Equals = 61,
        Underscore = 95,
        Home = 278,
        PageUp = 280,
        PageDown = 281
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly Dictionary<string, (bool held, int frame)> keys = new Dictionary<string, (bool, int)>();
        static Touch[] _touches = new Touch[0];

        public static Vector3 mousePosition { get; set; }

        public static Touch[] touches { get { return (Touch[])_touches.Clone(); } }

        public static int touchCount { get { return _touches.Length; } }

        public static Touch GetTouch(int index)
        {
            return _touches[index];
        }

        /// <summary>
        /// An axis name that was never set gives 0 in this stub, unlike Unity, which throws an
        /// ArgumentException for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            return axes.TryGetValue(axisName, out float v) ? v : 0f;
        }

        public static bool GetKey(KeyCode key) { return GetKey(Name(key)); }
        public static bool GetKeyDown(KeyCode key) { return GetKeyDown(Name(key)); }
        public static bool GetKeyUp(KeyCode key) { return GetKeyUp(Name(key)); }

        /// <summary>
        /// A key name that was never set gives false here, unlike Unity, which throws an
        /// ArgumentException for an unknown key name.
        /// </summary>
        public static bool GetKey(string name)
        {
            return keys.TryGetValue(name, out var k) && k.held;
        }

        public static bool GetKeyDown(string name)
        {
            return keys.TryGetValue(name, out var k) && k.held && k.frame == Engine.frame;
        }

        public static bool GetKeyUp(string name)
        {
            return keys.TryGetValue(name, out var k) && !k.held && k.frame == Engine.frame;
        }

        // Host side.
        public static void SetAxis(string axisName, float value)
        {
            axes[axisName] = value;
        }

        /// <summary>Presses or releases a key (by KeyCode or by name, such as "joystick button 5") from the next frame on.</summary>
        public static void SetKey(string name, bool held)
        {
            if (GetKey(name) != held)
            {
                keys[name] = (held, Engine.frame + 1);
            }
        }

        public static void SetKey(KeyCode key, bool held)
        {
            SetKey(Name(key), held);
        }

        public static void SetTouches(params Touch[] touches)
        {
            _touches = touches;
        }

        internal static void Clear()
        {
            axes.Clear();
            keys.Clear();
            _touches = new Touch[0];
            mousePosition = Vector3.zero;
        }

        static string Name(KeyCode key)
        {
            switch (key)
            {
                case KeyCode.Plus: return "+";
                case KeyCode.Minus: return "-";
                case KeyCode.Equals: return "=";
                case KeyCode.Underscore: return "_";
                case KeyCode.PageUp: return "page up";
                case KeyCode.PageDown: return "page down";
                default: return key.ToString().ToLowerInvariant();
            }
        }
    }
}
