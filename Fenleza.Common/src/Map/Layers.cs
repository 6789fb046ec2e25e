using System;
using System.Collections;

namespace Fenleza.Map
{
	/// <summary>
	/// A map: its layers and the maps under it, in the order they were added.
	/// </summary>
	public class FPMap : IEnumerable
	{
		public string Name;
		public object Tag;
		private ArrayList _Items = new ArrayList();

		public int Count
		{
			get { return _Items.Count; }
		}

		public FPMap()
		{
			Name = "";
		}

		public FPMap(string AName)
		{
			Name = AName;
		}

		public void Add(MapLayer ALayer)
		{
			ALayer.Map = this;
			_Items.Add(ALayer);
		}

		public void Add(FPMap AMap)
		{
			_Items.Add(AMap);
		}

		public IEnumerator GetEnumerator()
		{
			return _Items.GetEnumerator();
		}
	}

	/// <summary>
	/// The objects of one layer; each kind of layer adds its own kind of object.
	/// </summary>
	public abstract class MapLayer : IEnumerable
	{
		public string Name = "";
		public Guid UID = Guid.NewGuid();
		public object Tag;
		public bool Visible = true;
		public MapMetaData MetaData;
		public FPMap Map;
		protected ArrayList _Items = new ArrayList();

		public int Count
		{
			get { return _Items.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return _Items.GetEnumerator();
		}
	}

	public class PointLayer : MapLayer
	{
		public void Add(Pt3Text APoint)
		{
			_Items.Add(APoint);
		}
	}

	public class LineLayer : MapLayer
	{
		public void Add(Line ALine)
		{
			_Items.Add(ALine);
		}
	}

	public class PolygonLayer : MapLayer
	{
		/// <summary>
		/// The extent of all its polygons.
		/// </summary>
		public MBR MbrWGS
		{
			get
			{
				MBR Res = new MBR();
				foreach (SpatialObject p in _Items)
				{
					Res.Extend(p.Mbr);
				}
				return Res;
			}
		}

		public void Add(SpatialObject APolygon)
		{
			_Items.Add(APolygon);
		}
	}

	/// <summary>
	/// A picture file shown over the extent given.
	/// </summary>
	public class MapImage
	{
		public string Path;
		public MBR Mbr;
		public Guid UID;
		public string Name = "";

		public MapImage(string APath, MBR AnMbr)
		{
			Path = APath;
			Mbr = AnMbr;
		}
	}
}
