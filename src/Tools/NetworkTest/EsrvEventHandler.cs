/*
 * Dispatches server events carried in a message's "ev" list to EsrvClient by their "ec" code.
 * "fight_start" hands the event data to the stored fight-start callback. "userInfo" passes any
 * "coop" table to the client's coop info, which must happen before EsrvCommandHandler handles a
 * coop-search reply in the same message. Events with other codes are skipped.
 */
using Assets.Scripts.Common;
using ServerSide.Commands;
using System;
using System.Collections.Generic;
using UnityEngine;
using AmfData;

namespace Tools.NetworkTest
{
    public class EsrvEventHandler
    {
        EsrvClient _client;
        Dictionary<string, Action<Dictionary<string, object>>> _eventHandlers = new Dictionary<string, Action<Dictionary<string, object>>>();

        public EsrvEventHandler(EsrvClient client)
        {
            _client = client;

            _eventHandlers = new Dictionary<string, Action<Dictionary<string, object>>>()
            {
                { "fight_start",    OnFightStart },
                { "userInfo",       OnUserInfo }
            };
        }

        public void Handle(Dictionary<string, object> data)
        {
            if (!data.ContainsKey("ev"))
                return;
            // A message without "ev" is ignored. Otherwise, the Fixed part of the CMixArray lists
            // the events, each of which is itself a CMixArray.
            object[] objectsList = ((CMixArray)data["ev"]).Fixed;
            foreach (var eventObject in objectsList)
            {
                Debug.Log(eventObject);
                var eventData = ((CMixArray)eventObject).Dynamic;
                // The event code is read from "ec", and unregistered codes are skipped.
                var evCode = JsonUtils.JsonGetString("ec", eventData, null);
                if (_eventHandlers.ContainsKey(evCode))
                    _eventHandlers[evCode](eventData);
            }
        }

        private void OnAuth(Dictionary<string, object> data)
        {
            _client.SendCommand(new FightCreateCommand());
        }

        private void OnFightStart(Dictionary<string, object> data)
        {
            _client.FightStart(data);
        }

        private void OnUserInfo(Dictionary<string, object> data)
        {
            // A userInfo event without a "coop" entry leaves the client's coop info unchanged.
            if (data.ContainsKey("coop"))
            {
                var coopInfo = JsonUtils.JsonGetHashtable("coop", data);
                _client.OnCoopInfo(coopInfo);               
            }
        }
    }
}
