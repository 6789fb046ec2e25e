/*
 * Exercises the database layer (DBMan, DBMetaData, DBLayer) against three setups that DataFixture
 * connects: FSL, an Access client database and SQL Server mode, some of them seeded with extra
 * SQL. The tests check connection properties, query and quoting helpers, ID and config storage,
 * metadata and polygon layer persistence, and the filling in of missing or repeated GUIDs. xUnit
 * builds a new instance for each test and disposes it afterwards. Dispose disconnects, so no
 * connection carries over from one test into the next. Square builds the one-polygon layers that
 * the save and load test round-trips.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using Fenleza.Common;
using Fenleza.Data;
using Fenleza.Map;
using Xunit;

namespace Tests
{
	public class DataTests : IDisposable
	{
		/// <summary>
		/// Runs after every test, including failed ones, so the static DBMan connection is closed
		/// before the next test connects.
		/// </summary>
		public void Dispose()
		{
			DBMan.Disconnect();
		}

		[Fact]
		public void ConnectsToFarmStarLite()
		{
			string dir = DataFixture.ConnectFSL();
			Assert.Equal(PAMVersion.FSL, DBMan.MasterVersion);
			Assert.Equal("FarmStar Lite", DBMan.Client);
			Assert.Equal("---All--- Farms", DBMan.AllFarms);
			Assert.Equal("---All--- Paddocks", DBMan.AllPdks);
			// The mapping database is a SQLite file despite its .MDB extension; the query returns
			// the table name only when the MetaData table exists.
			Assert.Equal("MetaData", DataFixture.Sqlite(Path.Combine(dir, "Mapping.MDB"), "SELECT name FROM sqlite_master WHERE name='MetaData';"));
			MapMetaData md = new MapMetaData();
			MPStr note = new MPStr();
			note.Create("sig", "Note", "A note");
			md.Add(note);
			Guid layer = Guid.NewGuid();
			// Saving metadata under a fresh layer GUID returns 0. The reconnect below must keep
			// the same ClientGUID and still load the saved "Note" entry, which shows the metadata
			// is stored rather than held in memory.
			Assert.Equal(0, DBMetaData.Save(layer, md));
			Guid uid = DBMan.ClientGUID;
			Assert.Equal(0, DBMan.Connect(0));
			Assert.Equal(uid, DBMan.ClientGUID);
			Assert.Equal("Note", DBMetaData.Load(layer)[0].Name);
			DBMan.Disconnect();
			// Disconnecting resets Client to an empty string.
			Assert.Equal("", DBMan.Client);
		}

		[Fact]
		public void ConnectsToPamAccessClient()
		{
			DataFixture.ConnectPAM();
			Assert.Equal(PAMVersion.PAMAccess, DBMan.MasterVersion);
			Assert.True(DBMan.IsPAM);
			Assert.Equal("Smith Farms", DBMan.Client);
			Assert.Equal(new Guid(DataFixture.ClientGuid), DBMan.ClientGUID);
			Assert.Equal("Station", DBMan.FarmName);
			Assert.Equal("Farms", DBMan.FarmNamePlural);
			Assert.Equal("Block", DBMan.PdkName);
			Assert.Equal(3, DBMan.CountryCode);
			// Connect(7) returns 1, not 0, and leaves Client empty; GetAllClients still answers
			// afterwards and lists both clients in order.
			Assert.Equal(1, DBMan.Connect(7));
			Assert.Equal("", DBMan.Client);
			Assert.Equal(new[] { "Smith Farms", "Jones" }, DBMan.GetAllClients().Rows.Cast<DataRow>().Select(r => (string)r["ChildName"]));
		}

		[Fact]
		public void ConnectsInSqlServerMode()
		{
			DataFixture.ConnectSqlServer();
			Assert.True(DBMan.IsMSSQL);
			Assert.Equal(PAMVersion.PAM8, DBMan.MasterVersion);
			Assert.Equal("Smith Farms", DBMan.Client);
			Assert.Equal(3, DBMan.CountryCode);
			// GetWHERE returns a client filter that ends in AND, so the caller appends its own
			// condition, as the Select below does with [Domain]='Country'.
			Assert.Equal("WHERE Config.[ClientID]=5 AND", DBMan.GetWHERE("Config"));
			DataTable rows = DBMan.Select("Config", DBMan.GetWHERE("Config") + " [Domain]='Country'");
			Assert.Equal("3", rows.Rows.Cast<DataRow>().Single()["Value1"]);
			// In SQL Server mode, text is wrapped in single quotes and each apostrophe is doubled.
			Assert.Equal("'it''s'", DBMan.Quote("it's"));
			System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
			// Switching to a culture whose date and decimal separators differ checks that the SQL
			// time string is culture-independent: the expected value has ISO order, a T separator
			// and milliseconds (250 gives ".250"). The finally block restores the culture so later
			// tests are unaffected.
			System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try
			{
				Assert.Equal("2021-03-05T14:07:09.250", DBMan.GetSQLTimeStr(new DateTime(2021, 3, 5, 14, 7, 9, 250)));
			}
			finally
			{
				System.Globalization.CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void TableAccessThroughDBMan()
		{
			// The extra SQL seeds Formulae with 41, the value GetNextPrimaryID returns further
			// down.
			DataFixture.ConnectPAM("INSERT INTO Formulae VALUES (41);");
			InsertQuery ins = new InsertQuery("Consumables");
			ins.Add("ConID", 12);
			ins.Add("Consumable", "Urea \"46\"");
			ins.Add("Type", 1);
			ins.Add("DefaultRate", 2.5);
			ins.Add("CurrentlyInUse", true);
			Assert.Equal(1, DBMan.Exec(ins));
			UpdateQuery upd = new UpdateQuery("Consumables", "WHERE [ConID]=12");
			upd.Add("ChemType", "N");
			Assert.Equal(1, DBMan.Exec(upd));

			DataRow row = DBMan.SelectFirst("Consumables", "WHERE [ConID]=12");
			Assert.Equal("Urea \"46\"", row["Consumable"]);
			Assert.Equal("N", row["ChemType"]);
			// A true boolean reads back as -1, the Access representation of true.
			Assert.Equal(-1, row["CurrentlyInUse"]);
			Assert.Equal(1, DBMan.Count("Consumables", "WHERE [CurrentlyInUse]=TRUE"));
			Assert.Single(DBMan.LoadTable("Consumables").Rows);
			// Selecting by a key that matches no row returns null rather than an empty row.
			Assert.Null(DBMan.Select("Consumables", "ConID", 99));
			Guid uid = DBMan.GuidOf("Consumables", "ConID", 12);
			Assert.NotEqual(Guid.Empty, uid);
			Assert.Equal(12, DBMan.IDOf("Consumables", "ConID", uid));
			Assert.True(DBMan.Exists("Consumables", uid));
			Assert.Equal("12", DBMan.GetMaxStr("Consumables", "ConID"));
			Assert.Equal(12, DBMan.GetMaxInt("Consumables", "ConID"));
			Assert.Equal(1, DBMan.Delete("Consumables", "ConID", 12));
			// Once the only row is deleted, GetMaxInt reports -1 for an empty table.
			Assert.Equal(-1, DBMan.GetMaxInt("Consumables", "ConID"));

			// LayerID reads 0 while an unknown key reads -1, so -1 marks a key that isn't stored.
			Assert.Equal(0, DBMan.GetLastID("LayerID"));
			DBMan.SetLastID("LayerID", 7);
			Assert.Equal(7, DBMan.GetLastID("LayerID"));
			Assert.Equal(-1, DBMan.GetLastID("NoSuchKey"));
			Assert.Equal(41, DBMan.GetNextPrimaryID());
			DBMan.SetNextPimaryID(42);
			Assert.Equal(42, DBMan.GetNextPrimaryID());
			DBMan.SetConfigStr("Units", "metric");
			// The second SetConfigStr replaces the first value instead of adding a second entry.
			DBMan.SetConfigStr("Units", "imperial");
			Assert.Equal("imperial", DBMan.GetConfigStr("Units"));

			Guid layer = Guid.NewGuid();
			Assert.False(DBMan.MDExists(layer));
			// MDExists only detects a table named "ZZZ-" plus the upper-case layer GUID in the
			// mapping file, which is created here by hand.
			DataFixture.Sqlite(DBMan.MappingDBFile, "CREATE TABLE [ZZZ-" + layer.ToString().ToUpper() + "] (UID TEXT);");
			Assert.True(DBMan.MDExists(layer));

			// An unknown table gives a count of 0 instead of throwing, and the request is written
			// to the log.
			Assert.Equal(0, DBMan.Count("NoSuchTable", ""));
			Assert.Contains("Invalid table NoSuchTable requested.", CommonTests.ReadLog());
		}

		[Fact]
		public void QuoteWrapsAccessTextByItsQuotes()
		{
			DataFixture.ConnectFSL();
			// Access quoting picks whichever quote character the text doesn't contain. Plain text
			// gets double quotes and text with double quotes gets single quotes. Text containing
			// both kinds throws.
			Assert.Equal("\"plain\"", DBMan.Quote("plain"));
			Assert.Equal("'\"quoted\" text'", DBMan.Quote("\"quoted\" text"));
			Assert.Throws<Exception>(() => DBMan.Quote("\"it's\""));
			Assert.Throws<Exception>(() => DBMan.Quote("'a\""));
		}

		/// <summary>
		/// Builds a layer holding one 10×10 square whose left edge is at AnX. With AnX=100 the
		/// corners are (100,0), (110,0), (110,10) and (100,10), and the optional triangular hole is
		/// (102,2), (104,2), (104,4). MBRs are updated before the rings are used. Fill and boundary
		/// colours are set so a load can be checked against them.
		/// </summary>
		public static PolygonLayer Square(string AName, double AnX, bool AWithHole)
		{
			Ring outer = new Ring(new[] { new Pt(AnX, 0), new Pt(AnX + 10, 0), new Pt(AnX + 10, 10), new Pt(AnX, 10) });
			outer.UpdateMBR();
			SpatialObject p = new SpatialObject(outer);
			if (AWithHole)
			{
				Ring hole = new Ring(new[] { new Pt(AnX + 2, 2), new Pt(AnX + 4, 2), new Pt(AnX + 4, 4) });
				hole.UpdateMBR();
				p.AddHole(hole);
			}
			p.Style.FillColor = Color.FromArgb(10, 20, 30);
			p.Style.BndColor = Color.FromArgb(200, 100, 50);
			PolygonLayer layer = new PolygonLayer();
			layer.Name = AName;
			layer.Add(p);
			return layer;
		}

		[Fact]
		public void PolygonLayersSaveAndLoad()
		{
			DataFixture.ConnectFSL();
			PolygonLayer layer = Square("Fields", 100, true);
			Assert.Null(DBLayer.GetLayerGroup("Farm maps"));
			// Saving into a group that doesn't exist yet returns 0 and creates the group. The new
			// layer's id is then read back through the LayerID counter.
			Assert.Equal(0, DBLayer.Save(layer, "Farm maps"));
			LayerGroupRef group = DBLayer.GetLayerGroup("Farm maps");
			Assert.NotNull(group);
			int id = DBMan.GetLastID("LayerID");

			PolygonLayer back = DBLayer.Load(id);
			Assert.Equal("Fields", back.Name);
			Assert.Equal(layer.UID, back.UID);
			SpatialObject p = back.Cast<SpatialObject>().Single();
			Assert.Equal(4, p.Boundary.Count);
			Assert.Equal(110, p.Boundary[1].x);
			Ring hole = p.Cast<Ring>().Single();
			Assert.Equal(3, hole.Count);
			Assert.Equal(104, hole[2].x);
			Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), p.Style.FillColor.ToArgb());
			Assert.True(p.Style.UseFill);
			Assert.Equal(Color.FromArgb(200, 100, 50).ToArgb(), p.Style.BndColor.ToArgb());

			// A second layer with the same name saved into the same group overwrites the stored
			// layer: loading the same id now gives x=300, and Layers still holds one row.
			DBLayer.Save(Square("Fields", 300, false), "Farm maps");
			PolygonLayer again = DBLayer.Load(id);
			Assert.Equal(300, again.Cast<SpatialObject>().Single().Boundary[0].x);
			Assert.Equal(1, DBMan.Count("Layers", ""));

			PolygonLayer loose = Square("Loose", 0, false);
			// A layer with no group and no map returns 1 and adds no row.
			Assert.Equal(1, DBLayer.Save(loose));
			FPMap map = new FPMap("Farm maps");
			DBGroupTag tag = new DBGroupTag();
			tag.LayerGroupID = group.LayerGroupID;
			tag.MapID = group.MapID;
			// The map's Tag carries the group's ids. Once the loose layer belongs to this map,
			// Save returns 0 and stores it under that LayerGroupID.
			map.Tag = tag;
			map.Add(loose);
			Assert.Equal(1, DBMan.Count("Layers", ""));
			Assert.Equal(0, DBLayer.Save(loose));
			DataRow saved = DBMan.SelectFirst("Layers", "WHERE [Description]='Loose'");
			Assert.Equal(group.LayerGroupID, saved["LayerGroupID"]);
			Assert.Equal(0.0, DBLayer.Load((int)saved["LayerID"]).Cast<SpatialObject>().Single().Boundary[0].x);
			// An id with no stored layer loads as null.
			Assert.Null(DBLayer.Load(999));
		}

		[Fact]
		public void GuidsAreRepaired()
		{
			// Two VRTApplicant rows and the crop row start with NULL GUIDs. The third VRTApplicant
			// row already has one.
			DataFixture.ConnectPAM("INSERT INTO CropNames (CropID, CropName) VALUES (3, 'Wheat');",
				"INSERT INTO VRTApplicant VALUES (1, 1, NULL), (1, 2, NULL), (2, 1, '{00000000-0000-0000-0000-000000000001}');");
			DataRow crop = DBMan.SelectFirst("CropNames", "WHERE [CropID]=3");
			// Selecting fills a missing GUID with a braced, upper-case GUID string. The next line
			// checks that the value is stored, because a second select returns the same one.
			Assert.Matches("^\\{[0-9A-F-]{36}\\}$", (string)crop["GUID"]);
			Assert.Equal(crop["GUID"], DBMan.SelectFirst("CropNames", "WHERE [CropID]=3")["GUID"]);
			DataTable vrt = DBMan.Select("VRTApplicant", "");
			Assert.Equal(3, vrt.Rows.Cast<DataRow>().Select(r => r["GUID"]).Where(g => g != DBNull.Value).Distinct().Count());
			Assert.Equal("{00000000-0000-0000-0000-000000000001}", DBMan.SelectFirst("VRTApplicant", "WHERE ProjectID=2")["GUID"]);

			DBMan.Disconnect();
			// Three Images rows share '{A}' and one row has '{B}'. After the select, all four
			// ServerGUIDs are distinct, and the unique '{B}' is kept.
			DataFixture.ConnectSqlServer("INSERT INTO Images (ImageID, ServerGUID) VALUES (1, '{A}'), (2, '{A}'), (3, '{A}'), (4, '{B}');");
			DataTable images = DBMan.Select("Images", "");
			Assert.Equal(4, images.Rows.Cast<DataRow>().Select(r => r["ServerGUID"]).Distinct().Count());
			Assert.Equal("{B}", DBMan.Select("Images", "ImageID", 4)["ServerGUID"]);
		}
	}
}
