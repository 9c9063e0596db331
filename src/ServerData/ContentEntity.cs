/*
 * Provides a base type for server data entities. It offers id-based lookup into storage
 * dictionaries and a sub-hash accessor that falls back to an empty dictionary.
 */
using Assets.Scripts.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ServerData
{
    public class ContentEntity
    {
        public readonly int Id;
        public ContentEntity()
        {
            
        }

        public T GetFrom<T>(Dictionary<int, T> dict,int key,string info = null) where T:ContentEntity
        {
            
            // An id of zero or below means no reference and returns null without logging. A
            // positive id missing from dict logs an error naming the caller's type and returns
            // null.
            if (key <= 0)
            {
                return null;
            }
            T entity;
            if (!dict.TryGetValue(key, out entity))
            {
                Type itemClass = GetType();
                Debug.LogError(Utils.F("Can't GetFrom {0} with id {1} from {2}[{3}]", info, key, itemClass.Name, Id));
                return null;
            }

            return entity;
        }

        public static Dictionary<string, object> GetHash(Dictionary<string, object> data, string name)
        {
            return JsonUtils.JsonGetAlways(name, data, new Dictionary<string, object>(0));
        }
    }

    public static class ContentEntityUtils
    {
        /// <summary>
        /// Works on a null receiver because extension methods are static calls.
        /// </summary>
        public static bool IsNull(this ContentEntity contentEntity)
        {
            return contentEntity == null;
        }
    }
}
