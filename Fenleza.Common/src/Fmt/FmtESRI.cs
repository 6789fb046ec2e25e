/*
 * Writes the first point layer of a map as a shapefile triple. Export finds the extent of the
 * points, then writes the .shp and .shx side by side. Each starts with the same 100-byte header
 * from WriteHeader. The .shp then gets one 28-byte record per point and the .shx one 8-byte index
 * entry per point, both in layer order. WriteDbf then builds the attribute table in that same
 * order, so the n-th dBASE row belongs to shape n. BigEndian handles the fields the format stores
 * big-endian; all other values go out little-endian, as BinaryWriter writes them.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;

using Fenleza.Common;
using Fenleza.Map;

namespace Fmt.ESRI
{
	/// <summary>
	/// Writes the point layer of a map as an ESRI shapefile: the .shp, its .shx index and the
	/// dBASE .dbf table. The table has a field per column of the DataTable in the layer's Tag, and
	/// the row of a point is the one its label names (1-based).
	/// </summary>
	public class FmtESRI
	{
		private const int HeaderBytes = 100;
		private const int PointContentBytes = 20;

		/// <summary>
		/// A map without points writes no file.
		/// </summary>
		public void Export(FPMap AMap, string APath)
		{
			PointLayer Layer = null;
			foreach (object o in AMap)
			{
				if (o is PointLayer)
				{
					Layer = o as PointLayer;
					break;
				}
			}
			if (Layer == null || Layer.Count == 0)
			{
				return;
			}

			MBR Mbr = new MBR();
			foreach (Pt3Text p in Layer)
			{
				Mbr.Extend(p);
			}

			// Each record is an 8-byte header (record number and content length) plus 20 bytes of
			// content: the shape type and two doubles.
			int RecordBytes = 8 + PointContentBytes;
			using (BinaryWriter shp = new BinaryWriter(File.Create(APath)))
			using (BinaryWriter shx = new BinaryWriter(File.Create(Path.ChangeExtension(APath, ".shx"))))
			{
				// Lengths are counted in 16-bit words, so with 3 points the .shp holds 100 + 3*28
				// = 184 bytes, written as 92.
				WriteHeader(shp, HeaderBytes + Layer.Count * RecordBytes, Mbr);
				WriteHeader(shx, HeaderBytes + Layer.Count * 8, Mbr);
				int Number = 1;
				foreach (Pt3Text p in Layer)
				{
					// This is the record's offset in the .shp, in words; for example, the second
					// record starts at (100 + 28) / 2 = 64.
					shx.Write(BigEndian((HeaderBytes + (Number - 1) * RecordBytes) / 2));
					shx.Write(BigEndian(PointContentBytes / 2));
					shp.Write(BigEndian(Number++));
					shp.Write(BigEndian(PointContentBytes / 2));
					shp.Write(1);
					shp.Write(p.x);
					shp.Write(p.y);
				}
			}
			WriteDbf(Path.ChangeExtension(APath, ".dbf"), Layer);
		}

		private static void WriteHeader(BinaryWriter AWriter, int ALength, MBR AnMbr)
		{
			// The header holds the file code, five unused ints, the file length in words, version
			// 1000 and the shape type.
			AWriter.Write(BigEndian(9994));
			for (int i = 0; i < 5; i++)
			{
				AWriter.Write(0);
			}
			AWriter.Write(BigEndian(ALength / 2));
			AWriter.Write(1000);
			AWriter.Write(1);	// point shapes
			AWriter.Write(AnMbr.xmin);
			AWriter.Write(AnMbr.ymin);
			AWriter.Write(AnMbr.xmax);
			AWriter.Write(AnMbr.ymax);
			// These are the unused Z and M ranges, written as zeros.
			for (int i = 0; i < 4; i++)
			{
				AWriter.Write(0.0);
			}
		}

		private static int BigEndian(int AValue)
		{
			// BinaryWriter writes little-endian, so on a little-endian machine, reversing the
			// bytes first makes them land big-endian in the file.
			byte[] b = BitConverter.GetBytes(AValue);
			Array.Reverse(b);
			return BitConverter.ToInt32(b, 0);
		}

		/// <summary>
		/// Numbers are numeric fields of Numeric's length and precision, times are text with the
		/// time of day, anything else text as long as the longest value.
		/// </summary>
		private static void WriteDbf(string APath, PointLayer ALayer)
		{
			DataTable Table = ALayer.Tag as DataTable;
			ArrayList Fields = new ArrayList();
			if (Table != null)
			{
				foreach (DataColumn c in Table.Columns)
				{
					switch (Type.GetTypeCode(c.DataType))
					{
						case TypeCode.Int16:
						case TypeCode.Int32:
						case TypeCode.Int64:
							Fields.Add(new Numeric(0));
							break;
						case TypeCode.Single:
						case TypeCode.Double:
						case TypeCode.Decimal:
							Fields.Add(new Numeric(0.0, 6));
							break;
						default:
							// Starting at 1 means a column whose values are all empty still gets a
							// one-character field.
							int Length = 1;
							foreach (DataRow r in Table.Rows)
							{
								Length = Math.Max(Length, TextOf(r[c]).Length);
							}
							Fields.Add(new StrDbf(Math.Min(Length, 254)));
							break;
					}
				}
			}

			// The 1 counts the deletion flag byte that opens each record, written below as the
			// leading space.
			int RecordLength = 1;
			foreach (object f in Fields)
			{
				RecordLength += f is Numeric ? ((Numeric)f).Length : ((StrDbf)f).Length;
			}

			using (BinaryWriter dbf = new BinaryWriter(File.Create(APath)))
			{
				DateTime Today = DateTime.Today;
				dbf.Write((byte)3);
				dbf.Write((byte)(Today.Year - 1900));
				dbf.Write((byte)Today.Month);
				dbf.Write((byte)Today.Day);
				dbf.Write(ALayer.Count);
				// The header length is the 32-byte file header, 32 bytes per field descriptor and
				// the 0x0D terminator, so two fields give 97.
				dbf.Write((short)(32 + 32 * Fields.Count + 1));
				dbf.Write((short)RecordLength);
				dbf.Write(new byte[20]);
				for (int i = 0; i < Fields.Count; i++)
				{
					string Name = Table.Columns[i].ColumnName;
					byte[] FieldName = new byte[11];
					Encoding.ASCII.GetBytes(Name, 0, Math.Min(Name.Length, 10), FieldName, 0);
					dbf.Write(FieldName);
					Numeric n = Fields[i] as Numeric;
					dbf.Write((byte)(n != null ? 'N' : 'C'));
					dbf.Write(new byte[4]);
					dbf.Write((byte)(n != null ? n.Length : ((StrDbf)Fields[i]).Length));
					dbf.Write((byte)(n != null ? n.Precision : 0));
					dbf.Write(new byte[14]);
				}
				dbf.Write((byte)0x0D);

				foreach (Pt3Text p in ALayer)
				{
					// The label holds the 1-based row number, so label "1" reads row 0; a label
					// that is not a number makes int.Parse throw.
					DataRow Row = Table == null ? null : Table.Rows[int.Parse(p.Text) - 1];
					StringBuilder Record = new StringBuilder(" ");
					for (int i = 0; i < Fields.Count; i++)
					{
						object Val = Row[i];
						Numeric n = Fields[i] as Numeric;
						if (n != null)
						{
							string s = "";
							if (Val != DBNull.Value)
							{
								n.Val = Convert.ToDouble(Val);
								s = n.Val.ToString("F" + n.Precision, CultureInfo.InvariantCulture);
							}
							// dBASE fills a number too long for its field with asterisks.
							Record.Append(s.Length > n.Length ? new string('*', n.Length) : s.PadLeft(n.Length));
						}
						else
						{
							StrDbf f = ((StrDbf)Fields[i]).Clone();
							f.Val = TextOf(Val);
							Record.Append(((string)f).PadRight(f.Length));
						}
					}
					// ISO-8859-1 gives one byte per character, so the record stays exactly
					// RecordLength bytes long.
					dbf.Write(Encoding.GetEncoding("iso-8859-1").GetBytes(Record.ToString()));
				}
				// This is the dBASE end-of-file marker.
				dbf.Write((byte)0x1A);
			}
		}

		private static string TextOf(object AValue)
		{
			if (AValue is DateTime)
			{
				return ((DateTime)AValue).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			}
			return AValue == DBNull.Value ? "" : Convert.ToString(AValue, CultureInfo.InvariantCulture);
		}
	}
}
