/*
 * Maps one game event to a sound name read from JSON, with the event parsed into EventE.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;

namespace ServerData
{
    public class SoundProfileEntry : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;  // Id из SoundProfileEntry (позиция в профиле) 
        public readonly EventE Event;
        public readonly string SoundName; // Идентификатор звука

        public SoundProfileEntry(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;

            var get = new JsonUtils.GetValues(null, data);
            get.Get(out Id, "id", 0);
            // None is passed to ParseEnum as the fallback for this field.
            Event = JsonUtils.ParseEnum(data, "event", EventE.None);
            SoundName = get.GetString("soundName", string.Empty).Replace("\\n", "\n");
        }

        public enum EventE : int
        {
            Victory = 1,
            KillEnemy = 2,
            Reloading = 3,
            /// <summary>
            /// None sits at int.MaxValue, apart from the numbered events, so the fallback never
            /// equals a real event.
            /// </summary>
            None = int.MaxValue
        }
    }
}
