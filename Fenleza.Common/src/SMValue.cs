/*
 * A number paired with a unit-of-measure code, with the unit's domain, its label and conversion
 * all handed to UnitMan; the default is 0 in unit ea.
 */
using Fenleza.Map;

namespace Fenleza.Common
{
	public class SMValue
	{
		public double Val;
		public string UOM;

		public string Domain
		{
			get
			{
				return UnitMan.DomainOf(UOM);
			}
		}

		public string Label
		{
			get
			{
				return UnitMan.LabelOf(UOM);
			}
		}

		public SMValue()
		{
			Create(0, "ea");
		}

		public SMValue(string AnUOM)
		{
			Create(0, AnUOM);
		}

		public SMValue(double AValue, string AnUOM)
		{
			Create(AValue, AnUOM);
		}

		private void Create(double AValue, string AnUOM)
		{
			Val = AValue;
			UOM = AnUOM;
		}

		public double GetValueIn(string AnUOM)
		{
			return UnitMan.Translate(Val, UOM, AnUOM);
		}

		/// <summary>
		/// Returns a new value converted into the given unit and leaves this one unchanged.
		/// </summary>
		public SMValue TranslateTo(string AnUOM)
		{
			double NewVal = GetValueIn(AnUOM);
			return new SMValue(NewVal, AnUOM);
		}

		public override string ToString()
		{
			// Prints the unit's label from UnitMan rather than its code.
			return Val.ToString() + " " + Label;
		}

		public SMValue Clone()
		{
			return new SMValue(Val, UOM);
		}
	}
}
