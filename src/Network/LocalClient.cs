/*
 * Serves one accepted TCP connection. The constructor blocks its thread, polling every 100 ms
 * until data arrives, then reads chunks until the accumulated ASCII text deserializes as JSON or a
 * read returns nothing. It then hands the bytes to the main thread. There, a "start" object
 * becomes a GameInfo and is sent on the "GameNetworkFactory.startGame" command, with a callback
 * that writes the reply back over the same connection as UTF-8.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Assets.Scripts.Common;

namespace Network
{
    public class LocalClient
    {
        private TcpClient _tcpClient;

        public LocalClient(TcpClient client)
        {
            _tcpClient = client;

            // Get a stream object for reading and writing
            var stream = _tcpClient.GetStream();

            // The poll has no timeout, so the constructor does not return until the client sends
            // something.
            do
            {
                Thread.Sleep(100);
            } while (!stream.DataAvailable);

            if (stream.DataAvailable && stream.CanRead)
            {
                var bytes = new byte[1024];

                // Reading continues until the bytes parse as JSON or the connection closes, so a
                // message split across slow packets is read whole.
                var allData = new List<byte>();
                int size;
                do
                {
                    size = stream.Read(bytes, 0, bytes.Length);
                    // A full read is added whole; a partial read adds only its first size bytes,
                    // so leftover bytes from an earlier read are not appended.
                    if (size == bytes.Length)
                    {
                        allData.AddRange(bytes);
                    }
                    else if (size > 0)
                    {
                        allData.AddRange(bytes.Take(size));
                    }

                } while (size > 0 && JsonUtils.Deserialize(Encoding.ASCII.GetString(allData.ToArray())) == null);

                DoOnMainThread.Instance.Invoke(() =>
                {
                    StartGameAndSendResponse(allData);
                });
            }
        }

        private void StartGameAndSendResponse(List<byte> allData)
        {
            var json = Encoding.ASCII.GetString(allData.ToArray(), 0, allData.Count);
            // Empty text returns here without writing any reply to the client.
            if (json.IsNonEmpty() == false)
            {
                return;
            }

            var jsonRoot = JsonUtils.Deserialize(json) as Dictionary<string, object>;
            if (jsonRoot.ContainsKey("start"))
            {
                var startDict = jsonRoot["start"] as Dictionary<string, object>;

                var gameInfo = GameInfo.Create(startDict);

                // The callback keeps _tcpClient, so the reply is written whenever the handler
                // invokes it.
                CommandsStreams.Main.OnNext<GameInfo, Action<string>>("GameNetworkFactory.startGame", gameInfo, (string response) =>
                {
                    var data = Encoding.UTF8.GetBytes(response);
                    _tcpClient.GetStream().Write(data, 0, data.Length);
                });
            }
        }
    }
}
