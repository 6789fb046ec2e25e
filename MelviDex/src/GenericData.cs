using System;
using System.Collections.Generic;

namespace MelviDex
{
	/// <summary>
	/// The store of setup objects, by UID, in the order they were first stored.
	/// </summary>
	public class GenericData
	{
		private List<GenericObject> _Items = new List<GenericObject>();
		private Dictionary<Guid, GenericObject> _ByUID = new Dictionary<Guid, GenericObject>();
		private Dictionary<StdConType, SMConType> _Std = new Dictionary<StdConType, SMConType>();

		/// <summary>
		/// The folder the data was read from.
		/// </summary>
		public string Source = "";

		public int Count {get {return _Items.Count;}}

		/// <summary>
		/// Null when no object has this UID.
		/// </summary>
		public GenericObject this[Guid AnUID]
		{
			get
			{
				GenericObject Res;
				_ByUID.TryGetValue(AnUID, out Res);
				return Res;
			}
		}

		/// <summary>
		/// The objects of one type, e.g. gd["Processing Log"].
		/// </summary>
		public List<ISetupObject> this[string AType]
		{
			get
			{
				List<ISetupObject> Res = new List<ISetupObject>();
				foreach (GenericObject go in _Items)
					if (go.Type == AType)
						Res.Add(go);
				return Res;
			}
		}

		public bool Contains(Guid AnUID)
		{
			return _ByUID.ContainsKey(AnUID);
		}

		/// <summary>
		/// The standard consumable type of that kind, created and stored on first use.
		/// </summary>
		public SMConType Std(StdConType AType)
		{
			SMConType Res;
			if (!_Std.TryGetValue(AType, out Res))
			{
				Res = new SMConType(this, AType);
				Res.Save();
				_Std.Add(AType, Res);
			}
			return Res;
		}

		internal void Put(GenericObject AnObject)
		{
			GenericObject Old;
			if (_ByUID.TryGetValue(AnObject.UID, out Old))
				_Items[_Items.IndexOf(Old)] = AnObject;
			else
				_Items.Add(AnObject);
			_ByUID[AnObject.UID] = AnObject;
		}

		internal void Remove(Guid AnUID)
		{
			GenericObject Old;
			if (_ByUID.TryGetValue(AnUID, out Old))
			{
				_Items.Remove(Old);
				_ByUID.Remove(AnUID);
			}
		}
	}
}
