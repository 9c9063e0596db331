/*
 * Amf is a dynamically typed value tree that reads and writes an AMF3-style binary form. Each node
 * holds a type tag and a Value. Scalar types use its int, double or string field, while Array
 * nodes hold both an ordered list and a keyed dictionary of child nodes. Trees are built through
 * implicit conversions, the indexers and Add, which turn a node into an Array on demand, and are
 * read back through the typed getters, Dump or ToDictionary. Decode walks a buffer recursively
 * with one DecodeEnv per parse for references, and Encode fills a Strap of byte chunks with one
 * EncodeEnv per call.
 */
using System.Net;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System.Collections;
using System;
using System.Runtime.InteropServices;
using System.Globalization;

public class Amf
{
    /// <summary>
    /// Each value is the one-byte type marker written before a value's payload. Decode and Encode
    /// handle every value here except XmlDoc, Object, Xml and ByteArray. Those reach the default
    /// branches, where Decode returns -1 and Encode writes a zero byte.
    /// </summary>
    public enum AmfType
    {
        Undefined = 0x00,
        Null      = 0x01,
        False     = 0x02,
        True      = 0x03,
        Integer   = 0x04,
        Double    = 0x05,
        String    = 0x06,
        XmlDoc    = 0x07,
        Date      = 0x08,
        Array     = 0x09,
        Object    = 0x0a,
        Xml       = 0x0b,
        ByteArray = 0x0c
    }

    /// <summary>
    /// Overlays a double with two ints so its two 4-byte halves can be swapped and byte-reversed
    /// separately. DecodeDouble and EncodeDouble use this to convert between host order and
    /// big-endian order on little-endian machines.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    struct SampleUnion
    {
        [FieldOffset(0)]
        public double Value;
        [FieldOffset(0)]
        public int Part1;
        [FieldOffset(4)]
        public int Part2;
    }

    /// <summary>
    /// Payload storage whose meaningful fields depend on the node's type: L for Integer, D for
    /// Double and Date, S for String, and Dictionary and List for Array. A node resolved from a
    /// decoded reference points at the same Value instance as the node it refers to, so changes
    /// made through either are seen by both.
    /// </summary>
    class Value
    {
        public Dictionary<string, Amf> Dictionary;
        public List<Amf> List;
        public int L;
        public double D;
        public string S;
    }

    /// <summary>
    /// Bounds of a signed 29-bit integer, -268435456 to 268435455; Encode writes Integer values
    /// outside them as Double.
    /// </summary>
    const int AMF_F3_MIN_INT = (-(1 << 28));
    const int AMF_F3_MAX_INT = ((1 << 28) - 1);

    AmfType _type;
    Value   _value;

    /// <summary>
    /// Placeholder returned by the int indexer for indexes past the end. It is created on first use
    /// and reset to Undefined by every GetUndefined call.
    /// </summary>
    Amf _undefinedAmf;

    /// <summary>
    /// A new node is Undefined, and its Dictionary and List stay null until SetAmfType switches it
    /// to Array.
    /// </summary>
    public Amf()
    {
        _value = new Value();
        _type  = AmfType.Undefined;
    }

    /// <summary>
    /// Converts the tree into plain objects. An Array with list entries becomes a List of converted
    /// children, and an Array with only keyed entries becomes a Dictionary&lt;string, object&gt;.
    /// Booleans, doubles and strings become their own values, and Integer becomes an Int64. Empty
    /// arrays, Undefined, Null and Date give null.
    /// </summary>
    public object ToDictionary()
    {
        if (IsArray())
        {
            // When an Array has both kinds of entries, only the list is converted and the keyed
            // entries are dropped.
            if (_value.List.Count > 0)
            {
                return _value.List.ConvertAll(item => item.ToDictionary());
            }

            if (_value.Dictionary.Count > 0)
            {
                var returnDict = new Dictionary<string, object>();
                foreach (var pair in _value.Dictionary)
                {
                    returnDict.Add(pair.Key, pair.Value.ToDictionary());
                }
                return returnDict;
            }
        }

        if(_type == AmfType.True)
        {
            return true;
        }
        if (_type == AmfType.False)
        {
            return false;
        }
        if (_type == AmfType.Double)
        {
            return _value.D;
        }
        if (_type == AmfType.String)
        {
            return _value.S;
        }
        if (_type == AmfType.Integer)
        {
            return (Int64)_value.L;
        }
        return null;
    }

    public AmfType GetAmfType()
    {
        return _type;
    }

