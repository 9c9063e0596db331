// Stand-in for the engine's UnityEngine.Networking.ConnectionConfig (UNet transport): the channels and timings of a connection.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class ConnectionConfig
    {
        private readonly List<QosType> _channels = new List<QosType>();

        public ConnectionConfig()
        {
            PacketSize = 1440;
            FragmentSize = 500;
            ConnectTimeout = 2000;
            DisconnectTimeout = 2000;
            PingTimeout = 500;
            MaxSentMessageQueueSize = 512;
            AcksType = ConnectionAcksType.Acks32;
        }

        public ushort PacketSize { get; set; }

        public ushort FragmentSize { get; set; }

        public uint ConnectTimeout { get; set; }

        public uint DisconnectTimeout { get; set; }

        public uint PingTimeout { get; set; }

        public ushort MaxSentMessageQueueSize { get; set; }

        public ConnectionAcksType AcksType { get; set; }

        public int ChannelCount
        {
            get { return _channels.Count; }
        }

        public byte AddChannel(QosType value)
        {
            // Adds any number of channels and casts the index to byte, while the engine's
            // AddChannel throws once the count passes 255.
            _channels.Add(value);
            return (byte)(_channels.Count - 1);
        }
    }
}
