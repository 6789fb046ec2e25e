/*
 * Holds a record's reference id, season, description and source, plus a table of named string
 * properties. The string indexer returns an empty string for an unknown name on read and adds the
 * name on write, so properties need no prior declaration. Clone copies the fields and makes a
 * shallow copy of the property table, so the clone can gain or change properties without affecting
 * the original.
 */
using System;
using System.Collections;

namespace Fenleza.Common
{
	public class GenericMethadata
	{
		#region Fields
		public Guid ObjRef = Guid.Empty;
		public int Season = -1;
		public string Description = "";
		public string Source = "";
		private Hashtable Properties;
		#endregion

		#region Implementation
		public GenericMethadata()
		{
			Properties = new Hashtable();
		}
		#endregion

		#region Properties
		public string this[string str]
		{
			get
			{
				if (Properties.ContainsKey(str))
				{
					return (string)Properties[str];
				}
				else
				{
					return "";
				}
			}
			set
			{
				if (Properties.ContainsKey(str))
				{
					Properties[str] = value;
				}
				else
				{
					Properties.Add(str, value);
				}
			}
		}

		public ICollection Keys
		{
			get
			{
				return Properties.Keys;
			}
		}

		public ICollection Values
		{
			get
			{
				return Properties.Values;
			}
		}

		public int Count
		{
			get
			{
				return Properties.Count;
			}
		}

		public override string ToString()
		{
			string Res = "";
			// A season of zero or less, including the default -1, prints as (NA). For example,
			// season 3 with description "x" gives "-3-x".
			if (Season > 0)
			{
				Res = Res + "-" + Season.ToString();
			}
			else
			{
				Res += "(NA)";
			}

			if (Description.Length > 0)
			{
				Res = Res + "-" + Description;
			}

			return Res;
		}

		public GenericMethadata Clone()
		{
			GenericMethadata Res = new GenericMethadata();
			Res.ObjRef = this.ObjRef;
			Res.Season = this.Season;
			Res.Description = this.Description;
			Res.Source = this.Source;
			Res.Properties = this.Properties.Clone() as Hashtable;
			return Res;
		}

		#endregion
	}
}
