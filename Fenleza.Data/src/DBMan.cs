/*
 * Serves as the static data-access point for the mapping and client (PAM) databases over OleDb. It
 * reaches Access files through Jet or SQL Server through sqloledb. Connect works out the product
 * variant from DBConnection and RegMan and reads the current client row from ClientBudget. It then
 * opens the mapping and PAM connections, loads the colour scheme and naming labels, and records
 * the table names found in each database. Select, Delete, Count, Exec and the Max helpers take
 * only a table name and use that list, through GetConnection, to pick a connection, so Connect
 * must succeed before any of them are called. All SQL is built by joining strings, with Quote and
 * EscapeLiteral used for literal values, and FixGuids fills empty GUID columns before tables are
 * read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data;
using System.IO;

namespace Fenleza.Data
{
    /// <summary>
    /// Holds all connection and client state in static fields, so the process has only one
    /// connection set at a time and each Connect replaces the previous one.
    /// </summary>
    public static class DBMan
    {

        /// <summary>
        /// Connect sets this to the requested client ID, except under FarmStar Lite, where it
        /// becomes -1. GetCurrentClient filters on it, GetWHERE and SetConfigStr write it, and
        /// ConnectDB uses it to build catalog names for multi-client PAM8.
        /// </summary>
        private static int _ClientID = -1;

        public static int ClientID
        {
            get { return _ClientID; }
        }

        /// <summary>
        /// Connect changes this only when a Config row with Domain 'Country' exists, and does not
        /// reset it, so a reconnect without that row keeps the previous value.
        /// </summary>
        private static int _CountryCode = 0;

        public static int CountryCode
        {
            get { return _CountryCode; }
        }


        /// <summary>
        /// Connect fills this from the ChildName column of the client row, or with a fixed text
        /// under FarmStar Lite. It is read back only through Client.
        /// </summary>
        private static string _ClientName;
        private static Guid _ClientGUID;


        /// <summary>
        /// Becomes true only on the last step of a successful Connect and false in Disconnect.
        /// </summary>
        private static bool IsConnected = false;
        /// <summary>
        /// Opened from PAMPath in the PAM branch of Connect and left null under FarmStar Lite.
        /// GetUserConfigStr reads from it directly, and GetConnection returns it for tables listed
        /// in PAMTables.
        /// </summary>
        private static OleDbConnection cnPAM = null;
        private static OleDbConnection cnMapping = null;
        /// <summary>
        /// Opened against the ClientBudget database by GetCurrentClient and GetAllClients, each of
        /// which closes any earlier one first. Connect closes it once the colour scheme and country
        /// have been read.
        /// </summary>
        private static OleDbConnection cnClients = null;

        #region Fixing for Maps 1.3.1
        /// <summary>
        /// Passes the layer table name as the third restriction of the "Tables" schema, which is
        /// TABLE_NAME; the null catalog and schema entries match any value. The mapping connection
        /// must be open.
        /// </summary>
        public static bool MDExists(Guid ALayerUID)
        {
            var restrictions = new string[3];
            restrictions[2] = GetMDName(ALayerUID);
            DataTable tables = cnMapping.GetSchema("Tables", restrictions);
            return tables.Rows.Count > 0;
        }

        /// <summary>
        /// Builds a CREATE TABLE statement with a UID TEXT(40) primary key and one column for each
        /// DataColumn, named by its Caption. For example, an Int32 column captioned Count and a
        /// DateTime column give "(UID TEXT(40) CONSTRAINT PK_UID PRIMARY KEY, Count INTEGER)". The
        /// DateTime column is logged and left out. A failure to create the table is logged and not
        /// thrown.
        /// </summary>
        private static void CreateLayerDataTable(Guid ALayerUID, DataTable AData)
        {
            string name = GetMDName(ALayerUID);
            string SQL = null;
            try
            {
                // The name is in brackets because GetMDName puts hyphens in it. Column captions
                // are not bracketed, so each must be a plain identifier.
                SQL = "CREATE TABLE [" + name + "](UID TEXT(40) CONSTRAINT PK_UID PRIMARY KEY";
                for (int i = 0; i < AData.Columns.Count; i++)
                {
                    DataColumn col = AData.Columns[i];
                    switch (col.DataType.Name)
                    {
                        case "Int32": SQL +=  ", " + col.Caption + " INTEGER";break;
                        case "Double": SQL +=  ", " + col.Caption + " DOUBLE"; break;
                        case "String": SQL +=  ", " + col.Caption + " TEXT"; break;
                        default: Fenleza.Common.Log.Err("DBMan.MapData: Unsupported Data Type: " + col.DataType.Name + " for MapLayer Data Table"); break;
                    }
                }
                SQL = SQL + ")";
                Exec(cnMapping, SQL);
            }
            catch (Exception ex)
            {
                Fenleza.Common.Log.Err("DBMan failed to create table " + name, ex);
            }
        }

        /// <summary>
        /// Creates the MetaData table with the same columns on both engines. Only the large-text
        /// type differs: "text" on SQL Server and "Memo" on Access, used for MasterType and Flesh.
        /// </summary>
        private static void CreateMetaDataTable()
        {
            string Memo;
            if (IsMSSQL)
                Memo = "text";
            else
                Memo = "Memo";

            string SQL = "CREATE TABLE MetaData( " +
                        "MasterGUID varchar(40) NOT NULL, " +
                        "Signature varchar(50) NOT NULL, " +
                        "Name varchar(40) NOT NULL, " +
                        "Description varchar(255) NOT NULL, " +
                        "Tag varchar(50) NULL, " +
                        "MasterType " + Memo + " NOT NULL, " +
                        "Flesh " + Memo + " NOT NULL )";
            try
            {
                Exec(cnMapping, SQL);
            }
            catch (Exception ex)
            {
                Fenleza.Common.Log.Err("DBMan failed to create MetaData table", ex);
            }
        }

        /// <summary>
        /// Uppercases the hyphenated form of the GUID after the fixed prefix. For example, a layer
        /// UID of 0a1b…-… becomes "ZZZ-0A1B…-…". Both MDExists and CreateLayerDataTable use this,
        /// so they refer to the same table.
        /// </summary>
        private static string GetMDName(Guid ALayerUID)
        {
            return "ZZZ-" + ALayerUID.ToString().ToUpper();
        }


        public static Guid ClientGUID
        {
            get { return _ClientGUID; }
        }
        #endregion

        /// <summary>
        /// Set in Connect before any switch or ConnectDB call. ConnectDB relies on it to choose the
        /// multi-client catalog naming.
        /// </summary>
        private static PAMVersion _MasterVersion;
        public static PAMVersion MasterVersion
        {
            get { return _MasterVersion; }
        }

        /// <summary>
        /// True for every version except FSL. It decides whether Connect opens the PAM connection,
        /// reads PAM config and builds PAMTables.
        /// </summary>
        private static bool _IsPAM;
        public static bool IsPAM
        {
            get { return _IsPAM; }
        }

        public static bool IsMSSQL
        {
            get { return DBConnection.IsMSSQL; }
        } 

        /// <summary>
        /// On Access these hold file paths. On SQL Server they are names that ConnectDB tests for
        /// "map": "Mapping" selects DBConnection.MappingDB, and "" selects DBConnection.PamDB.
        /// </summary>
        private static string PAMPath;
        private static string MappingPath;

        public static string ClientDBFile
        {
            get { return PAMPath; }
        }

        public static string MappingDBFile
        {
            get { return MappingPath; }
        }

        /// <summary>
        /// Names of tables in the mapping database, minus any name the PAM database also has.
        /// Connect also adds MetaData to it after creating that table.
        /// </summary>
        private static ArrayList MappingTables;
        /// <summary>
        /// Table names from the PAM database schema. This is null under FarmStar Lite.
        /// </summary>
        private static ArrayList PAMTables;
        /// <summary>
        /// Mapping tables for which Select runs FixGuids before reading. PAM tables always get that
        /// fix, whatever this list holds.
        /// </summary>
        private static ArrayList MappingGUIDTables;

        public static string Client
        {
            get { if (IsConnected) return _ClientName; else return ""; }
        }

        /// <summary>
        /// On SQL Server, where clients share tables, this returns a WHERE clause limited to the
        /// current client that ends in AND. On Access it returns only "WHERE". Callers must
        /// therefore always append a condition. For example, with ClientID 5, GetWHERE("Config") +
        /// " [Domain]='Country'" gives "WHERE Config.[ClientID]=5 AND [Domain]='Country'", while on
        /// Access it gives "WHERE [Domain]='Country'".
        /// </summary>
        public static string GetWHERE(string ATableName)
        {
            if (IsMSSQL)
                return "WHERE " + ATableName + ".[ClientID]=" + ClientID.ToString() + " AND";
            else
                return "WHERE";
        }

        /// <summary>
        /// SQL Server stores the flag as a number tested with &lt;&gt;0, while Access compares it
        /// with TRUE. The text names the PdkStats table, so the query it goes into must include
        /// that table.
        /// </summary>
        public static string PDK_IS_CURRENT
        {
            get 
            {
                if (IsMSSQL)
                    return "PdkStats.[IsCurrent]<>0";
                else
                    return "PdkStats.[IsCurrent]=TRUE";
            }
        }

        private static string _FarmName;

        public static string FarmName
        {
            get { return _FarmName; }
        }

        private static string _FarmNamePlural;
        public static string FarmNamePlural
        {
            get { return _FarmNamePlural; }
        }

        private static string _PdkName;
        public static string PdkName
        {
            get { return _PdkName; }
        }

        private static string _PdkNamePlural;
        public static string PdkNamePlural
        {
            get { return _PdkNamePlural; }
        }

        /// <summary>
        /// Joins the localized "all" word with the plural label that Connect loaded, e.g. "All
        /// Paddocks" when no user override exists.
        /// </summary>
        public static string AllFarms
        {
            get { return Fenleza.Data.Properties.Resources.STR_ALL + " " + _FarmNamePlural; }
        }

        public static string AllPdks
        {
            get { return Fenleza.Data.Properties.Resources.STR_ALL + " " + _PdkNamePlural; }
        }

        /// <summary>
        /// Returns 100 when DBConnection cannot load its settings. It returns 0 on success, or at
        /// once when already connected to the same client. It returns 1 when any step throws, after
        /// Disconnect has closed whatever was opened. Asking for a different client disconnects
        /// first.
        /// </summary>
        public static Int32 Connect(int AClientID)
        {
            if (!DBConnection.IsValid)
                if (DBConnection.Load() != 0)
                    return 100;

            if (IsConnected && AClientID == _ClientID) return 0;

            if (IsConnected) Disconnect();

            // The checks run in a set order. The FSL product wins first, then PAM Central, then
            // Access (multi-client or single). After that come the SQL Server variants in the
            // order MTE, Enterprise, multi-client and plain PAM8. For example, a SQL Server
            // setting that is neither MTE nor Enterprise but is multi-client becomes
            // PAM8MultiClient.
            if (Fenleza.Common.RegMan.Product == "FSL")
                _MasterVersion = PAMVersion.FSL;
            else if (DBConnection.IsPAMCentral)
                _MasterVersion = PAMVersion.PAMCentral;
            else if (!DBConnection.IsMSSQL)
            {
                if (DBConnection.IsMultiClient)
                    _MasterVersion = PAMVersion.PAMAccessMulticlient;
                else
                    _MasterVersion = PAMVersion.PAMAccess;
            }
            else if (DBConnection.IsMTE)
                _MasterVersion = PAMVersion.MTE;
            else if (DBConnection.IsEnterprise)
                _MasterVersion = PAMVersion.EE;
            else if (DBConnection.IsMultiClient)
                _MasterVersion = PAMVersion.PAM8MultiClient;
            else
                _MasterVersion = PAMVersion.PAM8;

            _IsPAM = (_MasterVersion != PAMVersion.FSL);

            Fenleza.Common.Log.Msg("Master version = "+_MasterVersion);

            // Labels are reset to the defaults on each connect, so overrides from an earlier user
            // or client do not carry over. The PAM branch later replaces each one with a non-empty
            // user setting.
            _FarmName = "Farm";
            _PdkName = "Paddock";
            _FarmNamePlural = "Farms";
            _PdkNamePlural = "Paddocks";

            try
            {
                switch (MasterVersion)
                {
                    case PAMVersion.FSL:
                        {
                            Fenleza.Common.Log.Msg("Product = FarmStar Lite");
                            // Load MDB Paths
                            MappingPath = Fenleza.Common.RegMan.AppFolder + @"\Mapping.MDB";
                            PAMPath = "";
                            _ClientID = -1;
                            // FarmStar Lite uses a fixed client GUID and no PAM database, so only
                            // the mapping connection is opened and cnClients is never used.
                            _ClientGUID = new Guid("111191DE-FAFF-4C57-97E8-F3D800D2DA72");
                            _ClientName = "FarmStar Lite";
                            cnPAM = null;

                            cnMapping = ConnectDB(MappingPath);
                            break;
                        }
                    case PAMVersion.PAMCentral:
                        {
                            // Get the Client Info Records from the FSLite Master Database...
                            _ClientID = AClientID;
                            // GetCurrentClient returns null unless exactly one row matches. The
                            // Rows[0] access then throws, and the outer catch makes Connect return
                            // 1.
                            DataTable clients = GetCurrentClient();
                            _ClientName = (string)clients.Rows[0]["ChildName"];
                            _ClientGUID = new Guid((string)clients.Rows[0]["GUID"]);
                            string dbPath = (string)clients.Rows[0]["ChildMDB"];
                            string clientType = ((string)clients.Rows[0]["ChildType"]).ToUpper();
                            // ChildMDB is relative to the private data folder. For example,
                            // "Sub\Client.mdb" gives MappingPath dataPath\Sub\Mapping.mdb and
                            // PAMPath dataPath\Sub\Client.mdb. When ChildMDB has no folder part,
                            // both paths keep whatever value they had before.
                            string folder = Path.GetDirectoryName(dbPath);
                            if (folder.Length > 0)
                            {
                                string dataPath = (string)Fenleza.Common.RegMan.GetGlobalVal("PrivateDataPath");
                                folder = dataPath + @"\" + folder; // Add \Opus.??? data folder to application data folder...
                                string filename = Path.GetFileName(dbPath);
                                MappingPath = folder + @"\Mapping.mdb";
                                PAMPath = folder + @"\" + filename;
                            }
                            break;
                        }
                    case PAMVersion.EE: // Enterprice Edition
                    case PAMVersion.MTE:
                    case PAMVersion.PAM8:  // Stand Alone PAM8
                    case PAMVersion.PAM8MultiClient:  // Multi Client PAM8
                    case PAMVersion.PAMAccess:  // PAM Access Single Client...
                    case PAMVersion.PAMAccessMulticlient: // PAM Access MultiClient...
                        {
                            _ClientID = AClientID;
                            DataTable clients = GetCurrentClient();
                            _ClientName = (string)clients.Rows[0]["ChildName"];
                            _ClientGUID = new Guid((string)clients.Rows[0]["GUID"]);
                            // SQL Server uses logical names that ConnectDB maps to catalogs.
                            // Access uses the file locations that RegMan holds under the Mapping
                            // and MappingData aliases.
                            if (IsMSSQL)
                            {
                                MappingPath = "Mapping";
                                PAMPath = "";

                            }
                            else
                            {
                                string dbPath = (string)clients.Rows[0]["ChildMDB"];
                                MappingPath = Fenleza.Common.RegMan.GetOpusAlias("Mapping");
                                PAMPath = Fenleza.Common.RegMan.GetOpusAlias("MappingData");
                            }
                            string clientType = ((string)clients.Rows[0]["ChildType"]).ToUpper();
                            break;
                        }
                }

                if (_IsPAM)
                {
                    // A missing Access file is only logged. ConnectDB is still called, and its
                    // open failure is logged there too.
                    if (!IsMSSQL)
                    {
                        if (!File.Exists(MappingPath))
                        {
                            Fenleza.Common.Log.Err("Smart Machines Failed to found Mapping Database: " + MappingPath);
                        }
                        if (!File.Exists(PAMPath))
                        {
                            Fenleza.Common.Log.Err("Smart Machines Failed to PAM FarmStar Database: " + PAMPath);
                        }
                    }


                    // This reads the clients database, which is still open from GetCurrentClient,
                    // with no client filter, so the first ColourScheme row applies. An empty value
                    // leaves the current scheme unchanged.
                    DataTable clientsConfig = DirectLoadTable(cnClients, "Config", "WHERE [Domain]='ColourScheme'");
                    if (clientsConfig.Rows.Count > 0)
                    {
                        string scheme = (string)clientsConfig.Rows[0]["Value1"];
                        if (scheme.Length > 0) Fenleza.Common.RegMan.ColorScheme = scheme;
                    }

                    // Unlike the colour scheme, the country lookup is limited to the current
                    // client on SQL Server through GetWHERE.
                    DataTable configTables = DirectLoadTable(cnClients, "Config", GetWHERE("Config") + " [Domain]='Country'");
                    if (configTables.Rows.Count > 0)
                        _CountryCode = new DBInt(configTables.Rows[0]["Value1"]);


                    // cnClients is closed only after both Config reads, which need it. Any later
                    // read of client data must reopen it through GetCurrentClient or
                    // GetAllClients.
                    cnClients.Close();
                    cnClients = null;

                    // The PAM connection must be open before GetUserConfigStr runs below, because
                    // that method reads cnPAM.
                    cnMapping = ConnectDB(MappingPath);
                    cnPAM = ConnectDB(PAMPath);


                    string val = GetUserConfigStr("FarmName");
                    if (val.Length > 0) _FarmName = val;
                    val = GetUserConfigStr("FarmNamePlural");
                    if (val.Length > 0) _FarmNamePlural = val;
                    val = GetUserConfigStr("PaddockNamePlural");
                    if (val.Length > 0) _PdkNamePlural = val;
                    val = GetUserConfigStr("PaddockName");
                    if (val.Length > 0) _PdkName = val;

                }
                else // FarmStar Lite
                {
                    // FarmStar Lite has no clients database, so its scheme comes from the mapping
                    // Config under a different Domain key.
                    DataTable config = DirectLoadTable(cnMapping, "Config", "WHERE [Domain]='ColorSchemeMap'");
                    if (config.Rows.Count > 0)
                    {
                        string scheme = (string)config.Rows[0]["Value1"];
                        if (scheme.Length > 0) Fenleza.Common.RegMan.ColorScheme = scheme;
                    }
                }
                // The mapping catalogue is taken from the "Tables" schema and matched by exact
                // name later, because ArrayList.Contains uses string equality, which is
                // case-sensitive.
                var Mschema = cnMapping.GetSchema("Tables");
                MappingTables = new ArrayList(Mschema.Rows.Count);
                foreach (DataRow tableRow in Mschema.Rows)
                    MappingTables.Add((string)tableRow["TABLE_NAME"]);

                // MetaData is created only if absent, and a failed create is logged, not thrown.
                // The table created is listed, so that GetConnection finds it.
                if (!MappingTables.Contains("MetaData")) { CreateMetaDataTable(); MappingTables.Add("MetaData"); }

                // Any name found in both databases is dropped from MappingTables, so GetConnection
                // sends it to cnPAM. For example, a table X in both makes Select("X", "") read the
                // PAM copy.
                if (_IsPAM)
                {
                    var Pschema = cnPAM.GetSchema("Tables");
                    PAMTables = new ArrayList(Pschema.Rows.Count);
                    foreach (DataRow tableRow in Pschema.Rows)
                        PAMTables.Add((string)tableRow["TABLE_NAME"]);

                    foreach (string Pname in PAMTables)
                        if (MappingTables.Contains(Pname)) MappingTables.Remove(Pname);
                }
                else
                    PAMTables = null;

                MappingGUIDTables = new ArrayList();
                MappingGUIDTables.Add("Consumables");
                MappingGUIDTables.Add("DataAreas");
                MappingGUIDTables.Add("DataGroups");
                MappingGUIDTables.Add("VRTProjects");
                MappingGUIDTables.Add("VRTApplicant");
                MappingGUIDTables.Add("Images");

                // Runs on every SQL Server connect, before IsConnected is set, so a failure here
                // makes Connect return 1.
                if (IsMSSQL)
                    FixImageDuplicatedGUIDs(cnMapping);
                


                // Setting this last means any exception above leaves the manager disconnected.
                IsConnected = true;
               
            }
            catch (Exception Err)
            {
                Disconnect();
                Fenleza.Common.Log.Err("DataMan failed to connect database.", Err);
                return 1;
            }
            return 0;
        }


        /// <summary>
        /// Closes and clears each open connection and the flag. Client name, ID, paths and table
        /// lists keep their values. Calling it again only resets the flag.
        /// </summary>
        public static void Disconnect()
        {
            if (cnPAM != null)
            {
                cnPAM.Close();
                cnPAM = null;
            }
            if (cnMapping != null)
            {
                cnMapping.Close();
                cnMapping = null;
            }
            if (cnClients != null)
            {
                cnClients.Close();
                cnClients = null;
            }
            IsConnected = false;
        }


        #region Database Queries
        /// <summary>
        /// On Access the ClientBudget file path comes from the CBFile registry value. On SQL Server
        /// the path stays "", which ConnectDB maps to the PAM catalog, or to Pam_Data /
        /// PAM_Data{ClientID} for multi-client PAM8. GUIDs are filled in before the read. The
        /// method returns null, after logging connection details, unless exactly one row has ID =
        /// ClientID.
        /// </summary>
        public static DataTable GetCurrentClient()
        {
            string cPath = "";
            if (!IsMSSQL)
            {
                object val = Fenleza.Common.RegMan.GetVal("CBFile");
                if (val != null)
                    cPath = (string)val;
            }

            if (cnClients != null) cnClients.Close();
            cnClients = ConnectDB(cPath);
            FixGuids(cnClients, "ClientBudget");

            OleDbDataAdapter adp = new OleDbDataAdapter("SELECT * FROM ClientBudget WHERE ID=" + _ClientID.ToString(), cnClients);
            DataTable currClient = new DataTable();
            adp.Fill(currClient);
            if (currClient.Rows.Count != 1)
            {
                Fenleza.Common.Log.Err("Wrong Clients table. ClientID=" + _ClientID.ToString()
                    + ", RecordCount=" + currClient.Rows.Count.ToString()
                    + ", Database=" + cnClients.Database
                    + ", DataSource=" + cnClients.DataSource
                    + ", Provider=" + cnClients.Provider
                    + ", Connection String=" + cnClients.ConnectionString);
                return null;
            }
            return currClient;  // return the row...
        }

        /// <summary>
        /// Reads CBFile on every engine and replaces cnClients with a new connection, which stays
        /// open after the call. All rows are returned with no client filter.
        /// </summary>
        public static DataTable GetAllClients()
        {
            string cPath = (string)Fenleza.Common.RegMan.GetVal("CBFile");
            if (cnClients != null) cnClients.Close();
            cnClients = ConnectDB(cPath);
            FixGuids(cnClients, "ClientBudget");
            
            OleDbDataAdapter adp = new OleDbDataAdapter("SELECT * FROM ClientBudget", cnClients);
            DataTable allClients = new DataTable();
            adp.Fill(allClients);
            return allClients;
        }

        /// <summary>
        /// Chooses a connection string in three ways. Multi-client PAM8 builds a catalog name from
        /// the client ID and whether a path is given. Other SQL Server versions test the file name
        /// for "map". Everything else opens an Access file through Jet.
        /// </summary>
        public static OleDbConnection ConnectDB(string DBPath)
        {
            Fenleza.Common.Log.Msg("DBMan.ConnectDB: "+DBPath);
            string SQL;
            if (MasterVersion == PAMVersion.PAM8MultiClient)
            {
                
                string INIDatabase = "";
                // For example, ClientID 3 gives "PAM_Data3Mapping" with a path and "PAM_Data3"
                // without one. A ClientID of 1 or lower gives "Pam_Mapping" or "Pam_Data".
                if (_ClientID > 1)
                {
                    INIDatabase = "PAM_Data" + _ClientID.ToString();

                    if (DBPath.Length > 0)
                        INIDatabase = INIDatabase + "Mapping";
                }
                else
                    if (DBPath.Length > 0)
                    INIDatabase = "Pam_Mapping";
                else
                    INIDatabase = "Pam_Data";


                SQL = "Provider=sqloledb;Data Source=" + DBConnection.Server + ";Integrated Security=True;Initial Catalog=" + INIDatabase + ";Integrated Security=SSPI";


                OleDbConnection ConnectingServer = new OleDbConnection(SQL);
                ConnectingServer.Open();
                return ConnectingServer;
            }
            if (IsMSSQL)
            {
                // For example, "Mapping" lowercases to "mapping", which contains "map", so the
                // mapping catalog is chosen. An empty path gives "", which goes to the PAM
                // catalog.
                string DBName = Path.GetFileNameWithoutExtension(DBPath).ToLower();
                if (DBName.IndexOf("map") >= 0)
                    SQL = "Provider=sqloledb;Data Source=" + DBConnection.Server + ";Integrated Security=True;Initial Catalog=" + DBConnection.MappingDB + ";Integrated Security=SSPI";
                else
                    SQL = "Provider=sqloledb;Data Source=" + DBConnection.Server + ";Integrated Security=True;Initial Catalog=" + DBConnection.PamDB + ";Integrated Security=SSPI";


                // On SQL Server an Open failure propagates to the caller, while the Access branch
                // below logs it and carries on.
                OleDbConnection ConnectingServer = new OleDbConnection(SQL);
                ConnectingServer.Open();
                return ConnectingServer;
            }
            else // connect to Access DB...
            {
                OleDbConnectionStringBuilder oleDbConnBuilder = new OleDbConnectionStringBuilder();
                // The builder quotes the path as needed, so paths with spaces or semicolons stay
                // one value.
                oleDbConnBuilder.DataSource = DBPath;
                oleDbConnBuilder.Provider = "Microsoft.Jet.OLEDB.4.0";
                string conString = oleDbConnBuilder.ConnectionString;
                OleDbConnection cn = new OleDbConnection(conString);

                Fenleza.Common.Log.Msg("Connection String:"+cn.ConnectionString);

                // A failed Access open is logged and the unopened connection is still returned, so
                // the error shows up again at the connection's first use.
                try
                {
                    cn.Open();
                }
                catch (Exception ex)
                {
                    Fenleza.Common.Log.Msg("DBMan failed to connect DB. Inner Exceptions thrown:");
                    Exception ii = ex.InnerException;
                    while (ii != null)
                    {
                        Fenleza.Common.Log.Msg("..." + ii.Message);
                        ii = ii.InnerException;
                    }
                    Fenleza.Common.Log.Err("----------------", ex);
                }
                return cn;
            }
        }

        /// <summary>
        /// Bypasses the table routing and the GUID fix, so callers can read from a connection that
        /// GetConnection does not list, such as cnClients. The filter is added after a space and
        /// must be a full clause such as "WHERE …". An empty filter loads every row.
        /// </summary>
        public static DataTable DirectLoadTable(OleDbConnection AConnection, string ATableName, string AFilterString)
        {
            string SQL = "SELECT * FROM " + ATableName;
            if (AFilterString.Length > 0) SQL = SQL + " " + AFilterString;

            OleDbDataAdapter adp = new OleDbDataAdapter(SQL, AConnection);
            DataTable retVal = new DataTable();
            adp.Fill(retVal);
            return retVal;
        }

        /// <summary>
        /// Before reading, every PAM table and each listed mapping table has its missing GUIDs
        /// filled, so the rows returned carry one. Errors from the read are not caught here.
        /// </summary>
        public static DataTable Select(string ATableName, string AFilterString)
        {
            OleDbConnection AConnection = GetConnection(ATableName);
            if (AConnection == cnPAM)
                FixGuids(AConnection, ATableName);
            else if (MappingGUIDTables.Contains(ATableName))
                FixGuids(AConnection, ATableName);

            string SQL = "SELECT * FROM " + ATableName;
            if (AFilterString.Length > 0) SQL = SQL + " " + AFilterString;

            OleDbDataAdapter adp = new OleDbDataAdapter(SQL, AConnection);
            DataTable retVal = new DataTable();
            adp.Fill(retVal);
            return retVal;
        }



        /// <summary>
        /// Runs raw SQL against the PAM database, or the mapping database under FarmStar Lite. A
        /// failure is logged and an empty table is returned, which looks the same as a query with
        /// no rows.
        /// </summary>
        public static DataTable Select(string SQL)
        {
            OleDbConnection AConnection;
            if (IsPAM)
                AConnection = cnPAM;
            else
                AConnection = cnMapping;
                    
            OleDbDataAdapter adp = new OleDbDataAdapter(SQL, AConnection);
            DataTable retVal = new DataTable();
            try
            {
                adp.Fill(retVal);
            }
            catch (Exception ex)
            {
                Fenleza.Common.Log.Err("Select Query Failed", ex);
            }
 
            return retVal;
        }

        /// <summary>
        /// Behaves like Select(string) but always uses the mapping connection.
        /// </summary>
        public static DataTable MapSelect(string SQL)
        {
            OleDbDataAdapter adp = new OleDbDataAdapter(SQL, cnMapping);
            DataTable retVal = new DataTable();
            try
            {
                adp.Fill(retVal);
            }
            catch (Exception ex)
            {
                Fenleza.Common.Log.Err("Select Query Failed", ex);
            }

            return retVal;
        }

        /// <summary>
        /// Returns null when the filter matches nothing, otherwise the first row in the order the
        /// provider returns.
        /// </summary>
        public static DataRow SelectFirst(string ATableName, string AFilterString)
        {
            DataTable data = Select(ATableName, AFilterString);
            if (data.Rows.Count == 0)
                return null;
            else
                return data.Rows[0];
        }

        /// <summary>
        /// For example, Select("T", "ID", 7) runs SELECT * FROM T WHERE [ID]=7 and returns the
        /// first row or null.
        /// </summary>
        public static DataRow Select(string ATableName, string AnIndexColumn, int AnIndexValue)
        {
            return SelectFirst(ATableName, "WHERE [" + AnIndexColumn + "]=" + AnIndexValue.ToString());
        }

        public static DataTable LoadTable(string ATableName)
        {
            return Select(ATableName, "");
        }

        /// <summary>
        /// Sends the query to whichever database GetConnection lists for q.TableName and returns
        /// the number of rows affected.
        /// </summary>
        public static int Exec(DBQuery q)
        {
            OleDbConnection AConnection = GetConnection(q.TableName);
            OleDbCommand cmd = new OleDbCommand(q.SQL, AConnection);
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Takes the connection directly, for table creation, where the new table is not yet in
        /// either list.
        /// </summary>
        private static int Exec(OleDbConnection AConnection, string AnSQL)
        {
            OleDbCommand cmd = new OleDbCommand(AnSQL, AConnection);
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// On SQL Server this gives an ISO 8601 text with milliseconds, using the invariant culture
        /// only for the seconds part. For example, 9:05:07.250 gives "yyyy-MM-ddT09:05:07.250",
        /// where 7 + 250/1000 = 7.25 formats as "07.250". On Access it uses DateTime.ToString in
        /// the current culture. Callers add the quotes or delimiters themselves.
        /// </summary>
        public static string GetSQLTimeStr(DateTime ATime)
        {
            string retVal;
            if (IsMSSQL)
            {
                retVal = ATime.Year.ToString() + "-" +
                             ATime.Month.ToString("00.") + "-" +
                             ATime.Day.ToString("00.") + "T" +
                             ATime.Hour.ToString("00.") + ":" +
                             ATime.Minute.ToString("00.") + ":" +
                             (ATime.Second + ATime.Millisecond / 1000d).ToString("00.000", System.Globalization.CultureInfo.InvariantCulture);

            }
            else
            {
                retVal = ATime.ToString();
            }
            return retVal;
        }

        /// <summary>
        /// Always runs on the mapping connection, whatever the query's table name, so it works for
        /// Config and Images even when the PAM database also has a table of that name.
        /// </summary>
        public static int ExecMapping(DBQuery q)
        {
            OleDbCommand cmd = new OleDbCommand(q.SQL, cnMapping);
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Used by FixGuids, which may be working on cnClients, a connection that GetConnection
        /// never returns.
        /// </summary>
        public static int ExecDirect(OleDbConnection cn, DBQuery q)
        {
            OleDbCommand cmd = new OleDbCommand(q.SQL, cn);
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// An empty filter deletes every row in the table. The returned count is the number of rows
        /// removed.
        /// </summary>
        public static int Delete(string ATable, string AFilter)
        {
            OleDbConnection AConnection = GetConnection(ATable);
            string SQL = "DELETE FROM " + ATable;
            if (AFilter.Length > 0) SQL = SQL + " " + AFilter;

            OleDbCommand cmd = new OleDbCommand(SQL, AConnection);
            return cmd.ExecuteNonQuery();
        }

        public static int Delete(string ATable, string AnIndexColumn, int AnIndexValue)
        {
            return Delete(ATable, "WHERE [" + AnIndexColumn + "]=" + AnIndexValue.ToString());
        }


        /// <summary>
        /// The mapping list is checked first, but shared names were already removed from it in
        /// Connect, so the PAM database wins. An unknown name is logged and gives null.
        /// </summary>
        private static OleDbConnection GetConnection(string ATableName)
        {
            if (MappingTables.Contains(ATableName))
            {
                return cnMapping;
            }
            else
            {
                if (PAMTables.Contains(ATableName))
                {
                    return cnPAM;
                }
                else
                {
                    Fenleza.Common.Log.Err("Invalid table " + ATableName + " requested.");
                    return null;
                }
            }
        }


        /// <summary>
        /// Keeps at most the first three digits found anywhere in the name. For example,
        /// "Client20045" gives "MAP200", and a name with no digits gives "MAP".
        /// </summary>
        private static string GetMappingDBName(string PAMDBName)
        {
            string numString = "";
            foreach (char ch in PAMDBName)
                if ((ch >= '0') && (ch <= '9')) numString = numString + ch;
            if (numString.Length > 3) numString = numString.Remove(3);
            return "MAP" + numString;
        }

        /// <summary>
        /// For example, "C12345.mdb" has digits "12345", so it becomes Remove(6 + 3 - 5 = 4) on
        /// "C12345", giving "C123.mdb". The cut is counted from the end of the name, so the extra
        /// digits are taken to be its last characters.
        /// </summary>
        private static string GetClientDBName(string PAMDBName)
        {
            string numString = "";
            foreach (char ch in PAMDBName)
                if ((ch >= '0') && (ch <= '9')) numString = numString + ch;

            if (numString.Length > 3)
            {
                string fileName = Path.GetFileNameWithoutExtension(PAMDBName);
                string ext = Path.GetExtension(PAMDBName);
                // Removes the extra digits beyond three from the file name. Path.GetExtension
                // already includes its own dot.
                return fileName.Remove(fileName.Length + 3 - numString.Length) + ext;
            }
            else
                return PAMDBName;
        }

        /// <summary>
        /// Doubles single quotes for use inside '…' literals, so "it's" becomes "it''s". A null
        /// value becomes "".
        /// </summary>
        private static string EscapeLiteral(string AValue)
        {
            return AValue == null ? "" : AValue.Replace("'", "''");
        }
        #endregion

        #region Common Queries


        /// <summary>
        /// Reads the row for the key from the table named ID. It returns -1 when there is no row
        /// and 0 when the read or the conversion fails.
        /// </summary>
        public static int GetLastID(string AName)
        {
            try
            {
                DataTable data = Select("ID", "WHERE KeyName='" + EscapeLiteral(AName) + "'");
                if (data.Rows.Count < 1) return -1;
                return Convert.ToInt32(data.Rows[0]["ID"].ToString());
            }
            catch (Exception Err)
            {
                Fenleza.Common.Log.Err("DB Manager failed to get next ID. Key=" + AName, Err);
            }
            return 0;
        }
        /// <summary>
        /// Returns the largest PrimaryId in Formulae. An empty table gives a DBNull maximum, whose
        /// text is "", and GetMaxInt turns that into -1.
        /// </summary>
        public static int GetNextPrimaryID()
        {
            return GetMaxInt("Formulae", "PrimaryId");
        }
        /// <summary>
        /// Unlike SetLastID, no filter is passed to UpdateQuery here.
        /// </summary>
        public static void SetNextPimaryID(int AnId)
        {
            UpdateQuery upd = new UpdateQuery("Formulae");
            upd.Add("PrimaryId", AnId);
            Exec(upd);
        }
        #endregion

        #region Data Query Functions

        /// <summary>
        /// The filter is appended as given, so "" counts all rows. Any failure is logged and gives
        /// 0, the same as no match.
        /// </summary>
        public static Int32 Count(string ATable, string AFilter)
        {
            string SQL = "SELECT COUNT(*) as CountVal FROM " + ATable + " " + AFilter;
            try
            {
                OleDbConnection AConnection = GetConnection(ATable);
                OleDbDataAdapter adp = new OleDbDataAdapter(SQL, AConnection);
                DataTable data = new DataTable();
                adp.Fill(data);
                return (Int32)data.Rows[0][0];
            }
            catch (Exception ex)
            {
                Fenleza.Common.Log.Err("DB Manager failed execute command: " + SQL, ex);
            }
            return 0;
        }

        /// <summary>
        /// Formats the GUID in uppercase inside braces, the same form FixGuids writes. For example,
        /// {0A1B…} is matched as text against [GUID].
        /// </summary>
        public static bool Exists(string ATable, Guid AGuid)
        {
            String SUID = "{" + AGuid.ToString().ToUpper() + "}";
            return Count(ATable, "WHERE [GUID]='" + SUID + "'") > 0;
        }

        /// <summary>
        /// Returns "" when there is no row or the query fails. A DBNull maximum from an empty table
        /// also becomes "" through ToString.
        /// </summary>
        public static string GetMaxStr(string ATable, string AColumn)
        {
            string SQL = "SELECT Max([" + AColumn + "]) AS MaxVal FROM " + ATable;
            try
            {
                OleDbConnection AConnection = GetConnection(ATable);
                OleDbDataAdapter adp = new OleDbDataAdapter(SQL, AConnection);
                DataTable data = new DataTable();
                adp.Fill(data);
                if (data.Rows.Count == 0)
                    return "";
                else
                    return data.Rows[0][0].ToString();
            }
            catch (Exception ex)
            {
                Fenleza.Common.Log.Err("DB Manager failed to execute Max function. SQL=" + SQL, ex);
            }
            return "";
        }

        /// <summary>
        /// Returns -1 when GetMaxStr gives "". Convert.ToInt32 throws, uncaught here, if the
        /// column's maximum is not integer text.
        /// </summary>
        public static int GetMaxInt(string ATable, string AColumn)
        {
            string retVal = GetMaxStr(ATable, AColumn);
            if (retVal.Length == 0)
                return -1;
            else
                return Convert.ToInt32(retVal);
        }

        #endregion

        #region Common Database Query
        /// <summary>
        /// Errors from routing or running the update are logged and not thrown, so callers cannot
        /// tell whether the ID was stored.
        /// </summary>
        public static void SetLastID(string AName, int ANewValue)
        {
            try
            {
                UpdateQuery upd = new UpdateQuery("ID", "WHERE [KeyName]='" + EscapeLiteral(AName) + "'");
                upd.Add("ID", ANewValue);
                Exec(upd);
            }
            catch (Exception Err)
            {
                Fenleza.Common.Log.Err("DB Manager failed to update Max ID. Key=" + AName, Err);
            }
        }

        /// <summary>
        /// Reads from the mapping Config table, limited to the current client on SQL Server. It
        /// returns Value1 of the first matching row, or "".
        /// </summary>
        public static string GetConfigStr(string AKey)
        {
            DataTable data = DirectLoadTable(cnMapping, "Config", GetWHERE("Config") + " [Domain]='" + EscapeLiteral(AKey) + "'");
            if (data.Rows.Count > 0)
                return (string)data.Rows[0]["Value1"];
            else
                return "";
        }

        /// <summary>
        /// Reads the PAM Config table, matching both key and the current user name, with no client
        /// filter. It needs cnPAM, so it only applies after a PAM connect.
        /// </summary>
        public static string GetUserConfigStr(string AKey)
        {
            string UserName = Fenleza.Common.RegMan.CurrentUserName;
            DataTable data = DirectLoadTable(cnPAM, "Config", "WHERE [Domain]='" + EscapeLiteral(AKey) + "' AND [UserName]=" + DBMan.Quote(UserName));
            if (data.Rows.Count > 0)
                return (string)data.Rows[0]["Value1"];
            else
                return "";
        }

        
        // Special Config Functions
        public static void SetConfigStr(string AKey, string AValue)
        {
            // A key without a row gets one inserted; a key that has one, even with the value "",
            // is updated.
            OleDbDataAdapter adapter = new OleDbDataAdapter("SELECT Value1 FROM Config " + GetWHERE("Config") + " [Domain]=?", cnMapping);
            // OleDb binds "?" markers by position, so the parameter's name has no effect and only
            // the order matters.
            adapter.SelectCommand.Parameters.AddWithValue("@Domain", AKey);
            DataTable rows = new DataTable();
            adapter.Fill(rows);
            if (rows.Rows.Count == 0)
            {
                InsertQuery add = new InsertQuery("Config");
                // ClientID is written on both engines, but only SQL Server filters on it through
                // GetWHERE.
                add.Add("ClientID", ClientID);
                add.Add("Domain", AKey);
                add.Add("Value1", AValue);
                ExecMapping(add);
            }
            else
            {
                UpdateQuery upd = new UpdateQuery("Config");
                upd.Add("ClientID", ClientID);
                upd.Add("Domain", AKey);
                upd.Add("Value1", AValue);
                // On SQL Server the update matches this client's row only.
                upd.Filter = GetWHERE("Config") + " [Domain]=" + Quote(AKey);
                ExecMapping(upd);
            }
        }

        /// <summary>
        /// Returns Guid.Empty when no row matches or the GUID column is DBNull. A stored value must
        /// be text that the Guid constructor accepts.
        /// </summary>
        public static Guid GuidOf(string ATable, string AKey, int AnID)
        {
            DataRow row = DBMan.SelectFirst(ATable, "WHERE [" + AKey + "]=" + AnID.ToString());
            if (row != null && row["GUID"] != DBNull.Value)
            {
                return new Guid((string) row["GUID"]);
            }
            else
                return Guid.Empty;
        }

        /// <summary>
        /// Looks the row up by the braced uppercase GUID text and returns its ID column converted
        /// through DBInt, or -1 when no row has that GUID.
        /// </summary>
        public static int IDOf(String ATable, string IDColumn, Guid AnUID)
        {
            String guidStr = "'{" + AnUID.ToString().ToUpper() + "}'";
            DataRow row = DBMan.SelectFirst(ATable, "WHERE [GUID]=" + guidStr);
            if (row != null)
                return new DBInt(row[IDColumn]);
            else
                return -1;
        }

        public static string Quote(string str)
        {
            // On SQL Server the text is wrapped in single quotes and its single quotes are
            // doubled, so "it's" becomes 'it''s'.
            if (DBConnection.IsMSSQL)
            {
                 return "'" + str.Replace("'", "''") + "'";
            }

            // Access literals are wrapped in double quotes unless the text holds a double quote,
            // in any position. Text holding both quote kinds is rejected.
            if ((str.IndexOf("'") >= 0) && (str.IndexOf("\"") >= 0))
                throw new Exception("String " + str + " is of illegal format.");
            else if (str.IndexOf("\"") >= 0)
                return "'" + str + "'";
            else
                return "\"" + str + "\"";
        }

        #endregion

        /// <summary>
        /// When DBUids.Fix returns true, this method does nothing more. Otherwise it loads rows
        /// whose GUID is NULL, and a table without a GUID column makes that query throw, which
        /// returns quietly. Each such row then gets a new braced uppercase GUID, written through an
        /// update keyed on an ID column chosen below.
        /// </summary>
        private static void FixGuids(OleDbConnection AConnection, string ATableName)
        {
            if (DBUids.Fix(AConnection, ATableName)) return;

            DataTable table;
            try
            {
                table = DirectLoadTable(AConnection, ATableName, "WHERE [GUID] IS NULL");
            }
            catch (Exception)
            {
                return;
            }

            try
            {
                if (table.Rows.Count > 0)
                {
                    Fenleza.Common.Log.Msg("Data Table " + AConnection.DataSource + "/" + ATableName + " does not contains GUIDs. " + table.Rows.Count + " GUIDs will be created.");
                    string col = table.Columns[0].ColumnName;
                    int icolumn = 0;
                    // The key defaults to the first column, or the second when the first is
                    // ClientID. For example, columns (ClientID, FarmID, …) are keyed on FarmID.
                    if (col.ToUpper() == "CLIENTID")
                    {
                        col = table.Columns[1].ColumnName; // The secound column...
                        icolumn = 1;
                    }

                    // These two tables set both the column name and its index, which must point to
                    // the same column in the loaded rows.
                    switch (ATableName)
                    {
                        case "ClientBudget": col = "ID"; icolumn = 1; break;
                        case "CropVarieties": col = "VarietyID"; icolumn = 2; break;
                        default: break;
                    }

                    foreach (DataRow row in table.Rows)
                    {
                        // The key value goes through ToString, so both numeric columns and numeric
                        // text are accepted.
                        int idi = Convert.ToInt32(row[icolumn].ToString());

                        UpdateQuery upd = new UpdateQuery(ATableName, "WHERE [" + col + "]=" + idi.ToString());
                        upd.Add("GUID", "{" + Guid.NewGuid().ToString().ToUpper() + "}");
                        ExecDirect(AConnection, upd);
                    }

                    Fenleza.Common.Log.Msg(table.Rows.Count.ToString() + " GUIDs have been created sucessfully.");
                }
                
            }
            catch (Exception Err)
            {
                // Failures while writing GUIDs are logged as a message, and the rows updated
                // before the failure keep their new GUIDs.
                Fenleza.Common.Log.Msg("DBMan failed to fix GUIDS.\r\n" + Err);
            }
        }

        /// <summary>
        /// Finds each ServerGUID shared by more than one image and gives a new GUID to every image
        /// in that group except the first one returned. For example, three images sharing one GUID
        /// leave one with it and give the other two fresh ones. With no ORDER BY, the database's
        /// row order decides which image keeps the GUID.
        /// </summary>
        private static void FixImageDuplicatedGUIDs(OleDbConnection AMappingConnection)
        {
            string query = "SELECT MAX(ServerGUID) AS UID, COUNT(ImageID) AS dups FROM Images GROUP BY ServerGUID HAVING (COUNT(ImageID) > 1) AND (MAX(ServerGUID) IS NOT NULL)";
            OleDbDataAdapter adp = new OleDbDataAdapter(query,AMappingConnection);
            DataTable table = new DataTable();
            adp.Fill(table);


            foreach (DataRow r in table.Rows)
            {
                string duplicatedGUID = r[0].ToString();
                OleDbDataAdapter adp2 = new OleDbDataAdapter("SELECT ImageID FROM Images WHERE ServerGUID=" + Quote(duplicatedGUID), AMappingConnection);
                DataTable table2 = new DataTable();
                adp2.Fill(table2);

                // Starting from index 1 leaves the first image in the group with the shared GUID.
                for (int i = 1; i < table2.Rows.Count; i++)
                {
                    Int32 imgID = new DBInt(table2.Rows[i][0]);
                    UpdateQuery upd = new UpdateQuery("Images","WHERE ImageID="+imgID.ToString());
                    upd.Add("ServerGUID", Guid.NewGuid());
                    ExecMapping(upd);
                }
            }
        }


    }
}
