/*
 * Collects small database helpers: a generated resource accessor, a routine that gives GUIDs to
 * rows lacking them, unit-of-measure and culture lookup tables, SQL text builders for UPDATE and
 * INSERT, and loaders that turn table rows into map metadata, map images, crops, varieties and map
 * layer groups. UpdateQuery and InsertQuery gather column/value pairs through their DBValueQuery
 * base and render themselves as SQL text, which DBUids, DBMetaData and DBImageLayer hand to DBMan
 * to run. DBConnection reads two configuration files from the application folder when Load is
 * called and exposes the parsed flags and names through static properties, which stay at their
 * defaults until then. DBInt and DBColor turn raw column values into ints and RGB parts for the
 * loaders and callers.
 */
using System;
using System.Collections;

using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;

namespace Fenleza.Data.Properties 
{
    /// <summary>
    /// Strongly typed accessor for the assembly's embedded strings; every lookup goes through the
    /// lazily created ResourceManager and the optional Culture override.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources 
    {
        /// <summary>
        /// Built on the first read of ResourceManager and reused after that.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Null until Culture is set; GetString given a null culture uses the current thread's UI
        /// culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // The manager is built only the first time; its base name ties lookups to the
                // embedded resource named after this namespace and class, inside this assembly.
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Fenleza.Data.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            // The field is static, so setting it changes every later lookup through this class on
            // all threads.
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to ---All---.
        /// </summary>
        internal static string STR_ALL {
            get {
                // Passes resourceCulture, so the text follows Culture when it is set and the
                // thread's UI culture otherwise.
                return ResourceManager.GetString("STR_ALL", resourceCulture);
            }
        }
    }
}

namespace Fenleza.Data
{
    /// Fixes PAM tables whose rows are required to have GUIDs but have none.
    /// Each such row is updated with a unique GUID, located by its key columns (IDs).
    public static class DBUids
    {
        /// A list of tables with their primary keys.
        private static Hashtable Tabs;

        /// <summary>
        /// Returns false only when the table is not registered; otherwise returns true whether or
        /// not any row was updated. It loads every row whose GUID is null, then issues one UPDATE
        /// per row, finding it by its key values and writing a fresh GUID. For VRTApplicant with
        /// ProjectID 5 and ApplicantNo 2 the filter is WHERE [ProjectID]=5 AND [ApplicantNo]=2.
        /// </summary>
        public static bool Fix (OleDbConnection AConnection, string ATableName)
        {
            // Tabs maps a table name to a KeyType; it is filled by the static constructor before
            // Fix first runs.
            if (!Tabs.ContainsKey(ATableName))
                return false;

            // Only rows still missing a GUID come back, so running Fix again after a full pass
            // finds none and changes nothing.
            DataTable tb = DBMan.DirectLoadTable(AConnection, ATableName, "WHERE [GUID] IS NULL");
            if(tb.Rows.Count > 0)
            {
                Common.Log.Msg("Data Table "+AConnection.DataSource+"/"+ATableName+" does not contains GUIDs. " + tb.Rows.Count + " GUIDs will be created.");
                string sfilter = "";
                KeyType kt = Tabs[ATableName] as KeyType;
                foreach (DataRow r in tb.Rows)
                {
                    // pk1 is used unconditionally, so every registered table needs at least one
                    // key column. Key values go into the SQL unquoted through ToString, so key
                    // columns are expected to be numeric.
                    sfilter = "WHERE [" + kt.pk1 + "]=" + r[kt.pk1].ToString();
                    // An empty column name skips that key position, which lets shorter keys leave
                    // pk2 or pk3 blank.
                    if (kt.pk2.Length > 0)
                        sfilter += " AND [" + kt.pk2 + "]=" + r[kt.pk2].ToString();
                    if (kt.pk3.Length > 0)
                        sfilter += " AND [" + kt.pk3 + "]=" + r[kt.pk3].ToString();

                    // The load and every update both use AConnection; each row gets its own
                    // statement rather than one batch.
                    UpdateQuery Q = new UpdateQuery(ATableName, sfilter);
                    // The GUID is written as braced upper-case text, the same form DBMetaData uses
                    // in its MasterGUID filters.
                    Q.Add("GUID", "{" + Guid.NewGuid().ToString().ToUpper() + "}");
                    DBMan.ExecDirect(AConnection, Q);
                }
                // The logged count is the number of rows found by the load, not a count confirmed
                // by the updates.
                Common.Log.Msg(tb.Rows.Count.ToString() + " GUIDs have been created sucessfully.");
            }
            return true;
        }

        /// <summary>
        /// Only VRTApplicant is registered, keyed by ProjectID and ApplicantNo, so Fix returns
        /// false for every other table.
        /// </summary>
        static DBUids()
        {
            Tabs = new Hashtable();
            Tabs.Add("VRTApplicant", new KeyType("ProjectID", "ApplicantNo"));
        }

        /// <summary>
        /// Holds up to three key column names; an empty string marks an unused position, which Fix
        /// tests by Length.
        /// </summary>
        private class KeyType
        {
            public string pk1;
            public string pk2;
            public string pk3;

