/*
 * Drives a test connection to an esrv game server. Connect sends an HTTP auth request with the
 * device id and the "login" action. If the reply says "register", the request is repeated with
 * that action; if it says "connect_esrv", a socket is opened to the given host and port and an
 * AuthCommand is sent. Outgoing commands are framed with a 4-byte body length. Incoming AMF3
 * bodies are decoded and moved to the main thread, then passed first to EsrvEventHandler and then
 * to EsrvCommandHandler. Those handlers call back into the connect, coop and fight-start methods,
 * which run the callbacks stored by Connect, StartPvp and StartCoop.
 */
using Assets.Scripts.Common;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Network;

namespace Tools.NetworkTest
{
	public class EsrvClient
    {
        /// <summary>
        /// Values of the auth reply's "action" field. "register" and "login" are also sent as the
        /// request's own action.
        /// </summary>
        public const string REGISTER_ACTION = "register";
        public const string LOGIN_ACTION = "login";
        public const string CONNECT_ESRV = "connect_esrv";
        /// <summary>
        /// Null until a "connect_esrv" reply arrives and again after Stop. While it is null,
        /// SendCommand drops commands.
        /// </summary>
        private ServerConnectionSocket _serverConnection;

        private ServerSide.Responces.FightMatchingInfo _matchingInfo;
        private CoopInfo _coopInfo;
        
        private string _deviceId;
        private string _authUrl;
        private string _url;

        private EsrvCommandHandler _commandHandler;
        private EsrvEventHandler _eventHandler;
        
        Action _onConenct;
        Action<Dictionary<string, object>> _onStartFight;
        Action<CoopInfo> _onCoopSearch;

        public EsrvClient(string authUrl, string deviceId)
        {
            _commandHandler = new EsrvCommandHandler(this);
            _eventHandler = new EsrvEventHandler(this);

            _authUrl = authUrl;
            _deviceId = deviceId;
        }
        
        public void Connect(Action onConnect)
        {
            _onConenct = onConnect;
            // The first attempt always uses "login". The server can answer with "register", which
            // OnAuthResponse handles.
            ConnectInternal(_deviceId, LOGIN_ACTION);
        }

        public void Stop()
        {
            if (_serverConnection == null)
                return;

            _serverConnection.Close();
            _serverConnection = null;
        }


        public void StartPvp(Action<Dictionary<string, object>> onStartFight)
        {
            _onStartFight = onStartFight;
            // A stub replaces any earlier coop-search callback, so a "coopSearch" reply during PvP
            // runs no callback left from an earlier coop search.
            _onCoopSearch = OnCoopSearchStub; 
            SendCommand(new PvpSearchCommand());
        }

        void OnCoopSearchStub(CoopInfo info) { }

        public void StartCoop(Action<Dictionary<string, object>> onStartFight, Action<CoopInfo> onCoopSearch, int terrorId, int fightIndex)
        {
            _onStartFight = onStartFight;
            _onCoopSearch = onCoopSearch;
            SendCommand(new CoopSearchCommand(terrorId, fightIndex));
        }

        public void StartCoop(Action<Dictionary<string, object>> onStartFight, CoopInfo coopInfo)
        {
            _onStartFight = onStartFight;
            // This overload leaves _onCoopSearch as set by an earlier call.
            SendCommand(new CoopConfirmCommand(coopInfo));
        }

        public void OnConnect()
        {
            _onConenct();
        }

        public void OnCoopSearch()
        {
            // Passes the coop info last stored by OnCoopInfo. It is null if no userInfo event has
            // carried coop data yet.
            _onCoopSearch(_coopInfo);            
        }

        public void OnCoopConfirm()
        {
            // A "coopConfirm" reply is answered with a start command.
            SendCommand(new CoopStartCommand());
        }

        public void FightStart(Dictionary<string, object> data)
        {
            _onStartFight(data);
        }

        public void OnCoopInfo(Dictionary<string, object> data)
        {
            // Later updates go through Parse on the same object, so a CoopInfo already handed to
            // onCoopSearch sees the new values.
            if (_coopInfo == null)
                _coopInfo = new CoopInfo(data);
            else
                _coopInfo.Parse(data);
        }