    /// <summary>
    /// Switches the node's type, dropping the old payload and preparing the new one. Setting the
    /// type it already has returns at once with the contents intact, which is why the indexers,
    /// Add, Unset and IsSet can call it on every access. On a node of any other type those calls
    /// replace the value with an empty Array. Only the string and the collections are reset, so L
    /// and D keep their old numbers.
    /// </summary>
    void SetAmfType(AmfType amfType)
    {
        if (_type == amfType)
        {
            return;
        }

        switch(_type)
        {
            case AmfType.String:
                if(_value.S.Length > 0)
                {
                    _value.S = string.Empty;
                }
                break;

            case AmfType.Array:
                if(_value.Dictionary.Count > 0)
                {
                    _value.Dictionary = null;                    
                }
                if(_value.List.Count > 0)
                {
                    _value.List = null;  
                }
                break;
        }

        _type = amfType;

        if (_value == null)
        {
            _value = new Value();
        }

        switch (_type)
        {
            case AmfType.String:
                _value.S = string.Empty;
                break;

            // Fresh collections are made on every switch into Array, so a node that was an Array
            // earlier starts empty again.
            case AmfType.Array:
                _value.Dictionary = new Dictionary<string, Amf>();
                _value.List       = new List<Amf>();
                break;            
        }
    }

    /// <summary>
    /// Changes made to the returned node are never stored in this node's list. They are lost on the
    /// next call, which resets the shared placeholder's type.
    /// </summary>
    Amf GetUndefined()
    {
        if(_undefinedAmf == null)
        {
            _undefinedAmf = new Amf();
        }
        _undefinedAmf.SetAmfType(AmfType.Undefined);
        return _undefinedAmf;
    }

    /// <summary>
    /// Lets foreach walk an Array's children as Amf objects: the list if it has entries, otherwise
    /// the dictionary's values, otherwise nothing. A non-Array logs an error and yields nothing,
    /// and an Array with both kinds of entries yields only the list.
    /// </summary>
    public IEnumerator GetEnumerator()
    {
        if(_type != AmfType.Array)
        {
            Debug.LogError("Try to iterator for not array amf");
            return new List<Amf>().GetEnumerator();
        }

        if (_value.List.Count > 0)
        {
            return _value.List.GetEnumerator();
        }
        else if (_value.Dictionary.Count > 0)
        {
            return _value.Dictionary.Values.GetEnumerator();
        }
        else 
        {
            return _value.List.GetEnumerator();
        }
    }

    /// <summary>
    /// Encodes the tree and writes its chunks in order, replacing any existing file. It only ever
    /// returns true; file errors surface as exceptions from FileStream.
    /// </summary>
    public bool Save(string fileName)
    {
        Strap strap = new Strap();
        Encode(ref strap);

        using (FileStream file = new FileStream(fileName, FileMode.Create, FileAccess.Write))
        {
            foreach (Byte[] chunk in strap._chunks)
            {
                file.Write(chunk, 0, chunk.Length);
            }
            return true;
        }
    }

    /// <summary>
    /// Current Dump indentation, shared by every instance because it is static. Each nested Array
    /// adds 4 while it is being printed and removes them when done.
    /// </summary>
    static int _globalTabsCount = 0;
    /// <summary>
    /// Appends one space per count.
    /// </summary>
    void InsertTabs(int tabsCount, StringBuilder stringBuilder)
    {
        for (int i = 0; i < tabsCount; ++i)
        {
            stringBuilder.Append(" ");
        }
    }

    /// <summary>
    /// Renders the tree as JSON-like text. Strings are quoted without escaping, and numbers use the
    /// current culture's ToString. An Array prints its keyed entries first, one per line as
    /// "key":value, then all list entries on one line, each followed by ", ". At top level, an
    /// Array with key "a" holding 1 and list entries 2 and 3 gives " [\n    \"a\":1, \n    2, 3, \n
    /// ]". Undefined and unsupported types print "undefined".
    /// </summary>
    public string Dump()
    {
        StringBuilder pretty = new StringBuilder();

        switch (_type)
        {
            case AmfType.Null:
                return "null";

            case AmfType.False:
                return "false";

            case AmfType.True:
                return "true";

            case AmfType.Integer:
                pretty.Append(_value.L.ToString());
                break;

            case AmfType.Double:
                pretty.Append(_value.D.ToString());
                break;

            case AmfType.String:
                pretty.Append("\"" + _value.S + "\"");
                break;

            case AmfType.Date:
                pretty.Append((int)_value.D);
                break;

            case AmfType.Array:
                _globalTabsCount += 4;
                // Braces mark an Array with no list entries and brackets one with any, even when
                // keyed entries are also present.
                pretty.Append( ( _value.List.Count == 0 ) ? " {\n" : " [\n");

                foreach(var dictionaryItem in _value.Dictionary)
                {
                    InsertTabs(_globalTabsCount, pretty);
                    pretty.Append("\"" + dictionaryItem.Key + "\":" + dictionaryItem.Value.Dump());
                    pretty.Append( ", \n" );
                }

                InsertTabs(_globalTabsCount, pretty);
                foreach(var item in _value.List)
                {
                    pretty.Append(item.Dump() + ", ");
                }

                _globalTabsCount -= 4;
                pretty.Append("\n");
                InsertTabs(_globalTabsCount, pretty);

                pretty.Append(_value.List.Count == 0 ? " }" : " ]" );                      
                break;

            default:
                return "undefined";
        }

        return pretty.ToString();
    }

