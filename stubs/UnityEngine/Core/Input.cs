// Stand-in for the engine's UnityEngine.Input: no device; the host's tap or swipe (one touch, which is also mouse button 0)
// and key presses are the frame's input.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly List<KeyCode> s_pressedKeys = new List<KeyCode>();
        private static readonly List<KeyCode> s_keysDown = new List<KeyCode>();
        private static GameObject s_tapped;
        private static Collider s_tappedCollider;
        private static Touch[] s_touches = new Touch[0];
        private static Vector3 s_mousePosition;
        private static Vector2? s_swipeStart;
        private static Vector2 s_touchEnd;

        public static Touch[] touches
        {
            get { return (Touch[])s_touches.Clone(); }
        }

        public static int touchCount
        {
            get { return s_touches.Length; }
        }

        public static bool multiTouchEnabled { get; set; } = true;

        public static Vector3 mousePosition
        {
            get { return s_mousePosition; }
        }

        // The collider under the touch while it lasts: the physics stand-in's rays hit it.
        internal static Collider TappedCollider
        {
            get { return s_tappedCollider; }
        }

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= s_touches.Length)
            {
                throw new System.ArgumentException("Index out of bounds.");
            }
            return s_touches[index];
        }

        public static bool GetMouseButton(int button)
        {
            return button == 0 && s_touches.Length > 0 && s_touches[0].phase != TouchPhase.Ended;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && s_touches.Length > 0 && s_touches[0].phase == TouchPhase.Began;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && s_touches.Length > 0 && s_touches[0].phase == TouchPhase.Ended;
        }

        public static float GetAxis(string axisName)
        {
            return 0f;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_keysDown.Contains(key);
        }

        // The host taps the object: on the next frame a touch begins at its screen point, on the one after it ends.
        internal static void Tap(GameObject target)
        {
            s_tapped = target;
        }

        // The host swipes: on the next frame a touch begins at the start point, on the one after it ends at the end point.
        internal static void Swipe(Vector2 start, Vector2 end)
        {
            s_swipeStart = start;
            s_touchEnd = end;
        }

        internal static void PressKey(KeyCode key)
        {
            s_pressedKeys.Add(key);
        }

        // The frame's input: the keys pressed since the last frame, and the swipe's or tap's touch, which begins, ends (moved by
        // its way) and is gone.
        // The collider hit is the tapped object's own or its first child's, if enabled.
        internal static void BeginFrame()
        {
            s_keysDown.Clear();
            s_keysDown.AddRange(s_pressedKeys);
            s_pressedKeys.Clear();
            if (s_touches.Length > 0 && s_touches[0].phase == TouchPhase.Began)
            {
                s_touches = new[] { new Touch { position = s_touchEnd, deltaPosition = s_touchEnd - s_touches[0].position, phase = TouchPhase.Ended } };
                return;
            }
            s_touches = new Touch[0];
            s_tappedCollider = null;
            if (s_swipeStart != null)
            {
                s_touches = new[] { new Touch { position = s_swipeStart.Value, phase = TouchPhase.Began } };
                s_swipeStart = null;
                return;
            }
            if (s_tapped == null)
            {
                return;
            }
            Collider collider = s_tapped.GetComponentInChildren<Collider>();
            s_tappedCollider = collider != null && collider.enabled ? collider : null;
            Camera camera = Camera.main ?? Object.FindObjectOfType<Camera>();
            s_mousePosition = camera != null ? camera.WorldToScreenPoint(s_tapped.transform.position) : Vector3.zero;
            s_touches = new[] { new Touch { position = s_mousePosition, phase = TouchPhase.Began } };
            s_touchEnd = s_mousePosition;
            s_tapped = null;
        }

        // OnMouseDown on the hit collider's scripts as the touch begins.
        internal static void SendMouseEvents()
        {
            if (s_touches.Length == 0 || s_tappedCollider == null)
            {
                return;
            }
            // As the touch ends, the event system's physics raycaster hands the collider's event trigger the pointer's click.
            if (s_touches[0].phase == TouchPhase.Ended)
            {
                foreach (EventSystems.EventTrigger trigger in s_tappedCollider.GetComponents<EventSystems.EventTrigger>())
                {
                    trigger.OnPointerClick(new EventSystems.PointerEventData(EventSystems.EventSystem.current));
                }
                return;
            }
            foreach (MonoBehaviour behaviour in s_tappedCollider.GetComponents<MonoBehaviour>())
            {
                if (behaviour.isActiveAndEnabled)
                {
                    Messages.Call(behaviour, "OnMouseDown");
                }
            }
        }

        internal static void Reset()
        {
            s_pressedKeys.Clear();
            s_keysDown.Clear();
            s_tapped = null;
            s_tappedCollider = null;
            s_swipeStart = null;
            s_touches = new Touch[0];
            s_mousePosition = Vector3.zero;
        }
    }
}
