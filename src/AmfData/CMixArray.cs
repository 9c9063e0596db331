/*
 * Holds an AMF3 array as a fixed-size object array plus a string-keyed dictionary. Both getters
 * hand out the live containers, so callers edit them in place. Only dictionary entries can be
 * added later, because the indexed part's length is set once in the constructor.
 */
using System.Collections.Generic;

namespace AmfData{
	/// <summary>
	/// AMF3 array: an indexed part (Fixed) and a keyed part (Dynamic), both always present.
	/// </summary>
	public class CMixArray
	{
		private readonly object[] m_fixed;
		private readonly Dictionary<string, object> m_dynamic = new Dictionary<string, object>();

		public CMixArray() : this(0)
		{
		}

		public CMixArray(int fixedLength)
		{
			m_fixed = new object[fixedLength];
		}

		public object[] Fixed
		{
			get{
				return m_fixed;
			}
		}

		public Dictionary<string, object> Dynamic
		{
			get{
				return m_dynamic;
			}
		}

		public int FixedLength
		{
			get{
				return m_fixed.Length;
			}
		}

		public object this[string key]
		{
			get{
				// A missing key throws, as Dictionary's indexer does; the setter adds a new entry
				// or replaces an existing one.
				return m_dynamic[key];
			}
			set{
				m_dynamic[key] = value;
			}
		}

		public object this[int index]
		{
			get{
				return m_fixed[index];
			}
			set{
				m_fixed[index] = value;
			}
		}

		public override string ToString ()
		{
			return string.Format ("CMixArray[{0}, {1}]", m_fixed.Length, m_dynamic.Count);
		}
	}
}
