/*
 * Plays the battle-server side of a test client over UNET. Once fight matching data arrives it
 * connects, answers the server's handshake messages one by one, and after the start-game message
 * hands control to a UNetClientBehaviour that sends random input. Update must be called every
 * tick: it drives the NetworkClient's non-public update through reflection and then ticks the
 * behaviour.
 */
using Network;
using ServerSide.Responces;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using ServerSide.Time;
using MsgType = UnityEngine.Networking.MsgType;

#pragma warning disable 0618

namespace Tools.NetworkTest
{
    public class UNetClient
    {
        public float CHANGE_ACTION_TIME = 1f;

        private NetworkClient _networkClient;
        private FightMatchingInfo _matchingInfo;
        private UNetClientBehaviour _behaviour;

        public void Stop()
        {
            if (_networkClient == null || !_networkClient.isConnected)
                return;

            _networkClient.Shutdown();
            _networkClient = null;
        }

        public void Update()
        {
            if (_networkClient != null)
                CallUpdateMethod(_networkClient);

            if (_behaviour != null)
                _behaviour.Update();
        }

        public void OnFightStart(Dictionary<string, object> data)
        {
            _matchingInfo = FightMatchingInfo.Create(data);

            Debug.Log("FightStart " + _matchingInfo.Host + " " + _matchingInfo.Port);

            _networkClient = new NetworkClient();
            _networkClient.Configure(Server.GetConfig(), 1);

            // Every type from 1000 to 3000 (2001 types) first gets the no-op handler, and the four
            // handlers below are registered after this loop for the types the handshake answers.
            for(short i = 1000; i <= 3000; i++)
            {
                _networkClient.RegisterHandler(i, OnDefaultHandler);
            }

            _networkClient.RegisterHandler(MsgType.Connect, OnClientConnect);
            _networkClient.RegisterHandler(1071, OnAssetBundlesData);
            _networkClient.RegisterHandler(1002, OnAcceptData);
            _networkClient.RegisterHandler(1004, OnStartGameData);

            _networkClient.Connect(_matchingInfo.Host, _matchingInfo.Port);
        }

        private void CallUpdateMethod(NetworkClient client)
        {
            // Looks up the non-public instance Update on the client's runtime type and invokes it;
            // if no such method exists, method is null and Invoke throws.
            MethodInfo method = client.GetType().GetMethod("Update", BindingFlags.NonPublic | BindingFlags.Instance);
            method.Invoke(client, new object[0]);
        }

        private void OnClientConnect(NetworkMessage message)
        {
            // The connection is marked ready after Ready is sent, and the first game message is
            // deferred to a coroutine on the main-thread helper.
            message.conn.SetMaxDelay(0.01f);
            message.conn.Send(MsgType.Ready, new UnityEngine.Networking.NetworkSystem.ReadyMessage());
            message.conn.isReady = true;

            Debug.Log("OnClientConnect " + message.conn);

            DoOnMainThread.Instance.StartCoroutine(Connect());
        }

        public void Send<T>(short msgType, T data) where T : BaseData, new()
        {
            Debug.Log("send " + msgType);
            _networkClient.Send(msgType, new CustomMessage<T>(data));
        }

        /// <summary>
        /// Waits one frame, then sends type 1001 with the fight id and auth key from the matching
        /// data, so OnFightStart must have run first.
        /// </summary>
        private IEnumerator Connect()
        {
            yield return null;

            Send(1001, ConnectData.Create(_matchingInfo.FightId, _matchingInfo.AuthKey));
        }

        private void OnAssetBundlesData(NetworkMessage message)
        {
            Send(1072, AssetBundlesLoadedData.Create("loaded"));
        }

        private void OnAcceptData(NetworkMessage message)
        {
            Send(1003, ReadyData.Create());
        }

        private void OnStartGameData(NetworkMessage message)
        {
            Debug.Log("Start game " + _matchingInfo.AuthKey);
            _behaviour = new UNetClientBehaviour(CHANGE_ACTION_TIME, this);
        }

        private void OnDefaultHandler(NetworkMessage message)
        {

        }
    }
}
