/*
 * Holds one multioffer settings record: level, NPC reference, text, lifetime, cooldown, discount
 * and start index, each defaulting to 0 or an empty string when missing. The NPC id is resolved
 * against Storage.DialogNpcs on each read of Npc.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;

namespace ServerData
{
    public class MultioffersSettings : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;
        public readonly int Level;
        private readonly int _Npc;
        public readonly string Text;
        public readonly int Lifetime;
        public readonly int Cooldown;
        public readonly int Discount;
        public readonly int StartIndex;

        public MultioffersSettings(Storage storage, Dictionary<string, object> data)
        {
            this.Storage = storage;

            var getValues = new JsonUtils.GetValues(null, data);

            getValues.Get(out Id,              "id",               0);
            getValues.Get(out Level,           "level",            0);
            getValues.Get(out _Npc,            "npc",              0);
            // Literal backslash-n pairs in the text become real line breaks.
            Text = getValues.GetString("text", string.Empty).Replace("\\n", "\n");
            getValues.Get(out Lifetime,        "lifetime",         0);
            getValues.Get(out Cooldown,        "cooldown",         0);
            getValues.Get(out Discount,        "discount",         0);
            getValues.Get(out StartIndex,      "startIndex",       0);
        }

        public DialogNpcs Npc
        {
            get { return this.GetFrom(this.Storage.DialogNpcs, _Npc, "Npc"); }
        }
    }
}
