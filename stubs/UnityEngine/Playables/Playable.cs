// Stand-in for the engine's UnityEngine.Playables.Playable.
namespace UnityEngine.Playables
{
    public struct Playable : IPlayable
    {
        private readonly PlayableHandle _handle;

        internal Playable(PlayableHandle handle)
        {
            _handle = handle;
        }

        public static Playable Null
        {
            get { return new Playable(PlayableHandle.Null); }
        }

        public PlayableHandle GetHandle()
        {
            return _handle;
        }
    }
}
