/*
 * Reads and writes the loosely typed maps that MiniJSON produces, where each object is a
 * Dictionary<string, object> and each array a List<object>. The static readers fall into two
 * families. The JsonGet forms convert with Convert.ChangeType and, on failure, throw a wrapped
 * exception naming the key. The Always, TryGet and NT forms return a default or null instead.
 * CastToDictonary, JsonGetHashtable and JsonGetDict unwrap an AmfData.CMixArray to its Dynamic
 * map. The nested GetValues class wraps one map for chained reads that return the instance, and
 * can queue lookups into a shared list of actions that run only when that list's owner invokes
 * them.
 */
using MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Linq;
namespace Assets.Scripts.Common {
    public static class JsonUtils
    {
        /// <summary>
        /// Parses text and requires the root to be an object. A failed parse or a non-object root
        /// is reported through Invs.Inv, and if that returns, null is returned.
        /// </summary>
        public static Dictionary<string, object> DeserializeAlwaysDict(string text)
        {
            Dictionary<string, object> dict = Deserialize(text) as Dictionary<string, object>;
            Invs.Inv(dict != null, "DeserializeAlwaysDict not dict", text);
            return dict;
        }
        public static object Deserialize(string text)
        {
            object result = Json.Deserialize(text);
            // When the first parse yields null and the text is wrapped in square brackets, the
            // outer brackets are stripped and the inner text is parsed once more, so "[{...}]" can
            // come back as the single object inside.
            if ((result == null) && (text[0] == '[') && (text[text.Length - 1] == ']'))
            {
                text = text.Substring(1, text.Length - 2);
                result = Json.Deserialize(text);
            }
            return result;
        }
        public static string Serialize(Dictionary<string, object> hash)
        {
            return Json.Serialize(hash);
        }
        /// <summary>
        /// Walks nested maps one key per path element, so GetByPath(h, "a", "b") returns
        /// h["a"]["b"]. A missing key throws KeyNotFoundException, a non-map value throws
        /// InvalidCastException, and an empty path returns hash itself.
        /// </summary>
        public static Dictionary<string, object> GetByPath(Dictionary<string, object> hash, params string[] path)
        {
            foreach (string pathElement in path)
            {
                hash = (Dictionary<string, object>)hash[pathElement];
            }
            return hash;
        }
        /// <summary>
        /// Returns default(T) (0, false or null) when the key is absent, null or of another type.
        /// </summary>
        public static T JsonTryGet<T>(string name, Dictionary<string, object> t)
        {
            return JsonTryGet(name, t, default(T));
        }
        public static T JsonTryGet<T>(string name, Dictionary<string, object> t, T defaultValue)
        {
            if (t.ContainsKey(name))
            {
                object v = t[name];
                if (v == null)
                {
                    return defaultValue;
                }
                // The runtime type must equal T exactly, with no numeric widening or conversion: a
                // value stored as long does not match T = int and gives defaultValue.
                if (v.GetType() != typeof(T))
                {
                    return defaultValue;
                }
                return (T)v;
            }
            return defaultValue;
        }
        #region /Params
        /// <summary>
        /// Writes key/value members without enclosing braces. pairs alternates key and value, so
        /// even indexes are keys and odd indexes are values. leadingComma puts a comma before the
        /// first written member so the output can follow members already in sb. Example: pairs
        /// {"a", 1, "b", null, "c", "x"} with leadingComma false appends "a" : 1,"c" : "x".
        /// </summary>
        public static void ParamsPairsTo(bool leadingComma,StringBuilder sb, object[] pairs)
        {
            bool first = true;
            for(int i=0;i<pairs.Length;i+=2)
            {
                // A null value skips the pair before any comma is written, so first stays true and
                // the next written member still gets no leading comma.
                if (pairs[i + 1] == null)
                    continue;
                if (leadingComma || !first)
                    sb.Append(',');
                first = false;
                sb.Append('\"');
                sb.Append(pairs[i].ToString());

                var obj = pairs[i + 1];
                var type = obj.GetType();
                var value = obj.ToString();

                // A List<object> is treated as another flat key/value pair list and written as a
                // nested object, so the pair "k", {"x", 2} becomes "k": {"x" : 2}.
                if (obj is List<object>)
                {
                    sb.Append("\": {");
                    ParamsPairsTo(false, sb, ((List<object>)obj).ToArray());
                    sb.Append("}");
                }
                else if (type == typeof(float) || type == typeof(int) || type == typeof(long) || type == typeof(double))
                {
                    // Only float, int, long and double are written unquoted. Every other type,
                    // including bool and decimal, is written as its quoted ToString text.
                    sb.Append("\" : ");
                    sb.Append(value);
                }
                else
                {
                    sb.Append("\" : \"");
                    sb.Append(value);
                    sb.Append('\"');
                }
            }
        }
        #endregion /Params
        /// <summary>
        /// Fills array from a map whose keys are 1-based positions and whose values are numeric
        /// strings. Each string is parsed with the invariant culture and turned into an element by
        /// getElement, and a missing or null map gives defaultArray. Example: {"2":"5", "1":"3"}
        /// yields [getElement(3), getElement(5)]. Each element is stored at key minus one in an
        /// array sized to the kept entries, so keys must run exactly from 1 to that count. Entries
        /// that Utils.IsNonEmpty rejects are skipped and shrink the size.
        /// </summary>
        public static void GetEnums<T>(out T[] array,T[] defaultArray,string name,Dictionary<string,object> hashtable, Func<object, T> getElement)
        {
            // JsonGet converts with Convert.ChangeType, so the value must already be a
            // Dictionary<string, object>; any other non-null type makes it throw.
            Dictionary<string, object> hashtableEnums = JsonGet<Dictionary<string,object>>(name, hashtable, null);
            if (hashtableEnums == null)
            {
                array = defaultArray;
                return;
            }
            var ids = new List<int>();
            var values = new List<T>();
            foreach (var key in hashtableEnums.Keys)
            {
                var value = hashtableEnums[key] as string;
                if (Utils.IsNonEmpty(value))
                {
                    var codecEnum = getElement.Invoke(Int32.Parse(value, CultureInfo.InvariantCulture));
                    ids.Add(Int32.Parse(key));
                    values.Add(codecEnum);
                }
            }
            // Pre-filling with default(T) gives the list its full length, so the indexed
            // assignments below can land in any order.
            List<T> ret = new List<T>(values.Count);
            for (var i = 0; i < values.Count; i++)
            {
                ret.Add(default(T));
            }
            for (var i = 0; i < values.Count; i++)
            {
                ret[ids[i] - 1] = values[i];
            }
            array = ret.ToArray();
        }
        /// <summary>
        /// Returns the Dynamic map of a CMixArray when it has one, otherwise the object itself if
        /// it is a map, else null. A CMixArray with a null Dynamic falls through to the map test
        /// and gives null.
        /// </summary>
        public static Dictionary<string, object> CastToDictonary(this object obj)
        {
            AmfData.CMixArray mix = obj as AmfData.CMixArray;
            if ( mix != null && mix.Dynamic != null)
                return mix.Dynamic;
            return obj as Dictionary<string, object>;
        }

