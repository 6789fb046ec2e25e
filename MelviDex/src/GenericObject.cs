using System;

namespace MelviDex
{
	/// <summary>
	/// What every setup object kept in a GenericData shows.
	/// </summary>
	public interface ISetupObject
	{
		Guid UID {get;}
		string Name {get;}
		string Type {get;}
		string Signature {get;}
	}

	/// <summary>
	/// Base of the setup objects. Name "Client" of type "Client" yields signature "Clientclient".
	/// </summary>
	public abstract class GenericObject : ISetupObject
	{
		// Persistent Attributes
		protected Guid _UID;
		protected string _Name = "";
		public string ID = "";

		public Guid UID {get {return _UID;}}
		public string Name {get {return _Name;} set {_Name = value;}}

		// Persistent Implementation
		public abstract string Type {get;}

		// Derived Implementations
		public virtual string Signature {get {return Type + _Name.ToLower().Replace(" ", "");}}

		// Derived Attributes
		protected GenericData _Master;
		public GenericData Master {get {return _Master;}}

		// Construction/Destruction
		public GenericObject(GenericData gd) : this(gd, Guid.NewGuid())
		{
		}

		public GenericObject(GenericData gd, Guid AnUID)
		{
			_Master = gd;
			_UID = AnUID;
		}

		public GenericObject(GenericData gd, GenericObject APrototype) : this(gd, APrototype.UID)
		{
			_Name = APrototype.Name;
			ID = APrototype.ID;
		}

		// Persistence
		/// <summary>
		/// Stores this object in AMaster, replacing one of the same UID; 0 on success.
		/// </summary>
		public virtual int Save(GenericData AMaster)
		{
			AMaster.Put(this);
			return 0;
		}

		public int Save()
		{
			return Save(_Master);
		}
	}
}
