namespace Network
{
    public class Codes
    {
        /// <summary>
        /// Ids of the messages the client sends to the server.
        /// </summary>
        public enum ClientCodes : short
        {
            CancelGrenadeAiming = 1081,
            UseConsumable = 1088
        }
    }
}