    /// <summary>
    /// Reading a missing key inserts a new Undefined node under it and returns that node, so
    /// a["x"]["y"] = 5 builds both nested Arrays in one statement. As a result every read adds the
    /// key, which shows up in IsSet, AssocSize and the encoded output.
    /// </summary>
    public Amf this[string key]
    {
        get
        {
            this.SetAmfType(AmfType.Array);

            Amf ret = null;
            _value.Dictionary.TryGetValue(key, out ret);
            if(ret != null)
            {
                return ret;
            }

            ret = new Amf();
            _value.Dictionary[key] = ret;
            return ret;
        }

        set
        {
            this.SetAmfType(AmfType.Array);
            // Stores the reference itself, so one node can sit under several keys or parents at
            // once.
            _value.Dictionary[key] = value;
        }
    }

    /// <summary>
    /// The getter returns the shared Undefined placeholder for any index at or past the end;
    /// negative indexes pass that check and reach List's own range check. The setter can only
    /// replace existing positions and logs an error otherwise, so Add is the way to grow the list.
    /// </summary>
    public Amf this[int index]
    {
        get
        {
            this.SetAmfType(AmfType.Array);

            if(index < _value.List.Count)
            {
                return _value.List[index];
            }
            else
            {
                return GetUndefined();
            }
        }

        set
        {
            this.SetAmfType(AmfType.Array);

            if (index < _value.List.Count)
            {                
                _value.List[index] = value;
            }
            else
            {
                Debug.LogError("Can't set value at index " + index + "; size of array is " + _value.List.Count);
            }
        }
    }

    /// <summary>
    /// Sets the type directly instead of through SetAmfType, so no collections are allocated. It is
    /// only used for scalar conversions whose field is filled right after.
    /// </summary>
    static Amf GetAmfForConvert(AmfType amfType)
    {
        return new Amf()
        {
            _value = new Value(),
            _type  = amfType
        };
    }

    public static implicit operator Amf(string s)
    {
        Amf amfConverted    = GetAmfForConvert(AmfType.String);
        amfConverted._value.S = s;        
        return amfConverted;
    }

    public static implicit operator Amf(int l)
    {
        Amf amfConverted      = GetAmfForConvert(AmfType.Integer);
        amfConverted._value.L = l;        
        return amfConverted;
    }

    public static implicit operator Amf(double d)
    {
        Amf amfConverted      = GetAmfForConvert(AmfType.Double);
        amfConverted._value.D = d;        
        return amfConverted;
    }

    /// <summary>
    /// A bool becomes an Integer 1 or 0 rather than a True or False node. It therefore encodes with
    /// the integer marker and ToDictionary returns it as an Int64, while BoolValue still reads it
    /// back correctly.
    /// </summary>
    public static implicit operator Amf(bool d)
    {
        Amf amfConverted      = GetAmfForConvert(AmfType.Integer);
        amfConverted._value.L = d? 1: 0;
        return amfConverted;
    }

    /// <summary>
    /// Appends the node by reference, after turning this node into an Array if needed.
    /// </summary>
    public void Add(Amf newVal)
    {
        this.SetAmfType(AmfType.Array);
        _value.List.Add(newVal);
    }

    public override string ToString()
    {
        return Dump();
    }

    public void Unset(string key)
    {
        this.SetAmfType(AmfType.Array);
        if(_value.Dictionary.ContainsKey(key))
        {
            _value.Dictionary.Remove(key);
        }
    }

    /// <summary>
    /// Like Unset, even this query converts a non-Array node into an empty Array, discarding its
    /// scalar value.
    /// </summary>
    public bool IsSet(string key)
    {
        this.SetAmfType(AmfType.Array);
        return _value.Dictionary.ContainsKey(key);
    }

    /// <summary>
    /// Unlike the indexer, these getters neither convert this node nor insert the key. A non-Array
    /// node or a missing key yields defaultValue, and a present value is converted by IntValue,
    /// DoubleValue or ToStr.
    /// </summary>
    public int GetInt(string key, int defaultValue)
    {
        if(IsArray() && _value.Dictionary.ContainsKey(key))
        {
            return _value.Dictionary[key].IntValue();
        }
        return defaultValue;
    }

    public double GetDouble(string key, double defaultValue)
    {
        if (IsArray() && _value.Dictionary.ContainsKey(key))
        {
            return _value.Dictionary[key].DoubleValue();
        }
        return defaultValue;
    }

    public string GetString(string key, string defaultValue)
    {
        if (IsArray() && _value.Dictionary.ContainsKey(key))
        {
            return _value.Dictionary[key].ToStr();
        }
        return defaultValue;
    }

