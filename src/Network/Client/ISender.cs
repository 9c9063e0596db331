/*
 * Declares three send methods with the same generic signature and a LastFrameIndex that can be
 * read and written.
 */
namespace Network.Client
{
    public interface ISender
    {
        short LastFrameIndex { get; set; }

        /// <summary>
        /// The constraint requires T to derive from BaseData and to have a public parameterless
        /// constructor.
        /// </summary>
        void Send<T>(short msgType, T data) where T : BaseData, new();

        void SendUnreliable<T>(short msgType, T data) where T : BaseData, new();

        void SendPriorityReliable<T>(short msgType, T data) where T : BaseData, new();
    }
}
