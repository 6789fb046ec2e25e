using System;
using System.Linq;

using System.Xml;
using System.IO;
using System.Windows.Forms;

namespace Fenleza.Data
{
    /// <summary>
    /// Loads setup, e.g. location of database file from pamexe.config
    /// except when this is a FarmStar program.
    /// </summary>
    public static class PAMExeConfig
    {
        private static bool UseMTE;
        private static bool UseMSSQL;
        private static bool UseMultiClient;
        private static bool UseNet;
        private static bool Use;

        private static string Server;
        private static string PAMDataBase;

        public static string PAMDataConnectionString
        {
            get { return _PAMDataConnectionString; }
        }

        public static string PAMQueriesConnectionString
        {
            get { return _PAMQueriesConnectionString; }
        }

        private static string _PAMDataConnectionString = "";
        private static string _PAMQueriesConnectionString = "";

        private static PAMVersion _PAMVer;

        public static PAMVersion PAMVer { get { return _PAMVer; } }

        public static bool IsLoaded
        {
            get { return _PAMDataConnectionString.Length > 0; }
        }

        public static void Load()
        {
            // if this is a farmstarlite programme - just use access anyway
            string AppName = Path.GetFileNameWithoutExtension(Application.ExecutablePath);
            // For these two executables no config file is read, so the connection strings stay
            // empty and IsLoaded stays false.
            if (AppName.ToLower() == "farmstarlite" || AppName.ToLower() == "gpmapper")
            {
                _PAMVer = PAMVersion.FSL;	// default
                return;
            }

            // Load Config File
            string MyDir = Path.GetDirectoryName(Application.ExecutablePath);
			// pamexe.config must sit beside the executable, or XmlDocument.Load throws.
			string ConfigPath = MyDir + "\\pamexe.config";
			XmlDocument xDoc = new XmlDocument();
			xDoc.Load(ConfigPath);
			// SelectSingleNode returns null for a missing element, so each of these nodes must
			// exist or this line throws.
			Server = xDoc.SelectSingleNode("/Function/Config/DatabaseSettings/Server").InnerText;
			PAMDataBase = xDoc.SelectSingleNode("/Function/Config/DatabaseSettings/PAMDatabase").InnerText;
			UseMTE = GetFlag(xDoc, "UseMTE");
			UseMSSQL = GetFlag(xDoc, "UseMSSQL");
			// XPath is case-sensitive: the element is spelled "UseMultiClient", as DBConnection reads it.
			UseMultiClient = GetFlag(xDoc, "UseMultiClient");
			UseNet = GetFlag(xDoc, "UseNet");
			// Both connection strings take the forms that DBMan.ConnectDB opens: the SQL Server
			// database by name on Server, else the Access file that PAMDatabase names.
			if (UseMSSQL)
				_PAMDataConnectionString = "Provider=sqloledb;Data Source=" + Server + ";Integrated Security=True;Initial Catalog=" + PAMDataBase + ";Integrated Security=SSPI";
			else
				_PAMDataConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + PAMDataBase;
			_PAMQueriesConnectionString = _PAMDataConnectionString;
        }

        private static bool GetFlag(XmlDocument xDoc, string AFlag)
        {
            string val = xDoc.SelectSingleNode("/Function/Config/" + AFlag).InnerText;
            // Only "1", after trimming, counts as set; "true" or "yes" read as false. Flags live
            // directly under /Function/Config.
            return val.Trim() == "1";
        }
    }
}
