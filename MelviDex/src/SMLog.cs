using System;
using System.Data;

namespace MelviDex
{
	/// <summary>
	/// Processing log of one paddock, season and operation; its rows are in Records. Its signature
	/// is the paddock's plus "Season2012" and "Operationproductapplication", say.
	/// </summary>
	public class SMLog : GenericObject
	{
		// Persistent Attributes
		public Guid PaddockRef;
		public int Season;
		public string Operation;
		public string Description = "";
		public string CSSignature = "";
		private DataTable _Records = new DataTable();

		// Persistent Implementation
		public override string Type {get {return "Processing Log";}}

		// Derived Implementations
		public override string Signature {get {return Paddock.Signature + "Season" + Season + "Operation" + Operation.ToLower().Replace(" ", "");}}

		// Derived Attributes
		public SMPaddock Paddock {get {return _Master[PaddockRef] as SMPaddock;}}
		public DataTable Records {get {return _Records;}}
		public int Count {get {return _Records.Rows.Count;}}
		public string XColumn {get {return "Longitude";}}
		public string YColumn {get {return "Latitude";}}

		// Construction/Destruction
		public SMLog(GenericData gd, Guid APaddock, int ASeason, string AnOperation) : base(gd)
		{
			PaddockRef = APaddock;
			Season = ASeason;
			Operation = AnOperation;
		}

		/// <summary>
		/// Starts a fresh table with the standard columns of the operation, in this order, so that
		/// importers may fill them by position.
		/// </summary>
		public void CreateColumns(StdOperType AnOperation)
		{
			_Records = new DataTable(_Name);
			switch (AnOperation)
			{
				case StdOperType.Application:
					AddColumn("Latitude", typeof(double));
					AddColumn("Longitude", typeof(double));
					AddColumn("Elevation", typeof(double));
					AddColumn("Time", typeof(DateTime));
					AddColumn("Distance", typeof(double));
					AddColumn("Heading", typeof(double));
					AddColumn("Swath Width", typeof(double));
					AddColumn("Source", typeof(int));
					break;
			}
		}

		public void AddColumn(string AName, Type AType)
		{
			_Records.Columns.Add(AName, AType);
		}

		public void BeginLoadData()
		{
			_Records.BeginLoadData();
		}

		public void EndLoadData()
		{
			_Records.EndLoadData();
		}

		// Persistence
		public override int Save(GenericData AMaster)
		{
			// The paddock, and through it farm and client, is stored before the log.
			Paddock.Save(AMaster);
			return base.Save(AMaster);
		}
	}
}
