using System;
using System.Diagnostics;
using System.IO;
using Fenleza.Common;
using Fenleza.Data;
using Microsoft.Win32;

namespace Tests
{
	/// <summary>
	/// Databases made from the project's SQL files with sqlite3, and the registry and files of
	/// the install kinds that DBMan.Connect tells apart.
	/// </summary>
	public static class DataFixture
	{
		public static readonly string SqlFolder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../Fenleza.Data/sql"));

		public static string NewDb(string APath, string[] ALayouts, string AnSQL = "")
		{
			foreach (string layout in ALayouts)
				Sqlite(APath, File.ReadAllText(Path.Combine(SqlFolder, layout + ".sql")));
			if (AnSQL.Length > 0)
				Sqlite(APath, AnSQL);
			return APath;
		}

		public static string Sqlite(string ADb, string AnSQL)
		{
			ProcessStartInfo si = new ProcessStartInfo("sqlite3", "\"" + ADb + "\"");
			si.UseShellExecute = false;
			si.RedirectStandardInput = true;
			si.RedirectStandardOutput = true;
			using (Process p = Process.Start(si))
			{
				p.StandardInput.Write(AnSQL);
				p.StandardInput.Close();
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return output.Trim();
			}
		}

		public static void SetReg(string AName, string AValue)
		{
			Registry.SetValue("HKEY_CURRENT_USER\\" + RegMan.KeyPath + (AName.StartsWith("Opus:") ? "\\Opus Aliases" : ""), AName.Replace("Opus:", ""), AValue);
		}

		/// <summary>
		/// A new install folder: the host's registry points at it and the connection settings
		/// are read again, as at a program's start.
		/// </summary>
		public static string NewInstall(string AProduct)
		{
			DBMan.Disconnect();
			Log.ErrMode = Log.Mode.Dump;
			string dir = TorroRoTests.NewFolder();
			SetReg("Product", AProduct);
			SetReg("AppFolder", dir);
			SetReg("CurrentUserName", "anna");
			return dir;
		}

		public static void ReloadSettings()
		{
			typeof(DBMan).Assembly.GetType("Fenleza.Data.DBConnection").GetMethod("Load").Invoke(null, null);
		}

		public const string ClientGuid = "{6A1F3C55-0000-4000-8000-0000000000C5}";

		/// <summary>
		/// FarmStar Lite: Mapping.MDB in AppFolder.
		/// </summary>
		public static string ConnectFSL(string AnSQL = "")
		{
			string dir = NewInstall("FSL");
			NewDb(Path.Combine(dir, "Mapping.MDB"), new[] { "mapping" }, AnSQL);
			ReloadSettings();
			if (DBMan.Connect(0) != 0) throw new Exception(Log.LastError);
			return dir;
		}

		public const string ClientsSQL =
			"INSERT INTO ClientBudget VALUES (0, 5, 'Smith Farms', 'Opus.005\\Smith.mdb', 'pam', '" + ClientGuid + "');" +
			"INSERT INTO ClientBudget VALUES (0, 6, 'Jones', 'Opus.006\\Jones.mdb', 'pam', '{6A1F3C55-0000-4000-8000-0000000000C6}');" +
			"INSERT INTO Config (ClientID, Domain, Value1) VALUES (5, 'Country', '3'), (6, 'Country', '9');";

		public const string UserSQL =
			"INSERT INTO Config (UserName, Domain, Value1) VALUES ('anna', 'FarmName', 'Station'), ('anna', 'PaddockName', 'Block'), ('bob', 'FarmNamePlural', 'Stations');";

		/// <summary>
		/// PAM Access: the clients database named by CBFile, the mapping and PAM databases by the
		/// Opus aliases Mapping and MappingData.
		/// </summary>
		public static string ConnectPAM(string APamSQL = "", string AMappingSQL = "")
		{
			string dir = NewInstall("PAM");
			SetReg("CBFile", NewDb(Path.Combine(dir, "Clients.mdb"), new[] { "clients" }, ClientsSQL));
			SetReg("Opus:Mapping", NewDb(Path.Combine(dir, "Mapping.mdb"), new[] { "mapping" }, AMappingSQL));
			SetReg("Opus:MappingData", NewDb(Path.Combine(dir, "Pam.mdb"), new[] { "pam" }, UserSQL + APamSQL));
			ReloadSettings();
			if (DBMan.Connect(5) != 0) throw new Exception(Log.LastError);
			return dir;
		}

		/// <summary>
		/// A SQL Server mode: Database.cfg names the server (a folder here) and the databases,
		/// Pamexe.config sets UseMSSQL.
		/// </summary>
		public static string ConnectSqlServer(string AMappingSQL = "", string AProduct = "PAM")
		{
			string dir = NewInstall(AProduct);
			string server = Directory.CreateDirectory(Path.Combine(dir, "server")).FullName;
			File.WriteAllText(Path.Combine(dir, "Database.cfg"), "server=" + server + "\r\npamdatabase=PAM_Data\r\npammappingdatabase=PAM_Mapping\r\n");
			File.WriteAllText(Path.Combine(dir, "Pamexe.config"), "<Function><Config><UseMSSQL>1</UseMSSQL></Config></Function>");
			NewDb(Path.Combine(server, "PAM_Data"), new[] { "pam", "clients" }, ClientsSQL + UserSQL);
			NewDb(Path.Combine(server, "PAM_Mapping"), new[] { "mapping" }, AMappingSQL);
			ReloadSettings();
			if (DBMan.Connect(5) != 0) throw new Exception(Log.LastError);
			return dir;
		}
	}
}
