using System;

namespace Fenleza.Common
{
	/// <summary>
	/// A version number given as text such as "3.3.8".
	/// </summary>
	public class SMVersion
	{
		private Version _Version;

		public string Description
		{
			get { return _Version.ToString(); }
		}

		public SMVersion(string AText)
		{
			_Version = new Version(AText);
		}
	}
}
