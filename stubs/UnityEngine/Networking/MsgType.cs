// Stand-in for the engine's UnityEngine.Networking.MsgType (UNet): the engine's own message ids.
namespace UnityEngine.Networking
{
    public class MsgType
    {
        public const short ObjectDestroy = 1;
        public const short Rpc = 2;
        public const short ObjectSpawn = 3;
        public const short ObjectHide = 13;
        public const short Connect = 32;
        public const short Disconnect = 33;
        public const short Ready = 35;
        public const short NotReady = 36;
        public const short InternalHighest = 31;
    }
}
