/*
 * Routes command replies from the esrv server to EsrvClient by the reply's "sq" id. "auth" fires
 * the client's connect callback, "coopSearch" passes on the stored coop info, and "coopConfirm"
 * makes the client send a coop start command. EsrvClient calls Handle for every decoded message,
 * after EsrvEventHandler.
 */
using Assets.Scripts.Common;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tools.NetworkTest
{
    public class EsrvCommandHandler
    {
        EsrvClient _client;
        Dictionary<string, Action<Dictionary<string, object>>> _commandsHandlers = new Dictionary<string, Action<Dictionary<string, object>>>();

        public EsrvCommandHandler(EsrvClient client)
        {
            _client = client;

            _commandsHandlers = new Dictionary<string, Action<Dictionary<string, object>>>()
            {
                { "auth",           OnAuth },
                { "coopSearch",     OnCoopSearch },
                { "coopConfirm",    OnCoopConfirm }
            };
        }

        public void Handle(Dictionary<string, object> data)
        {
            // "sq" may carry a suffix after ';', and only the part before it is matched. For
            // example, "638;5715" becomes "638". Ids with no handler are ignored.
            string messageId = JsonUtils.JsonGetString("sq", data);
            int i = 0;
            if ((i = messageId.IndexOf(';')) >= 0) //"638;5715"
                messageId = messageId.Remove(i);
            if (_commandsHandlers.ContainsKey(messageId))
                _commandsHandlers[messageId](data);
        }

        private void OnAuth(Dictionary<string, object> data)
        {
            _client.OnConnect();
        }

        private void OnCoopSearch(Dictionary<string, object> data)
        {
            _client.OnCoopSearch();
            Debug.Log("OnCoopSearch");
        }

        private void OnCoopConfirm(Dictionary<string, object> data)
        {
            _client.OnCoopConfirm();
            Debug.Log("OnCoopSearch");
        }
    }
}