            public KeyType()
            {
                pk1 = ""; pk2 = ""; pk3 = "";
            }

            public KeyType(string k1, string k2)
            {
                pk1 = k1; pk2 = k2; pk3 = "";
            }
        }

    }

    /// <summary>
    /// Container for ID and Text reference for combo boxes.
    /// </summary>
    public class IDRef
    {
        /// <summary>
        /// -1 when the parameterless constructor is used.
        /// </summary>
        public int ID;
        public string Text;

        public IDRef()
        {
            ID = -1;
            Text = "";
        }

        public IDRef(int AnID, string AText)
        {
            ID = AnID;
            Text = AText;
        }

        /// <summary>
        /// A combo box shows each item's ToString when no display member is set, so the list shows
        /// Text while ID stays with the item.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }
    }

    /// Device and Application Units
    public class DBUnits
    {

        /// <summary>
        /// Maps a unit enum value to its short symbol. unUndefined and any value with no case both
        /// give an empty string, so callers can't tell them apart.
        /// </summary>
        public static string GetUOM(DBUOMType uom)
        {
            switch (uom)
            {
                case (DBUOMType.unUndefined):
                    return "";

                case (DBUOMType.unGrams):
                    return "g";

                case (DBUOMType.unKilograms):
                    return "kg";

                case (DBUOMType.unTonnes):
                    return "t";

                case (DBUOMType.unMilligrams):
                    return "mg";

                case (DBUOMType.unMilliLitres):
                    return "ml";

                case (DBUOMType.unLitres):
                    return "l";

                case (DBUOMType.unSqMetres):
                    return "m2";

                case (DBUOMType.unHectares):
                    return "ha";

                case (DBUOMType.unCentimeters):
                    return "cm";

                case (DBUOMType.unMetres):
                    return "m";

                case (DBUOMType.unKilometres):
                    return "km";

                case (DBUOMType.unEach):
                    return "ea";

                case (DBUOMType.unHead):
                    return "head";

                case (DBUOMType.unPlants):
                    return "plant";

                case (DBUOMType.unPounds):
                    return "lb";

                case (DBUOMType.unTons):
                    return "ton";

                case (DBUOMType.unOunces):
                    return "oz";

                case (DBUOMType.unGallons):
                    return "gal";

                case (DBUOMType.unAcres):
                    return "ac";

                case (DBUOMType.unInches):
                    return "in";

                case (DBUOMType.unFeet):
                    return "ft";

                case (DBUOMType.unYards):
                    return "yd";

                case (DBUOMType.unMiles):
                    return "mi";

                case (DBUOMType.unMM):
                    return "mm";

                case (DBUOMType.unMMPerHa):
                    // Rate units use a unit1per-1 notation: millimetres per hectare is mm1ha-1,
                    // the same shape GetComplexUOM builds.
                    return "mm1ha-1";

                case (DBUOMType.unInPerAc):
                    return "in1ac-1";

                case (DBUOMType.unKiloLitres):
                    return "kl";

                case (DBUOMType.unMegaLitres):
                    return "Ml";

                // US and imperial bales get separate symbols, usbale and ukbale.
                case (DBUOMType.unBales):
                    return "usbale";

                case (DBUOMType.unPints):
                    return "pt";

                case (DBUOMType.unQuarts):
                    return "qt";

                case (DBUOMType.un1000Seeds):
                    return "kSeed";

                case (DBUOMType.unCubicMetres):
                    return "m3";

                case (DBUOMType.unFluidOunceUS):
                    return "usfloz";

                case (DBUOMType.unFluidOunceUK):
                    return "ukfloz";

                case (DBUOMType.unBales_Imperial):
                    return "ukbale";

                case (DBUOMType.unSqFeet):
                    return "ft2";

                case (DBUOMType.unSqYard):
                    return "yd2";

                case (DBUOMType.unSqInch):
                    return "in2";

                // Integers cast from database columns that match no enum member end up here.
                default:
                    return "";
            }
        }

        public static string GetUOM(int APAMUOM)
        {
            // The cast never fails; an int outside the defined enum values just falls to the
            // default case and gives an empty string.
            return GetUOM((DBUOMType)APAMUOM);
        }

        public static string GetComplexUOM (int AComplexUOM)
        {
            // Two units are packed in one integer: the hundreds give the numerator unit and the
            // last two digits the denominator. For 312, divU is 3 and divP is 12, and the result
            // is the symbol of enum value 3, then 1, then the symbol of value 12, then -1.
            int divU = (int)Math.Floor(AComplexUOM / 100.0);
            int divP = AComplexUOM - divU * 100;
            string sU = GetUOM((DBUOMType)divU);
            string sP = GetUOM((DBUOMType)divP);
            // An empty symbol on either side still leaves the 1 and -1 markers in the result.
            return sU + "1" + sP + "-1";
        }
    }

