/*
 * Wraps a UNET NetworkConnection to send typed messages and to push out buffered channel data on
 * demand. The constructor uses reflection to reach the connection's private channel buffers and
 * their current packet, and caches those members. FlushChannels then sends the pending packet of
 * channels 1 and 2 when that packet is not empty. When no server is active, SendByChannel skips
 * the network and publishes the data locally on CommandsStreams.Main under its event name.
 */
using System;
using System.Reflection;
using Network.AI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;

namespace Network.Client
{
    public class ConnectionWrapper
    {
        private readonly NetworkConnection _connection;
        private readonly Array _channels;

        private readonly MethodInfo _isEmptyMethod;
        private readonly MethodInfo _sendInternalBufferMethod;
        private readonly FieldInfo _channelPacketFieldInfo;
        private readonly object[] _emptyArgs = new object[0];

        public ConnectionWrapper(NetworkConnection connection)
        {
            _connection = connection;
            if (_connection != null)
            {
                // m_Channels, ChannelBuffer and ChannelPacket are internal to
                // UnityEngine.Networking, so they are looked up by name. With a null connection,
                // none of these members are set.
                FieldInfo fi = typeof(NetworkConnection).GetField("m_Channels", BindingFlags.NonPublic | BindingFlags.Instance);
                _channels = fi.GetValue(_connection) as Array;
                var channelBufferType = typeof(NetworkConnection).Assembly.GetType("UnityEngine.Networking.ChannelBuffer");
                _sendInternalBufferMethod = channelBufferType.GetMethod("SendInternalBuffer");
                _channelPacketFieldInfo = channelBufferType.GetField("m_CurrentPacket", BindingFlags.NonPublic | BindingFlags.Instance);
                var channelPacketType = typeof(NetworkConnection).Assembly.GetType("UnityEngine.Networking.ChannelPacket");
                _isEmptyMethod = channelPacketType.GetMethod("IsEmpty");
            }
        }

        public NetworkConnection GetConnection()
        {
            return _connection;
        }

        public void SendByChannel<T>(short msgType, T data, int channelId) where T : BaseData, new()
        {
            if (!NetworkServer.active)
            {
                // Without an active server, the message is delivered in-process to subscribers of
                // its event name.
                CommandsStreams.Main.OnNext(data.EventName, data);
                return;
            }
            // The data is dropped without any notice if the connection is missing, disconnected or
            // not ready.
            if (_connection != null && _connection.isConnected && _connection.isReady)
            {
                _connection.SendByChannel(msgType, new CustomMessage<T>(data), channelId);
            }
        }

        public void FlushChannels()
        {
            if (_connection == null || !_connection.isReady)
            {
                return;
            }
            // Only the channel buffers at indexes 1 and 2 are flushed here.
            FlushChannel(_channels.GetValue(1), _sendInternalBufferMethod, _isEmptyMethod, _channelPacketFieldInfo);
            FlushChannel(_channels.GetValue(2), _sendInternalBufferMethod, _isEmptyMethod, _channelPacketFieldInfo);
        }

        private void FlushChannel(object channel, MethodInfo sendMethod, MethodInfo isEmptyMethod, FieldInfo fieldInfo)
        {
            // Reads the channel's current packet and asks whether it is empty. SendInternalBuffer
            // is invoked only when the packet holds data.
            object packet = fieldInfo.GetValue(channel);
            bool isEmpty = Convert.ToBoolean(isEmptyMethod.Invoke(packet, _emptyArgs));
            if (isEmpty)
            {
                return;
            }
            sendMethod.Invoke(channel, _emptyArgs);
        }
    }
}
