using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;

namespace ServerSide.UserInfoComponents
{
    /// <summary>
    /// The user's timed events, read from the server data under the events key. An event counts as
    /// a chest event when a storage chest points at it, and as the citadel-like event when the
    /// citadel attacks settings point at it.
    /// </summary>
    public class UserEvents
    {
        public const string EVENT_EVENTS_UPDATED = "Events.EventsUpdated";
        private const string EVENTS_KEY = "events";

        public readonly List<EventsInfo> Items = new List<EventsInfo>();

        public EventsInfo ActiveChestEvent
        {
            get
            {
                var storage = ServerData.Storage.GetStorage();
                return Items.FirstOrDefault(item => item.IsActive && storage.Chests.Values.Any(chest =>
                    chest.BehaviourIsEvent() && chest.BehaviourAsEvent().EventId.Id == item.Id));
            }
        }

        public bool HasActiveChestEvents => ActiveChestEvent != null;

        /// <summary>
        /// The storage record of the active chest event, or null when none is active.
        /// </summary>
        public Events ActiveChestStorageEvent
        {
            get
            {
                var activeEvent = ActiveChestEvent;
                return activeEvent == null ? null : ServerData.Storage.GetStorage().Events.GetValueAlways(activeEvent.Id);
            }
        }

        public EventsInfo ActiveCitadelLikeEvent
        {
            get
            {
                var settings = ServerData.Storage.GetStorage().CitadelAttacksSettings;
                if (settings == null)
                    return null;
                return Items.FirstOrDefault(item => item.IsActive && item.Id == settings.EventId.Id);
            }
        }

        public bool HasActiveCitadelLikeEvent => ActiveCitadelLikeEvent != null;

        /// <summary>
        /// The events block replaces the whole list; data without it leaves the list as it is.
        /// </summary>
        public void UpdateData(Dictionary<string, object> data)
        {
            if (!data.ContainsKey(EVENTS_KEY))
                return;

            var events = JsonUtils.JsonGetDict(EVENTS_KEY, data);
            Items.Clear();
            foreach (var pair in events)
            {
                var eventData = JsonUtils.CastToDictonary(pair.Value);
                Items.Add(new EventsInfo(
                    Utils.ConvertToInt(pair.Key),
                    BaseComponentInfo.ParseInt(eventData, "startTime"),
                    BaseComponentInfo.ParseInt(eventData, "finishTime"),
                    BaseComponentInfo.ParseInt(eventData, "bonusOpenChest"),
                    BaseComponentInfo.ParseDictionary(eventData, "payments", new Dictionary<string, object>()),
                    BaseComponentInfo.ParseDictionary(eventData, "bets", new Dictionary<string, object>())));
            }

            CommandsStreams.Main.OnNext(EVENT_EVENTS_UPDATED);
        }
    }
}
