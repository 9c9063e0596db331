// Stand-in for the engine's UnityEngine.ISerializationCallbackReceiver.
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();

        void OnAfterDeserialize();
    }
}
