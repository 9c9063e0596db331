// Stand-in for the engine's UnityEngine.AsyncOperation: an operation a coroutine can wait on.
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }

        public float progress { get; internal set; }

        // Engine side: the operation has finished.
        internal void Complete()
        {
            isDone = true;
            progress = 1f;
        }
    }
}
