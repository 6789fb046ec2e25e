using System;
using System.Collections;
using System.Drawing;

namespace Fenleza.Map
{
	public class Pt
	{
		public double x;
		public double y;

		public Pt(double AX, double AY)
		{
			x = AX;
			y = AY;
		}
	}

	/// <summary>
	/// A point with a label and its own drawing style.
	/// </summary>
	public class Pt3Text : Pt
	{
		public string Text;
		public StdPolygonStyle Style = new StdPolygonStyle();

		public Pt3Text(double AX, double AY, string AText) : base(AX, AY)
		{
			Text = AText;
		}
	}

	/// <summary>
	/// Bounding rectangle; a new one is empty (minimums above maximums) until a point extends it.
	/// </summary>
	public class MBR
	{
		public double xmin = double.MaxValue;
		public double xmax = double.MinValue;
		public double ymin = double.MaxValue;
		public double ymax = double.MinValue;

		public MBR()
		{
		}

		public MBR(Pt AMin, Pt AMax)
		{
			Extend(AMin);
			Extend(AMax);
		}

		public void Extend(Pt APoint)
		{
			xmin = Math.Min(xmin, APoint.x);
			xmax = Math.Max(xmax, APoint.x);
			ymin = Math.Min(ymin, APoint.y);
			ymax = Math.Max(ymax, APoint.y);
		}

		public void Extend(MBR AnMbr)
		{
			Extend(new Pt(AnMbr.xmin, AnMbr.ymin));
			Extend(new Pt(AnMbr.xmax, AnMbr.ymax));
		}
	}

	public class StdPolygonStyle
	{
		public Color FillColor = Color.White;
		public Color BndColor = Color.Black;
		public bool UseFill;
		public bool ShowBnd = true;
		public double LineWidth = 1;
		public bool ShowLabel;
	}

	/// <summary>
	/// A closed ring of a fixed number of points; Mbr is brought up to date by UpdateMBR.
	/// </summary>
	public class Ring
	{
		private Pt[] _Points;
		public MBR Mbr = new MBR();

		public int Count
		{
			get { return _Points.Length; }
		}

		public Pt this[int AnIndex]
		{
			get { return _Points[AnIndex]; }
			set { _Points[AnIndex] = value; }
		}

		public Ring(int ACount)
		{
			_Points = new Pt[ACount];
		}

		public Ring(Pt[] APoints)
		{
			_Points = APoints;
		}

		public void UpdateMBR()
		{
			Mbr = new MBR();
			foreach (Pt p in _Points)
			{
				Mbr.Extend(p);
			}
		}
	}

	public class Line
	{
		private ArrayList _Points = new ArrayList();
		public MBR Mbr = new MBR();
		public StdPolygonStyle Style = new StdPolygonStyle();

		public int Count
		{
			get { return _Points.Count; }
		}

		public Pt this[int AnIndex]
		{
			get { return _Points[AnIndex] as Pt; }
		}

		public void Add(Pt APoint)
		{
			_Points.Add(APoint);
		}

		public void UpdateMBR()
		{
			Mbr = new MBR();
			foreach (Pt p in _Points)
			{
				Mbr.Extend(p);
			}
		}
	}

	/// <summary>
	/// A polygon: its boundary ring and the holes in it, which enumerating it gives.
	/// </summary>
	public class SpatialObject : IEnumerable
	{
		private Ring _Boundary;
		private ArrayList _Holes = new ArrayList();
		public StdPolygonStyle Style = new StdPolygonStyle();

		public Ring Boundary
		{
			get { return _Boundary; }
		}

		public MBR Mbr
		{
			get { return _Boundary.Mbr; }
		}

		public bool HaveHoles
		{
			get { return _Holes.Count > 0; }
		}

		public SpatialObject(Ring ABoundary)
		{
			_Boundary = ABoundary;
		}

		public void AddHole(Ring AHole)
		{
			_Holes.Add(AHole);
		}

		public IEnumerator GetEnumerator()
		{
			return _Holes.GetEnumerator();
		}
	}
}
