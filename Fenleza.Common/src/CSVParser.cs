using System;

namespace Fenleza.Common
{
	/// <summary>
	/// Splits one line into its fields at every separator, e.g. "30/01/12" on "/" gives "30",
	/// "01" and "12"; an empty line is one empty field.
	/// </summary>
	public class CSVParser
	{
		private string[] _Fields;

		public int Count
		{
			get { return _Fields.Length; }
		}

		public string this[int AnIndex]
		{
			get { return _Fields[AnIndex]; }
		}

		public CSVParser(string ALine, string ASeparator)
		{
			_Fields = ALine.Split(new string[] { ASeparator }, StringSplitOptions.None);
		}
	}
}
