/*
 * Models a paddock on a farm, stored as the farm's Guid and looked up in the master data. Its
 * signature chains through farm and client, so a paddock named "Top Field" gets the farm's
 * signature followed by "Paddocktopfield".
 */
using System;

namespace MelviDex
{
	public class SMPaddock : GenericObject
	{
		// Persistent Attributes
		public Guid FarmRef;

		// Persistent Implementations
		public override string Type {get {return "Paddock";}}

		// Derived Implementations
		public override string Signature {get {return Farm.Signature + Type + _Name.ToLower().Replace(" ", "");}}

		// Derived Attributes
		public SMFarm Farm {get {return _Master[FarmRef] as SMFarm;}}

		// Construction/Destruction
		public SMPaddock(SMFarm AFarm) : base(AFarm.Master)
		{
			FarmRef = AFarm.UID;
		}
		
		public SMPaddock(GenericData gd, Guid AFarm) : base(gd)
		{
			FarmRef = AFarm;
		}
		
		public SMPaddock(GenericData gd, Guid AnUID, Guid AFarm) : base(gd, AnUID)
		{
			FarmRef = AFarm;
		}

		public SMPaddock(GenericData gd, SMPaddock APrototype) : base(gd, APrototype)
		{
		}

		// Persistence
		public override int Save(GenericData AMaster)
		{
			// Saving cascades upward: the farm saves its client, then itself, and then this
			// paddock is saved.
			Farm.Save(AMaster);
			return base.Save(AMaster);
		}
	}
}
