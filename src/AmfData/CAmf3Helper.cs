using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace AmfData{
	/// <summary>
	/// Reads and writes plain values through the Amf codec. Arrays come back as CMixArray, integers
	/// as int, doubles as double, dates as UTC DateTime, Null and Undefined as null.
	/// </summary>
	public static class CAmf3Helper
	{
		/// <summary>
		/// Null when the bytes do not hold a whole value.
		/// </summary>
		public static object GetObject(byte[] bytes) {
			var amf = new Amf();
			if (amf.Decode(bytes, bytes.Length) < 0) {
				return null;
			}
			return ToObject(amf);
		}

		public static void Write(Stream stream, object data) {
			var bytes = ToAmf(data).SerializeAmf().ToArray();
			stream.Write(bytes, 0, bytes.Length);
		}

		static object ToObject(Amf amf) {
			switch (amf.GetAmfType()) {
				case Amf.AmfType.True:
					return true;
				case Amf.AmfType.False:
					return false;
				case Amf.AmfType.Integer:
					return amf.IntValue();
				case Amf.AmfType.Double:
					return amf.DoubleValue();
				case Amf.AmfType.String:
					return amf.ToStr();
				case Amf.AmfType.Date:
					return amf.DateValue();
				case Amf.AmfType.Array:
					var result = new CMixArray(amf.IndexedSize());
					for (int i = 0; i < result.FixedLength; i++) {
						result[i] = ToObject(amf[i]);
					}
					foreach (var key in amf.Keys) {
						result[key] = ToObject(amf[key]);
					}
					return result;
				default:
					return null;
			}
		}

		/// <summary>
		/// Whole numbers outside the int range and floats go out as doubles; a bool goes out as the
		/// integer 1 or 0, as Amf writes it. Dictionaries and lists become arrays.
		/// </summary>
		static Amf ToAmf(object data) {
			if (data == null) {
				return new Amf();
			}
			if (data is Amf) {
				return (Amf)data;
			}
			if (data is string) {
				return (string)data;
			}
			if (data is bool) {
				return (bool)data;
			}
			if (data is int || data is short || data is byte || data is sbyte || data is ushort) {
				return Convert.ToInt32(data);
			}
			if (data is long || data is uint || data is ulong) {
				var value = Convert.ToDouble(data);
				if (value >= int.MinValue && value <= int.MaxValue) {
					return (int)value;
				}
				return value;
			}
			if (data is float || data is double || data is decimal) {
				return Convert.ToDouble(data);
			}
			if (data is Enum) {
				return Convert.ToInt32(data);
			}
			if (data is DateTime) {
				return (((DateTime)data).ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
			}

			var result = new Amf();
			// Unset turns the node into an Array, so an empty collection stays an empty array.
			result.Unset(string.Empty);
			var mixArray = data as CMixArray;
			if (mixArray != null) {
				foreach (var item in mixArray.Fixed) {
					result.Add(ToAmf(item));
				}
				foreach (var pair in mixArray.Dynamic) {
					result[pair.Key] = ToAmf(pair.Value);
				}
				return result;
			}
			var dictionary = data as IDictionary;
			if (dictionary != null) {
				foreach (DictionaryEntry entry in dictionary) {
					result[entry.Key.ToString()] = ToAmf(entry.Value);
				}
				return result;
			}
			var list = data as IEnumerable;
			if (list != null) {
				foreach (var item in list) {
					result.Add(ToAmf(item));
				}
				return result;
			}
			return data.ToString();
		}
	}
}
