// Stand-in for UnityEngine.Input, Touch and TouchPhase (Unity engine): answers from the InputFeed (keys, one mouse pointer that is also touch 0).
using System;

namespace UnityEngine
{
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
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static bool mousePresent { get { return true; } }
        public static bool touchSupported { get { return true; } }
        public static Vector3 acceleration { get { return Vector3.zero; } }

        /// <summary>
        /// For keyboard keys this is true only in the frame the key went down, as with GetKeyDown;
        /// Unity keeps GetKey true while the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) { return InputFeed.KeyHeld(key); }
        public static bool GetKeyDown(KeyCode key) { return InputFeed.KeyDown(key); }
        public static bool GetKeyUp(KeyCode key) { return InputFeed.KeyUp(key); }

        public static bool anyKey { get { return InputFeed.AnyKey; } }
        public static bool anyKeyDown { get { return InputFeed.AnyKeyDown; } }

        public static bool GetMouseButton(int button) { return InputFeed.MouseHeld(button); }
        public static bool GetMouseButtonDown(int button) { return InputFeed.MouseDown(button); }
        public static bool GetMouseButtonUp(int button) { return InputFeed.MouseUp(button); }

        public static Vector3 mousePosition
        {
            get { Vector2 p = InputFeed.MousePosition; return new Vector3(p.x, p.y, 0f); }
        }

        /// <summary>
        /// Always 0, whatever the axis name; Unity returns the configured axis value.
        /// </summary>
        public static float GetAxis(string axisName) { return 0f; }

        public static int touchCount { get { return InputFeed.TouchCount; } }

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= touchCount)
                throw new ArgumentException("Index out of bounds.");
            return InputFeed.CurrentTouch();
        }

        public static Touch[] touches
        {
            get { return touchCount > 0 ? new Touch[] { InputFeed.CurrentTouch() } : new Touch[0]; }
        }
    }
}
