/*
 * Contract for receivers handed an AcceptData value through OnAcceptData.
 */
using Network;

namespace GamePlay
{
    public interface IAcceptDataReceiver
    {
        void OnAcceptData(AcceptData data);
    }
}
