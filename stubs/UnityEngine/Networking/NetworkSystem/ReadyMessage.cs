// Stand-in for the engine's UnityEngine.Networking.NetworkSystem.ReadyMessage (UNet): the empty message a client sends when ready.
namespace UnityEngine.Networking.NetworkSystem
{
    public class ReadyMessage : EmptyMessage
    {
    }
}
