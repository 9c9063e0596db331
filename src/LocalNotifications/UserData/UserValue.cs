/*
 * Exposes one typed entry of a string dictionary. Reading parses the stored string, and writing
 * sends a SetValueCommand with the value converted to a string.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.ServerSide.Commands;

namespace LocalNotifications.UserData
{
    public class UserValue<T>
    {
        private readonly string _key;
        private readonly Func<string, T> _parse;
        private readonly Func<T, string> _toString;
        private readonly Dictionary<string, string> _dictionary;

        public UserValue(Dictionary<string, string> keyValues, string key, Func<string, T> parse,
                         Func<T, string> toString = null)
        {
            _dictionary = keyValues;
            _toString = toString;
            _parse = parse;
            _key = key;
        }

        public T Value
        {
            get { return GetValue(_key); }

            // When no converter is given, the setter falls back to ToString. It writes nothing
            // into the dictionary itself.
            set { SetValueCommand.Exec(_key, _toString != null ? _toString(value) : value.ToString(), string.Empty); }
        }

        private T GetValue(string key)
        {
            T result = default(T);

            // A missing key yields default(T), such as 0 for an int or null for a class, without
            // calling the parser.
            if (_dictionary.ContainsKey(key))
            {
                string json = _dictionary[key];
                return _parse(json);
            }
            return result;
        }
    }
}
