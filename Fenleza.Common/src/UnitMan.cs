using System;
using System.Collections;

namespace Fenleza.Common
{
	/// <summary>
	/// Standard variables that have a standard unit.
	/// </summary>
	public enum StdVar { Yield, Plant_Rate };

	/// <summary>
	/// Units by code, as DBUnits.GetUOM gives them ("kg", "ha", "l", ...). A rate is written
	/// "unit1per-1", e.g. "kg1ha-1" for kg per hectare. Values convert within one domain.
	/// </summary>
	public static class UnitMan
	{
		private class Unit
		{
			public string Domain;
			public double Factor;	// size in the domain's base unit

			public Unit(string ADomain, double AFactor)
			{
				Domain = ADomain;
				Factor = AFactor;
			}
		}

		private static Hashtable Units;

		static UnitMan()
		{
			Units = new Hashtable();
			Add("mass", "mg", 1e-6); Add("mass", "g", 0.001); Add("mass", "kg", 1); Add("mass", "t", 1000);
			Add("mass", "lb", 0.45359237); Add("mass", "oz", 0.028349523125); Add("mass", "ton", 907.18474);
			Add("volume", "ml", 0.001); Add("volume", "l", 1); Add("volume", "kl", 1000); Add("volume", "Ml", 1e6);
			Add("volume", "m3", 1000); Add("volume", "gal", 3.785411784); Add("volume", "pt", 0.473176473);
			Add("volume", "qt", 0.946352946); Add("volume", "usfloz", 0.0295735295625); Add("volume", "ukfloz", 0.0284130625);
			Add("area", "m2", 1); Add("area", "ha", 10000); Add("area", "ac", 4046.8564224);
			Add("area", "ft2", 0.09290304); Add("area", "yd2", 0.83612736); Add("area", "in2", 0.00064516);
			Add("length", "mm", 0.001); Add("length", "cm", 0.01); Add("length", "m", 1); Add("length", "km", 1000);
			Add("length", "in", 0.0254); Add("length", "ft", 0.3048); Add("length", "yd", 0.9144); Add("length", "mi", 1609.344);
			Add("count", "ea", 1); Add("count", "head", 1); Add("count", "plant", 1); Add("count", "kSeed", 1000);
			Add("count", "usbale", 1); Add("count", "ukbale", 1);
		}

		private static void Add(string ADomain, string AnUOM, double AFactor)
		{
			Units.Add(AnUOM, new Unit(ADomain, AFactor));
		}

		private static Unit UnitOf(string AnUOM)
		{
			Unit Res = Units[AnUOM] as Unit;
			if (Res == null)
			{
				throw new ArgumentException("Unknown unit of measure: " + AnUOM);
			}
			return Res;
		}

		/// <summary>
		/// "mass" for "kg", "mass/area" for "kg1ha-1".
		/// </summary>
		public static string DomainOf(string AnUOM)
		{
			string U, P;
			DecomposeFractionalUOM(AnUOM, out U, out P);
			if (P.Length == 0)
			{
				return UnitOf(U).Domain;
			}
			return UnitOf(U).Domain + "/" + UnitOf(P).Domain;
		}

		/// <summary>
		/// "kg" for "kg", "kg/ha" for "kg1ha-1".
		/// </summary>
		public static string LabelOf(string AnUOM)
		{
			string U, P;
			DecomposeFractionalUOM(AnUOM, out U, out P);
			return P.Length == 0 ? U : U + "/" + P;
		}

		/// <summary>
		/// Converts a value between two units of one domain, e.g. 1000 kg gives 1 t.
		/// </summary>
		public static double Translate(double AValue, string AFromUOM, string AToUOM)
		{
			if (AFromUOM == AToUOM)
			{
				return AValue;
			}
			if (DomainOf(AFromUOM) != DomainOf(AToUOM))
			{
				throw new ArgumentException("Units " + AFromUOM + " and " + AToUOM + " are of different domains");
			}
			return AValue * FactorOf(AFromUOM) / FactorOf(AToUOM);
		}

		private static double FactorOf(string AnUOM)
		{
			string U, P;
			DecomposeFractionalUOM(AnUOM, out U, out P);
			if (P.Length == 0)
			{
				return UnitOf(U).Factor;
			}
			return UnitOf(U).Factor / UnitOf(P).Factor;
		}

		public static string GetStdUOM(StdVar AVar)
		{
			switch (AVar)
			{
				case StdVar.Yield:
					return "t1ha-1";
				default:
					return "kg1ha-1";
			}
		}

		/// <summary>
		/// Splits "kg1ha-1" into "kg" and "ha"; a unit that is no rate gives itself and "".
		/// </summary>
		public static void DecomposeFractionalUOM(string AnUOM, out string AUnit, out string APer)
		{
			if (AnUOM.EndsWith("-1") && AnUOM.IndexOf('1') > 0)
			{
				int Pos = AnUOM.IndexOf('1');
				AUnit = AnUOM.Substring(0, Pos);
				APer = AnUOM.Substring(Pos + 1, AnUOM.Length - Pos - 3);
			}
			else
			{
				AUnit = AnUOM;
				APer = "";
			}
		}
	}

	public static class UnitParser
	{
		/// <summary>
		/// Reads a unit written as "kg/ha" into its code "kg1ha-1"; without a "per" unit the code
		/// is the unit itself.
		/// </summary>
		public static string Parse(string AText)
		{
			CSVParser CP = new CSVParser(AText.Trim(), "/");
			if (CP.Count < 2 || CP[1].Trim().Length == 0)
			{
				return CP[0].Trim();
			}
			return CP[0].Trim() + "1" + CP[1].Trim() + "-1";
		}
	}
}
