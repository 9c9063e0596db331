/*
 * Keeps the user's mines in a points container under the "mines" key and exposes them as
 * MinesList. It also applies local collect and build predictions between server updates. Each
 * prediction is announced through EVENT_MINES_UPDATED, which makes every MinedCountUpdater
 * recompute. Dispose disposes every mine.
 */
using Common;
using ServerData;
using System;
using System.Linq;
using Tools;
using Network;
using UnityEngine;
using ServerSide.UserInfoComponents;
using System.Timers;

namespace ServerSide.UserInfoComponents
{
    public class MinesServerInformations : UserPointsContainer<MineInfo>, IDisposable
    {
        /// <summary>
        /// Command-stream name that MinedCountUpdater subscribes to for recomputing mined counts.
        /// </summary>
        public const string EVENT_MINES_UPDATED = "MinesServerInformations.Updated";
        private const string MINES_KEY = "mines";

        public Yarx.Subjects.ReactiveList<MineInfo> MinesList
        {
            get { return Points; }
        }

        public MinesServerInformations()
            : base(MINES_KEY)
        {
        }

        /// <summary>
        /// Принудительно обновить данные на клиенте 
        /// используется при сражении
        /// </summary>
        public void ForceCollectMined(int mineId, int takenCount)
        {
            MineInfo mine = Points.FirstOrDefault(m => m.Id == mineId);
            if (mine != null)
            {
                mine.ForceCollectMined(takenCount);
            }
            // Raised even when no mine has the given id.
            CommandsStreams.Main.OnNext(EVENT_MINES_UPDATED);
        }

        public void ForceBuildMine(int pointId)
        {
            // Unknown point ids are ignored and raise no event.
            if (UserPointByGlobePointId.ContainsKey(pointId))
            {
                UserPointByGlobePointId[pointId].ForceStartBuild();
                CommandsStreams.Main.OnNext(EVENT_MINES_UPDATED);
            }
        }

        public void Dispose()
        {
            if (Points != null)
            {
                foreach (var m in Points)
                {
                    m.Dispose();
                }
            }
        }
    }
}