        public void SendCommand(CommandBase command)
        {
            if (_serverConnection == null)
                return;
            
            // AuthCommand is logged by type name only, so its ids and key are not written to the
            // log.
            Debug.Log("Send " + (command is AuthCommand ? command.GetType().Name : command.ToJsonString()));
            using (var stream = new MemoryStream(100))
            {
                // Four placeholder bytes, filled with the body length once the body has been
                // written.
                stream.WriteByte(0);
                stream.WriteByte(0);
                stream.WriteByte(0);
                stream.WriteByte(0);

                command.Write(stream);

                var data = stream.ToArray();
                // The length excludes the 4-byte prefix itself.
                var bodyLength = data.Length - 4;
                bodyLength = IPAddress.HostToNetworkOrder(bodyLength);

                // On a little-endian host, a 258-byte body becomes 0x02010000 after
                // HostToNetworkOrder. The shifts then store 00 00 01 02, which is big-endian 258.
                data[0] = (byte)(bodyLength >> 0);
                data[1] = (byte)(bodyLength >> 8);
                data[2] = (byte)(bodyLength >> 16);
                data[3] = (byte)(bodyLength >> 24);
                _serverConnection.Send(data);
            }
        }

        private void ConnectInternal(string deviceId, string action)
        {
            Debug.Log("Connecting client: " + deviceId + " with action " + action);
            var request = new HttpRequestInThread
            {
                Url = _authUrl,
                OnError = (errorMsg) =>
                {
                    Debug.LogError("Can't login");
                },
                OnSuccess = (response) =>
                {
                    // The response is handled on the main thread through DoOnMainThread.
                    DoOnMainThread.Instance.Invoke(() => OnAuthResponse(response));
                    return null;
                }
            };

            request.Start(GetAuthRequest(deviceId, action), HttpRequestInThread.ModeE.SingleShot, false);
        }

        private void OnAuthResponse(string response)
        {
            var json = (Dictionary<string, object>) JsonUtils.Deserialize(response);
            var action = JsonUtils.JsonTryGet<string>("action", json);
            if (action == REGISTER_ACTION)
            {
                // The register request's reply comes back through this same method, so a later
                // "connect_esrv" reply opens the socket.
                ConnectInternal(_deviceId, REGISTER_ACTION);
            }
            else if (action == CONNECT_ESRV)
            {
                var host = JsonUtils.JsonGet<string>("host", json);
                var port = JsonUtils.JsonGetInt("port", json);
                var eid = JsonUtils.JsonGetInt("eid", json);
                var cid = JsonUtils.JsonGet<string>("cid", json);
                var httpService = JsonUtils.JsonGet<string>("http", json);
                var key = JsonUtils.JsonGet<string>("key", json);

                // The handler is attached before AuthCommand is sent. The server's "auth" reply
                // then reaches EsrvCommandHandler, which fires the Connect callback.
                _serverConnection = new ServerConnectionSocket(host, port);
                _serverConnection.OnDataReceived = OnDataReceived;

                SendCommand(new AuthCommand(eid, cid, key, "US", "en"));
            }
        }

        private string GetAuthRequest(string deviceId, string action)
        {
            // The device id serves as both the device id and the unique user key. Country,
            // language, version and platform are fixed.
            var mob = new Dictionary<string, object>
            {
                {"device_id", deviceId},
                {"unique_user_key", deviceId}
            };
            var auth = new Dictionary<string, object>
            {
                {"mob", mob}
            };

            var request = new Dictionary<string, object>
            {
                {"auth", auth},
                {"country", "US"},
                {"lang", "en"},
                {"version", "0"},
                {"platform", "osx"},
                {"action", action},
            };
            return JsonUtils.Serialize(request);
        }

        /// <summary>
        /// Each buffer holds one AMF3 body: the socket's reader has already taken off the frame's
        /// length.
        /// </summary>
        private void OnDataReceived(byte[] data, int leangth)
        {
            using (var stream = new MemoryStream(data, 0, leangth))
            {
                // Copies the first leangth bytes of the buffer into an array of exactly that size
                // for the AMF3 decoder.
                var body = new byte[leangth];

                stream.Read(body, 0, body.Length);
                var message = AmfData.CAmf3Helper.GetObject(body);
                if (message != null)
                {
                    Debug.Log("OnDataReceived: " + message);
                    // The top-level object is cast to CMixArray, and its Dynamic dictionary is
                    // handed to the main thread.
                    var json = (message as AmfData.CMixArray).Dynamic;
                    DoOnMainThread.Instance.Invoke(() => OnDataReceived(json));
                }
            }
        }

        private void OnDataReceived(Dictionary<string, object> data)
        {
            // Events run before command replies. That way, coop info from a userInfo event stores
            // _coopInfo before a "coopSearch" reply in the same message reads it.
            _eventHandler.Handle(data);
            _commandHandler.Handle(data);
        }
    }
}