    //===============================================
    public static class DBCountry
    {
        /// <summary>
        /// Maps country codes 0 to 11 to fixed culture identifiers; any other code falls back to
        /// the same culture as code 0. Every call creates a new CultureInfo.
        /// </summary>
        public static System.Globalization.CultureInfo GetCultureInfo(int ACountryCode)
        {
            switch (ACountryCode)
            {
                case 0:
                    return new System.Globalization.CultureInfo(3081);
                case 1:
                    return new System.Globalization.CultureInfo(5129);
                case 2:
                    return new System.Globalization.CultureInfo(4105);
                case 3:
                    return new System.Globalization.CultureInfo(1033);
                case 4:
                    return new System.Globalization.CultureInfo(7177);
                case 5:
                    return new System.Globalization.CultureInfo(1037);
                case 6:
                    return new System.Globalization.CultureInfo(13322);
                case 7:
                    return new System.Globalization.CultureInfo(11274);
                case 8:
                    return new System.Globalization.CultureInfo(2058);
                case 9:
                    return new System.Globalization.CultureInfo(1046);
                case 10:
                    return new System.Globalization.CultureInfo(2070);
                case 11:
                    return new System.Globalization.CultureInfo(3082);
                default:
                    return new System.Globalization.CultureInfo(3081);
            }
        }

        public static System.Globalization.CultureInfo GetCultureInfo(string ALanguage)
        {
            // Upper-casing and trimming first lets ' ptb ' match PTB; a null language throws at
            // ToUpper.
            switch (ALanguage.ToUpper().Trim())
            {
                // PTB gives the same culture as country code 10, ENU as code 3 and ES as code 11;
                // unknown codes give the culture of code 0.
                case ("PTB"): return new System.Globalization.CultureInfo(2070);
                case ("ENU"): return new System.Globalization.CultureInfo(1033);
                case ("ES"): return new System.Globalization.CultureInfo(3082);
                default: return new System.Globalization.CultureInfo(3081);
            }
        }

    }

    /// Map Layer MetaData Storage
    public static class DBMetaData
    {
        /// <summary>
        /// Replaces all metadata rows for one master: it deletes the rows matching its braced
        /// upper-case GUID, then inserts one row per property. Each row keeps the property's
        /// assembly-qualified type name in MasterType and its Dump text in Flesh, which Load reads
        /// back. Always returns 0.
        /// </summary>
        public static int Save(Guid AMasterUID, Fenleza.Map.MapMetaData AProperties)
        {
            // Deleting first keeps removed properties from lingering and stops repeated saves from
            // duplicating rows.
            DBMan.Delete("MetaData", "WHERE MasterGUID = '{" + AMasterUID.ToString().ToUpper() + "}'");
            for (int i = 0; i < AProperties.Count; i++)
            {
                Fenleza.Map.MapProperty mp = AProperties[i];
                InsertQuery qi = new InsertQuery("MetaData");
                qi.Add("MasterGUID", AMasterUID);
                qi.Add("Signature", mp.Signature);
                qi.Add("Name", mp.Name);
                qi.Add("Description", mp.Description);
                // Load splits this at commas and matches only the first part, the full type name,
                // so the assembly details after it do not affect reloading.
                qi.Add("MasterType", mp.GetType().AssemblyQualifiedName);
                qi.Add("Flesh", mp.Dump());
                DBMan.Exec(qi);                
            }
            return 0;
        }

        /// <summary>
        /// Rebuilds the collection from the master's rows: each property is created from its stored
        /// type name, then given its identity by Create and its content by Parse. A row whose type
        /// has no case is logged and skipped, so only that property is lost.
        /// </summary>
        public static Fenleza.Map.MapMetaData Load(Guid AMasterUID)
        {
            Fenleza.Map.MapMetaData Result = new Fenleza.Map.MapMetaData();
            DataTable tb = DBMan.Select("MetaData", "WHERE MasterGUID = '{" + AMasterUID.ToString().ToUpper() + "}'");
            foreach (DataRow r in tb.Rows)
            {
                string type =(string)r["MasterType"];
                // An assembly-qualified name lists the full type name first, then the assembly
                // name and details, separated by commas; csv[0] is the full type name.
                Fenleza.Common.CSVParser csv = new Fenleza.Common.CSVParser(type, ",");
                Fenleza.Map.MapProperty mp = null;
                switch (csv[0])
                {
                    case "Fenleza.Map.MPDbl": mp = new Fenleza.Map.MPDbl(); break;
                    case "Fenleza.Map.MPInt": mp = new Fenleza.Map.MPInt(); break;
                    case "Fenleza.Map.MPStr": mp = new Fenleza.Map.MPStr(); break;
                    case "Fenleza.Map.MPUID": mp = new Fenleza.Map.MPUID(); break;
                    case "Fenleza.Common.MPColorRanges": mp = new Fenleza.Common.MPColorRanges(); break;
                    case "Fenleza.Common.MPPrecVal": mp = new Fenleza.Common.MPPrecVal(); break;
                    default: Common.Log.Err("Unsupported Map Metadata property: " + csv[0]);
                        break;
                }
                // Skipping after the error log keeps one unsupported property from stopping the
                // rest of the load.
                if (mp == null)
                    continue;

                // Signature, name and description come from their own columns; Parse receives only
                // the Dump text saved in Flesh.
                mp.Create((string)r["Signature"], (string)r["Name"], (string)r["Description"]);
                mp.Parse((string)r["Flesh"]);
                Result.Add(mp);
            }
            return Result;
        } // Load
    }

