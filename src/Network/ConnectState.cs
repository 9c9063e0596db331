/*
 * Lists six connection stages, with Connecting as 0 and the default value.
 */
namespace Network
{
    public enum ConnectState
    {
        Connecting,
        Prepairing,
        LoadingAssets,
        ReadyWaiting,
        Play,
        Close
    }
}