        /// <summary>
        /// Strict read of a nested map. A CMixArray must have FixedLength 0 and is unwrapped to
        /// Dynamic, and any other value must be exactly Dictionary&lt;string, object&gt;. Any
        /// exception raised inside, including KeyNotFoundException for a missing key, is rethrown
        /// wrapped with the key name.
        /// </summary>
        public static Dictionary<string,object> JsonGetHashtable(string name, Dictionary<string,object> t)
        {
            try
            {
                Invs.Inv(t != null, "t != null", name);
                object v = t[name];
                Invs.Inv(v != null, "v != null", name);
                AmfData.CMixArray mixArray = v as AmfData.CMixArray;
                if (mixArray != null)
                {
                    Invs.Inv(mixArray.FixedLength == 0, "mixArray.FixedLength == 0 Need Dictionary<string,object> in", name);
                    return mixArray.Dynamic;
                }
                Invs.Inv(v.GetType() == typeof(Dictionary<string, object>), "Has ", v.GetType().Name, " Need Dictionary<string,object> in", name);
                return (Dictionary<string, object>)v;
            }
            catch (Exception e)
            {
                throw new Exception("Get(Dictionary<string,object>)." + name + " Msg:" + e.Message, e);
            }
        }
        /// <summary>
        /// Returns null when t lacks the key or the value is not a Dictionary&lt;string,
        /// object&gt;; a CMixArray is not unwrapped here.
        /// </summary>
        public static Dictionary<string, object> JsonGetHashtableNT(string name, Dictionary<string, object> t)
        {   // NT = nullable
            object v = null;
            if (t.TryGetValue(name, out v))
            {
                return v as Dictionary<string, object>;
            }
            return null;
        }
        /// <summary>
        /// A CMixArray gives its Dynamic map and a real map is returned as is. A missing, null or
        /// other value makes both conversions fail quietly and gives a new empty map.
        /// </summary>
        public static Dictionary<string, object> JsonGetDict(string name, Dictionary<string, object> t)
        {
            AmfData.CMixArray mixArray = JsonGetAlways<AmfData.CMixArray>(name, t, null);
            if (mixArray != null)
                return mixArray.Dynamic;
            return JsonGetAlways<Dictionary<string, object>>(name, t, new Dictionary<string, object>());
        }
        /// <summary>
        /// Same unwrapping for a value already in hand. Null or any non-map value gives a new empty
        /// map that is not stored anywhere, so writes to it do not reach any parent.
        /// </summary>
        public static Dictionary<string, object>JsonGetDict(this object value)
        {
            AmfData.CMixArray mixArray = value as AmfData.CMixArray;
            if (mixArray != null) {
                return mixArray.Dynamic;
            }
            var dict = value as Dictionary<String, Object>;
            return dict ?? new Dictionary<string, object>();
        }