    /// Container of <see cref="DBValueQuery"/> for data update.
    public class UpdateQuery : Data.DBValueQuery
    {
        public override string SQL
        {
            // SQL and ToString give the same text, so a logged query shows exactly what runs.
            get { return ToString(); }
        }

        /// <summary>
        /// Appended as it stands after the SET list, so it must include the WHERE keyword; an empty
        /// filter leaves a statement that updates every row.
        /// </summary>
        public string Filter = "";

        public UpdateQuery(string ATable)
        {
            TableName = ATable; Create();

        }

        public UpdateQuery(string ATable, string AFilter)
        {
            TableName = ATable; Create();
            Filter = AFilter;
        }

        public override string ToString()
        {
            // Builds UPDATE table SET [c1]=v1,[c2]=v2 followed by the filter. With no columns it
            // returns an empty string instead of a broken statement.
            if (Columns.Count == 0)
                return "";

            string Query = "UPDATE " + TableName + " SET ";
            for (int i = 0; i < Columns.Count; i++)
            {
                // Values are cast to string and inserted as stored, so any SQL quoting must
                // already be in them.
                Query += "[" + (string)Columns[i] + "]" + "=" + (string)Values[i];
                // The comma goes only between items, never after the last one.
                if (i < Columns.Count - 1)
                    Query += ",";
            }
            if (Filter.Length > 0)
            {
                Query += " " + Filter;
            }
            return Query;
        }
    }

    /// Map Images (Map Layers)
    public static class DBImageLayer
    {
        /// <summary>
        /// Returns null when no Images row has that ID or when no file exists at ImagePath, so a
        /// moved file makes the layer load as null. Otherwise it builds a map image from the path
        /// and the stored bounds.
        /// </summary>
        public static Fenleza.Map.MapImage Load(int AnImageId)
        {
            System.Data.DataRow row = Data.DBMan.Select("Images", "ImageID", AnImageId);
            if (row == null)
                return null;

            string simgpath = (string)row["ImagePath"];
            if (!System.IO.File.Exists(simgpath))
                return null;

            Fenleza.Map.MBR bb = new Fenleza.Map.MBR();
            // West and East give the x range, South and North the y range; the casts need these
            // columns to hold doubles.
            bb.xmin = (double)row["West"];
            bb.xmax = (double)row["East"];
            bb.ymin = (double)row["South"];
            bb.ymax = (double)row["North"];

            Fenleza.Map.MapImage Result = new Fenleza.Map.MapImage(simgpath, bb);
            // Without a stored ServerGUID the image gets a new random UID on every load, so that
            // UID differs between calls.
            if (row["ServerGUID"] != System.DBNull.Value)
            {
                Result.UID = new Guid((string)row["ServerGUID"]);
            }
            else
            {
                Result.UID = Guid.NewGuid();
            }
            Result.Name = (string)row["Description"];
            return Result;
        }

        /// <summary>
        /// Points an image row at a new file path, which Load then checks for existence.
        /// </summary>
        public static void Update(int AnImageID, string ANewPath)
        {
            UpdateQuery Q = new UpdateQuery("Images");
            Q.Add("ImagePath", ANewPath);
            Q.Filter = "WHERE ImageID=" + AnImageID;
            DBMan.Exec(Q);
        }

    }

    /// Container of <see cref="DBValueQuery"/> for data insertion.
    public class InsertQuery : Data.DBValueQuery
    {
        public override string SQL
        {
            get { return ToString(); }
        }

        public InsertQuery(string ATable)
        {
            TableName = ATable; Create();

        }

        public override string ToString()
        {
            // Produces INSERT INTO table ([a],[b]) VALUES (x,y), writing columns and values in two
            // passes that pair by position. With no columns it returns an empty string.
            if (Columns.Count == 0)
                return "";

            string Query = "INSERT INTO " + TableName + " (";
            for (int i = 0; i < Columns.Count; i++)
            {
                Query += "[" + (string)Columns[i] + "]";
                if (i < Columns.Count - 1)
                    Query += ",";
            }
            Query += ") VALUES (";

            // This loop walks Values, so the statement is valid only when Values has as many
            // entries as Columns.
            for (int i = 0; i < Values.Count; i++)
            {
                Query += (string)Values[i];
                if (i < Values.Count - 1)
                    Query += ",";
            }
            return Query + ")";
        }

    }

    /// Container for DB colors.
    /// The R,G,B bytes are stored in the same order within the integer value
    public class DBColor
    {
        /// <summary>
        /// Each component lies in 0 to 255, whichever constructor set it.
        /// </summary>
        public int R, G, B;
        public DBColor(System.Drawing.Color c)
        {
            R = c.R; G = c.G; B = c.B;
        }

