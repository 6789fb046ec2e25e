using System;
using System.Collections;
using System.Drawing;
using System.Globalization;

using Fenleza.Map;

namespace Fenleza.Common
{
	/// <summary>
	/// Colour ranges of a map layer: each value from Min up to Max is drawn in its colour. Stored
	/// as "min;max;argb" per range, ranges separated by "|".
	/// </summary>
	public class MPColorRanges : MapProperty
	{
		private class ColorRange
		{
			public double Min;
			public double Max;
			public Color Color;
		}

		private ArrayList _Ranges = new ArrayList();

		public override string DisplayVal
		{
			get { return _Ranges.Count.ToString() + " ranges"; }
		}

		public override void Parse(string AString)
		{
			_Ranges.Clear();
			if (AString.Length == 0)
			{
				return;
			}
			CSVParser Ranges = new CSVParser(AString, "|");
			for (int i = 0; i < Ranges.Count; i++)
			{
				CSVParser CP = new CSVParser(Ranges[i], ";");
				ColorRange r = new ColorRange();
				r.Min = double.Parse(CP[0], CultureInfo.InvariantCulture);
				r.Max = double.Parse(CP[1], CultureInfo.InvariantCulture);
				r.Color = Color.FromArgb(int.Parse(CP[2]));
				_Ranges.Add(r);
			}
		}

		public override string Dump()
		{
			string Res = "";
			foreach (ColorRange r in _Ranges)
			{
				if (Res.Length > 0)
				{
					Res += "|";
				}
				Res += r.Min.ToString("R", CultureInfo.InvariantCulture) + ";" + r.Max.ToString("R", CultureInfo.InvariantCulture) + ";" + r.Color.ToArgb();
			}
			return Res;
		}
	}
}
