/*
 * Keeps keys and values in two parallel ArrayLists that are matched by position. Add appends to
 * both lists, and the indexer finds the key's position in the key list and then reads or writes
 * the value at that same position.
 */
using System;
using System.Collections;
using Fenleza.Map;

namespace Fenleza.Common
{
	public class DataList
	{
		private ArrayList _Keys;
		public ArrayList Keys
		{
			get { return _Keys; }
		}

		private ArrayList _Values;
		public ArrayList Values
		{
			get { return _Values; }
		}

		public object this[object AKey]
		{
			get
			{
				// A missing key gives IndexOf -1, which makes the ArrayList throw; a duplicate key
				// resolves to its first occurrence.
				return _Values[_Keys.IndexOf(AKey)];
			}
			set
			{
				_Values[_Keys.IndexOf(AKey)] = value;
			}
		}

		public DataList()
		{
			_Keys = new ArrayList();
			_Values = new ArrayList();
		}

		public void Clear()
		{
			_Keys.Clear();
			_Values.Clear();
		}

		public void ClearValues()
		{
			for (int i = 0; i < _Values.Count; i++)
			{
				// The keys and the count stay as they are; only the values become null.
				Values[i] = null;
			}
		}

		public void Add(object AKey, object AValue)
		{
			_Keys.Add(AKey);
			_Values.Add(AValue);
		}

		public bool ContainsKey(object AKey)
		{
			return _Keys.Contains(AKey);
		}
	}
}