        public DBColor(object obj)
        {
            // Reads a packed integer with red in the lowest byte: 0x00FF8040 gives R 0x40, G 0x80
            // and B 0xFF, and the top byte is ignored. Convert.ToUInt32 throws on a negative
            // number, so stored values must not be negative.
            uint u = Convert.ToUInt32(obj);
            R = ((int)u) & 0xff;
            G = (((int)u) & 0xff00) >> 8;
            B = (((int)u) & 0xff0000) >>16;
        }
        
        /// RGB bytes are stored in the same order as integer.
        public static explicit operator int(DBColor c)
        {
            // Inverse of the object constructor: R 0x40, G 0x80, B 0xFF packs back to 0xFF8040,
            // and the top byte stays zero.
            return c.R | (c.G << 8) | (c.B << 16);
        }

        public static explicit operator System.Drawing.Color(DBColor c)
        {
            // FromArgb with three components gives a fully opaque color; no alpha is stored.
            return System.Drawing.Color.FromArgb(c.R, c.G, c.B);
        }
    }

    /// Singleton database connection parameters manager.
    /// Provides configuration info by reading .cfg and .config files.
    internal static class DBConnection
    {
        /// <summary>
        /// False until Load succeeds; Load resets it first, so a failed reload also clears an
        /// earlier valid state.
        /// </summary>
        private static bool _IsValid = false;
        /// <summary>
        /// True when any of the UseMSSQL, UseEnterprise or UseMTE flags is on in the XML config.
        /// </summary>
        private static bool _IsMSSQL;
        private static bool _IsPAMCentral;
        private static bool _IsMultiClient;
        private static bool _IsMTE;
        private static bool _IsEnterprise;
        private static string _Server;
        private static string _PamDB;
        private static string _MappingDB;
        private static string _ErrMsg;

        public static bool IsMSSQL
        {
            get { return _IsMSSQL; }
        }

        public static bool IsPAMCentral
        {
            get { return _IsPAMCentral; }
        }

        public static bool IsMultiClient
        {
            get { return _IsMultiClient; }
        }

        public static bool IsMTE
        {
            get { return _IsMTE; }
        }

        public static bool IsEnterprise
        {
            get { return _IsEnterprise; }
        }

        public static string Server
        {
            get { return _Server; }
        }

        public static string PamDB
        {
            get { return _PamDB; }
        }

        public static string MappingDB
        {
            get { return _MappingDB; }
        }

        public static string ErrMsg
        {
            get { return _ErrMsg; }
        }

        public static bool IsValid
        {
            get { return _IsValid; }
        }

