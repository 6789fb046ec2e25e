using System;

using Fenleza.Common;

namespace MelviDex
{
	public class SMClient : GenericObject
	{
		// Persistent Implementation
		public override string Type {get {return "Client";}}

		// Construction/Destruction
		public SMClient(GenericData gd) : base(gd)
		{
		}
	}

	public enum StdConType { Undefined, Fert, Herb, Insec, Fung, PGR, Adjuvant };

	public enum StdOperType { Application };

	/// <summary>
	/// A kind of consumable; the standard ones come from GenericData.Std.
	/// </summary>
	public class SMConType : GenericObject
	{
		// Persistent Attributes
		public StdConType StdType;

		// Persistent Implementation
		public override string Type {get {return "Consumable Type";}}

		// Construction/Destruction
		public SMConType(GenericData gd, StdConType AStdType) : base(gd)
		{
			StdType = AStdType;
			_Name = AStdType.ToString();
		}
	}

	public class SMConsumable : GenericObject
	{
		// Persistent Attributes
		public Guid ConTypeRef;
		public SMValue DefAppRate = new SMValue();

		// Persistent Implementation
		public override string Type {get {return "Consumable";}}

		// Construction/Destruction
		public SMConsumable(GenericData gd, Guid AnUID) : base(gd, AnUID)
		{
		}
	}

	public class SMCrop : GenericObject
	{
		// Persistent Attributes
		public string PlantUOM = "";
		public string PlantRateUOM = "";
		public string HarvestUOM = "";
		public string HarvestRateUOM = "";

		// Persistent Implementation
		public override string Type {get {return "Crop";}}

		// Construction/Destruction
		public SMCrop(GenericData gd, Guid AnUID) : base(gd, AnUID)
		{
		}
	}

	public class SMVariety : GenericObject
	{
		// Persistent Attributes
		public Guid CropRef;

		// Persistent Implementation
		public override string Type {get {return "Variety";}}

		// Construction/Destruction
		public SMVariety(GenericData gd, Guid AnUID) : base(gd, AnUID)
		{
		}
	}
}
