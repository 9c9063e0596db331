// Stand-in for MiniJSON's Json: reads JSON into Dictionary<string, object>, List<object>, string, long, double, bool and null, and writes them back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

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
            return Parser.Parse(json);
        }

        /// <summary>
        /// humanReadable puts each member and item on its own line, indented by tabs.
        /// </summary>
        public static string Serialize(object obj, bool humanReadable = false)
        {
            return Serializer.Serialize(obj, humanReadable);
        }

        private sealed class Parser : IDisposable
        {
            private const string WordBreak = "{}[],:\"";

            private enum Token
            {
                None,
                CurlyOpen,
                CurlyClose,
                SquaredOpen,
                SquaredClose,
                Colon,
                Comma,
                String,
                Number,
                True,
                False,
                Null
            }

            private StringReader _json;

            private Parser(string jsonString)
            {
                _json = new StringReader(jsonString);
            }

            public static object Parse(string jsonString)
            {
                using (var instance = new Parser(jsonString))
                {
                    return instance.ParseValue();
                }
            }

            public void Dispose()
            {
                _json.Dispose();
                _json = null;
            }

            private static bool IsWordBreak(char c)
            {
                return char.IsWhiteSpace(c) || WordBreak.IndexOf(c) != -1;
            }

            private Dictionary<string, object> ParseObject()
            {
                var table = new Dictionary<string, object>();
                _json.Read();
                while (true)
                {
                    switch (NextToken)
                    {
                        case Token.None:
                            return null;
                        case Token.Comma:
                            continue;
                        case Token.CurlyClose:
                            return table;
                        default:
                            string name = ParseString();
                            if (name == null)
                                return null;
                            if (NextToken != Token.Colon)
                                return null;
                            _json.Read();
                            table[name] = ParseValue();
                            break;
                    }
                }
            }

            private List<object> ParseArray()
            {
                var array = new List<object>();
                _json.Read();
                bool parsing = true;
                while (parsing)
                {
                    Token nextToken = NextToken;
                    switch (nextToken)
                    {
                        case Token.None:
                            return null;
                        case Token.Comma:
                            continue;
                        case Token.SquaredClose:
                            parsing = false;
                            break;
                        default:
                            array.Add(ParseByToken(nextToken));
                            break;
                    }
                }
                return array;
            }

            private object ParseValue()
            {
                return ParseByToken(NextToken);
            }

            private object ParseByToken(Token token)
            {
                switch (token)
                {
                    case Token.String:
                        return ParseString();
                    case Token.Number:
                        return ParseNumber();
                    case Token.CurlyOpen:
                        return ParseObject();
                    case Token.SquaredOpen:
                        return ParseArray();
                    case Token.True:
                        return true;
                    case Token.False:
                        return false;
                    default:
                        return null;
                }
            }

            private string ParseString()
            {
                var s = new StringBuilder();
                _json.Read();
                bool parsing = true;
                while (parsing)
                {
                    if (_json.Peek() == -1)
                        break;
                    char c = NextChar;
                    switch (c)
                    {
                        case '"':
                            parsing = false;
                            break;
                        case '\\':
                            if (_json.Peek() == -1)
                            {
                                parsing = false;
                                break;
                            }
                            c = NextChar;
                            switch (c)
                            {
                                case '"':
                                case '\\':
                                case '/':
                                    s.Append(c);
                                    break;
                                case 'b':
                                    s.Append('\b');
                                    break;
                                case 'f':
                                    s.Append('\f');
                                    break;
                                case 'n':
                                    s.Append('\n');
                                    break;
                                case 'r':
                                    s.Append('\r');
                                    break;
                                case 't':
                                    s.Append('\t');
                                    break;
                                case 'u':
                                    var hex = new char[4];
                                    for (int i = 0; i < 4; i++)
                                        hex[i] = NextChar;
                                    s.Append((char)Convert.ToInt32(new string(hex), 16));
                                    break;
                            }
                            break;
                        default:
                            s.Append(c);
                            break;
                    }
                }
                return s.ToString();
            }

            private object ParseNumber()
            {
                string number = NextWord;
                if (number.IndexOf('.') == -1 && number.IndexOf('e') == -1 && number.IndexOf('E') == -1)
                {
                    long parsedInt;
                    long.TryParse(number, NumberStyles.Any, CultureInfo.InvariantCulture, out parsedInt);
                    return parsedInt;
                }
                double parsedDouble;
                double.TryParse(number, NumberStyles.Any, CultureInfo.InvariantCulture, out parsedDouble);
                return parsedDouble;
            }

            private void EatWhitespace()
            {
                while (_json.Peek() != -1 && char.IsWhiteSpace(PeekChar))
                {
                    _json.Read();
                }
            }

            private char PeekChar
            {
                get { return Convert.ToChar(_json.Peek()); }
            }

            private char NextChar
            {
                get { return Convert.ToChar(_json.Read()); }
            }

            private string NextWord
            {
                get
                {
                    var word = new StringBuilder();
                    while (_json.Peek() != -1 && !IsWordBreak(PeekChar))
                    {
                        word.Append(NextChar);
                    }
                    return word.ToString();
                }
            }

            private Token NextToken
            {
                get
                {
                    EatWhitespace();
                    if (_json.Peek() == -1)
                        return Token.None;
                    switch (PeekChar)
                    {
                        case '{':
                            return Token.CurlyOpen;
                        case '}':
                            _json.Read();
                            return Token.CurlyClose;
                        case '[':
                            return Token.SquaredOpen;
                        case ']':
                            _json.Read();
                            return Token.SquaredClose;
                        case ',':
                            _json.Read();
                            return Token.Comma;
                        case '"':
                            return Token.String;
                        case ':':
                            return Token.Colon;
                        case '0':
                        case '1':
                        case '2':
                        case '3':
                        case '4':
                        case '5':
                        case '6':
                        case '7':
                        case '8':
                        case '9':
                        case '-':
                            return Token.Number;
                    }
                    switch (NextWord)
                    {
                        case "false":
                            return Token.False;
                        case "true":
                            return Token.True;
                        case "null":
                            return Token.Null;
                    }
                    return Token.None;
                }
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