        /// <summary>
        /// Chooses between two setups. Without Database.cfg in the app folder it reports a
        /// non-MSSQL setup and is valid. Otherwise it reads flags from Pamexe.config, and only when
        /// an MSSQL-type flag is on does it parse Database.cfg for the server and database names.
        /// Returns 0 on success, 1 on an unexpected error, 2 when the XML can't be read, 3 when
        /// Database.cfg can't be read and 4 when a required name is missing; ErrMsg holds the text
        /// for each nonzero code.
        /// </summary>
        public static int Load()
        {
            _IsValid = false;
            // Names are cleared here but the Is flags are not, so they keep values from an earlier
            // call until they are set again below.
            _Server = ""; _PamDB = ""; _MappingDB = ""; _ErrMsg = "";

            try
            {
                string sFolder = Common.RegMan.AppFolder;
                string fnCfg = sFolder + "\\Database.cfg";
                if (!System.IO.File.Exists(fnCfg))
                {
                    Common.Log.Msg("DBConnection: File " + fnCfg + " is not found. IsMSSQL=false");
                    // A missing Database.cfg is enough for a non-MSSQL setup, and Pamexe.config is
                    // then not read at all.
                    _IsMSSQL = false;  _IsValid = true;
                    return 0;
                }

                string fnCfgConfig = sFolder + "\\Pamexe.config";
                try
                {
                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                    doc.Load(fnCfgConfig);
                    System.Xml.XmlNode rConfig = doc.DocumentElement.SelectSingleNode("Config");

                    // Enterprise and MTE each switch on the MSSQL path even when UseMSSQL is off.
                    _IsMSSQL = IsInUse(rConfig, "UseMSSQL") || IsInUse(rConfig, "UseEnterprise") || IsInUse(rConfig, "UseMTE");
                    _IsPAMCentral = IsInUse(rConfig, "UseCentral");
                    _IsMTE = IsInUse(rConfig, "UseMTE");
                    _IsMultiClient = IsInUse(rConfig, "UseMultiClient");
                    _IsEnterprise = IsInUse(rConfig, "UseEnterprise");
                    // Without MSSQL the names aren't needed, so Database.cfg is ignored even
                    // though it exists.
                    if (!_IsMSSQL)
                    {
                        _IsValid = true;
                        return 0;
                    }
                }
                catch (Exception e)
                {
                    // Reached for any failure in the block above, such as a missing XML file, a
                    // missing Config element or a flag that isn't an integer.
                    _ErrMsg = "Error reading file: " + fnCfgConfig;
                    Common.Log.Err(_ErrMsg, e);
                    _IsValid = false;
                    return 2;
                }

                // _IsMSSQL=true
                System.IO.StreamReader rdCfg = null;
                try
                {
                    rdCfg = new System.IO.StreamReader(fnCfg);
                    _Server = "";
                    string sLine = rdCfg.ReadLine();
                    while (sLine != null)
                    {
                        // Each line is split at =; lines that don't give exactly two parts are
                        // skipped.
                        Common.CSVParser csv = new Common.CSVParser(sLine, "=");
                        if (csv.Count == 2)
                        {
                            // Keys match without regard to case or surrounding spaces, so ' Server
                            // = host1' sets the server.
                            switch (csv[0].Trim().ToLower())
                            {
                                case "server":
                                    // Only the first server entry counts, while repeated database
                                    // entries overwrite earlier ones.
                                    if (_Server == "")
                                        _Server = csv[1].Trim();
                                    break;

                                case "pamdatabase":
                                    _PamDB = csv[1].Trim();
                                    break;

                                case "pammappingdatabase":
                                    _MappingDB = csv[1].Trim();
                                    break;
                            }
                        }
                        sLine = rdCfg.ReadLine(); // Next line
                    }
                    rdCfg.Close();
                }
                catch (Exception e)
                {
                    _ErrMsg = "Error reading file: " + fnCfg;
                    Common.Log.Err(_ErrMsg, e);
                    // Returns 3 with _IsValid still false from the reset at the start.
                    return 3;
                }
            }
            catch (Exception e)
            {
                _ErrMsg = "Unknown error while reading database configuration files";
                Common.Log.Err(_ErrMsg, e);
                return 1;
            }
            Common.Log.Msg("DB Connection: UseMSSQL=" + _IsMSSQL + ", Server=" + _Server + ", MappingDB=" +
               _MappingDB + ", PamDB=" + _PamDB);
            // Execution only gets here with _IsMSSQL true, so validity needs the server and both
            // database names to be non-empty.
            _IsValid = !_IsMSSQL || ((_Server != "") && (_MappingDB != "") && (_PamDB != ""));
            if (!_IsValid)
            {
                _ErrMsg = "Configuration files are corrupted";
                Common.Log.Err(_ErrMsg);
                return 4;
            }
            _ErrMsg = "";
            return 0;
        } // Load

        private static bool IsInUse(System.Xml.XmlNode xnRoot, string ABooleanNodeName)
        {
            // A missing node counts as off. Otherwise the trimmed text must be an integer and any
            // nonzero value means on; text such as true throws, which Load reports as code 2.
            System.Xml.XmlNode xn = xnRoot.SelectSingleNode(ABooleanNodeName);
            if (xn == null) return false;
            string s = xn.InnerText.Trim();
            int i = Convert.ToInt32(s);
            return !(i == 0);
        }
    } // class DBConnection


    /// <summary>
    /// Container for Int values in PAM Data Base
    /// </summary>
    public class DBInt
    {
        /// <summary>
        /// Set once by a constructor and not changed afterwards.
        /// </summary>
        private int Val;

        public DBInt(object obj)
        {
            // Going through ToString accepts boxed numbers and numeric strings alike; a DBNull
            // cell becomes an empty string, which Convert.ToInt32 rejects.
            Val = Convert.ToInt32(obj.ToString());
        }

        public DBInt(string str)
        {
            Val = Convert.ToInt32(str);
        }

        public DBInt(int i)
        {
            Val = i;
        }

        public DBInt(DataRow ARow, string AColumn)
        {
            Val = Convert.ToInt32(ARow[AColumn].ToString());
        }

        /// <summary>
        /// These implicit conversions let a DBInt be assigned straight to an int or double, as
        /// LoadVariety and LoadGroups do with column values.
        /// </summary>
        public static implicit operator int(DBInt dbi)
        {
            return dbi.Val;
        }

        public static implicit operator double(DBInt dbi)
        {
            return dbi.Val;
        }

        public static implicit operator DBInt(int i)
        {
            return new DBInt(i);
        }

        public static implicit operator DBInt(string str)
        {
            // Parsing happens at the assignment, so a string that isn't a number throws where it
            // is assigned.
            return new DBInt(str);
        }

        public override string ToString()
        {
            return Val.ToString();
        }

    }

