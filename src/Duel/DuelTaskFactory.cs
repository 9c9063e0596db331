/*
 * Maps the task type in the settings to its concrete task class. Only the survive-some-time task
 * receives the player.
 */
using System;
using Network.Client;
using ServerData;

namespace Duel
{
    public class DuelTaskFactory
    {
        public IDuelTask CreateTask(Player player, DuelTasks duelTask)
        {
            switch (duelTask.Type)
            {
                case DuelTasks.TypeE.GrenadeKill:
                    return new GrenadeKillDuelTask(duelTask);
                case DuelTasks.TypeE.Headshot:
                    return new HeadshotDuelTask(duelTask);
                case DuelTasks.TypeE.SurviveSomeTime:
                    return new SurviveSomeTimeDuelTask(player, duelTask);
                case DuelTasks.TypeE.KillDestructable:
                    return new KillDestructableDuelTask(duelTask);
                case DuelTasks.TypeE.KillFromMainWeapon:
                    return new KillFromMainWeaponDuelTask(duelTask);
                
                // Any type without a case here, including newly added ones, throws when a task is
                // created.
                default: throw new ArgumentOutOfRangeException();
            }
        }
    }
}
