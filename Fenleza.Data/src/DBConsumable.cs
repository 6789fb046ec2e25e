/*
 * Turns rows of the Consumables table into SMConsumable objects, reading different columns
 * depending on whether DBMan reports a PAM database. Load fetches one row by ID, LoadChemicals and
 * LoadFertilizers select the rows of each kind, and LoadAllVRTConsumables builds and saves every
 * row those two return. For PAM rows, GetConType maps the PAM type and the first letter of
 * ChemType to a standard consumable type, while GetVRTConType sorts chemical kinds into fertiliser
 * or chemical.
 */
using System;
using System.Linq;
using System.Data;


using MelviDex;		// generic consumable
using Fenleza.Common;

namespace Fenleza.Data
{
    public static class DBConsumable
    {
        public static SMConsumable Load(GenericData gdr, int AnID)
        {
            // Returns null when no row has this ConID.
            DataRow row = DBMan.SelectFirst("Consumables", "WHERE [ConID]=" + AnID);
            if (row == null) return null;

            return Create(gdr, row);
        }

		private static SMConsumable Create(GenericData gdr, DataRow row)
		{
            SMConsumable cons = new SMConsumable(gdr, new Guid((string)row["GUID"]));
            cons.ID = new DBInt(row["ConID"]).ToString();

            int type;
            // PAM rows carry Consumable, Type, ChemType, ApplUnits and DefaultRate; other rows
            // carry ConsumableName and ConType.
            if (DBMan.IsPAM)
            {
				cons.Name = (string)row["Consumable"];
	            type = new DBInt(row["Type"]);
                string sChemType;
                // Only the first character of ChemType is used as the chemical kind; a null column
                // becomes "???" so that a character still exists.
                if (row["ChemType"] != DBNull.Value)
                    sChemType = (string)row["ChemType"];
                else
                    sChemType = "???";
                // A failed lookup or cast is logged and ConTypeRef keeps whatever SMConsumable
                // gave it, so one bad row does not end the load.
                try
                {
                    cons.ConTypeRef = DBConsumable.GetConType(gdr, (DBPAMConType)type, (DBChemType)sChemType[0]).UID;
                }
                catch (Exception exc)
                {
                    Log.Err("DBConsumable: Invalid Consumable Type: Consumable=" + cons.Name + ", Type=" +
                        type + ", ChemType=" + sChemType, exc);
                }

                // The rate's unit comes from ApplUnits, converted through DBUOMType; DefaultRate
                // then sets the value within that rate.
                if (row["ApplUnits"] != DBNull.Value)
                    cons.DefAppRate = new SMValue(DBUnits.GetUOM((DBUOMType)((int)row["ApplUnits"])));
                if (row["DefaultRate"] != DBNull.Value)
                    cons.DefAppRate.Val = (double)row["DefaultRate"];
            }
            else
            {	// I have to allow for the possibility of nuill entries in HandyConsumable table.
				// The name is written back into the DataRow itself, so the caller's table also
				// shows Undefined afterwards.
				if (row["ConsumableName"] == DBNull.Value)
					row["ConsumableName"] = "Undefined";
				
				cons.Name = (string)row["ConsumableName"];
                type = new DBInt(row["ConType"]);
                // Only ConType 2, the value LoadFertilizers selects on, counts as fertiliser here;
                // chemical rows with ConType 0 end up Undefined.
                if (type == 2)
                    cons.ConTypeRef = gdr.Std(StdConType.Fert).UID;
                else
                    cons.ConTypeRef = gdr.Std(StdConType.Undefined).UID;
            }
            return cons;
        }

        /// <summary>
        /// Load all, store awy.
        /// Use when PAM is the master and this is VRT
        /// </summary>
        public static int LoadAllVRTConsumables(GenericData gdr)
        {
            // Chemicals are built and saved first, then fertilisers; the return value is always 0.
            DataTable t = LoadChemicals();
            foreach (DataRow row in t.Rows)
            {
                SMConsumable cons = Create(gdr, row);
                cons.Save(gdr);
            }

            t = LoadFertilizers();
            foreach (DataRow row in t.Rows)
            {
                SMConsumable cons = Create(gdr, row);
                cons.Save(gdr);
            }
            return 0;
        }

        public static DataTable LoadFertilizers()
        {
            // In PAM, only rows marked CurrentlyInUse with Type 1 or 9 are fertilisers; SQL Server
            // compares the flag with <>0 while Access uses TRUE.
            if (DBMan.IsPAM)
            {
                if (DBMan.IsMSSQL)
                    return DBMan.Select("Consumables", "WHERE [CurrentlyInUse]<>0 AND ([Type]=1 OR [Type]=9)");
                else
                    return DBMan.Select("Consumables", "WHERE [CurrentlyInUse]=TRUE AND ([Type]=1 OR [Type]=9)");
            }
            else
                return DBMan.Select("Consumables", "WHERE [ConType]=2");	// fert container
        }

        public static DataTable LoadChemicals()
        {
            // PAM chemicals are in-use rows of Type 2, with the same SQL Server and Access split
            // for the flag as LoadFertilizers.
            if (DBMan.IsPAM && DBMan.IsMSSQL)
                return DBMan.Select("Consumables", "WHERE [CurrentlyInUse]<>0 AND [Type]=2");
            else
                if (DBMan.IsPAM)
                    return DBMan.Select("Consumables", "WHERE [CurrentlyInUse]=TRUE AND [Type]=2");
                else
                    return DBMan.Select("Consumables", "WHERE [ConType]=0");	// chem container

        }

		public static SMConType GetConType(GenericData gdr, DBPAMConType AConType, DBChemType AChemType)
		{
			// Nutrient and fertiliser PAM types return Fert whatever the chemical kind; any other
			// PAM type falls through to the chemical kind.
			switch (AConType)
			{
				case DBPAMConType.ctIsNutrient:
                case DBPAMConType.ctFert:
                    return gdr.Std(StdConType.Fert);
				default:
					break;
			}


			// Seed dressings, attractants and unlisted kinds all map to Undefined.
			switch (AChemType)
			{
				case DBChemType.cCTHerbicide:
				case DBChemType.cCTDefoliant:
                    return gdr.Std(StdConType.Herb);
				case DBChemType.cCTInsecticide:
				case DBChemType.cCTRodenticide:
                    return gdr.Std(StdConType.Insec);
				case DBChemType.cCTFungicide:
                    return gdr.Std(StdConType.Fung);
				case DBChemType.cCTRegulator:
                    return gdr.Std(StdConType.PGR);
                case DBChemType.cCTSprayingOil:
                case DBChemType.cCTWettingAgent:
                case DBChemType.cCTAdjuvant:
                    return gdr.Std(StdConType.Adjuvant);
                case DBChemType.cCTSeedDressing:
                case DBChemType.cCTAttractant:
                    return gdr.Std(StdConType.Undefined);
                case DBChemType.cCTFertiliser:
                case DBChemType.cCTOrganic:
                    return gdr.Std(StdConType.Fert);
				default:
                    return gdr.Std(StdConType.Undefined);
			}
		}

        public static DBVRTConType GetVRTConType(DBChemType AChemType)
        {
            switch (AChemType)
            {
                // Fertiliser and organic give the fertiliser type, as GetConType treats them;
                // every other kind is a chemical.
                case DBChemType.cCTFertiliser:
                case DBChemType.cCTOrganic:
                    return DBVRTConType.ctVRTFert;
                default:
                    return DBVRTConType.ctVRTChem;
            }
        }
    }
}