    /// Conversion utility between PAM crop/varieties and SMCrop/SMVariery Generic classes
    public static class DBCrop
    {
        /// <summary>
        /// Looks up one variety row and then its crop row, returning null when either is missing.
        /// The returned variety is not saved; only the crop may be saved into AMaster.
        /// </summary>
        public static MelviDex.SMVariety LoadVariety(MelviDex.GenericData AMaster, int AnID)
        {
            DataRow rcv = Data.DBMan.SelectFirst("CropVarieties", "WHERE [VarietyID]=" + AnID);
            if (rcv == null)
                return null;
            
            int cpid = new DBInt(rcv["CropID"]);
            MelviDex.SMCrop cp = LoadCrop(AMaster, cpid);
            // A variety whose crop row is missing is not loaded, as LoadAll leaves it out. The
            // crop is saved only if it is not already in the master data.
            if (cp == null)
                return null;
            if (!AMaster.Contains(cp.UID))
                cp.Save();

            // The variety keeps the GUID from its row, so repeated loads of the same ID share one
            // identity; ID holds the numeric key as text.
            MelviDex.SMVariety sv = new MelviDex.SMVariety(AMaster, new Guid((string)rcv["GUID"]));
            sv.CropRef = cp.UID;
            sv.Name = (string)rcv["Variety"];
            sv.ID = AnID.ToString();
            return sv;
        }

        /// <summary>
        /// Builds a crop with only the row's GUID, name and ID; unlike LoadAll, it sets no plant or
        /// harvest units.
        /// </summary>
        public static MelviDex.SMCrop LoadCrop(MelviDex.GenericData AMaster, int AnID)
        {
            DataRow rcp = Data.DBMan.SelectFirst("CropNames", "WHERE [CropID]=" + AnID);
            if (rcp == null)
                return null;

            MelviDex.SMCrop Result = new MelviDex.SMCrop(AMaster, new Guid((string)rcp["GUID"]));
            Result.Name = (string)rcp["CropName"];
            Result.ID = AnID.ToString();
            return Result;
        }

        /// Loads all crop and variety relationships
        /// defined in DB into GenericData
        public static void LoadAll(MelviDex.GenericData gdr)
        {
            // Loads every crop/variety pair in one joined query and registers them in gdr. A crop
            // is created and saved on the first row carrying its UID and reused for later rows; a
            // variety is built and saved for every row. The WHERE on Variety drops crops with no
            // varieties, so only crops with at least one variety are loaded.
            string sdefHarvestUnitUOM = Fenleza.Common.UnitMan.GetStdUOM(Fenleza.Common.StdVar.Yield);
            string sdefPlantUnitUOM = Fenleza.Common.UnitMan.GetStdUOM(Fenleza.Common.StdVar.Plant_Rate);

            string sdefHarvestUnitMeasure = ""; string sdefHarvestPerMeasure = "";
            // The default units come from the standard yield and plant-rate units, split into
            // measure and per-measure parts; they fill in wherever a crop row leaves a unit column
            // null.
            Fenleza.Common.UnitMan.DecomposeFractionalUOM(sdefHarvestUnitUOM, out sdefHarvestUnitMeasure, out sdefHarvestPerMeasure);
            string sdefPlantUnitMeasure = ""; string sdefPlantPerMeasure = "";
            Fenleza.Common.UnitMan.DecomposeFractionalUOM(sdefPlantUnitUOM, out sdefPlantUnitMeasure, out sdefPlantPerMeasure);

            string query = "";
            if (DBMan.IsPAM)
            {
                Data.DBMan.Select("CropNames", "WHERE CropID<0");           // Fix for empty tables
                Data.DBMan.Select("CropVarieties", "WHERE CropID<0");

                // The MSSQL query also drops varieties whose IsCurrent is zero; the other PAM
                // query returns every named variety.
                if (DBMan.IsMSSQL)
                    query =
@"SELECT     CropNames.CropID, CropNames.GUID AS CropUID, CropNames.CropName, CropNames.HarvestUnit, CropNames.HarvestUnitPer, 
                      CropNames.PlantUnits, CropNames.PlantUnitsPer, CropVarieties.VarietyID, CropVarieties.GUID AS VarUID, CropVarieties.Variety, 
                      CropVarieties.IsCurrent
                      FROM         CropNames LEFT OUTER JOIN
                      CropVarieties ON CropNames.CropID = CropVarieties.CropID
                      WHERE     (CropVarieties.Variety IS NOT NULL) AND (CropVarieties.IsCurrent <> 0)
                      ORDER BY CropNames.CropName, CropVarieties.Variety";
                else
                    query = "SELECT CropNames.[CropID], CropNames.[GUID] AS CropUID, CropNames.[CropName], CropNames.HarvestUnit, CropNames.HarvestUnitPer, CropNames.PlantUnits, CropNames.PlantUnitsPer, CropVarieties.[VarietyID], CropVarieties.[GUID] AS VarUID, CropVarieties.[Variety] FROM CropNames  LEFT JOIN CropVarieties ON CropNames.CropID = CropVarieties.CropID WHERE CropVarieties.[Variety] Is Not Null ORDER BY CropNames.[CropName], CropVarieties.[Variety]";
            }
            else
            {
                // Outside PAM, each consumable of type 1 becomes a variety of one fixed crop with
                // ID 1 named Crop, whose unit columns are null so the defaults apply.
                query = "SELECT 1 AS CropID, '{FEFBACDF-518A-4f93-85FE-C427D9925E98}' AS CropUID, 'Crop' AS CropName, " +
                    "NULL AS HarvestUnit, NULL AS HarvestUnitPer, NULL AS PlantUnits, NULL AS PlantUnitsPer, " +
                    "ConID AS VarietyID, [GUID] AS VarUID, ConsumableName AS Variety FROM Consumables " +
                    "WHERE ConType=1 ORDER BY ConsumableName"; // Crops only
            }

            DataTable tbCrop = Data.DBMan.Select(query);
            for (int i = 0; i < tbCrop.Rows.Count; i++)
            {
                DataRow r = tbCrop.Rows[i];
                Guid guidC = new Guid((string)r["CropUID"]);
                // The as cast gives null both when the UID is absent and when it belongs to an
                // object that is not a crop; either way a new crop is created.
                MelviDex.SMCrop cp = gdr[guidC] as MelviDex.SMCrop;

                if (cp == null)
                {
                    cp = new MelviDex.SMCrop(gdr, guidC);
                    cp.Name = ((string)r["CropName"]).Trim();
                    cp.ID = new DBInt(r["CropID"]).ToString();
                    // Unboxing with (int) needs the unit columns to come back as 32-bit integers.
                    if (r["PlantUnits"] != System.DBNull.Value)
                        cp.PlantUOM = DBUnits.GetUOM((int)r["PlantUnits"]);
                    else
                        cp.PlantUOM = sdefPlantUnitMeasure;
                    string sPlantPer = sdefPlantPerMeasure;
                    // A null PlantUnitsPer falls back to the default per-measure even when
                    // PlantUnits is set, so the two halves can come from different sources.
                    if (r["PlantUnitsPer"] != System.DBNull.Value)
                        sPlantPer = DBUnits.GetUOM((int)r["PlantUnitsPer"]);
                    cp.PlantRateUOM = Common.UnitParser.Parse(cp.PlantUOM + "/" + sPlantPer);
                    
                    if (r["HarvestUnit"] != System.DBNull.Value)
                        cp.HarvestUOM = DBUnits.GetUOM((int)r["HarvestUnit"]);
                    else
                        cp.HarvestUOM = sdefHarvestUnitMeasure;

                    string sHarvestPer = sdefHarvestPerMeasure;
                    if (r["HarvestUnitPer"] != System.DBNull.Value)
                        sHarvestPer = DBUnits.GetUOM((int)r["HarvestUnitPer"]);
                    // The rate is written as unit/per and parsed: a HarvestUnit giving kg and a
                    // HarvestUnitPer giving ha produce kg/ha.
                    cp.HarvestRateUOM = Common.UnitParser.Parse(cp.HarvestUOM + "/" + sHarvestPer);
                    cp.Save();
                }

                // Every row yields and saves a variety that keeps the GUID from the VarUID column.
                Guid guidV = new Guid((string)r["VarUID"]);
                MelviDex.SMVariety sv = new MelviDex.SMVariety(gdr, guidV);
                sv.CropRef = guidC;
                sv.Name = (string)r["Variety"];
                sv.ID = new DBInt(r["VarietyID"]).ToString();
                sv.Save();
            }
        } // LoadAll

    } // class DBCrop

