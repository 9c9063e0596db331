// Stand-in for the engine's player loop: live objects, one frame of messages and coroutines, end-of-frame destruction,
// and the host's pause, resume, GUI clicks, taps, swipes, keys and typing.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private class PendingInvoke
        {
            public MonoBehaviour Owner;
            public string MethodName;
            public float Time;
            public float Rate;
        }

        private class PendingDestroy
        {
            public Object Target;
            public float Time;
        }

        private static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<PendingInvoke> s_invokes = new List<PendingInvoke>();
        private static readonly List<PendingDestroy> s_destroys = new List<PendingDestroy>();
        private static readonly List<Func<bool>> s_pollers = new List<Func<bool>>();
        private static string s_click;
        private static string s_guiClick;

        internal static List<GameObject> GameObjects
        {
            get { return s_gameObjects; }
        }

        // Runs one frame: Start, FixedUpdate, Update, coroutines, the animators' update (OnAnimatorMove), LateUpdate, Invoke,
        // OnGUI, end of frame, destruction.
        // In the frame after the first one's scene load, once that scene's scripts have started, the app has the focus:
        // every script hears OnApplicationFocus(true), as at the engine's start.
        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            Time.BeginFrame(deltaTime);
            Input.BeginFrame();
            Poll();
            CallStarts();
            if (Time.frameCount == 2)
            {
                CallMessage("OnApplicationFocus", true);
            }
            while (Time.NextFixedStep())
            {
                CallMessage("FixedUpdate");
                ResumeCoroutines(Coroutine.WaitKind.FixedUpdate);
            }
            Input.SendMouseEvents();
            CallMessage("Update");
            ResumeCoroutines(Coroutine.WaitKind.Frame);
            CallMessage("OnAnimatorMove");
            CallMessage("LateUpdate");
            RunInvokes();
            // A scene asked for loads after this frame's destructions, as the engine loads it in the next frame.
            RunDestroys();
            SceneManager.CompletePendingLoads();
            CallGUI();
            ResumeCoroutines(Coroutine.WaitKind.EndOfFrame);
            RunDestroys();
            s_coroutines.RemoveAll(c => c._done);
        }

        // Drops every live object (they then equal null, without messages), coroutine, Invoke, scene and Resources
        // placeholder, and starts Time again (for test isolation).
        public static void Reset()
        {
            lock (s_gameObjects)
            {
                foreach (GameObject go in s_gameObjects)
                {
                    foreach (Component component in go._components)
                    {
                        component._destroyed = true;
                    }
                    go._destroyed = true;
                }
                s_gameObjects.Clear();
            }
            s_coroutines.Clear();
            s_invokes.Clear();
            s_destroys.Clear();
            s_pollers.Clear();
            s_click = null;
            Input.Reset();
            Time.Reset();
            Application.ResetLogCallbacks();
            SceneManager.Reset();
            Resources.RemovePlaceholders();
        }

        // The host pauses (true) or resumes (false) the app: every live script hears OnApplicationPause(paused), then
        // OnApplicationFocus(!paused).
        public static void Pause(bool paused)
        {
            CallMessage("OnApplicationPause", paused);
            CallMessage("OnApplicationFocus", !paused);
        }

        // The host reports a click on the GUI button with that label: GUI.Button returns true for it once, on the next
        // OnGUI pass.
        public static void Click(string label)
        {
            s_click = label;
        }

        // The host taps the named live object (a name or a path): its touch begins on the next frame and ends on the one
        // after, and the rays of those frames hit its collider. False when there is no such object.
        public static bool Tap(string name)
        {
            GameObject target = FindGameObject(name);
            if (target == null)
            {
                return false;
            }
            Input.Tap(target);
            return true;
        }

        // The host swipes from one screen point to another: the touch begins at the start on the next frame and ends at the
        // end on the one after.
        public static void Swipe(Vector2 start, Vector2 end)
        {
            Input.Swipe(start, end);
        }

        // The host presses a key (the phone's back button is Escape): GetKeyDown answers true for it on the next frame.
        public static void PressKey(KeyCode key)
        {
            Input.PressKey(key);
        }

        // The host types the text into the input field of the named live object (or of its first child that has one).
        // False when there is none.
        public static bool Type(string name, string text)
        {
            GameObject target = FindGameObject(name);
            UI.InputField field = target != null ? target.GetComponentInChildren<UI.InputField>() : null;
            if (field == null)
            {
                return false;
            }
            field.Type(text);
            return true;
        }

        internal static bool TakeClick(string label)
        {
            if (s_guiClick == null || s_guiClick != label)
            {
                return false;
            }
            s_guiClick = null;
            return true;
        }

        // OnGUI of the started scripts, with the click reported since the last pass.
        private static void CallGUI()
        {
            s_guiClick = s_click;
            s_click = null;
            foreach (MonoBehaviour behaviour in LiveBehaviours())
            {
                if (behaviour._started && Runs(behaviour))
                {
                    Messages.Call(behaviour, "OnGUI");
                }
            }
            s_guiClick = null;
        }

        // Work outside the frame (web requests): polled each frame until it says it is over.
        internal static void AddPoller(Func<bool> poll)
        {
            s_pollers.Add(poll);
        }

        // An exception out of a poll (a network message's handler) is logged and the frame goes on, as the engine does
        // with one out of a script's callback.
        private static void Poll()
        {
            foreach (Func<bool> poll in s_pollers.ToArray())
            {
                try
                {
                    if (poll())
                    {
                        s_pollers.Remove(poll);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // A socket's thread may create an object (a singleton's first Instance after a test's Reset) while Reset clears them.
        internal static void Register(GameObject go)
        {
            lock (s_gameObjects)
            {
                s_gameObjects.Add(go);
            }
        }

        internal static void Unregister(GameObject go)
        {
            s_gameObjects.Remove(go);
        }

        internal static int RootIndex(Transform transform)
        {
            int index = 0;
            foreach (GameObject go in s_gameObjects)
            {
                if (go.transform == transform)
                {
                    return index;
                }
                if (go.transform.parent == null)
                {
                    index++;
                }
            }
            return -1;
        }

        private static List<MonoBehaviour> LiveBehaviours()
        {
            List<MonoBehaviour> result = new List<MonoBehaviour>();
            foreach (GameObject go in s_gameObjects.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component component in go._components)
                {
                    MonoBehaviour behaviour = component as MonoBehaviour;
                    if (behaviour != null)
                    {
                        result.Add(behaviour);
                    }
                }
            }
            return result;
        }

        private static bool Runs(MonoBehaviour behaviour)
        {
            return !behaviour._destroyed && behaviour.isActiveAndEnabled;
        }

        private static void CallStarts()
        {
            foreach (MonoBehaviour behaviour in LiveBehaviours())
            {
                EnsureStarted(behaviour);
            }
        }

        private static void EnsureStarted(MonoBehaviour behaviour)
        {
            if (!behaviour._started && Runs(behaviour))
            {
                behaviour._started = true;
                Messages.Call(behaviour, "Start");
            }
        }

        private static void CallMessage(string message)
        {
            foreach (MonoBehaviour behaviour in LiveBehaviours())
            {
                if (!Runs(behaviour))
                {
                    continue;
                }
                EnsureStarted(behaviour);
                if (Runs(behaviour))
                {
                    Messages.Call(behaviour, message);
                }
            }
        }

        private static void CallMessage(string message, object value)
        {
            foreach (MonoBehaviour behaviour in LiveBehaviours())
            {
                if (Runs(behaviour))
                {
                    Messages.Call(behaviour, message, value, true);
                }
            }
        }

        internal static void AddCoroutine(Coroutine coroutine)
        {
            s_coroutines.Add(coroutine);
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine coroutine in s_coroutines)
            {
                if (coroutine._owner == owner && !coroutine._done && match(coroutine))
                {
                    coroutine.Stop();
                }
            }
        }

        private static void ResumeCoroutines(Coroutine.WaitKind phase)
        {
            foreach (Coroutine coroutine in s_coroutines.ToArray())
            {
                if (coroutine.Ready(phase))
                {
                    coroutine.Step();
                }
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float time, float rate)
        {
            s_invokes.Add(new PendingInvoke { Owner = owner, MethodName = methodName, Time = Time.time + time, Rate = rate });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string methodName)
        {
            s_invokes.RemoveAll(i => i.Owner == owner && (methodName == null || i.MethodName == methodName));
        }

        private static void RunInvokes()
        {
            foreach (PendingInvoke invoke in s_invokes.ToArray())
            {
                if (invoke.Time > Time.time || !s_invokes.Contains(invoke))
                {
                    continue;
                }
                if (invoke.Owner == null)
                {
                    s_invokes.Remove(invoke);
                    continue;
                }
                if (invoke.Rate > 0f)
                {
                    invoke.Time += invoke.Rate;
                }
                else
                {
                    s_invokes.Remove(invoke);
                }
                Messages.Call(invoke.Owner, invoke.MethodName);
            }
        }

        internal static void QueueDestroy(Object target, float delay)
        {
            if (delay <= 0f)
            {
                if (target._destroyQueued)
                {
                    return;
                }
                target._destroyQueued = true;
            }
            s_destroys.Add(new PendingDestroy { Target = target, Time = Time.time + delay });
        }

        private static void RunDestroys()
        {
            foreach (PendingDestroy pending in s_destroys.ToArray())
            {
                if (pending.Time <= Time.time)
                {
                    s_destroys.Remove(pending);
                    if (!pending.Target._destroyed)
                    {
                        pending.Target.DestroyNow();
                    }
                }
            }
        }

        // Live objects of a type: GameObjects, and components of active GameObjects.
        internal static IEnumerable<Object> FindObjects(Type type)
        {
            bool wantsGameObject = type.IsAssignableFrom(typeof(GameObject));
            foreach (GameObject go in s_gameObjects.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (wantsGameObject)
                {
                    yield return go;
                }
                foreach (Component component in go._components.ToArray())
                {
                    if (type.IsInstanceOfType(component))
                    {
                        yield return component;
                    }
                }
            }
        }

        internal static GameObject FindGameObject(string name)
        {
            if (name.IndexOf('/') < 0)
            {
                foreach (GameObject go in s_gameObjects)
                {
                    if (go.name == name && go.activeInHierarchy)
                    {
                        return go;
                    }
                }
                return null;
            }
            bool fromRoot = name[0] == '/';
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            string rest = slash < 0 ? string.Empty : path.Substring(slash + 1);
            foreach (GameObject go in s_gameObjects)
            {
                if (go.name != first || (fromRoot && go.transform.parent != null))
                {
                    continue;
                }
                Transform found = rest.Length == 0 ? go.transform : go.transform.Find(rest);
                if (found != null && found.gameObject.activeInHierarchy)
                {
                    return found.gameObject;
                }
            }
            return null;
        }
    }
}
