using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Fenleza.Data
{
	/// <summary>
	/// this collection stores all kinds of data in Memo field.
	/// DBMemo handle this data by string idx.
    /// it's quite simple;
	/// </summary>
	public class DBMemo
	{
		public string Name;
		/// <summary>
		/// Hashtable with its default comparer: keys are case-sensitive and enumerate in no set
		/// order, so GetMemoStr may list pairs in any order.
		/// </summary>
		private Hashtable Data;

		public string this[string idx]
		{
			get { return (string) Data[idx]; }
			// The setter adds or overwrites. Add, by contrast, refuses an existing key.
			set { Data[idx] = value; }
		}

		public int Count
		{
			get { return Data.Count; }
		}

		public bool Contains(string idx)
		{
			return Data.ContainsKey(idx);
		}

		public ICollection Keys
		{
			get { return Data.Keys; }
		}

		public ICollection Values
		{
			get { return Data.Values; }
		}

		public DBMemo()
		{
			Data = new Hashtable();
			Name = "";
		}

		public DBMemo(string AName)
		{
			Data = new Hashtable();
			Name = AName;
		}

		/// <summary>
		/// Returns 1 and keeps the old value when the key exists; returns 0 when the pair is
		/// inserted.
		/// </summary>
		public int Add(string Idx, string Value)
		{
			if (Data.ContainsKey(Idx)) 
			{
				return 1;
			}
			Data.Add(Idx, Value);
			return 0;
		}

        public int Add(string Idx, int Value)
        {
            return Add(Idx, Value.ToString());
        }

        public int Add(string Idx, double Value)
        {
            return Add(Idx, Value.ToString());
        }

		/// <summary>
		/// Writes the Name line, empty for a memo without a name, then one "key=value" line per
		/// entry. Create always reads the first line as Name.
		/// </summary>
		public string GetMemoStr() 
		{
			string	memostr = Name + "\r\n";

			foreach (string strKey in Data.Keys)
			{
				memostr += strKey + "=" + ((string)Data[strKey]) + "\r\n";
			}

			return memostr;
		}

        public void Create(string AMemo)
        {
            // The memo must contain a CRLF. Otherwise IndexOf gives -1 and Substring throws.
            int CPos = AMemo.IndexOf("\r\n");
            Name = AMemo.Substring(0, CPos);
            int pos = AMemo.IndexOf("\r\n", CPos + 2);
            CPos = CPos + 2;
            while (CPos < AMemo.Length)
            {
                if (pos >= AMemo.Length) break;
                // Parsing stops at the first empty line, or when no further CRLF follows. A last
                // pair without a trailing CRLF is not read.
                if (pos <= CPos) break;
                int p;          
                string pair = AMemo.Substring( CPos, pos - CPos );
                p = pair.IndexOf('=');
                // Lines with no '=', or starting with '=', are skipped.
                if (p > 0)
                {
                    string idx = pair.Substring(0,p);
                    string value;
                    if( p == pair.Length - 1 )
                        value = "";
                    else
                        value = pair.Substring(p + 1);
                    // Unlike Add, a repeated key throws ArgumentException here. Existing entries
                    // are not cleared first.
                    Data.Add(idx, value);
                }
                // next pair
                CPos = pos + 2;
                pos = AMemo.IndexOf("\r\n", CPos);
            }
        }

		/// <summary>
		/// The field must exist AND contain a valid string;
		/// AND the string must be convertible into a uint.
		/// 
		/// </summary>
		/// <param name="idx"></param>
		/// <returns></returns>
		public int GetUInt(string idx)
		{
			// -1 means missing, empty or unparsable. Negative numbers parse too, so a stored "-1"
			// looks the same.
			if( ! Data.ContainsKey(idx) )	return -1;
			string val = this[idx];
			if( val.Length == 0 )	return -1;

            try
            {
                return Convert.ToInt32(val);
            }
            catch
            {//eating exception,
            }
            return -1;
		}

        /// <summary>
        /// The field must exist AND contain a valid string;
        /// AND the string must be convertible into a double.
        /// </summary>
        public double GetDouble(string idx)
        {
            // NaN stands for a missing, empty or unparsable value.
            if (!Data.ContainsKey(idx)) return Double.NaN;
            string val = this[idx];
            if (val.Length == 0) return Double.NaN;

            try
            {
                return Convert.ToDouble(val);
            }
            catch
            {//eating exception,
            }
            return Double.NaN;
        }

        public override string ToString()
        {
            return Name + ": " + Count.ToString() + " values";
        }
	}
}
