/*
 * Models a farm owned by a client, stored as the client's Guid and looked up in the shared master
 * data whenever needed. Both its signature and its saving go through that client first, so the
 * client must already be in the master data.
 */
using System;

namespace MelviDex
{
	
	public class SMFarm : GenericObject
	{
		// Persistent Attributes
		public Guid ClientRef;

		// Persistent Implementation
		public override string Type {get {return "Farm";}}

		// Derived Implementations
		public override string Signature {get {return _Master[ClientRef].Signature + Type + _Name.ToLower().Replace(" ", "");}}

		// Derived Attributes
		public SMClient Client {get {return _Master[ClientRef] as SMClient;}}

		// Construction/Destruction
		public SMFarm(GenericData gd, Guid AClient) : base(gd)
		{
			ClientRef = AClient;
		}
		
		public SMFarm(GenericData gd, Guid AnUID, Guid AClient) : base(gd, AnUID)
		{
			ClientRef = AClient;
		}

		public SMFarm(GenericData gd, SMFarm APrototype) : base(gd, APrototype)
		{
		}

		// Persistence
		public override int Save(GenericData AMaster)
		{
			// The owning client is saved before the farm itself.
			Client.Save(AMaster);
			return base.Save(AMaster);
		}
	}
}
