/*
 * Decides whether a record's optional minVersion and maxVersion strings admit the fixed
 * ContentVersion of 10000. Each "major.minor" string becomes major times 10000 plus minor, so a
 * missing minimum counts as 0 and a missing maximum as unbounded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Assets.Scripts.Common;
using UnityEngine;

namespace Assets.Scripts.ServerData
{
    public class StorageBase
    {
        protected const string _minVersionText = "minVersion";
        protected const string _maxVersionText = "maxVersion";
        protected const string _idText = "id";

        internal const float ContentVersion = 10000;

        public Func<string, string> GetTemplateFileUrl;

        internal static bool IsValidVersionFilter(Dictionary<string, object> hash)
        {
            float minVersion = GetVersion(_minVersionText, hash, 0);
            float maxVersion = GetVersion(_maxVersionText, hash, float.MaxValue);
            // Both bounds zero, as with no minimum and a maximum of "0.0", means no filter
            // applies.
            if(minVersion == 0 && maxVersion == 0) return true;
            
            bool res = ContentVersion >= minVersion && ContentVersion <= maxVersion;
            return res;
        }
        protected bool IsValidVersion(Dictionary<string, object> hash)
        {
            return IsValidVersionFilter(hash);
        }

        static float GetVersion(string text)
        {
            int pointIndex = text.IndexOf('.');
            string left = text.Substring(0, pointIndex);
            string right = text.Substring(pointIndex + 1);

            // Needs a dot in text; "1.5" gives 1 * 10000 + 5 = 10005.
            return float.Parse(left) * ContentVersion + float.Parse(right, CultureInfo.InvariantCulture);
        }
        static float GetVersion(string key, Dictionary<string, object> hash, float def)
        {
            // An absent key or a non-string value falls back to def.
            if (!hash.ContainsKey(key)) return def;
            string text = hash[key] as string;
            if (text == null) return def;
            return GetVersion(text);
        }
    }
}
