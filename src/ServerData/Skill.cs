/*
 * Holds one skill definition read from a JSON dictionary. Text fields have their escaped \n
 * sequences turned into real line breaks, and numeric fields use 0 as the reader default. Two
 * phrase codes are kept as strings and matched against Storage.Phrases only when their properties
 * are read.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;

namespace ServerData
{
    public class Skill : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;    // Id навыка
        public readonly string Title; // Название навыка
        public readonly string Code; // Код навыка
        public readonly string Icon; // Название иконки
        private readonly string _TitlePhraseId;   // Код фразы с названием навыка
        private readonly string _BenefitPhrase;   // Код фразы с описанием навыка
        public readonly int Decimals; // Количество знаков после запятой
        public readonly string Postfix;     // Постфикс значения навыка, например "м/c" или "сек"
        public readonly int Order; // Порядок следования навыка

        public Skill(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;

            var get = new JsonUtils.GetValues(null, data);
            get.Get(out Id, "id", 0);
            // The search string "\\n" is a backslash followed by n. So a title stored in the data
            // as Line1\nLine2 comes out on two lines.
            Title = get.GetString("title", string.Empty).Replace("\\n", "\n");
            Code = get.GetString("code", string.Empty).Replace("\\n", "\n");
            Icon = get.GetString("icon", string.Empty).Replace("\\n", "\n");
            // Phrase codes are kept exactly as read, with no newline replacement, because they are
            // only compared against the Code of entries in Phrases below.
            get.Get(out _TitlePhraseId, "titlePhraseId", String.Empty);
            get.Get(out _BenefitPhrase, "benefitPhrase", String.Empty);
            get.Get(out Decimals, "decimals", 0);
            Postfix = get.GetString("postfix", string.Empty).Replace("\\n", "\n");
            get.Get(out Order, "order", 0);
        }

        public Phrases TitlePhraseId {
            get {
                // This scans the whole table on every read. It returns the first phrase whose Code
                // equals the stored code, which is the first one enumerated if several match, and
                // null when none does.
                foreach (var entry in Storage.Phrases)
                {
                    if (entry.Value.Code == _TitlePhraseId)
                    {
                        return entry.Value;
                    }
                }

                return null;
            }
        }

        public Phrases BenefitPhrase
        {
            get
            {
                // This is the same scan as TitlePhraseId, keyed on the benefit phrase code.
                foreach (var entry in Storage.Phrases)
                {
                    if (entry.Value.Code == _BenefitPhrase)
                    {
                        return entry.Value;
                    }
                }

                return null;
            }
        }
    }
}
