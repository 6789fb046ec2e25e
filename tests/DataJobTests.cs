/*
 * Integration tests for the data layer: most tests build a fresh install with DataFixture, whose
 * databases come from sqlite3 and whose settings go into the registry, connect DBMan, then load or
 * save through a DB* class and check what comes back. DBMan and Log are static, so a test that
 * connects twice works only against the second install afterwards. The memo, unit, country and
 * PAMExeConfig tests need no database.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Fenleza.Common;
using Fenleza.Data;
using Fenleza.Map;
using MelviDex;
using Xunit;

namespace Tests
{
	public class DataJobTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance per test and disposes it afterwards, so every test ends
		/// disconnected.
		/// </summary>
		public void Dispose()
		{
			DBMan.Disconnect();
		}

		const string LayerSQL = "INSERT INTO Layers (LayerID, Description, ServerGUID) VALUES (4, 'Marks', '{00000000-0000-0000-0000-00000000000A}'), (5, 'Tracks', NULL);";

		[Fact]
		public void PointLayersLoadWithTextAndStyle()
		{
			// Object 1 is a point whose text sits in Points3dText under its ExtraID 50; object 2
			// has only a text row under its own ID; object 3 has a point and no text.
			DataFixture.ConnectFSL(LayerSQL +
				"INSERT INTO Objects (ObjectID, LayerID, PointTableID, ExtraID, ObjectType, stLineWidth, stLineColor, stFillColor, stFontColor) VALUES " +
				"(1, 4, 1, 50, 3, 2, 255, 65280, NULL), (2, 4, 2, 0, 6, 1, 0, 0, 16711680), (3, 4, 1, 0, 5, 1, 0, 65280, NULL);" +
				"INSERT INTO Points3d (PointID, ObjectID, X, Y) VALUES (0, 1, 1.5, 2.5), (0, 3, 7, 8);" +
				"INSERT INTO Points3dText (ObjectID, X, Y, Text) VALUES (50, 0, 0, 'Gate'), (2, 5, 6, 'North');");
			PointLayer pts = DBLayer.LoadPointLayer(4);
			// Single after Cast requires the point layer to hold exactly one text point, object 1,
			// leaving objects 2 and 3 out.
			Pt3Text gate = pts.Cast<Pt3Text>().Single();
			Assert.Equal("Marks", pts.Name);
			Assert.Equal(new Guid("{00000000-0000-0000-0000-00000000000A}"), pts.UID);
			Assert.Equal(1.5, gate.x);
			Assert.Equal("Gate", gate.Text);
			Assert.Equal(2, gate.Style.LineWidth);
			// Colours are stored as integers with red in the low byte, so 255 reads as red and
			// 65280 as lime.
			Assert.Equal(Color.Red.ToArgb(), gate.Style.BndColor.ToArgb());
			Assert.Equal(Color.Lime.ToArgb(), gate.Style.FillColor.ToArgb());

			// The text layer holds objects 2 and 3; ordering by x puts object 2 (x 5, from its
			// text row) before object 3 (x 7).
			Pt3Text[] texts = DBLayer.LoadPointTextLayer(4).Cast<Pt3Text>().OrderBy(p => p.x).ToArray();
			Assert.Equal(2, texts.Length);
			Assert.Equal("North", texts[0].Text);
			Assert.True(texts[0].Style.ShowLabel);
			Assert.False(texts[0].Style.UseFill);
			// Object 2's font colour, 16711680, comes back as its fill colour, blue, with fill
			// itself turned off.
			Assert.Equal(Color.Blue.ToArgb(), texts[0].Style.FillColor.ToArgb());
			Assert.Equal("", texts[1].Text);
			Assert.False(texts[1].Style.ShowLabel);
			Assert.True(texts[1].Style.ShowBnd);
			Assert.Null(DBLayer.LoadPointLayer(99));
			Assert.Null(DBLayer.LoadPointTextLayer(99));
		}

		[Fact]
		public void LineLayersKeepPointOrderAndSkipSinglePoints()
		{
			DataFixture.ConnectFSL(LayerSQL +
				"INSERT INTO Objects (ObjectID, LayerID, ObjectType, stLineColor, stFillStyle, stFillColor) VALUES (1, 5, 2, 255, 0, 0), (2, 5, 2, 0, 0, 0);" +
				"INSERT INTO Points3d (PointID, ObjectID, X, Y) VALUES (2, 1, 30, 3), (0, 1, 10, 1), (1, 1, 20, 2), (0, 2, 5, 5);");
			LineLayer lines = DBLayer.LoadLineLayer(5);
			Line l = lines.Cast<Line>().Single();
			// Object 1's points, inserted out of PointID order, come back as 10, 20, 30, and
			// object 2, with a single point, is left out, as Single shows.
			Assert.Equal(new[] { 10.0, 20.0, 30.0 }, Enumerable.Range(0, l.Count).Select(i => l[i].x));
			Assert.Equal(Color.Red.ToArgb(), l.Style.BndColor.ToArgb());
			Assert.False(l.Style.UseFill);
			Assert.Equal(30, l.Mbr.xmax);
			Assert.NotEqual(Guid.Empty, lines.UID);
			// Layer 5 had no server GUID, so loading made one and wrote it back to Layers, upper
			// case in braces.
			Assert.Equal("{" + lines.UID.ToString().ToUpper() + "}", DBMan.Select("Layers", "LayerID", 5)["ServerGUID"]);
			Assert.Null(DBLayer.LoadLineLayer(99));
		}

		[Fact]
		public void LayerGroupsAndMaps()
		{
			// The LayerGroup counter is set to 5 while group 9 already exists; 'Manual' has
			// ManualLoading set to -1.
			DataFixture.ConnectFSL("UPDATE ID SET ID=5 WHERE KeyName='LayerGroup';" +
				"INSERT INTO LayerGroups (LayerGroupID, MapID, Description, ManualLoading, ServerGUID) VALUES " +
				"(9, 1569, 'Soils', 0, '{00000000-0000-0000-0000-0000000000B0}'), (2, 1569, 'System', 0, NULL), (3, 1569, 'Manual', -1, NULL), (4, 1569, 'Aerial', 0, NULL);");
			Assert.Null(DBLayer.GetLayerGroup("Nothing"));
			LayerGroupRef soils = DBLayer.GetLayerGroup("Soils");
			Assert.Equal(9, soils.LayerGroupID);
			Assert.Equal(1569, soils.MapID);
			Assert.Equal(new Guid("{00000000-0000-0000-0000-0000000000B0}"), soils.UID);

			LayerGroupRef created = DBLayer.CreateLayerGroup("Yield", null);
			// The new group gets 10, above both the counter 5 and the highest ID 9, and GetLastID
			// then reports 10.
			Assert.Equal(10, created.LayerGroupID);
			Assert.Equal(10, DBMan.GetLastID("LayerGroup"));
			Assert.Equal(10, DBLayer.GetLayerGroup("Yield").LayerGroupID);

			FPMap[] maps = DBMap.LoadGroups().Cast<FPMap>().ToArray();
			// 'System' and 'Manual' are not among the maps; each map's Tag carries its group's ID,
			// and a group without layers loads as an empty map.
			Assert.Equal(new[] { "Aerial", "Soils", "Yield" }, maps.Select(m => m.Name));
			Assert.Equal(9, ((DBGroupTag)maps[1].Tag).LayerGroupID);
			Assert.Equal(0, maps[1].Count);
		}

		[Fact]
		public void LayerMetadataRoundTrip()
		{
			DataFixture.ConnectFSL();
			MapMetaData md = new MapMetaData();
			string[][] props = {
				new[] { "Fenleza.Map.MPDbl", "2.5" }, new[] { "Fenleza.Map.MPInt", "7" }, new[] { "Fenleza.Map.MPStr", "wheat; 2012" },
				new[] { "Fenleza.Map.MPUID", Guid.NewGuid().ToString() }, new[] { "Fenleza.Common.MPColorRanges", "0;1.5;-65536|1.5;3;-16711936" },
				new[] { "Fenleza.Common.MPPrecVal", "3.25;kg1ha-1" } };
			// Each property type is built from its full name through reflection, then given a
			// signature, name and description and parsed from its text form.
			foreach (string[] p in props)
			{
				Type t = typeof(MPPrecVal).Assembly.GetType(p[0]);
				MapProperty mp = (MapProperty)Activator.CreateInstance(t);
				mp.Create("sig" + t.Name, t.Name, "about " + t.Name);
				mp.Parse(p[1]);
				md.Add(mp);
			}
			Guid layer = Guid.NewGuid();
			DBMetaData.Save(layer, md);
			DBMetaData.Save(layer, md);
			// A row with a type the code doesn't know goes straight into the mapping file, its
			// path's backslashes turned into '/' for sqlite3.
			DataFixture.Sqlite(DBMan.MappingDBFile.Replace('\\', '/'), "INSERT INTO MetaData VALUES ('{" + layer.ToString().ToUpper() + "}', 's', 'n', 'd', NULL, 'Fenleza.Map.Unknown, X', '1');");
			MapMetaData back = DBMetaData.Load(layer);
			Assert.Equal(props.Length, back.Count);
			for (int i = 0; i < props.Length; i++)
			{
				// Properties load in the order they were added, with the same type and dumped
				// text, so saving twice left one set; the unknown row is skipped and logged.
				Assert.Equal(props[i][0], back[i].GetType().FullName);
				Assert.Equal(props[i][1], back[i].Dump());
				Assert.Equal("about " + back[i].GetType().Name, back[i].Description);
			}
			Assert.Contains("Unsupported Map Metadata property: Fenleza.Map.Unknown", Log.LastError);
		}

		[Fact]
		public void ConsumablesInFarmStarLite()
		{
			// Row 1 has type 2 and row 2 type 0 with no name; loading maps them to the fertilizer
			// and undefined types and names the second 'Undefined'.
			DataFixture.ConnectFSL("INSERT INTO Consumables VALUES (1, 'Urea', 2, '{00000000-0000-0000-0000-0000000000F1}'), (2, NULL, 0, '{00000000-0000-0000-0000-0000000000F2}');");
			GenericData gd = new GenericData();
			SMConsumable urea = DBConsumable.Load(gd, 1);
			Assert.Equal("Urea", urea.Name);
			Assert.Equal("1", urea.ID);
			Assert.Equal(gd.Std(StdConType.Fert).UID, urea.ConTypeRef);
			SMConsumable unnamed = DBConsumable.Load(gd, 2);
			Assert.Equal("Undefined", unnamed.Name);
			Assert.Equal(gd.Std(StdConType.Undefined).UID, unnamed.ConTypeRef);
			Assert.Null(DBConsumable.Load(gd, 3));
			Assert.Single(DBConsumable.LoadFertilizers().Rows);
			Assert.Single(DBConsumable.LoadChemicals().Rows);

			// Connecting again with product FSL through the server files must read consumables
			// there too; the type 0 row lands in the chemical list.
			DataFixture.ConnectSqlServer("INSERT INTO Consumables VALUES (1, 'Urea', 2, NULL), (2, 'Roundup', 0, NULL);", "FSL");
			Assert.Equal("Roundup", DBConsumable.LoadChemicals().Rows.Cast<DataRow>().Single()["ConsumableName"]);
		}

		[Fact]
		public void ConsumablesInPam()
		{
			// Row 3, 'Old', differs from the others by 0 instead of -1 in its seventh column.
			DataFixture.ConnectPAM("INSERT INTO Consumables VALUES " +
				"(1, 'Urea', 1, NULL, 2, 100, -1, NULL), (2, 'Roundup', 2, 'H', 6, 1.5, -1, NULL), (3, 'Old', 2, 'F', NULL, NULL, 0, NULL), (4, 'Manure', 9, 'M', NULL, 3, -1, NULL);");
			GenericData gd = new GenericData();
			SMConsumable roundup = DBConsumable.Load(gd, 2);
			Assert.Equal("Roundup", roundup.Name);
			// Type 2 with 'H' maps to herbicide and unit code 6 gives litres; row 4, type 9 with
			// 'M', counts as fertilizer, and with no unit code its rate's unit is 'ea'.
			Assert.Equal(gd.Std(StdConType.Herb).UID, roundup.ConTypeRef);
			Assert.Equal("l", roundup.DefAppRate.UOM);
			Assert.Equal(1.5, roundup.DefAppRate.Val);
			SMConsumable manure = DBConsumable.Load(gd, 4);
			Assert.Equal(gd.Std(StdConType.Fert).UID, manure.ConTypeRef);
			Assert.Equal("ea", manure.DefAppRate.UOM);
			Assert.Equal(3, manure.DefAppRate.Val);
			Assert.Equal(gd.Std(StdConType.Fung).UID, DBConsumable.Load(gd, 3).ConTypeRef);
			Assert.Null(DBConsumable.Load(gd, 9));

			// Fertilizers are IDs 1 and 4 and the chemical list holds Roundup alone, so 'Old' is
			// in neither list, and LoadAllVRTConsumables leaves it out as well.
			Assert.Equal(new[] { 1, 4 }, DBConsumable.LoadFertilizers().Rows.Cast<DataRow>().Select(r => (int)r["ConID"]).OrderBy(i => i));
			Assert.Equal(2, (int)DBConsumable.LoadChemicals().Rows.Cast<DataRow>().Single()["ConID"]);
			GenericData all = new GenericData();
			DBConsumable.LoadAllVRTConsumables(all);
			Assert.Equal(new[] { "Manure", "Roundup", "Urea" }, all["Consumable"].Select(c => c.Name).OrderBy(n => n));

			Assert.Equal(DBVRTConType.ctVRTFert, DBConsumable.GetVRTConType(DBChemType.cCTFertiliser));
			Assert.Equal(DBVRTConType.ctVRTFert, DBConsumable.GetVRTConType(DBChemType.cCTOrganic));
			Assert.Equal(DBVRTConType.ctVRTChem, DBConsumable.GetVRTConType(DBChemType.cCTHerbicide));
			Assert.Equal(DBVRTConType.ctVRTChem, DBConsumable.GetVRTConType(DBChemType.cCTNone));
		}

		const string CropGuid = "{00000000-0000-0000-0000-0000000000C1}";

		[Fact]
		public void CropsAndVarietiesInPam()
		{
			// Crop 1's name ends in a space; variety 13 points at crop 7, which does not exist.
			DataFixture.ConnectPAM("INSERT INTO CropNames VALUES (1, 'Wheat ', 3, 8, NULL, NULL, '" + CropGuid + "'), (2, 'Oats', NULL, NULL, NULL, NULL, NULL);" +
				"INSERT INTO CropVarieties VALUES (0, 1, 10, 'Axe', -1, '{00000000-0000-0000-0000-0000000000D1}'), (0, 1, 11, 'Mace', -1, NULL), (0, 2, 12, 'Yallara', -1, NULL), (0, 7, 13, 'Stray', -1, NULL);");
			GenericData gd = new GenericData();
			DBCrop.LoadAll(gd);
			SMCrop wheat = (SMCrop)gd[new Guid(CropGuid)];
			Assert.Equal("Wheat", wheat.Name);
			Assert.Equal("t", wheat.HarvestUOM);
			Assert.Equal("t1ha-1", wheat.HarvestRateUOM);
			Assert.Equal("kg", wheat.PlantUOM);
			Assert.Equal("kg1ha-1", wheat.PlantRateUOM);
			Assert.Equal(2, gd["Crop"].Count);
			Assert.Equal(new[] { "Axe", "Mace" }, gd["Variety"].Cast<SMVariety>().Where(v => v.CropRef == wheat.UID).Select(v => v.Name));

			GenericData one = new GenericData();
			// Loading one variety into an empty GenericData also loads its crop there under the
			// crop's GUID; a variety whose crop is missing gives null.
			SMVariety axe = DBCrop.LoadVariety(one, 10);
			Assert.Equal("Axe", axe.Name);
			Assert.Equal(wheat.UID, axe.CropRef);
			Assert.True(one.Contains(wheat.UID));
			Assert.Equal("Oats", DBCrop.LoadCrop(one, 2).Name);
			Assert.Null(DBCrop.LoadCrop(one, 99));
			Assert.Null(DBCrop.LoadVariety(one, 13));
		}

		[Fact]
		public void CropsInFarmStarLiteAreConsumables()
		{
			// Here crops come from Consumables: one crop named 'Crop' is made and the type 1
			// consumable becomes its variety, while Urea, type 2, does not.
			DataFixture.ConnectFSL("INSERT INTO Consumables VALUES (1, 'Barley', 1, '{00000000-0000-0000-0000-0000000000E1}'), (2, 'Urea', 2, '{00000000-0000-0000-0000-0000000000E2}');");
			GenericData gd = new GenericData();
			DBCrop.LoadAll(gd);
			SMCrop crop = (SMCrop)gd["Crop"].Single();
			Assert.Equal("Crop", crop.Name);
			Assert.Equal("t1ha-1", crop.HarvestRateUOM);
			SMVariety barley = (SMVariety)gd["Variety"].Single();
			Assert.Equal("Barley", barley.Name);
			Assert.Equal("1", barley.ID);
		}

		[Fact]
		public void ImagesLoadWhenTheirFileExists()
		{
			string picture = Path.Combine(TorroRoTests.NewFolder("aerial.png", "x"), "aerial.png");
			// Image 1 points at a file that exists and image 2 at a path that doesn't.
			DataFixture.ConnectFSL("INSERT INTO Images VALUES (1, '" + picture + "', 'Aerial', -34, 150, -35, 151, '{00000000-0000-0000-0000-0000000000A1}'), (2, '/no/such.png', 'Gone', 0, 0, 0, 0, NULL);");
			MapImage img = DBImageLayer.Load(1);
			Assert.Equal("Aerial", img.Name);
			Assert.Equal(picture, img.Path);
			Assert.Equal(150, img.Mbr.xmin);
			Assert.Equal(-35, img.Mbr.ymin);
			Assert.Equal(new Guid("{00000000-0000-0000-0000-0000000000A1}"), img.UID);
			// A missing file and an unknown ID both give null; once Update points image 2 at the
			// existing file, it loads.
			Assert.Null(DBImageLayer.Load(2));
			Assert.Null(DBImageLayer.Load(3));
			DBImageLayer.Update(2, picture);
			Assert.Equal("Gone", DBImageLayer.Load(2).Name);
		}

		[Fact]
		public void MemoRoundTripAndValues()
		{
			DBMemo memo = new DBMemo("Sprayer");
			memo.Add("Width", 24);
			memo.Add("Rate", 1.5);
			memo.Add("Empty", "");
			memo.Add("Word", "abc");
			// Adding an existing key returns 1 and keeps the first value, so Width stays 24 and
			// the count stays 4.
			Assert.Equal(1, memo.Add("Width", 30));
			DBMemo back = new DBMemo();
			back.Create(memo.GetMemoStr());
			Assert.Equal("Sprayer", back.Name);
			Assert.Equal(4, back.Count);
			Assert.Equal(24, back.GetUInt("Width"));
			Assert.Equal(1.5, back.GetDouble("Rate"));
			// GetUInt gives -1 for empty, non-numeric or missing entries; GetDouble gives NaN for
			// non-numeric or missing ones.
			Assert.Equal(-1, back.GetUInt("Empty"));
			Assert.Equal(-1, back.GetUInt("Word"));
			Assert.Equal(-1, back.GetUInt("Missing"));
			Assert.True(double.IsNaN(back.GetDouble("Word")));
			Assert.True(double.IsNaN(back.GetDouble("Missing")));

			DBMemo unnamed = new DBMemo();
			unnamed.Add("Only", "1");
			DBMemo again = new DBMemo();
			again.Create(unnamed.GetMemoStr());
			Assert.Equal("", again.Name);
			Assert.Equal("1", again["Only"]);

			DBMemo timed = new DBMemo();
			timed.Add("Start", "10:16:57");
			again = new DBMemo();
			again.Create(timed.GetMemoStr());
			// A value containing colons survives the round trip, and an empty memo reads back with
			// no entries.
			Assert.Equal("10:16:57", again["Start"]);
			again = new DBMemo();
			again.Create(new DBMemo().GetMemoStr());
			Assert.Equal(0, again.Count);
		}

		[Fact]
		public void UnitsAndCountries()
		{
			Assert.Equal("kg", DBUnits.GetUOM(DBUOMType.unKilograms));
			Assert.Equal("in2", DBUnits.GetUOM(39));
			Assert.Equal("", DBUnits.GetUOM(99));
			// Complex codes are the numerator code times 100 plus the denominator code: 2*100+8
			// gives kg1ha-1 and 6*100+19 gives l1ac-1.
			Assert.Equal("kg1ha-1", DBUnits.GetComplexUOM(2 * 100 + 8));
			Assert.Equal("l1ac-1", DBUnits.GetComplexUOM(6 * 100 + 19));
			Assert.Equal("en-US", DBCountry.GetCultureInfo(3).Name);
			Assert.Equal("pt-BR", DBCountry.GetCultureInfo(9).Name);
			// Unknown country numbers and codes fall back to en-AU; code text is trimmed, so ' ptb
			// ' still matches.
			Assert.Equal("en-AU", DBCountry.GetCultureInfo(42).Name);
			Assert.Equal("pt-PT", DBCountry.GetCultureInfo(" ptb ").Name);
			Assert.Equal("en-AU", DBCountry.GetCultureInfo("xx").Name);
		}

		[Fact]
		public void PamExeConfigReadsFlagsBesideTheProgram()
		{
			// The config is read from beside the running executable; the finally block deletes it
			// so later tests don't see it.
			string config = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "pamexe.config");
			File.WriteAllText(config, "<Function><Config><DatabaseSettings><Server>srv1</Server><PAMDatabase>PAM_Data</PAMDatabase></DatabaseSettings>" +
				"<UseMTE>0</UseMTE><UseMSSQL> 1 </UseMSSQL><UseMultiClient>1</UseMultiClient><UseNet>true</UseNet></Config></Function>");
			try
			{
				PAMExeConfig.Load();
				Func<string, object> field = n => typeof(PAMExeConfig).GetField(n, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
				Assert.Equal("srv1", field("Server"));
				Assert.Equal("PAM_Data", field("PAMDataBase"));
				// ' 1 ' is trimmed and reads true, while UseNet's 'true' reads false.
				Assert.Equal(true, field("UseMSSQL"));
				Assert.Equal(true, field("UseMultiClient"));
				Assert.Equal(false, field("UseNet"));
				Assert.True(PAMExeConfig.IsLoaded);
				Assert.Contains("Data Source=srv1;", PAMExeConfig.PAMDataConnectionString);
				Assert.Contains("Initial Catalog=PAM_Data;", PAMExeConfig.PAMQueriesConnectionString);
			}
			finally
			{
				File.Delete(config);
			}
		}

		[Fact]
		public void SettingAConfigKeyAlwaysTakesEffect()
		{
			// A config row with an empty value already exists; setting it must update that row,
			// not add a second.
			DataFixture.ConnectFSL("INSERT INTO Config (ClientID, Domain, Value1) VALUES (-1, 'Blank', '');");
			DBMan.SetConfigStr("Blank", "now set");
			Assert.Equal("now set", DBMan.GetConfigStr("Blank"));
			Assert.Equal(1, DBMan.Count("Config", "WHERE [Domain]='Blank'"));
			DBMan.SetConfigStr("Fresh", "a");
			Assert.Equal("a", DBMan.GetConfigStr("Fresh"));
			Assert.Equal("", DBMan.GetConfigStr("Never"));
			// A key with an apostrophe, set twice, still leaves one row holding the second value.
			DBMan.SetConfigStr("Owner's note", "first");
			DBMan.SetConfigStr("Owner's note", "second");
			Assert.Equal("second", DBMan.GetConfigStr("Owner's note"));
			Assert.Equal(1, DBMan.Count("Config", "WHERE [Domain]='Owner''s note'"));

			// Connected as client 5, the row client 6 owns is not seen; setting Units adds a
			// client 5 row and the second set updates it, so sqlite3's '|'-separated output lists
			// both clients.
			string mapping = Path.Combine(DataFixture.ConnectSqlServer("INSERT INTO Config (ClientID, Domain, Value1) VALUES (6, 'Units', 'acres');"), "server", "PAM_Mapping");
			Assert.Equal("", DBMan.GetConfigStr("Units"));
			DBMan.SetConfigStr("Units", "ha");
			DBMan.SetConfigStr("Units", "m2");
			Assert.Equal("m2", DBMan.GetConfigStr("Units"));
			Assert.Equal("5|m2 6|acres", DataFixture.Sqlite(mapping, "SELECT ClientID, Value1 FROM Config WHERE Domain='Units' ORDER BY ClientID;").Replace("\n", " "));
		}
	}
}
