// Stand-in for MiniJSON's Json: reads JSON into Dictionary<string, object>, List<object>, string, long, double, bool and null, and writes them back; Newtonsoft.Json reads the text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
    public static class Json
    {
        /// <summary>
        /// Returns null for null or malformed input. Integers come back as long, other numbers as double.
        /// </summary>
        public static object Deserialize(string json)
        {
            if (json == null)
                return null;
            try
            {
                // JsonTextReader also reads single-quoted strings, unquoted property names and NaN
                // or Infinity, which MiniJSON's own parser does not read as such, so some text
                // parses here that MiniJSON would not.
                var reader = new JsonTextReader(new StringReader(json))
                {
                    DateParseHandling = DateParseHandling.None,
                    FloatParseHandling = FloatParseHandling.Double
                };
                return ToPlain(JToken.ReadFrom(reader));
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// humanReadable puts each member and item on its own line, indented by tabs.
        /// </summary>
        public static string Serialize(object obj, bool humanReadable = false)
        {
            return Serializer.Serialize(obj, humanReadable);
        }

        // Newtonsoft.Json reads the text; the tokens become MiniJSON's plain values.
        private static object ToPlain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (JProperty property in ((JObject)token).Properties())
                        dict[property.Name] = ToPlain(property.Value);
                    return dict;
                case JTokenType.Array:
                    var list = new List<object>();
                    foreach (JToken item in (JArray)token)
                        list.Add(ToPlain(item));
                    return list;
                // An integer too big for long arrives from Newtonsoft.Json as a BigInteger and
                // becomes a double here; MiniJSON's own parser gives 0 for it.
                case JTokenType.Integer:
                    object value = ((JValue)token).Value;
                    return value is long ? value : Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case JTokenType.Float:
                    return Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture);
                default:
                    return ((JValue)token).Value;
            }
        }

        private sealed class Serializer
        {
            private readonly StringBuilder _builder = new StringBuilder();
            private readonly bool _humanReadable;
            private int _indent;

            private Serializer(bool humanReadable)
            {
                _humanReadable = humanReadable;
            }

            public static string Serialize(object obj, bool humanReadable)
            {
                var instance = new Serializer(humanReadable);
                instance.SerializeValue(obj);
                return instance._builder.ToString();
            }

            private void NewLine()
            {
                if (!_humanReadable)
                    return;
                _builder.Append('\n');
                _builder.Append('\t', _indent);
            }

            private void SerializeValue(object value)
            {
                IList asList;
                IDictionary asDict;
                string asStr;
                if (value == null)
                    _builder.Append("null");
                else if ((asStr = value as string) != null)
                    SerializeString(asStr);
                else if (value is bool)
                    _builder.Append((bool)value ? "true" : "false");
                else if ((asList = value as IList) != null)
                    SerializeArray(asList);
                else if ((asDict = value as IDictionary) != null)
                    SerializeObject(asDict);
                else if (value is char)
                    SerializeString(new string((char)value, 1));
                else
                    SerializeOther(value);
            }

            private void SerializeObject(IDictionary obj)
            {
                bool first = true;
                _builder.Append('{');
                _indent++;
                foreach (object key in obj.Keys)
                {
                    if (!first)
                        _builder.Append(',');
                    NewLine();
                    SerializeString(key.ToString());
                    _builder.Append(_humanReadable ? ": " : ":");
                    SerializeValue(obj[key]);
                    first = false;
                }
                _indent--;
                if (!first)
                    NewLine();
                _builder.Append('}');
            }

            private void SerializeArray(IList array)
            {
                _builder.Append('[');
                _indent++;
                bool first = true;
                foreach (object obj in array)
                {
                    if (!first)
                        _builder.Append(',');
                    NewLine();
                    SerializeValue(obj);
                    first = false;
                }
                _indent--;
                if (!first)
                    NewLine();
                _builder.Append(']');
            }

            private void SerializeString(string str)
            {
                _builder.Append('\"');
                foreach (char c in str)
                {
                    switch (c)
                    {
                        case '"':
                            _builder.Append("\\\"");
                            break;
                        case '\\':
                            _builder.Append("\\\\");
                            break;
                        case '\b':
                            _builder.Append("\\b");
                            break;
                        case '\f':
                            _builder.Append("\\f");
                            break;
                        case '\n':
                            _builder.Append("\\n");
                            break;
                        case '\r':
                            _builder.Append("\\r");
                            break;
                        case '\t':
                            _builder.Append("\\t");
                            break;
                        default:
                            int codepoint = Convert.ToInt32(c);
                            if (codepoint >= 32 && codepoint <= 126)
                                _builder.Append(c);
                            else
                                _builder.Append("\\u").Append(codepoint.ToString("x4"));
                            break;
                    }
                }
                _builder.Append('\"');
            }

            private void SerializeOther(object value)
            {
                if (value is float)
                {
                    _builder.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
                }
                else if (value is int || value is uint || value is long || value is sbyte || value is byte
                         || value is short || value is ushort || value is ulong)
                {
                    _builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
                }
                else if (value is double || value is decimal)
                {
                    _builder.Append(Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture));
                }
                else
                {
                    SerializeString(value.ToString());
                }
            }
        }
    }
}
