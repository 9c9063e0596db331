/*
 * Reads one dialog line: its text plus the ids of the speaking NPC and the target NPC. Npc and
 * TargetNpc each look up their id in Storage.DialogNpcs through GetFrom on every read, and both
 * may resolve to the same DialogNpcs entry.
 */
using System;
using UnityEngine;

namespace ServerData
{
    public class DialogPhrases : ContentEntity
    {
        public Storage Storage;

        public readonly Int32 Id;
        private readonly Int32 _Npc;
        public DialogNpcs Npc { get { return GetFrom(Storage.DialogNpcs, _Npc, "Npc"); } }
        private readonly Int32 _TargetNpc;
        public DialogNpcs TargetNpc { get { return GetFrom(Storage.DialogNpcs, _TargetNpc, "TargetNpc"); } }
        public readonly String Content;

        public DialogPhrases(
            Storage storage, System.Collections.Generic.Dictionary<System.String, System.Object> data)
        {
            Storage = storage;
            var getValue = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);

            getValue.Get(out Id, "id");
            getValue.Get(out _Npc, "npc");
            getValue.Get(out _TargetNpc, "targetNpc");
            // Escaped backslash-n pairs in the content become real line breaks, so multi-line
            // phrases can be stored as single-line JSON strings.
            Content = getValue.GetString("content").Replace("\\n", "\n");
        }

        

    }
}