    /// Container for <see cref="Fenleza.Map.FPMap"/> tags.
    /// Stores DB reference data for each map
    public class DBGroupTag
    {
        /// <summary>
        /// IDs of the LayerGroups row a map came from; LoadGroups sets them and attaches the tag to
        /// the map.
        /// </summary>
        public int LayerGroupID;
        public int MapID;
        public DBGroupTag()
        {
        }
    }

    /// Conversion utility for Map layers stored in database.
    /// PAMExe only knows about groups of map layers which are
    /// omitted here. Instead, DB structures are converted into
    /// <seealso cref="Fenleza.Map.FPMap"/>
    public static class DBMap
    {
        /// Load configuration of map layer groups as array of
        /// empty FPMaps which then can be loaded individually, as they
        /// become active.
        public static Fenleza.Map.FPMap LoadGroups()
        {
            // Returns a root map holding one empty child map per layer group, named by Description
            // and tagged with its IDs; layers themselves are not loaded here. Groups marked for
            // manual loading and those described as System, Layout or DEMO are left out, and the
            // rest come in Description order.
            Fenleza.Map.FPMap root = new Fenleza.Map.FPMap();
            DataTable tbm = DBMan.Select("LayerGroups", "WHERE [ManualLoading]=0 AND [Description]<>'System' AND [Description]<>'Layout' AND [Description]<>'DEMO' ORDER BY [Description]");
            foreach (DataRow rm in tbm.Rows)
            {
                Fenleza.Map.FPMap fpm = new Fenleza.Map.FPMap((string)rm["Description"]);
                DBGroupTag tag = new DBGroupTag();
                // DBInt goes through the value's text, so any numeric column type holding a whole
                // number converts to int here.
                tag.LayerGroupID = new DBInt(rm["LayerGroupID"]);
                tag.MapID = new DBInt(rm["MapID"]);
                fpm.Tag = tag;
                root.Add(fpm);
            }
            return root;
        }

    }

}
