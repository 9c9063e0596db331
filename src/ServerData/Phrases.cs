/*
 * Holds one phrase entry read from server JSON: a numeric id, a code that other records such as
 * PremiumSettings.SkillsSkill use to find it, and its title text.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using UnityEngine;

namespace ServerData
{
    public class Phrases : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;
        public readonly string Code;
        public readonly string Title;

        public Phrases(Storage storage, Dictionary<string, object> data)
        {
            this.Storage = storage;

            var get = new JsonUtils.GetValues(null, data);
            get.Get(out Id, "id", 0);
            Code = get.GetString("code", string.Empty).Replace("\\n", "\n");
            Title = get.GetString("title", string.Empty).Replace("\\n", "\n");
        }

        public string Text
        {
            // Returns Title with any escaped backslash-n sequences turned into line breaks.
            get { return Title.Replace("\\n", "\n"); }
        }
    }
}
