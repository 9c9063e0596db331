/*
 * Describes a duel task by id, title, task type and one integer parameter, all read from a JSON
 * dictionary. TypeE.None is set to int.MaxValue and is the default passed to ParseEnum, which
 * keeps it apart from the five real kinds numbered 0 to 4.
 */
using System;
using System.Collections.Generic;


// ReSharper disable once CheckNamespace
namespace ServerData
{
    public class DuelTasks: ContentEntity
    {
        public Storage Storage; public readonly int Id; public readonly string Title; public readonly TypeE Type; public readonly int Value1;
        public DuelTasks(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;
            var getValues = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);
            getValues.Get(out Id, "id", 0);
            Title = getValues.GetString("title", String.Empty).Replace("\\n", "\n");
            Type = Assets.Scripts.Common.JsonUtils.ParseEnum(data, "type", TypeE.None);
            getValues.Get(out Value1, "value1", 0);
        }
        public enum TypeE { GrenadeKill, Headshot, SurviveSomeTime, KillDestructable, KillFromMainWeapon, None = 2147483647 }
    }
}
