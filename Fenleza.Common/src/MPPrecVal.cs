/*
 * A double with a unit-of-measure string, stored as the text "value;unit". Parse reads that form
 * and Dump writes it, and the unit defaults to ea.
 */
using System;

using Fenleza.Map;

namespace Fenleza.Common
{
	public class MPPrecVal : MPDbl
	{
		public string UOM;

		public override string DisplayVal
		{
			get
			{
				return _Val.ToString();
			}
		}

		public MPPrecVal()
		{
			UOM = "ea";
		}

		public MPPrecVal(string ASignature, string AName, string ADescription)
			: base(ASignature, AName, ADescription)
		{
			UOM = "ea";
		}

		public override void Parse(string AString)
		{
			CSVParser CP = new CSVParser(AString, ";");
			_Val = Convert.ToDouble(CP[0]);
			// A text with no separator keeps the current unit.
			if (CP.Count > 1)
			{
				UOM = CP[1];
			}
		}

		public override string Dump()
		{
			return _Val.ToString() + ";" + UOM;
		}

	}
}