    /// <summary>
    /// String form of a scalar: numbers use their current-culture ToString, True gives "1" and
    /// False gives "0". Every other type gives an empty string.
    /// </summary>
    public string ToStr()
    {
        if(_type == AmfType.String)
        {
            return _value.S;
        }
        
        if(_type == AmfType.Double)
        {
            return _value.D.ToString();
        }
        
       if(_type == AmfType.Integer)
       {
            return _value.L.ToString();
       }
        
       if(_type == AmfType.True)
       {
            return "1";
       }
        
       if(_type == AmfType.False)
       {
            return "0";
       }
        
       return string.Empty;
    }

    /// <summary>
    /// Converts any scalar to an int and returns 0 for other types. Parse and overflow errors are
    /// caught and logged, and they also give 0.
    /// </summary>
    public int IntValue()
    {
        try
        {
            if (_type == AmfType.Double)
            {
                // Convert.ChangeType to int rounds to the nearest integer with ties to even, so
                // 2.7 gives 3 and 2.5 gives 2. Values outside the int range throw and end in the
                // outer catch.
                return (int)Convert.ChangeType(_value.D, typeof(int));
            }

            if (_type == AmfType.Integer)
            {
                return _value.L;
            }

            if (_type == AmfType.String)
            {
                if (_value.S.Length == 0)
                {
                    return 0;
                }

                try
                {
                    // int.Parse uses the current culture. Text it rejects with a format error is
                    // parsed as an invariant-culture double and truncated, so "2.7" gives 2 where
                    // a Double 2.7 gives 3. An out-of-range integer such as "9999999999" throws
                    // OverflowException, which skips this handler and ends as a logged 0.
                    return int.Parse(_value.S);
                }
                catch (FormatException)
                {
                    return (int)double.Parse(_value.S, CultureInfo.InvariantCulture);
                }
            }

            if (_type == AmfType.True)
            {
                return 1;
            }

            if (_type == AmfType.False)
            {
                return 0;
            }
        }
        catch(Exception e)
        {
            Debug.LogError(e);
        }

        return 0;
    }

    /// <summary>
    /// True only for a positive IntValue. A Double 0.4 rounds to 0 and gives false while 0.6 gives
    /// true, and any negative number or unparsable string gives false.
    /// </summary>
    public bool BoolValue()
    {
        return IntValue() > 0;
    }

    /// <summary>
    /// Covers the same cases as IntValue but parses strings with the invariant culture only. Date,
    /// Array and the other types give 0, which is why DateValue reads D directly for Date nodes.
    /// </summary>
    public double DoubleValue()
    {
        try
        {
            if (_type == AmfType.Double)
            {
                return (double)Convert.ChangeType(_value.D, typeof(double));
            }

            if (_type == AmfType.Integer)
            {
                return _value.L;
            }

            if (_type == AmfType.String)
            {
                if (_value.S.Length == 0)
                {
                    return 0;
                }
                return double.Parse(_value.S, CultureInfo.InvariantCulture);
            }

            if (_type == AmfType.True)
            {
                return 1;
            }

            if (_type == AmfType.False)
            {
                return 0;
            }
        }
        catch(Exception e)
        {
            Debug.LogError(e);
        }

        return 0;
    }

    public bool IsUndef()
    {
        return (this._type == AmfType.Undefined);
    }

    public bool IsArray()
    {
        return (this._type == AmfType.Array);
    }

    public bool IsString()
    {
        return (this._type == AmfType.String);
    }

    /// <summary>
    /// Both sizes are 0 for non-Array nodes and, unlike the indexers, leave the node's type alone.
    /// </summary>
    public int IndexedSize()
    {
        return IsArray() ? _value.List.Count : 0;
    }

    public int AssocSize()
    {
        return IsArray() ? _value.Dictionary.Count : 0;
    }

    /// <summary>
    /// Keys of the keyed part; none for a node that is not an Array.
    /// </summary>
    public ICollection<string> Keys
    {
        // For an Array this is the dictionary's live key collection, not a copy, so it changes as
        // keys are added or removed.
        get { return IsArray() ? _value.Dictionary.Keys : (ICollection<string>)new string[0]; }
    }

    /// <summary>
    /// A Date node holds milliseconds since 1970 UTC; other nodes give the same moment plus their
    /// DoubleValue in milliseconds.
    /// </summary>
    public DateTime DateValue()
    {
        var milliseconds = _type == AmfType.Date ? _value.D : DoubleValue();
        // For example, an Integer node holding 1500 gives 1.5 seconds past that origin.
        return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(milliseconds);
    }
        
    // Low level compress/decompress functions

    static int DecodeU29(ref int value, ref byte[] buf, int offset, int size, bool sign = false)
    {
        // Reads a U29 value from buf starting at offset, with size bytes available. The first
        // three bytes each give 7 bits and use their high bit to say another byte follows; a
        // fourth byte, if reached, gives all 8 bits. It returns the number of bytes read, or -1 if
        // the value runs past size. For example, 0x81 0x00 gives 128 and returns 2.
        value = 0;

        int i = 0;
        bool hasNextChar = true;
        do
        {
            if (i >= size)
            {
                return -1;
            }

            int b = buf[i + offset];
            if (i == 3)
            {
                value <<= 8;
                value |= b & 0xff;
            }
            else
            {
                value <<= 7;
                value |= b & 0x7f;
                hasNextChar = ( b & 0x80 ) > 0;
            }
            ++i;
        } while (i < 4 && (hasNextChar));

        // With sign set, bit 28 is the sign bit of a 29-bit value and is extended through the top
        // bits. Four 0xFF bytes give 0x1FFFFFFF, which becomes -1.
        if (sign && (value & (1 << 28)) != 0)
        {
            value |= AMF_F3_MIN_INT;                      
        }

        return i;
    }

