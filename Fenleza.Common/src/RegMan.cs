using System;
using Microsoft.Win32;

namespace Fenleza.Common
{
	/// <summary>
	/// The program's settings in the registry: values under HKEY_CURRENT_USER\Software\Fenleza\Smart
	/// Machines, global ones under the same path in HKEY_LOCAL_MACHINE, Opus aliases in its
	/// "Opus Aliases" subkey.
	/// </summary>
	public static class RegMan
	{
		public const string KeyPath = "Software\\Fenleza\\Smart Machines";

		public static string Product
		{
			get { return GetStr("Product"); }
		}

		public static string AppFolder
		{
			get { return GetStr("AppFolder"); }
		}

		public static string CurrentUserName
		{
			get { return GetStr("CurrentUserName"); }
		}

		public static string ColorScheme
		{
			get { return GetStr("ColorScheme"); }
			set { Registry.SetValue("HKEY_CURRENT_USER\\" + KeyPath, "ColorScheme", value); }
		}

		/// <summary>
		/// Null when the value is absent.
		/// </summary>
		public static object GetVal(string AName)
		{
			return Registry.GetValue("HKEY_CURRENT_USER\\" + KeyPath, AName, null);
		}

		public static object GetGlobalVal(string AName)
		{
			return Registry.GetValue("HKEY_LOCAL_MACHINE\\" + KeyPath, AName, null);
		}

		/// <summary>
		/// The path an Opus alias names, or "" when it is not set.
		/// </summary>
		public static string GetOpusAlias(string AnAlias)
		{
			object Val = Registry.GetValue("HKEY_CURRENT_USER\\" + KeyPath + "\\Opus Aliases", AnAlias, null);
			return Val == null ? "" : Val.ToString();
		}

		private static string GetStr(string AName)
		{
			object Val = GetVal(AName);
			return Val == null ? "" : Val.ToString();
		}
	}

	/// <summary>
	/// A string value of the program's registry key, or the default when it is absent.
	/// </summary>
	public class RegStr
	{
		private string _Val;

		public RegStr(string AName, string ADefault)
		{
			object Val = RegMan.GetVal(AName);
			_Val = Val == null ? ADefault : Val.ToString();
		}

		public static explicit operator string(RegStr x)
		{
			return x._Val;
		}
	}
}