        /// <summary>
        /// Strict conversion: the key must exist and the value must convert with
        /// Convert.ChangeType. Long 3 or the string "3" becomes int 3, and a double is rounded to
        /// the nearest integer with ties to even, so 2.5 gives 2. A null value gives null for a
        /// reference T and throws for a value type.
        /// </summary>
        public static T JsonGet<T>(string name, Dictionary<string, object> dictionary)
        {
            try
            {
                return (T)Convert.ChangeType(dictionary[name], typeof(T));
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("ZZ "+name+" "+dictionary[name]);
                throw new Exception("Get(Dictionary<string,object>)." + name + " Msg:" + e.Message, e);
            }
        }
        /// <summary>
        /// A null name, a missing key or a null value gives defaultValue. A present value that
        /// fails to convert still throws, wrapped a second time with the target type's name.
        /// </summary>
        public static T JsonGet<T>(string name, Dictionary<string, object> dictionary, T defaultValue)
        {
            if (name == null)
            {
                return defaultValue;
            }
            try
            {
                if (!dictionary.ContainsKey(name) || dictionary[name] == null)
                {
                    return defaultValue;
                }
                return JsonGet<T>(name, dictionary);
            }
            catch (Exception e)
            {
                throw new Exception("Get(Dictionary<string,object>)." + name + " " + typeof(T).Name + " Msg:" + e.Message, e);
            }
        }
        /// <summary>
        /// Unlike JsonGet, every failure gives defaultValue, including a failed conversion: the
        /// string "abc" read as int returns defaultValue instead of throwing. A null dictionary or
        /// null name also lands in the catch and returns defaultValue.
        /// </summary>
        public static T JsonGetAlways<T>(string name, Dictionary<string, object> dictionary, T defaultValue)
        {
            try
            {
                if (!dictionary.ContainsKey(name) || dictionary[name] == null)
                {
                    return defaultValue;
                }
                return (T)Convert.ChangeType(dictionary[name], typeof(T));
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
        public static float JsonGetFloat(string name, Dictionary<string, object> dictionary)
        {
            return JsonGet<float>(name, dictionary);
        }
        /// <summary>
        /// Strings go through Utils.StringToInt and everything else through Convert.ChangeType, so
        /// double 2.5 becomes 2 and null throws.
        /// </summary>
        public static int CastToInt(Object obj)
        {
            if (obj is string)
                return Utils.StringToInt((string)obj);
            return (int)System.Convert.ChangeType(obj, typeof(int));
        }
        public static double JsonGetDouble(string name, Dictionary<string, object> dictionary)
        {
            return JsonGet<double>(name, dictionary);
        }
        public static double JsonGetDouble(string name, Dictionary<string, object> dictionary, double defaultValue)
        {
            return JsonGet<double>(name, dictionary, defaultValue);
        }
        public static int JsonGetInt(string name, Dictionary<string, object> dictionary, int defaultValue)
        {
            return JsonGet<int>(name, dictionary, defaultValue);
        }
        /// <summary>
        /// The Always forms return the default for a bad value. The plain forms throw when a value
        /// is present but cannot be converted.
        /// </summary>
        public static int JsonGetIntAlways(string name, Dictionary<string, object> dictionary, int defaultValue = 0)
        {
            return JsonGetAlways<int>(name, dictionary, defaultValue);
        }
        public static bool JsonGetBoolAlways(string name, Dictionary<string, object> dictionary, bool defaultValue)
        {
            return JsonGetAlways<bool>(name, dictionary, defaultValue);
        }
        public static bool JsonGetBool(string name, Dictionary<string, object> dictionary)
        {
            return JsonGet<bool>(name, dictionary);
        }
        /// <summary>
        /// Convert.ChangeType must turn the value into a DateTime, so a date string works but an
        /// int or long throws; GetValues.Get(out DateTime) is the form that takes numbers.
        /// </summary>
        public static DateTime JsonGetDate(string name, Dictionary<string, object> dictionary, DateTime defaultValue)
        {
            return JsonGet<DateTime>(name, dictionary, defaultValue);
        }
        public static bool JsonGetBool(string name, Dictionary<string, object> dictionary, bool defaultValue)
        {
            return JsonGet<bool>(name, dictionary, defaultValue);
        }
        public static int JsonGetInt(string name, Dictionary<string, object> dictionary)
        {
            return JsonGet<int>(name, dictionary);
        }
        public static float JsonGetFloat(string name, Dictionary<string, object> dictionary, float defaultValue)
        {
            return JsonGet<float>(name, dictionary, defaultValue);
        }
        /// <summary>
        /// Reports a missing key through Invs.Inv, then returns the value's ToString, so long 5
        /// gives "5".
        /// </summary>
        public static string JsonGetString(string name, Dictionary<string, object> dictionary)
        {
            Invs.Inv(dictionary.ContainsKey(name),"t.ContainsKey(name)",name);
            return dictionary[name].ToString();
        }
        /// <summary>
        /// A missing key or null value gives defaultValue; any other value is returned as its
        /// ToString text.
        /// </summary>
        public static string JsonGetString(string name, Dictionary<string, object> dictionary, string defaultValue)
        {
            if (!dictionary.ContainsKey(name))
            {
                return defaultValue;
            }
            return dictionary[name] != null ? dictionary[name].ToString() : defaultValue;
        }
        public static void JsonGet<T>(out T value, string name, Dictionary<string, object> dictionary)
        {
            value = JsonGet<T>(name, dictionary);
        }
        /// <summary>
        /// Plain casts with no conversion: a value of another type throws InvalidCastException, and
        /// null passes through as null.
        /// </summary>
        public static Dictionary<string,object> AsObj(Object obj)      { return (Dictionary<string, object>)obj; }
        public static IList<object>             AsArr(Object obj)      { return (IList<object>)obj; }
        /// <summary>
        /// Creates an empty map and, when obj is non-null, stores it under field in obj, replacing
        /// any existing entry. Callers build nested output by filling the returned map in place.
        /// </summary>
        public static Dictionary<string, object> Make(object obj,string field)
        { 
            Dictionary<string,object> make = new Dictionary<string,object>();
            if (obj != null)
                AsObj(obj)[field] = make;
            return make;
        }
        /// <summary>
        /// Passing null for obj returns a detached root map; the field name is then unused.
        /// </summary>
        public static Dictionary<string, object> Make()
        {
            return Make(null,string.Empty);
        }
        /// <summary>
        /// Array counterpart of Make: a new empty List&lt;object&gt;, attached under field when obj
        /// is non-null.
        /// </summary>
        public static IList<object> MakeArr(object obj,string field)
        {
            IList<object> make = new List<object>();
            if (obj != null)
                 AsObj(obj)[field] = make;
            return make;
        }
        public static IList<object> MakeArr()
        {
            return MakeArr(null, string.Empty);
        }
        /// <summary>
        /// A missing field leaves value null, which casts to null for a reference T and throws
        /// NullReferenceException for a value type. A present value of the wrong type throws
        /// InvalidCastException.
        /// </summary>
        public static T Get<T>(Object   obj, string field) 
        {
            object value; 
            ((Dictionary<string, object>)obj).TryGetValue(field, out value);
            return (T)value;
        }
        /// <summary>
        /// Stores the value's ToString text rather than the value itself, so reading the field back
        /// with Get&lt;int&gt; throws InvalidCastException.
        /// </summary>
        public static void Set(Object obj, string field, object value)
        {
            var valueString = value.ToString();
            ((Dictionary<string, object>)obj)[field] = valueString;
        }
        /// <summary>
        /// The index must be within the list, and the element is cast without conversion.
        /// </summary>
        public static T Get<T>(Object   obj, int index)
        {
            return (T)((IList<object>)obj)[index];
        }
        /// <summary>
        /// Converts with Convert.ChangeType, so a double or a numeric string becomes a float and
        /// null throws.
        /// </summary>
        internal static float CastToFloat(this Object obj)
        {
            return (float)System.Convert.ChangeType(obj, typeof(float));
        }
        /// <summary>
        /// Any failure gives defaultValue: a missing key, a non-string value or an unknown name.
        /// Enum.Parse here is case-sensitive and also accepts numeric text, so "3" gives the value
        /// 3 even when no member has it.
        /// </summary>
        public static T ParseEnum<T>(this Dictionary<string, object> data, string key, T defaultValue)
        {
            try
            {
                return (T)Enum.Parse(typeof(T), (string)data[key]);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
        public static T ParseEnum<T>(string data, T defaultValue)
        {
            try
            {
                return (T)Enum.Parse(typeof(T), (data));
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
        /// <summary>
        /// Keys become their ToString text and values are stored as they are. A null input gives an
        /// empty map, and two keys with the same text make Add throw ArgumentException.
        /// </summary>
        public static Dictionary<string, object> ToDictionary<KEY, T>(Dictionary<KEY, T> data)
        {
            Dictionary<string, object> _data = new Dictionary<string, object>();
            if (data == null) {
                return _data;
            }
            foreach (KeyValuePair<KEY, T> pair in data)
            {
                _data.Add(pair.Key.ToString(), pair.Value);
            }
            return _data;
        }
        /// <summary>
        /// The string overload is picked at compile time for string receivers and returns the same
        /// reference, including null. The object overload calls ToString.
        /// </summary>
        public static string CastToString(this String value)
        {
            return value;
        }
        public static string CastToString(this System.Object value)
        {
            return value.ToString();
        }
        /// <summary>
        /// A missing key gives an empty list. A map value yields its values in the map's
        /// enumeration order, keys ignored, each cast to T. Any other value is read as
        /// List&lt;object&gt;, with null giving an empty list, then checked with Invs.Inv that
        /// every item is a T and cast item by item.
        /// </summary>
        internal static List<T> GetList<T>(this Dictionary<string, object> hash, string name) where T : class
        {
            if (!hash.ContainsKey(name))
            {
                return new List<T>();
            }
            List<T> result = new List<T>();
            if (hash.ContainsKey(name) && hash[name] is Dictionary<string, object>)
            {
                foreach (var i in (hash[name] as Dictionary<string, object>).Values)
                {
                    result.Add((T)i);
                }
                return result;
            }
            List<object> data = JsonGet<List<object>>(name, hash, new List<object>());
			Invs.Inv(data.TrueForAll(x => x is T), "t.TrueForAll(x => x is T) " + typeof(T).Name + " in " + name);
            foreach (object dict in data)
            {
                result.Add((T)dict);
            }
            return result;
        }
        #region Extension forms
        // The same readers with the map first, for data.JsonGetInt("id") and the like.
        internal static List<object> GetList(this Dictionary<string, object> hash, string name)
        {
            return GetList<object>(hash, name);
        }
        public static Dictionary<string, object> JsonGetDict(this Dictionary<string, object> dictionary, string name)
        {
            return JsonGetDict(name, dictionary);
        }
        public static T JsonGet<T>(this Dictionary<string, object> dictionary, string name)
        {
            return JsonGet<T>(name, dictionary);
        }
        public static T JsonGet<T>(this Dictionary<string, object> dictionary, string name, T defaultValue)
        {
            return JsonGet(name, dictionary, defaultValue);
        }
        public static int JsonGetInt(this Dictionary<string, object> dictionary, string name)
        {
            return JsonGetInt(name, dictionary);
        }
        public static int JsonGetInt(this Dictionary<string, object> dictionary, string name, int defaultValue)
        {
            return JsonGetInt(name, dictionary, defaultValue);
        }
        public static int JsonGetIntAlways(this Dictionary<string, object> dictionary, string name, int defaultValue = 0)
        {
            return JsonGetIntAlways(name, dictionary, defaultValue);
        }
        public static bool JsonGetBool(this Dictionary<string, object> dictionary, string name)
        {
            return JsonGetBool(name, dictionary);
        }
        /// <summary>
        /// Here defaultValue is optional and defaults to false, while the static form requires it.
        /// </summary>
        public static bool JsonGetBoolAlways(this Dictionary<string, object> dictionary, string name, bool defaultValue = false)
        {
            return JsonGetBoolAlways(name, dictionary, defaultValue);
        }
        public static string JsonGetString(this Dictionary<string, object> dictionary, string name)
        {
            return JsonGetString(name, dictionary);
        }
        public static string JsonGetString(this Dictionary<string, object> dictionary, string name, string defaultValue)
        {
            return JsonGetString(name, dictionary, defaultValue);
        }
        #endregion
        /// <summary>
        /// Wraps one map for chained reads: each Get stores its result through an out or list
        /// parameter and returns this, as in new GetValues(h).Get(out id, "id").Get(out title,
        /// "title"). The lazy methods read their key now but add an action to the shared list, so
        /// lookups that depend on other data run later when the list's owner invokes them.
        /// </summary>
        public class GetValues {
            private Dictionary< string,object>  _hash;
            private List<Action>                _lazyList;
            public GetValues(List<Action> lazyList, Dictionary<string, object> hash) {
                this._hash      = hash;
                this._lazyList  = lazyList;
            }
            /// <summary>
            /// Passes a null lazy list; the lazy methods add to that list, so they fail on
            /// instances made this way.
            /// </summary>
            public GetValues(Dictionary<string, object> data) : this(null, data) {
            }
            /// <summary>
            /// Accepts a string parsed with the invariant culture, an int, or a long cast down to
            /// int. Any other type, such as double, throws with errorMsg and the value in the
            /// message.
            /// </summary>
            private int GetAsIntImpl(object c,string errorMsg)
            {
                if (c is String)
                    return Int32.Parse((string)c, CultureInfo.InvariantCulture);
                if (c is int)
                    return (int)c;
                if (c is long)
                    return (int)(long)c;
                throw new Exception(Utils.F("GetAsIntImpl failed {0} {1})", errorMsg,c));
            }
            /// <summary>
            /// Settable, so one instance can be pointed at another map and reused.
            /// </summary>
            public Dictionary<string, object> Hash
            {
                set { _hash = value; }
                get { return this._hash; }
            }
            /// <summary>
            /// A missing or null value gives ifNull; a present value that does not convert throws,
            /// as in JsonGet.
            /// </summary>
            public GetValues Get(out int value, string name, int ifNull)
            {
                value = JsonGetInt(name, _hash, ifNull);
                return this;
            }
            /// <summary>
            /// Non-string values give ifNull rather than their text, because this goes through
            /// Get(out string, name, default).
            /// </summary>
            public string GetString(string name, string ifNull = null)
            {
                string value = String.Empty;
                Get(out value, name, ifNull);
                return value;
            }
            public GetValues Get(out float value, string name, float def)
            {
                value = JsonGetFloat(name, _hash, def);
                return this;
            }
            /// <summary>
            /// Accepts a real bool or exactly the strings "true" and "false". Anything else, such
            /// as "True", 1 or null, gives defaultValue.
            /// </summary>
            public GetValues Get(out bool value, string name, bool defaultValue)
            {
                if (_hash.ContainsKey(name))
                {
                    var objVal = _hash[name];
                    if (objVal != null)
                    {
                        var type = objVal.GetType();
                        if (type == typeof(bool))
                        {
                            value = (bool)objVal;
                            return this;
                        }
                        else if (objVal is string)
                        {
                            if ((string)objVal == "true")
                            {
                                value = true;
                                return this;
                            }
                            if ((string)objVal == "false")
                            {
                                value = false;
                                return this;
                            }
                        }
                    }
                }
                value = defaultValue;
                return this;
            }
            // The forms without a default give the type's default for a missing or null value.
            public GetValues Get(out int value, string name)
            {
                return Get(out value, name, 0);
            }
            public GetValues Get(out float value, string name)
            {
                return Get(out value, name, 0f);
            }
            public GetValues Get(out bool value, string name)
            {
                return Get(out value, name, false);
            }
            public GetValues Get(out string value, string name)
            {
                return Get(out value, name, null);
            }
            /// <summary>
            /// A missing or null value gives a new empty map; a CMixArray or other non-map value
            /// throws from JsonGet.
            /// </summary>
            public GetValues Get(out Dictionary<string, object> value, string name)
            {
                value = JsonGet<Dictionary<string, object>>(name, _hash, new Dictionary<string, object>());
                return this;
            }

            /// <summary>
            /// Same rules as GetList: a map's values in enumeration order, or a list's items, each
            /// cast to T.
            /// </summary>
            public GetValues Get<T>(out List<T> value, string name) where T : class
            {
                value = GetList<T>(_hash, name);
                return this;
            }

            /// <summary>
            /// A plain string is taken as the result. From a map value, its "title" entry is taken
            /// when that is a string. Every other shape leaves defaultValue.
            /// </summary>
            public GetValues GetIdTitleText(out string value, string name, string defaultValue)
            {
                value = defaultValue;
                if  (_hash.ContainsKey(name))
                {
                    var objVal = _hash[name];
                    {
                        var asString = objVal as String;
                        if (asString != null)
                        {
                            value = asString;
                        }
                        else
                        {
                            var asDict = objVal as Dictionary<string, object>;
                            if (asDict != null)
                            {
                                object titleIdTextObj = null;
                                if (asDict.TryGetValue("title", out titleIdTextObj))
                                {
                                    var mbTitleTxt = titleIdTextObj as string;
                                    if (mbTitleTxt != null)
                                        value = mbTitleTxt;
                                }
                            }
                        }
                    }
                }
                return this;
            }
            /// <summary>
            /// Only string values count: a number, map or null value yields defaultValue, unlike
            /// JsonGetString, which returns a number's text.
            /// </summary>
            public GetValues Get(out string value, string name, string defaultValue)
            {
                if (_hash.ContainsKey(name))
                {
                    var objVal = _hash[name];
                    {
                        var asString = objVal as String;
                        value = asString != null ? asString : defaultValue;
                    }
                }
                else
                    value = defaultValue;
                return this;
            }
            /// <summary>
            /// The value is read now, captured, and handed to the action when it runs later. A
            /// value equal to ifNull queues nothing, whether it is missing, null or really stored
            /// as that number, so ifNull must be a number real data never holds. Failures in the
            /// action are logged with the key and rethrown.
            /// </summary>
            public GetValues GetLazyInt(string name,int ifNull, Action<int> action)
            {
                int  value      = JsonGetInt(name, _hash, ifNull);
                if (value != ifNull)
                {
                    _lazyList.Add(() =>
                    {
                        try
                        {
                            action.Invoke(value);
                        }
                        catch {
                            Utils.LogForce("GetLazyInt failed", name);
                            throw;
                        }
                    });
                }
                return this;
            }
            public GetValues GetLazyIntFrom<T>(string name, int ifNull, Dictionary<int, T> dict, Action<T> action) {
                return GetLazyIntFrom(name, ifNull, dict, action, null);
            }
            /// <summary>
            /// Reads the int now but defers dict[value] until the queued action runs, so dict may
            /// still be filled between this call and that run. A missing entry then throws with T,
            /// the key, the value and debugInfo. A failure while reading now is wrapped with
            /// debugInfo alone.
            /// </summary>
            public GetValues GetLazyIntFrom<T>(string name, int ifNull, Dictionary<int, T> dict, Action<T> action, Object debugInfo)
            {
                try
                {
                    int value = JsonGetInt(name, _hash, ifNull);

                    if (value != ifNull)
                    {
                        _lazyList.Add(() =>
                        {
                            try
                            {
                                action.Invoke(dict[value]);
                            }
                            catch(Exception e) {
                                string debugMsg = e.Message + ". " + ((debugInfo != null) ? debugInfo.ToString() : "");
                                throw new Exception("GetLazyIntFrom failed. Type=" + typeof(T).Name + " name=" + name +" value=" + value + " " + debugMsg, e);
                            }
                        });
                    }
                }
                catch (Exception e)
                {
                    throw new Exception("GetLazyIntFrom failed. "+((debugInfo != null) ? debugInfo : ""), e);
                }
                return this;
            }
            /// <summary>
            /// Same as the overload above, but also returns the read number through intValue at
            /// once, including when it equals ifNull and nothing is queued.
            /// </summary>
            public GetValues GetLazyIntFrom<T>(string name, int ifNull, Dictionary<int, T> dict, Action<T> action, Object debugInfo, out int intValue)
            {
                try
                { 
                    int  value       = intValue = JsonGetInt(name, _hash, ifNull);
                    if (value != ifNull)
                    {
                        _lazyList.Add(() =>
                        {
                            try
                            {
                                action.Invoke(dict[value]);
                            }
                            catch (Exception e)
                            {
                                string debugMsg = ". " + ((debugInfo != null) ? debugInfo.ToString() : "");
                                throw new Exception("GetLazyIntFrom failed. Type=" + typeof(T).Name + " name=" + name + " value=" + value + debugMsg, e);
                            }
                        });
                    }
                }
                catch (Exception e)
                {
                    throw new Exception("GetLazyIntFrom failed. " + ((debugInfo != null) ? debugInfo : ""), e);
                }
                return this;
            }
            /// <summary>
            /// For required references: the value must differ from ifNull, which is checked through
            /// Invs.Inv. The action is queued whatever that check finds, so if the check returns,
            /// dict[ifNull] is looked up later.
            /// </summary>
            public GetValues GetAlwaysLazyIntFrom<T>(string name, int ifNull, Dictionary<int, T> dict, Action<T> action)
            {
                int value         = JsonGetInt(name, _hash, ifNull);
                bool valueNotNull = (value != ifNull);
                Invs.Inv(valueNotNull, "value != ifNull", name);
 
                _lazyList.Add(() =>
                {
                    try
                    {
                        action.Invoke(dict[value]);
                    }
                    catch(Exception e) {
                        Utils.LogForce("GetLazyIntFrom failed. Type=", typeof(T).Name, "name=", name," value=",value);
                        throw new Exception("GetLazyIntFrom failed. Type=" + typeof(T).Name + " name=" + name +" value=" + value,e);
                    }
                });
                return this;
            }
            /// <summary>
            /// Runs the predicate-filtering Get into a fresh list, so elements come out ordered by
            /// numeric key, with rejected entries closed up.
            /// </summary>
            public T[] GetArray<T,T1>( string name, Predicate<Dictionary<string,object>> predicate, Func<T1, T> getElement)
            {
                List<T> array = new List<T>();
                Get(array, name, predicate, getElement);
                return array.ToArray();
            }
            /// <summary>
            /// Only a List&lt;object&gt; value is read. Each item is passed as a map, and an item
            /// that is not a Dictionary&lt;string, object&gt; reaches getElement as null. A missing
            /// key or other value type gives an empty array.
            /// </summary>
            public T[] GetArray<T>(string name, Func<Dictionary<string,object>,T> getElement)
            {
                List<T> array = new List<T>();
                if (_hash.ContainsKey(name) && _hash[name] is List<Object>) {
                    foreach (var i in _hash[name] as List<Object>)
                        array.Add(getElement.Invoke(i as Dictionary<string, object>));
                }
                return array.ToArray();
            }
            /// <summary>
            /// The key must exist, since _hash[name] throws KeyNotFoundException otherwise, and a
            /// null value gives an empty array. Each entry is converted to T1 with JsonGet and
            /// mapped by getElement. Null results are dropped and the rest are sorted by integer
            /// key, so {"3": a, "1": b} yields [f(b), f(a)] and gaps close up.
            /// </summary>
            public GetValues Get<T,T1>(out T[] array, string name, Func<T1, T> getElement) 
            {
                if (_hash[name] == null)
                {
                    array = new T[0];
                    return this;
                }
                Dictionary<string, object> hashtable = JsonGet<Dictionary<string,object>>(name, _hash);
                List<MyPair<T>> pairs = new List<MyPair<T>>();
                
                foreach(string id in hashtable.Keys)
                {
                    T value = getElement.Invoke(JsonGet<T1>(id, hashtable));
                    if (value != null)
                    {
                        pairs.Add(new MyPair<T>() { Key = int.Parse(id),Value = value });
                    }
                }
                List<T> ret = new List<T>(pairs.Count);
                pairs.Sort(MyPair<T>.CompareTo);
                for (var i = 0; i < pairs.Count; i++)
                {
                    ret.Add(pairs[i].Value);
                }
                array = ret.ToArray();
                return this;
            }
            /// <summary>
            /// Pairs a parsed key with its element so List.Sort can order by key through the static
            /// CompareTo comparison.
            /// </summary>
            private class MyPair<T> {
                public int  Key;
                public T    Value;
                public static int CompareTo(MyPair<T> x, MyPair<T> y) {
                    return x.Key.CompareTo(y.Key);
                }
            }
            /// <summary>
            /// A missing or null value leaves list as it is.
            /// </summary>
            public GetValues Get(List<int> list,string name)
            {
                Dictionary<string, object> dict = JsonGet<Dictionary<string, object>>(name, _hash, null);
                if (dict != null)
                {
                    List<int> values = new List<int>();
                    foreach (var c in dict.Values) {
                        // Values are converted in enumeration order and keys are ignored. They are
                        // staged in values so a conversion failure leaves list unchanged. The list
                        // is appended to, not cleared.
                        values.Add(GetAsIntImpl(c, "Get(list<int>"));
                    }
                    list.AddRange(values.ToArray());
                }
                return this;
            }
            /// <summary>
            /// Keys and values both go through GetAsIntImpl, so string keys such as "7" parse. A
            /// staging map keeps dict unchanged if any entry fails to convert. Entries are added to
            /// dict rather than replacing it, so a key already present there makes Add throw
            /// partway through.
            /// </summary>
            public GetValues Get(Dictionary<int,int> dict, string name)
            {
                Dictionary<string, object> hashtable = JsonGet<Dictionary<string, object>>(name, _hash, null);
                if (hashtable != null)
                {
                    Dictionary<int, int> dictorary = new Dictionary<int, int>();
                    foreach (var c in hashtable) {
                        int number = GetAsIntImpl(c.Key, "Get(Dictionary<int,int>.key)");
                        int id = GetAsIntImpl(c.Value, "Get(Dictionary<int,int>.key)");
                        dictorary.Add(number, id);
                    }
                    foreach (var id in dictorary)
                    {
                        dict.Add(id.Key, id.Value);
                    }
                }
                return this;
            }
            /// <summary>
            /// Positional form like GetEnums: keys are 1-based slots, values go through
            /// JsonGet&lt;T1&gt; and getElement, and null results are dropped. Keys must run
            /// exactly from 1 to the number of kept elements; {"2": y, "1": x} gives [f(x), f(y)]
            /// whatever the enumeration order.
            /// </summary>
            public GetValues Get<T,T1>(out T[] array, T[] defaultArray, string name, Func<T1, T> getElement)
            {
                Dictionary<string, object> hashtableEnums = JsonGet<Dictionary<string, object>>(name, _hash, null);
                if (hashtableEnums == null)
                {
                    array = defaultArray;
                    return this;
                }
                var ids     = new List<int>();
                var values  = new List<T>();
                foreach (var key in hashtableEnums.Keys)
                {
                    var element = getElement.Invoke(JsonGet<T1>(key, hashtableEnums));
                    if (element != null)
                    {
                        ids.Add(Int32.Parse(key));
                        values.Add(element);
                    }
                }
                List<T> ret = new List<T>(values.Count);
                for (var i = 0; i < values.Count; i++)
                {
                    ret.Add(default(T));
                }
                for (var i = 0; i < values.Count; i++)
                {
                    ret[ids[i] - 1] = values[i];
                }
                array = ret.ToArray();
                return this;
            }

            // this version pass predicate
            public GetValues Get<T,T1>(List<T> list, string name, Predicate<Dictionary<string,object>> predicate, Func<T1, T> getElement)
            {
                // A missing or null value leaves list unchanged; a present value must be a real
                // map for JsonGet to accept it.
                Dictionary<string, object> hashtable = JsonGet<Dictionary<string, object>>(name, _hash, null);

                if (hashtable == null)
                {
                    return this;
                }

                List<int>           ids       = new List<int>();
                List<T>             values    = new List<T>();
                // skiped counts the entries the predicate has rejected so far, and each later key
                // is lowered by it to stay contiguous. Keys "1", "2", "3" with "2" rejected give
                // slots 1 and 2 for entries 1 and 3. This relies on the map enumerating in
                // ascending key order. Only map-valued entries are tested; others pass straight
                // through.
                int                 skiped    = 0;
      
                foreach (var pair in hashtable)
                {
                    var key = pair.Key;
                    if (predicate != null) {
                        Dictionary<string, object> dict = pair.Value as Dictionary<string, object>;
                        if (dict != null && ! predicate.Invoke(dict)){
                            skiped++;
                            continue;
                        }
                    }
                    
                    var element = getElement.Invoke(JsonGet<T1>(key, hashtable));
                    if (element != null)
                    {
                        ids.Add(System.Int32.Parse(key) - skiped);
                        values.Add(element);
                    }
                }

                List<T> ret = new List<T>(values.Count);
                
                for (var i = 0; i < values.Count; i++)
                    ret.Add(default(T));
                
                for (var i = 0; i < values.Count; i++)
                    ret[ids[i] - 1] = values[i];

                // The ordered elements are appended after any items list already holds.
                list.AddRange(ret);
                return this;
            }
            /// <summary>
            /// When the key exists, its value is read as a map and each of that map's values must
            /// itself be a map. Each is mapped by getElement, and non-null results are appended in
            /// enumeration order.
            /// </summary>
            public GetValues Get<T>(List<T> list, string name, Func<Dictionary<string, object>, T> getElement) where T : class
            { 
                if (!_hash.ContainsKey(name))
                {
                    return this;
                }

                Dictionary<string, object> hashtable = JsonGet<Dictionary<string, object>>(name, _hash);

                foreach (var pair in hashtable.Keys)
                {
                    var element = getElement.Invoke(JsonGet<Dictionary<string, object>>(pair, hashtable));
                    if (element != null)
                        list.Add(element);
                }
                return this;
            }
            /// <summary>
            /// The key must hold a map; action receives each key with its raw, unconverted value in
            /// enumeration order.
            /// </summary>
            public GetValues Foreach(string name, Action<string, object> action) {
                Dictionary<string, object> hashtable = JsonGet<Dictionary<string, object>>(name, _hash);
                foreach (var pair in hashtable.Keys)
                {
                    action.Invoke(pair, hashtable[pair]);
                }
                return this;
            }
            /// <summary>
            /// Values are cast straight to V with no conversion, so a long cannot be read as int
            /// here; ForeachLazy converts instead.
            /// </summary>
            public GetValues Foreach<V>(string name, Action<string, V> action)
            {
                Dictionary<string, object> hashtable = JsonGet<Dictionary<string, object>>(name, _hash);
                foreach (var pair in hashtable.Keys)
                {
                    action.Invoke(pair, (V)hashtable[pair]);
                }
                return this;
            }
            /// <summary>
            /// Queues one action that walks the map later and converts each value with
            /// Convert.ChangeType, for example long to int. A missing or null value queues nothing.
            /// A failed conversion stops the walk and throws with the key and the value's type.
            /// </summary>
            public GetValues ForeachLazy<V>(string name, Action<string, V> action)
            {
                Dictionary<string, object> hashtable = JsonGet<Dictionary<string, object>>(name, _hash, null);
                if (hashtable != null)
                {
                    _lazyList.Add(() =>
                    {
                        foreach (var key in hashtable.Keys) {
                            try
                            {
                                action.Invoke(key, (V)Convert.ChangeType(hashtable[key], typeof(V)));
                            }
                            catch (Exception e) {
                                throw new Exception(string.Format("ForeachLazy failed. Name={0} key={1}[{2}] d[key]={3}[{4}]", name, key, key.GetType().Name, hashtable[key], hashtable[key].GetType().Name), e);
                            }
                        }
                    });
                }
                return this;
            }
            /// <summary>
            /// Gives DateTime.MinValue when the key is absent. An int or long is passed to
            /// Utils.CreateFromUnixTime, and any other type, null included, is reported through
            /// Invs.Inv. Exceptions are rethrown with the key name.
            /// </summary>
            public GetValues Get(out DateTime value, string name)
            {
                try
                {
                    value = DateTime.MinValue;

                    object valueObj = null;
                    if (_hash.TryGetValue(name, out valueObj))
                    {
                        if (valueObj is int)
                            value = Utils.CreateFromUnixTime((int)valueObj);
                        else if (valueObj is long)
                            value = Utils.CreateFromUnixTime((long)valueObj);
                        else
                            Invs.Inv(false, "GetValue.Get DateTime unknown value", valueObj);  
                    }
                    return this;
                }
                catch (Exception e)
                {
                    throw new Exception("GetValue.Get DateTime failed " + name, e);
                }
            }
        }
    }
}
