// Stand-in for the engine's UnityEngine.Playables.PlayableAsset.
namespace UnityEngine.Playables
{
    public abstract class PlayableAsset : ScriptableObject
    {
        public virtual double duration
        {
            get { return 0.0; }
        }
    }
}
