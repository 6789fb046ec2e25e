/*
 * Tests the SmartMachines data model through SyncMan and GenericData. The tests cover signatures
 * built from the client, farm, paddock, season and operation; saving a paddock together with its
 * parents; merging the logs of one paddock and season; computing distance and heading after a log
 * is filled; and reuse of standard consumable types. Each test builds its own GenericData and
 * SyncMan, so no state is shared between tests.
 */
using System;
using System.Data;
using System.Linq;
using Fenleza.SmartMachines;
using MelviDex;
using Xunit;

namespace Tests
{
	public class MelviDexTests
	{
		[Fact]
		public void PaddockSignatureAndSaveFollowParents()
		{
			GenericData own = new GenericData();
			SyncMan sm = new SyncMan();
			SMLog log = sm.CreateLog(own, "/x/North.log", "Client", "Home Block", "North Field", 2012, "Product Application");
			SMPaddock pdk = log.Paddock;
			// Each part is a label followed by its value in lower case with spaces removed: "Home
			// Block" becomes "homeblock". The log signature appends the season and operation in
			// the same way.
			Assert.Equal("ClientclientFarmhomeblockPaddocknorthfield", pdk.Signature);
			Assert.Equal(pdk.Signature + "Season2012Operationproductapplication", log.Signature);

			GenericData empty = new GenericData();
			pdk.Save(empty);
			// Saving a paddock also saves its farm and the farm's client reference, so three items
			// are stored.
			Assert.Equal(3, empty.Count);
			Assert.Same(pdk.Farm, empty["Farm"].Single());
			Assert.Same(pdk, empty["Paddock"].Single());
			Assert.True(empty.Contains(pdk.Farm.ClientRef));
			// Looking up an unknown GUID gives null.
			Assert.Null(empty[Guid.NewGuid()]);
		}

		[Fact]
		public void MergeJoinsLogsOfOnePaddockAndSeason()
		{
			GenericData gd = new GenericData();
			SyncMan sm = new SyncMan();
			string[] streams = { "/c/J07-0001.txt", "/c/J07-0002.txt", "/c/J08-0001.txt" };
			string[] pdks = { "07", "07", "08" };
			for (int i = 0; i < 3; i++)
				sm.SaveLog(sm.CreateLog(gd, streams[i], "Client", "Unknown Farm", pdks[i], 2012, "Product Application"), streams[i]);
			// The two streams for paddock "07" share one paddock, so three logs sit under two
			// paddocks.
			Assert.Equal(2, gd["Paddock"].Count);
			Assert.Equal(3, gd["Processing Log"].Count);

			// Merge joins the two logs that share a paddock and season into one log. Both stream
			// names then resolve to the merged log, and SourceOf lists them in their original
			// order.
			sm.Merge(gd);
			Assert.Equal(2, gd["Processing Log"].Count);
			SMLog merged = sm.GetLog(streams[0]);
			Assert.Same(merged, sm.GetLog(streams[1]));
			Assert.Equal(new object[] { streams[0], streams[1] }, sm.SourceOf(merged.Name));
			Assert.NotSame(merged, sm.GetLog(streams[2]));
		}

		[Fact]
		public void PostProcessingGivesDistanceAndHeading()
		{
			GenericData gd = new GenericData();
			SyncMan sm = new SyncMan();
			SMLog log = sm.CreateLog(gd, "a.log", "C", "F", "P", 2012, "Spray");
			log.CreateColumns(StdOperType.Application);
			double[,] pts = { { 40.000, -8.000, 1 }, { 40.001, -8.000, 1 }, { 40.001, -7.999, 1 }, { 41, -7, 2 } };
			for (int i = 0; i < 4; i++)
			{
				DataRow r = log.Records.NewRow();
				// Column 0 holds latitude, column 1 longitude, and column 7 an integer that is 1
				// for the first three points and 2 for the last.
				r[0] = pts[i, 0]; r[1] = pts[i, 1]; r[7] = (int)pts[i, 2];
				log.Records.Rows.Add(r);
			}
			sm.PostProcessLog(log);
			DataRowCollection rows = log.Records.Rows;
			Assert.Equal(0.0, (double)rows[0]["Distance"]);
			// Moving 0.001° north is about 111.2 m, heading 0. Moving 0.001° east at about 40°
			// latitude is 111.2 × cos 40° ≈ 85.2 m, heading 90.
			Assert.Equal(111.2, (double)rows[1]["Distance"], 1);
			Assert.Equal(0.0, (double)rows[1]["Heading"], 3);
			Assert.Equal(85.2, (double)rows[2]["Distance"], 1);
			Assert.Equal(90.0, (double)rows[2]["Heading"], 2);
			// The last row gets distance 0 despite its large jump; its column-7 value differs from
			// the previous row.
			Assert.Equal(0.0, (double)rows[3]["Distance"]);
		}

		[Fact]
		public void StandardConsumableTypesAreKeptOnce()
		{
			GenericData gd = new GenericData();
			SMConType fert = gd.Std(StdConType.Fert);
			// Repeated requests for one standard type return the same instance, and that instance
			// is registered in the data under its UID.
			Assert.Same(fert, gd.Std(StdConType.Fert));
			Assert.NotSame(fert, gd.Std(StdConType.Herb));
			Assert.Same(fert, gd[fert.UID]);
		}
	}
}
