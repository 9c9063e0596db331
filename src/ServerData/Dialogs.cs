/*
 * Describes a dialog: a title, a code, skip rules, bonuses and an ordered list of phrase ids.
 * Phrase ids are stored as integers and resolved lazily. Enumerating Phrases yields, for each id
 * in order, the first entry in Storage.DialogPhrases with that Id, or null if none matches.
 * Bonuses are built eagerly from the bonus array as Bonus objects that share the same Storage.
 */
using System;
using UnityEngine;

namespace ServerData
{
    public class Dialogs : ContentEntity
    {
        public Storage Storage;

        public readonly Int32 Id;
        public readonly String Title;
        public readonly String Code;
        /// <summary>
        /// The constructor replaces this initial empty list with the result of InitObjectsPhrases.
        /// </summary>
        private System.Collections.Generic.List<Int32> _Phrases = new System.Collections.Generic.List<Int32>();
        public System.Collections.Generic.IEnumerable<DialogPhrases> Phrases { 
            get { 
                // Because this is an iterator, FirstOrDefaultValue runs once per id during
                // enumeration and runs again every time Phrases is enumerated.
                foreach (var item in _Phrases) 
                    yield return Assets.Scripts.Common.Utils.FirstOrDefaultValue(Storage.DialogPhrases, x => x.Id == item); } }
        public readonly Boolean CanSkip;
        /// <summary>
        /// Kept as a raw integer, and nothing in this class ties it to the phrase list or to
        /// CanSkip.
        /// </summary>
        public readonly Int32 AllowSkipAfterPhrase;
        public System.Collections.Generic.List<Bonus> Bonus;

        public Dialogs(
            Storage storage, System.Collections.Generic.Dictionary<System.String, System.Object> data)
        {
            Storage = storage;
            var getValue = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);

            getValue.Get(out Id, "id");
            Title = getValue.GetString("title").Replace("\\n", "\n");
            Code = getValue.GetString("code").Replace("\\n", "\n");
            _Phrases = InitObjectsPhrases(storage, Assets.Scripts.Common.JsonUtils.GetList<System.Object>(data, "phrases"));
            getValue.Get(out CanSkip, "canSkip");
            getValue.Get(out AllowSkipAfterPhrase, "allowSkipAfterPhrase");
            Bonus = InitArrayBonus(storage, Assets.Scripts.Common.JsonUtils.GetList<System.Object>(data, "bonus"));
        }

        

        private System.Collections.Generic.List<Int32> InitObjectsPhrases(Storage storage, System.Collections.Generic.List<object> data)
        {
            var result = new System.Collections.Generic.List<Int32>();
            // Each element goes through CastToInt, so the phrases array holds bare ids. For
            // example, [12, 15] gives 12 then 15, and duplicates stay.
            foreach (var item in data) result.Add(Assets.Scripts.Common.JsonUtils.CastToInt(item));
            return result;
        }
        private System.Collections.Generic.List<Bonus> InitArrayBonus(Storage storage, System.Collections.Generic.List<object> data)
        {
            var result = new System.Collections.Generic.List<Bonus>();
            // As with the other array readers, an element that is not a JSON object reaches the
            // Bonus constructor as null.
            foreach (var item in data) result.Add(new Bonus(storage, item as System.Collections.Generic.Dictionary<string, object>));
            return result;
        }
        
    }
}
