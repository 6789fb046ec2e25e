/*
 * Holds the typed values of a layer's metadata as text. Dump turns a value into a string, Parse
 * sets it from one, and DisplayVal gives the form that is shown. The base holds Signature, Name
 * and Description, which both constructors set through Create, and each subclass holds one value
 * of its own type. MapMetaData keeps the properties in a list that is read back by position.
 */
using System;
using System.Collections;
using System.Globalization;

namespace Fenleza.Map
{
	/// <summary>
	/// A named value of a layer's metadata; Dump gives the value as text and Parse reads it back.
	/// </summary>
	public abstract class MapProperty
	{
		public string Signature;
		public string Name;
		public string Description;

		public abstract string DisplayVal { get; }

		/// <summary>
		/// MPInt, MPStr and MPUID have no constructors of their own, so they come through here and
		/// their Signature, Name and Description start as "" rather than null.
		/// </summary>
		public MapProperty()
		{
			Create("", "", "");
		}

		public MapProperty(string ASignature, string AName, string ADescription)
		{
			Create(ASignature, AName, ADescription);
		}

		public void Create(string ASignature, string AName, string ADescription)
		{
			Signature = ASignature;
			Name = AName;
			Description = ADescription;
		}

		public abstract void Parse(string AString);

		public abstract string Dump();
	}

	public class MPDbl : MapProperty
	{
		protected double _Val;

		public override string DisplayVal
		{
			get { return _Val.ToString(); }
		}

		public MPDbl()
		{
		}

		public MPDbl(string ASignature, string AName, string ADescription)
			: base(ASignature, AName, ADescription)
		{
		}

		public override void Parse(string AString)
		{
			_Val = Convert.ToDouble(AString);
		}

		public override string Dump()
		{
			return _Val.ToString();
		}
	}

	public class MPInt : MapProperty
	{
		private int _Val;

		public override string DisplayVal
		{
			get { return _Val.ToString(); }
		}

		public override void Parse(string AString)
		{
			// Non-numeric text throws FormatException, and text outside the int range throws
			// OverflowException.
			_Val = Convert.ToInt32(AString);
		}

		public override string Dump()
		{
			return _Val.ToString();
		}
	}

	public class MPStr : MapProperty
	{
		private string _Val = "";

		public override string DisplayVal
		{
			get { return _Val; }
		}

		public override void Parse(string AString)
		{
			_Val = AString;
		}

		public override string Dump()
		{
			return _Val;
		}
	}

	public class MPUID : MapProperty
	{
		private Guid _Val;

		public override string DisplayVal
		{
			get { return _Val.ToString(); }
		}

		/// <summary>
		/// The hyphenated form that Dump writes reads back here; malformed text throws
		/// FormatException.
		/// </summary>
		public override void Parse(string AString)
		{
			_Val = new Guid(AString);
		}

		public override string Dump()
		{
			return _Val.ToString();
		}
	}

	/// <summary>
	/// The properties of one layer, in the order they were added.
	/// </summary>
	public class MapMetaData
	{
		private ArrayList _Items = new ArrayList();

		public int Count
		{
			get { return _Items.Count; }
		}

		public MapProperty this[int AnIndex]
		{
			get { return _Items[AnIndex] as MapProperty; }
		}

		public void Add(MapProperty AProperty)
		{
			_Items.Add(AProperty);
		}
	}
}
