// Stand-in for the device's input (no Unity counterpart): the Player and tests feed keys and one pointer here; Input reads it frame by frame.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class InputFeed
    {
        enum PointerKind { Down, Move, Up }

        struct PointerEvent
        {
            public PointerKind kind;
            public Vector2 position;
            public int button;
        }

        static readonly List<KeyCode> pendingKeys = new List<KeyCode>();
        static readonly Queue<PointerEvent> pendingPointer = new Queue<PointerEvent>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();

        static int frame;
        static readonly bool[] held = new bool[3];
        static readonly int[] downFrame = new int[3];
        static readonly int[] upFrame = new int[3];
        static Vector2 position;
        static Vector2 delta;
        static int movedFrame;

        static InputFeed()
        {
            Clear();
            EngineHost.FrameStarted += BeginFrame;
        }

        public static void PressKey(KeyCode key)
        {
            pendingKeys.Add(key);
        }

        public static void PointerDown(Vector2 screenPos, int button = 0)
        {
            pendingPointer.Enqueue(new PointerEvent { kind = PointerKind.Down, position = screenPos, button = button });
        }

        public static void PointerMove(Vector2 screenPos)
        {
            pendingPointer.Enqueue(new PointerEvent { kind = PointerKind.Move, position = screenPos });
        }

        public static void PointerUp(Vector2 screenPos, int button = 0)
        {
            pendingPointer.Enqueue(new PointerEvent { kind = PointerKind.Up, position = screenPos, button = button });
        }

        public static void Reset()
        {
            Clear();
        }

        // Sends a full click (down, up, click) to the object, or to its nearest parent that handles each event, as Unity's input module does.
        public static bool Click(GameObject go, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            if (go == null || !go.activeInHierarchy || !UIDispatch.RaycastReaches(go))
                return false;
            EventSystem system = EventSystem.current;
            PointerEventData data = new PointerEventData(system);
            data.button = button;
            data.position = position;
            data.pressPosition = position;
            data.pointerId = -1 - (int)button;
            data.clickCount = 1;
            data.pointerCurrentRaycast = new RaycastResult { gameObject = go, screenPosition = position };
            data.pointerPressRaycast = data.pointerCurrentRaycast;
            data.pointerEnter = go;
            data.eligibleForClick = true;

            GameObject enter = UIDispatch.ExecuteHierarchy<IPointerEnterHandler>(go, h => h.OnPointerEnter(data));
            if (system.currentSelectedGameObject != UIDispatch.GetEventHandler<ISelectHandler>(go))
                system.SetSelectedGameObject(null, data);
            GameObject press = UIDispatch.ExecuteHierarchy<IPointerDownHandler>(go, h => h.OnPointerDown(data));
            GameObject clickHandler = UIDispatch.GetEventHandler<IPointerClickHandler>(go);
            if (press == null)
                press = clickHandler;
            data.pointerPress = press;
            data.rawPointerPress = go;
            data.clickTime = Time.unscaledTime;

            UIDispatch.Execute<IPointerUpHandler>(press, h => h.OnPointerUp(data));
            bool clicked = false;
            if (press != null && press == clickHandler)
                clicked = UIDispatch.Execute<IPointerClickHandler>(press, h => h.OnPointerClick(data));
            if (enter != null)
                UIDispatch.Execute<IPointerExitHandler>(enter, h => h.OnPointerExit(data));
            data.pointerPress = null;
            data.pointerEnter = null;
            return clicked;
        }

        // Focuses the InputField on the object, sets its text and ends the edit (onValueChanged, then onEndEdit).
        public static bool Type(GameObject go, string text)
        {
            if (go == null || !go.activeInHierarchy)
                return false;
            InputField field = go.GetComponent<InputField>();
            if (field == null || !field.IsActive() || !field.IsInteractable() || field.readOnly)
                return false;
            EventSystem.current.SetSelectedGameObject(go);
            field.ActivateInputField();
            field.text = text;
            field.DeactivateInputField();
            return true;
        }

        static void Clear()
        {
            pendingKeys.Clear();
            pendingPointer.Clear();
            keysDown.Clear();
            keysUp.Clear();
            frame = 1;
            for (int i = 0; i < 3; i++)
            {
                held[i] = false;
                downFrame[i] = -1;
                upFrame[i] = -1;
            }
            position = Vector2.zero;
            delta = Vector2.zero;
            movedFrame = -1;
        }

        static void BeginFrame()
        {
            frame++;
            keysUp.Clear();
            foreach (KeyCode k in keysDown)
                keysUp.Add(k);
            keysDown.Clear();
            for (int i = 0; i < pendingKeys.Count; i++)
            {
                KeyCode k = pendingKeys[i];
                if (keysUp.Contains(k) || keysDown.Contains(k))
                    continue;
                keysDown.Add(k);
                pendingKeys.RemoveAt(i);
                i--;
            }

            delta = Vector2.zero;
            if (pendingPointer.Count == 0)
                return;
            PointerEvent e = pendingPointer.Dequeue();
            int b = Math.Max(0, Math.Min(2, e.button));
            delta = e.position - position;
            position = e.position;
            if (delta != Vector2.zero)
                movedFrame = frame;
            if (e.kind == PointerKind.Down && !held[b])
            {
                held[b] = true;
                downFrame[b] = frame;
                EventSystem system = EventSystem.existing;
                if (system != null)
                    system.SetSelectedGameObject(null);
            }
            else if (e.kind == PointerKind.Up && held[b])
            {
                held[b] = false;
                upFrame[b] = frame;
            }
        }

        internal static bool KeyHeld(KeyCode k)
        {
            if (k >= KeyCode.Mouse0 && k <= KeyCode.Mouse2)
                return MouseHeld(k - KeyCode.Mouse0);
            return keysDown.Contains(k);
        }

        internal static bool KeyDown(KeyCode k)
        {
            if (k >= KeyCode.Mouse0 && k <= KeyCode.Mouse2)
                return MouseDown(k - KeyCode.Mouse0);
            return keysDown.Contains(k);
        }

        internal static bool KeyUp(KeyCode k)
        {
            if (k >= KeyCode.Mouse0 && k <= KeyCode.Mouse2)
                return MouseUp(k - KeyCode.Mouse0);
            return keysUp.Contains(k);
        }

        internal static bool AnyKey { get { return keysDown.Count > 0 || held[0] || held[1] || held[2]; } }
        internal static bool AnyKeyDown { get { return keysDown.Count > 0 || MouseDown(0) || MouseDown(1) || MouseDown(2); } }

        internal static bool MouseHeld(int b) { return b >= 0 && b < 3 && held[b]; }
        internal static bool MouseDown(int b) { return b >= 0 && b < 3 && downFrame[b] == frame; }
        internal static bool MouseUp(int b) { return b >= 0 && b < 3 && upFrame[b] == frame; }
        internal static Vector2 MousePosition { get { return position; } }

        /// <summary>
        /// The left mouse button doubles as touch 0 here; Unity reports no touches for mouse input.
        /// </summary>
        internal static int TouchCount { get { return held[0] || upFrame[0] == frame ? 1 : 0; } }

        internal static Touch CurrentTouch()
        {
            Touch t = new Touch();
            t.fingerId = 0;
            t.position = position;
            t.rawPosition = position;
            // Fixed at 1 here; Unity counts successive taps.
            t.tapCount = 1;
            t.deltaTime = Time.deltaTime;
            if (downFrame[0] == frame)
                t.phase = TouchPhase.Began;
            else if (upFrame[0] == frame)
                t.phase = TouchPhase.Ended;
            else if (movedFrame == frame)
                t.phase = TouchPhase.Moved;
            else
                t.phase = TouchPhase.Stationary;
            t.deltaPosition = t.phase == TouchPhase.Began ? Vector2.zero : delta;
            return t;
        }
    }
}