    static int DecodeInt(ref int value, ref byte[] buf, int size)
    {
        // Reads a big-endian 32-bit integer from the first 4 bytes of buf. HostToNetworkOrder
        // performs the same byte reversal that converting back to host order would.
        value = 0;

        if (size < 4)
        {
            return -1;
        }

        int val = System.BitConverter.ToInt32(buf, 0);
        value = IPAddress.HostToNetworkOrder(val);
        return 4;
    }

    static int DecodeDouble(ref double value, ref byte[] buf, int offset, int size)
    {
        // Reads an 8-byte big-endian double at offset and returns 8, or -1 when fewer than 8 bytes
        // remain.
        value = 0;

        if (size < 8)
        {
            return -1;
        }

        SampleUnion union;

        union        = new SampleUnion();
        union.Value = System.BitConverter.ToDouble(buf, offset);
        // HostToNetworkOrder(1) differs from 1 only on little-endian hosts. There, swapping the
        // two halves and byte-reversing each one reverses all 8 bytes, turning wire order b0..b7
        // into b7..b0.
        if (IPAddress.HostToNetworkOrder(1) != 1)
        {
            int tmp          = IPAddress.HostToNetworkOrder(union.Part1);
            union.Part1 = IPAddress.HostToNetworkOrder(union.Part2);
            union.Part2 = tmp;
        }
        value = union.Value;
        return 8;
    }
    
    static int DecodeStr(ref string str, ref byte[] buf, int offset, int size)
    {
        // Measures an inline string without reading it, returning the header plus payload length
        // in bytes. A reference header or a length past size gives -1, and str stays empty.
        str = string.Empty;

        int length = 0;
        int pos    = DecodeU29(ref length, ref buf, offset, size);

        if (pos < 0 || (length & 1) == 0)
        {
            return -1;
        }

        length >>= 1;
        if (length < 0 || pos + length > size)
        {
            return -1;
        }

        pos += length;
        return pos;
    }

    /// <summary>
    /// Parses one value from the first size bytes of buf into this node with fresh reference
    /// tables. It returns the bytes consumed, or -1 on error.
    /// </summary>
    public int Decode(byte[] buf, int size, bool gzip = false)
    {
        DecodeEnv env = new DecodeEnv();
        return Decode(ref buf, 0, size, ref env);
    }

    /// <summary>
    /// Reads a string header and its payload. An even header is a back-reference: header &gt;&gt; 1
    /// indexes the strings met earlier in this parse, and only the header bytes are consumed. An
    /// odd header gives the UTF-8 byte length in header &gt;&gt; 1. For example, 0x07 'a' 'b' 'c'
    /// yields "abc" and returns 4, after which a lone 0x00 yields "abc" again and returns 1.
    /// </summary>
    static int DecodeStr(ref string str, byte[] buf, int offset, int size, ref DecodeEnv env)
    {
        str = string.Empty;

        int idx = 0;
        int len = DecodeU29(ref idx, ref buf, offset, size);      
        if (len < 0)
        {
            Debug.LogError("Can't decode string prefix");
            return -1;
        }
        if ((idx & 1) == 0)
        {
            if (!env.GetStr(ref str, idx >> 1))
            {
                Debug.LogError("Missing string reference index");
                return -1;
            }
        }
        else
        {
            idx >>= 1;

            if (idx < 0 || len + idx > size)
            {
                Debug.LogError("Invalid string length");
                return -1;
            } 
   
            str = System.Text.Encoding.UTF8.GetString(buf, len + offset, idx);
            len += idx;
            // Empty strings are never added to the table, matching EncodeEnv, which never gives
            // them an index, so reference numbers line up on both sides.
            if (idx > 0)
            {
                env.PutStr(str);
            }
        }

        return len;
    }

