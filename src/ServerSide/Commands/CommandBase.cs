/*
 * Base for the client-to-server commands. Each subclass supplies an event name and marks its
 * payload properties with AmfProperty, and the base writes those properties by reflection, either
 * as an AMF3 mixed array onto a stream or as a JSON string. The "rc" key carries the event name
 * and "sq" carries the sequence prefix joined to UniqId, so both travel with every payload.
 * UniqId, IsWaitResponse and the two callbacks are settable state without the attribute, so none
 * of them is serialized.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using AmfData;
using MiniJSON;
using UnityEngine;

namespace ServerSide.Commands
{
    public abstract class CommandBase
    {
        public const string SQ_SEPARATOR = ";";

        protected CommandBase(string sq)
        {
            // Calls the abstract CommandEvent during construction; the subclasses shown return a
            // constant, so the value is valid before their own constructors run.
            Rc = CommandEvent;
            Sq = sq;
        }

        private string _sq;

        [AmfProperty("sq")]
        public string Sq
        {
            get
            {
                // The value is built on every read; for example, prefix "auth" with UniqId 7 gives
                // "auth;7". A UniqId set after construction therefore still appears, and before it
                // is set the suffix is 0.
                return _sq + SQ_SEPARATOR + UniqId;
            }
            private set { _sq = value; }
        }

        [AmfProperty("rc")]
        public string Rc { get; private set; }

        public abstract string CommandEvent { get; }

        public long UniqId { get; set; }

        /// <summary>
        /// Defaults to true; subclasses may override it.
        /// </summary>
        public virtual bool CanSkipOnDoubleSending => true;

        public bool IsWaitResponse { get; set; }

        public Action<Dictionary<string, object>> OnSuccess { get; set; }

        public Action<string> OnError { get; set; }

        public virtual void Write(Stream stream)
        {
            var data = new AmfData.CMixArray();

            var type = GetType();
            var properties = type.GetProperties();
            foreach (var property in properties)
            {
                // Only properties that carry AmfProperty contribute, and these include the
                // inherited Sq and Rc.
                Write(data, property);
            }

            CAmf3Helper.Write(stream, data);
        }

        private void Write(AmfData.CMixArray data, PropertyInfo info)
        {
            var customs = info.GetCustomAttributes(typeof(AmfProperty), true);
            if (customs.Length > 0)
            {
                var value = info.GetValue(this, null);
                var att = customs[0] as AmfProperty;

                if (att != null)
                {
                    // Keys come from the attribute name, so two properties with the same name
                    // overwrite each other, and the one written last wins.
                    data[att.Name] = ToAmf(value);
                }
            }
        }

        private static object ToAmf(object arg)
        {
            // Non-dictionaries, including null and arrays, pass through unchanged. Dictionaries
            // become a CMixArray with stringified keys, and nested dictionary values are converted
            // the same way.
            var dict = arg as IDictionary;
            if (dict == null)
            {
                return arg;
            }

            var result = new CMixArray();
            foreach (DictionaryEntry entry in dict)
            {
                result[entry.Key.ToString()] = ToAmf(entry.Value);
            }

            return result;
        }

        public virtual string ToJsonString()
        {
            var data = new Dictionary<string, object>();
            // Uses the same attribute-based selection as Write, so the JSON and AMF forms carry
            // the same keys.
            GetType().GetProperties().ToList().ForEach(item => AddJsonItems(data, item));

            return Json.Serialize(data, true);
        }

        private void AddJsonItems(IDictionary<string, object> data, PropertyInfo info)
        {
            var customs = info.GetCustomAttributes(typeof(AmfProperty), true);
            if (customs.Length > 0)
            {
                var value = info.GetValue(this, new object[0]);
                var att = customs[0] as AmfProperty;

                if (att != null)
                {
                    data[att.Name] = ConvertArgToJson(value);
                }
            }
        }

        /// <summary>
        /// Dictionaries convert recursively into string-keyed dictionaries. Arrays and other lists
        /// become List&lt;object&gt; with their elements copied as they are, without further
        /// conversion. Anything else, including null, is returned unchanged.
        /// </summary>
        private object ConvertArgToJson(object arg)
        {
            if (arg is IDictionary)
            {
                var result = new Dictionary<string, object>();
                foreach (DictionaryEntry entry in arg as IDictionary)
                {
                    result[entry.Key.ToString()] = ConvertArgToJson(entry.Value);
                }

                return result;
            }

            if (arg is Array)
            {
                return ((Array)arg).Cast<object>().ToList();
            }

            var list = arg as IList;
            return list?.Cast<object>().ToList() ?? arg;
        }
    }
}
