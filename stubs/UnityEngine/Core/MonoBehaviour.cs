// Stand-in for the engine's UnityEngine.MonoBehaviour: script messages by name, coroutines and Invoke.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool _started;

        public static void print(object message)
        {
            Debug.Log(message);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("routine is null");
                return null;
            }
            if (gameObject == null || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(this, routine);
            EngineLoop.AddCoroutine(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            EngineLoop.StopCoroutines(this, c => c._root == routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.Stop();
            }
        }

        public void StopAllCoroutines()
        {
            EngineLoop.StopCoroutines(this, c => true);
        }

        public void Invoke(string methodName, float time)
        {
            EngineLoop.AddInvoke(this, methodName, time, -1f);
        }

        public void CancelInvoke()
        {
            EngineLoop.CancelInvokes(this, null);
        }

        internal override void OnEngineAwake()
        {
            Messages.Call(this, "Awake");
            // Right after its Awake an enabled script hears that the app runs: OnApplicationPause(false), as the engine sends it.
            if (enabled && !_destroyed && gameObject != null && gameObject.activeInHierarchy)
            {
                Messages.Call(this, "OnApplicationPause", false, true);
            }
        }

        internal override void OnEngineEnable()
        {
            Messages.Call(this, "OnEnable");
        }

        internal override void OnEngineDisable()
        {
            Messages.Call(this, "OnDisable");
        }

        internal override void OnEngineDestroyMessage()
        {
            Messages.Call(this, "OnDestroy");
        }

        internal override void OnEngineDestroy()
        {
            base.OnEngineDestroy();
            StopAllCoroutines();
            CancelInvoke();
        }
    }
}