    /// <summary>
    /// pos is an absolute index into buf and size is the absolute end. The helpers below get the
    /// remaining length size - pos, while child nodes get size unchanged. The return value is the
    /// number of bytes consumed from pos, or -1 on any error.
    /// </summary>
    int Decode(ref byte[] buf, int pos, int size, ref DecodeEnv env)
    {
        if (pos < 0 || pos >= size)
        {
            Debug.LogError("Can't decode type specifier at position " + pos);
            return -1;
        }

        int pend = pos, len = 0, u29 = 0;
        string str = string.Empty;

        // Any byte is accepted as the marker here; values with no case below fall to the default
        // branch and fail.
        this.SetAmfType((AmfType)(buf[pos++]));

        switch (this._type)
        {
            case AmfType.Undefined:
            case AmfType.Null:
            case AmfType.False:
            case AmfType.True:
                // do nothing
                break;

            case AmfType.Integer:
                len = DecodeU29(ref u29, ref buf, pos, size - pos, true);
                if (len < 0)
                {
                    Debug.LogError("Can't decode integer at position " + pos);
                    return -1;
                }
                _value.L = u29;
                pos     += len;
                break;

            case AmfType.Double:
                len = DecodeDouble(ref _value.D, ref buf, pos, size - pos);
                if (len < 0)
                {
                    Debug.LogError("Can't decode double at position " + pos);
                    return -1;
                }
                pos += len;
                break;

            case AmfType.String:
                len = DecodeStr(ref _value.S, buf, pos, size - pos, ref env);
                if (len < 0)
                {
                    Debug.LogError("Can't decode string at position " + pos);
                    return -1;
                }
                pos += len;
                break;

            case AmfType.Date:
                len  = DecodeU29(ref u29, ref buf, pos, size - pos);
                if (len < 0)
                {
                    Debug.LogError("Can't decode date prefix at position " + pos);
                    return -1;
                }
                pos += len;
                // An even header refers to a Date or Array decoded earlier in this parse, and
                // GetObj copies its type and shares its Value. For an odd header, only the low bit
                // is examined.
                if ((u29 & 1) == 0)
                {
                    if (!env.GetObj(this, u29 >> 1))
                    {
                        Debug.LogError("Missing date reference index at position " + (pos - len));
                        return -1;
                    }
                }
                else
                {
                    // Registered before its payload is read, so object indexes follow the order in
                    // which objects start.
                    env.PutObj(this);
                    len  = DecodeDouble(ref _value.D, ref buf, pos, size - pos);
                    if (len < 0)
                    {
                        Debug.LogError("Can't decode date at position " + pos);
                        return -1;
                    }
                    pos += len;
                }
                break;

            case AmfType.Array:
                len  = DecodeU29(ref u29, ref buf, pos, size - pos);
                if (len < 0)
                {
                    Debug.LogError("Can't decode array prefix at position " + pos);
                    return -1;
                }
                pos += len;
                if ((u29 & 1) == 0)
                {
                    if (!env.GetObj(this, u29 >> 1))
                    {
                        Debug.LogError("Missing array reference index at position " + (pos - len));
                        return -1;
                    }
                }
                else
                {
                    // The Array is registered before its children are read, so a child's reference
                    // can resolve to this array while it is still being filled.
                    env.PutObj(this);

                    u29 >>= 1;
                    // Every dense element needs at least its marker byte, so a count larger than
                    // the bytes left cannot be valid.
                    if (u29 < 0 || pos + u29 > size)
                    {
                        Debug.LogError("Invalid dense array portion size at position " + (pos - len));
                        return -1;
                    }
                    // Keyed pairs come first and end at an empty key, the single byte 0x01;
                    // exactly u29 dense elements follow.
                    for (;;)
                    {
                        len = DecodeStr(ref str, buf, pos, size - pos, ref env);
                        if (len < 0)
                        {
                            Debug.LogError("Can't decode array key at position " + pos);
                            return -1;
                        }
                        pos += len;
                        if (str.Length == 0)
                        {
                            break;
                        }
                        Amf child = new Amf();
                        len       = child.Decode(ref buf, pos, size, ref env);
                        // The child is stored before its result is checked, so on failure this
                        // node keeps everything decoded so far, including the partial child.
                        _value.Dictionary[str] = child;
                        if (len < 0)
                        {
                            Debug.LogError("Can't decode array value at position " + pos);
                            return -1;
                        }
                        pos += len;
                    }
                    for (int i = 0; i < u29; i++)
                    {
                        Amf child = new Amf();
                        len       = child.Decode(ref buf, pos, size, ref env);
                        _value.List.Add(child);
                        if (len < 0)
                        {
                            Debug.LogError("Can't decode array value at position " + pos);
                            return -1;
                        }
                        pos += len;
                    }
                }
                break;

            default:
                Debug.LogError("Unsupported value type " + this._type + " at position " + (pos - 1));
                return -1;
        }
        return pos - pend;
    }

    /// <summary>
    /// Returns the same bytes that Save writes, flattened into one list.
    /// </summary>
    public List<byte> SerializeAmf()
    {
        List<byte> bytes = new List<byte>();

        Strap strap = new Strap();
        Encode(ref strap);

        foreach (Byte[] chunk in strap._chunks)
        {
            bytes.AddRange(chunk);
        }

        return bytes;
    }
    
    int Encode(ref Strap strap)
    {
        // A new EncodeEnv per top-level call means string references only point within one
        // serialization.
        EncodeEnv env = new EncodeEnv();
        return Encode(ref strap, ref env);
    }

