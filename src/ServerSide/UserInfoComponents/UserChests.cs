/*
 * Keeps a reactive list of the user's chests in step with server data. When an update contains the
 * "chests" block, each entry is found by id or created, then updated. The video and default chests
 * are then re-picked and a chests-updated event is sent. Dispose disposes every chest in the list.
 */
using Assets.Scripts.Common;
using ServerData;
using System;
using System.Collections.Generic;
using System.Linq;
using Yarx;
using Subjects = Yarx.Subjects;

namespace ServerSide.UserInfoComponents
{
    public class UserChests : IDisposable
    {
        public const string EVENT_CHESTS_UPDATED = "UserChests.OnChestsUpdated";
        private const string CHESTS_KEY = "chests";

        public UserChests()
        {
            Chests = new Subjects.ReactiveList<ChestInfo>();
        }

        public ChestInfo VideoChest { get; private set; }
        public ChestInfo DefaultChest { get; private set; }
        public Subjects.ReactiveList<ChestInfo> Chests { get; private set; }

        public void UpdateData(Dictionary<string, object> data)
        {
            if (data.ContainsKey(CHESTS_KEY))
            {
                var chests = JsonUtils.JsonGetDict(CHESTS_KEY, data);
                foreach (var chest in chests)
                {
                    // Chests not named in this update stay in the list unchanged.
                    var id = Utils.ConvertToInt(chest.Key);
                    var storageChest = Chests.Find(chestInfo => chestInfo.Id == id);
                    if (storageChest == null)
                    {
                        storageChest = new ChestInfo(id);
                        Chests.Add(storageChest);
                    }
                    var chestData = JsonUtils.CastToDictonary(chest.Value);
                    storageChest.Update(chestData);
                }

                // Each picks the first chest with the matching open event, or null if none
                // matches.
                VideoChest = GetChestByOpenEvent(ServerData.Chests.OpenByEventE.video);
                DefaultChest = GetChestByOpenEvent(ServerData.Chests.OpenByEventE.None);

                // Sent only when the "chests" key was present.
                CommandsStreams.Main.OnNext(EVENT_CHESTS_UPDATED);
            }
        }

        private ChestInfo GetChestByOpenEvent(ServerData.Chests.OpenByEventE openEvent)
        {
            return Chests.FirstOrDefault(chest => chest.Chest.OpenByEvent == openEvent);
        }

        public void Dispose()
        {
            foreach (var chest in Chests)
            {
                chest.Dispose();
            }
        }
    }
}
