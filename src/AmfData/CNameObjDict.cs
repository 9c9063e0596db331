/*
 * Holds a string-keyed object map tagged with a class name and offers typed getters; each getter
 * reads through the indexer, so a missing key throws KeyNotFoundException.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AmfData{
	public class CNameObjDict : Dictionary<string, object>
	{
		private string m_className;

		public CNameObjDict(string name="")
		{
			m_className = name;
		}

		public string className
		{
			get{
				return m_className;
			}
		}

		public string Str(string key) {
			return this[key].ToString ();
		}

		public int Int(string key) {
			object  obj = this [key];

			if (obj is uint) {
				uint val = (uint)(obj);

				// If any of bits 28–31 is set, OR-ing fills the top three bits, so 0x10000000
				// becomes 0xF0000000, which reads as -268435456.
				if ((val >> 28) > 0) {
					val |= 0xE0000000;
				}

				return (int)(val);

			} else {
				return Convert.ToInt32 (obj);
			}
		}

		public CNameObjDict Obj(string key) {
			return this[key] as CNameObjDict;
		}

		public CMixArray Ary(string key) {
			return this[key] as CMixArray;
		}

		public override string ToString ()
		{
			return string.Format ("CNameObjDict[{0}]", this.Count);
		}
	}
}