    /// <summary>
    /// Returns the number of bytes appended. Objects are never written as references, so a node
    /// reachable along several paths is written out in full each time.
    /// </summary>
    int Encode(ref Strap strap, ref EncodeEnv env)
    {
        int len = 0;

        switch (this._type)
        {
            case AmfType.Undefined:
            case AmfType.Null:
            case AmfType.False:
            case AmfType.True:
                len += EncodeChar(ref strap, (byte)this._type);
                break;

            case AmfType.Integer:
                // For example, 300000000 exceeds 268435455 and is sent as an 8-byte Double. -1
                // fits and goes through EncodeU29 as 0xFF 0xFF 0xFF 0xFF, which the signed decode
                // restores to -1.
                if (_value.L < AMF_F3_MIN_INT || _value.L > AMF_F3_MAX_INT)
                {
                    len += EncodeChar(ref strap, (byte)AmfType.Double);
                    len += EncodeDouble(ref strap, _value.L);
                }
                else
                {
                    len += EncodeChar(ref strap, (byte)this._type);
                    len += EncodeU29(ref strap, _value.L);
                }
                break;

            case AmfType.Double:
                len += EncodeChar(ref strap, (byte)this._type);
                len += EncodeDouble(ref strap, _value.D);
                break;

            case AmfType.String:
                len += EncodeChar(ref strap, (byte)this._type);
                len += EncodeStr(ref strap, this._value.S, env);
                break;

            case AmfType.Date:
                len += EncodeChar(ref strap, (byte)this._type);
                // The header is always 1, meaning an inline date and never a reference.
                len += EncodeU29(ref strap, 1);
                len += EncodeDouble(ref strap, this._value.D);
                break;

            case AmfType.Array:
                len += EncodeChar(ref strap, (byte)this._type);
                // The header packs the list count with the inline flag, so two list entries give
                // 5.
                len += EncodeU29(ref strap, (this._value.List.Count << 1) | 1);

                foreach (KeyValuePair<string, Amf> dictionaryPair in this._value.Dictionary)
                {
                    len += EncodeStr(ref strap, dictionaryPair.Key, env);
                    len += dictionaryPair.Value.Encode(ref strap, ref env);
                }
                // A single byte 1 is an inline string of length zero, the empty key that ends the
                // keyed part on decode.
                len += EncodeChar(ref strap, 1);
                
                foreach (Amf listElem in this._value.List)
                {
                    len += listElem.Encode(ref strap, ref env);
                }
                break;

            default:
                // Types with no wire form here are written as one zero byte, which decodes as
                // Undefined.
                Debug.LogError("Unsupported value type: " + this._type);
                len += EncodeChar(ref strap, 0);
                break;
        }
        
        return len;
    }

    static int EncodeChar(ref Strap strap, byte val)
    {
        Byte[] el = new Byte[1];
        el[0] = val;
        strap.Append(el, 1);
        return el.Length;
    }

    /// <summary>
    /// Encodes into a 4-byte scratch buffer and appends only the bytes used.
    /// </summary>
    static int EncodeU29(ref Strap strap, int val)
    {
        Byte[] buf = new Byte[4];
        int    len = EncodeU29(ref val, ref buf);
        strap.Append(buf, len);
        return len;
    }

    /// <summary>
    /// Masks val to 29 bits, so negatives become their 29-bit two's-complement form, then writes it
    /// in 1 to 4 bytes. Every byte but the last carries the 0x80 continuation bit. 127 fits in one
    /// byte as 0x7F, and 128 becomes 0x81 0x00. From 0x200000 on, the last of four bytes carries 8
    /// bits, so 0x200000 becomes 0x80 0xC0 0x80 0x00. val is modified in place through ref.
    /// </summary>
    static int EncodeU29(ref int val, ref byte[] buf)
    {
        val &= 0x1fffffff;
        
        int len;
        if (val <= 0x7f)
        {
            buf[0] = (byte)(val & 0x7f);
            len = 1;
        }
        else if (val <= 0x3fff)
        {
            buf[1] = (byte)(val & 0x7f);
            val >>= 7;
            buf[0] = (byte)((val & 0x7f) | 0x80); 
            len = 2;
        }
        else if (val <= 0x1fffff)
        {
            buf[2] = (byte)(val & 0x7f);
            val >>= 7;
            buf[1] = (byte)((val & 0x7f) | 0x80);
            val >>= 7;
            buf[0] = (byte)((val & 0x7f) | 0x80);
            len = 3;
        }
        else
        {
            buf[3] = (byte)(val & 0xff);
            val >>= 8;
            buf[2] = (byte)((val & 0x7f) | 0x80);
            val >>= 7;
            buf[1] = (byte)((val & 0x7f) | 0x80);
            val >>= 7;
            buf[0] = (byte)((val & 0x7f) | 0x80);
            len = 4;
        }
        return len;
    }

    int EncodeDouble(ref Strap strap, double value)
    {
        Byte[] buf = new Byte[8];

        int    len = EncodeDouble(value, ref buf);
        strap.Append(buf, len);
        return len;
    }

    /// <summary>
    /// Mirrors DecodeDouble: on little-endian hosts the halves are swapped and byte-reversed, so
    /// GetBytes yields big-endian order. buf is replaced with the new array from GetBytes rather
    /// than filled.
    /// </summary>
    static int EncodeDouble(double val, ref byte[] buf)
    {
        SampleUnion union = new SampleUnion();
        union.Value = val;
        if (IPAddress.HostToNetworkOrder(1) != 1)
        {
            int tmp          = IPAddress.HostToNetworkOrder(union.Part1);
            union.Part1      = IPAddress.HostToNetworkOrder(union.Part2);
            union.Part2      = tmp;
        }

        buf = System.BitConverter.GetBytes(union.Value);
        return 8;
    }

    /// <summary>
    /// Replaces buf with the 4 big-endian bytes of val.
    /// </summary>
    static int EncodeInt(int val, ref byte[] buf)
    {
        int tmp = IPAddress.HostToNetworkOrder(val);
        buf     = System.BitConverter.GetBytes(tmp);
        return 4;
    }

    /// <summary>
    /// Writes an inline string into buf as a U29 header of (length &lt;&lt; 1) | 1 followed by the
    /// bytes; no string references are used. ASCII encoding turns non-ASCII characters into '?',
    /// and buf must have room for both header and text.
    /// </summary>
    static int EncodeStr(string str, ref byte[] buf)
    {
        byte[] temp = System.Text.Encoding.ASCII.GetBytes(str);
        int    len  = (temp.Length << 1) | 1;
        int    pos  = EncodeU29(ref len, ref buf);

        for (int i = 0; i < temp.Length; i++)
        {
            buf[pos + i] = temp[i];
        }

        pos += temp.Length;
        return pos;
    }

    /// <summary>
    /// A string seen earlier in this encode is written as the reference header idx &lt;&lt; 1.
    /// Otherwise it is written inline as (UTF-8 byte length &lt;&lt; 1) | 1 plus the bytes. The
    /// length is counted in bytes, so "é" gets header 5. Writing "a", "b", "a" gives 0x03 'a', 0x03
    /// 'b', then 0x00.
    /// </summary>
    static int EncodeStr(ref Strap strap, string str, EncodeEnv env)
    {
        int len = 0;

        int idx = env.GetStrIdx(str);
        if (idx >= 0)
        {
            len = EncodeU29(ref strap, idx << 1);
        }
        else
        {
            Byte[] bytes = System.Text.Encoding.UTF8.GetBytes(str);
            len = EncodeU29(ref strap, (bytes.Length << 1) | 1) + bytes.Length;
            strap.Append(bytes, bytes.Length);
        }
        return len;
    }

    /// <summary>
    /// Per-parse tables of the strings and of the Date and Array nodes met so far, in the order
    /// read; reference headers index into them.
    /// </summary>
    class DecodeEnv
    {
        readonly List<string> _strings = new List<string>();
        readonly List<Amf>    _objects = new List<Amf>();

        public bool GetStr(ref string str, int idx)
        {
            if (idx < 0 || idx >= _strings.Count)
            {
                return false;
            }

            str = _strings[idx];
            return true;
        }

        public void PutStr(string str)
        {
            _strings.Add(str);
        }

        public bool GetObj(Amf amf, int idx)
        {
            if (idx < 0 || idx >= _objects.Count)
            {
                return false;
            }

            // The node aliases the earlier node's Value instead of copying it.
            amf._value = _objects[idx]._value;
            amf._type  = _objects[idx]._type;
            return true;
        }

        public void PutObj(Amf amf)
        {
            _objects.Add(amf);
        }
    }

    /// <summary>
    /// Tracks the strings already written during one encode.
    /// </summary>
    class EncodeEnv
    {
        Dictionary<string, int> _strIdxs = new Dictionary<string, int>();

        /// <summary>
        /// Returns the string's earlier index. Otherwise it records the string under the next index
        /// and returns -1, which tells the caller to write it inline. Empty strings always get -1
        /// and are never recorded.
        /// </summary>
        public int GetStrIdx(string str)
        {
            if (str.Length == 0)
            {
                return -1;
            }
            int idx = _strIdxs.Count;
            if (_strIdxs.ContainsKey(str))
            {
                return _strIdxs[str];
            }
            _strIdxs[str] = idx;
            return -1;
        }
    }
    
    /// <summary>
    /// Output buffer made of byte chunks kept in append order.
    /// </summary>
    class Strap
    {
        public List<Byte[]> _chunks = new List<Byte[]>();

        /// <summary>
        /// Copies the first size bytes into a fresh chunk, so the caller may reuse its scratch
        /// buffer.
        /// </summary>
        public void Append(Byte[] buf, int size)
        {
            var chunk = new byte[size];
            System.Array.Copy(buf, chunk, size);
            this._chunks.Add(chunk);
        }
    }
}
