/*
 * Tests the Bravo converter form and its machine plugin by driving them end to end on temporary
 * folders of job and log files. Answering runs form handlers while a WinForms timer answers the
 * dialogs they open. SetSetting, Field and Click use reflection to preset the remembered folders,
 * read private controls and call private click handlers. After a conversion, Shape reads the
 * written shapefiles back so their points and attribute text can be checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Fenleza.Common;
using Fenleza.Resources;
using MelviDex;
using SM3.Bravo300S;
using TorroRo;
using Xunit;

namespace Tests
{
	public class TorroRoTests
	{
		public static string NewFolder(params string[] ANamesAndTexts)
		{
			// Every call makes a new uniquely named temp folder. The arguments alternate between
			// file name and file text, so they must come in pairs.
			string dir = Path.Combine(Path.GetTempPath(), "bravo-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			for (int i = 0; i < ANamesAndTexts.Length; i += 2)
				File.WriteAllText(Path.Combine(dir, ANamesAndTexts[i]), ANamesAndTexts[i + 1]);
			return dir;
		}

		public static string[] Card()
		{
			// Four name and text pairs: index 1 is the J07-0001 job text and index 7 the Field.log
			// text, which other tests reuse on their own. Job lines give longitude before
			// latitude, and "nan" marks a missing value.
			return new string[] {
				"J07-0001.txt", "1,30/01/12,10:16:57,-8.138003,39.910002,0.310,0.300,15.153,0.310,nan,0.000\n2,30/01/12,10:16:58,-8.138103,39.910102,0.320,0.310,15.2,0.320,2.5,1\n",
				"J07-0002.txt", "1,30/01/12,11:00:00,-8.139,39.911,0.4,0.39,14,0.4,3.0,0\n",
				"J08-0001.txt", "1,31/01/12,09:00:00,-8.2,39.95,0.5,0.49,12,0.5,nan,0\n",
				"Field.log", "# Bravo 300S\n30/01/12,10:16:57,-8.1,39.9,0.310,0.305,102.391,15.153,0.310,nan,0.000,12.289,1009.911,0.012,25.200,90.000,Boom A,10\n" };
		}

		/// <summary>
		/// Runs a handler of the form, answering its dialogs: a folder dialog with OK (it opens
		/// on the folder last used), a message box or an error form by closing it; gives the
		/// messages shown.
		/// </summary>
		public static List<string> Answering(Action AnAction)
		{
			List<string> shown = new List<string>();
			// The WinForms timer ticks on the UI thread. It can fire while a handler waits in a
			// modal dialog, because the dialog's own message loop keeps dispatching messages.
			Timer t = new Timer();
			t.Interval = 100;
			t.Tick += (s, e) =>
			{
				// The forms are copied to a list first, because closing one changes
				// Application.OpenForms while it is being enumerated.
				foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
				{
					if (f.GetType().Name == "DialogForm")
						f.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
					else if (f.GetType().Name == "MessageBoxForm")
					{
						// The message box text is read from a non-public field.
						shown.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
						f.Close();
					}
					else if (f is Fenleza.Common.Support.FrmCrash)
					{
						shown.Add(((Fenleza.Common.Support.FrmCrash)f).Message);
						f.Close();
					}
				}
			};
			t.Start();
			try { AnAction(); }
			finally { t.Stop(); t.Dispose(); }
			return shown;
		}

		private static void SetSetting(string AName, string AValue)
		{
			// The settings type is found by name in the form's assembly, and its Default instance
			// is changed, so the next folder dialog opens on the preset path.
			Type settings = typeof(FrmMain).Assembly.GetType("TorroRo.Properties.Settings");
			object def = settings.GetProperty("Default").GetValue(null);
			settings.GetProperty(AName).SetValue(def, AValue);
		}

		private static T Field<T>(FrmMain AForm, string AName)
		{
			return (T)typeof(FrmMain).GetField(AName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AForm);
		}

		private static List<string> Click(FrmMain AForm, string AHandler)
		{
			MethodInfo m = typeof(FrmMain).GetMethod(AHandler, BindingFlags.NonPublic | BindingFlags.Instance);
			// The handler is invoked with a null sender and empty event arguments, as if its
			// button had been clicked.
			return Answering(() => m.Invoke(AForm, new object[] { null, EventArgs.Empty }));
		}

		[Fact]
		public void SelectFolderLoadsCardOrSaysWhatIsMissing()
		{
			using (FrmMain form = new FrmMain())
			{
				form.Show();
				SetSetting("LastPath", NewFolder(Card()));
				Assert.Empty(Click(form, "btSelectFiles_Click"));
				// The label counts all four card files, including the .log file.
				Assert.Equal("4 file(s) loaded", Field<Label>(form, "lbFiles").Text);
				Assert.True(Field<Button>(form, "btConvert").Enabled);

				SetSetting("LastPath", NewFolder("notes.txt", "x"));
				// A folder with no job or log files gives this message and disables Convert.
				Assert.Equal(new[] { "There are no CALREVIK Bravo files in the selected folder" }, Click(form, "btSelectFiles_Click"));
				Assert.False(Field<Button>(form, "btConvert").Enabled);

				// A .txt file whose name isn't in the J07-0001 form gives the second message.
				SetSetting("LastPath", NewFolder("Jobs.txt", "1,30/01/12,10:00:00,1,2,3,4,5,6,7,8\n"));
				Assert.Equal(new[] { "CALREVIK Bravo data is not found in the selected folder" }, Click(form, "btSelectFiles_Click"));
				Assert.False(Field<Button>(form, "btConvert").Enabled);
			}
		}

		[Fact]
		public void ConvertWritesOneShapefilePerSourceFile()
		{
			string output = NewFolder();
			using (FrmMain form = new FrmMain())
			{
				form.Show();
				SetSetting("LastPath", NewFolder(Card()));
				Click(form, "btSelectFiles_Click");
				SetSetting("LastOutputPath", output);
				// Convert shows no messages, sets the progress maximum to the file count (4), and
				// reports Done.
				Assert.Empty(Click(form, "btConvert_Click"));
				Assert.Equal("Done", Field<Label>(form, "lbFiles").Text);
				Assert.False(Field<Button>(form, "btConvert").Enabled);
				Assert.Equal(4, Field<ProgressBar>(form, "pBar").Maximum);
			}

			foreach (string job in new[] { "J07-0001", "J07-0002" })
			{
				Shape s = Shape.Read(Path.Combine(output, job));
				// Both J07 jobs hold all three J07 points: two from J07-0001 and one from
				// J07-0002. So jobs of one field are joined, and the result is written under each
				// source name. Points are stored as (longitude, latitude). Numbers are written
				// with six decimals, "nan" becomes empty text, the date 30/01/12 becomes
				// 2012-01-30, and Source "2" marks the row from the second file.
				Assert.Equal(3, s.Points.Count);
				Assert.Equal(-8.138003, s.Points[0][0]);
				Assert.Equal(39.910002, s.Points[0][1]);
				Assert.Equal(-8.139, s.Points[2][0]);
				Assert.Equal("0.310000", s.Rows[0]["Target_Rat"]);
				Assert.Equal("0.390000", s.Rows[2]["Rate_Appli"]);
				Assert.Equal("", s.Rows[0]["Pressure"]);
				Assert.Equal("2012-01-30 10:16:58", s.Rows[1]["Time"]);
				Assert.Equal("2", s.Rows[2]["Source"]);
			}
			Shape j8 = Shape.Read(Path.Combine(output, "J08-0001"));
			Assert.Single(j8.Points);
			Assert.Equal("0.500000", j8.Rows[0]["Flow_Rate"]);
			Shape log = Shape.Read(Path.Combine(output, "Field"));
			Assert.Single(log.Points);
			Assert.Equal(39.9, log.Points[0][1]);
			Assert.Equal("0.310000", log.Rows[0]["sprayed_ra"]);
			Assert.Equal("Boom A", log.Rows[0]["boom_type"]);
			Assert.Equal("10", log.Rows[0]["sections"]);

			output = NewFolder();
			using (FrmMain form = new FrmMain())
			{
				form.Show();
				// J09 has a longitude that cannot be parsed. Its error message quotes the bad
				// line, no J09 shapefile is written, and J07-0001 is still converted with its own
				// two points.
				SetSetting("LastPath", NewFolder("J07-0001.txt", Card()[1], "J09-0001.txt", "1,31/01/12,09:00:00,bad,39.95,0.5,0.49,12,0.5,nan,0\n"));
				Click(form, "btSelectFiles_Click");
				SetSetting("LastOutputPath", output);
				Assert.Contains("bad,39.95", Click(form, "btConvert_Click").Single());
			}
			Assert.Equal(2, Shape.Read(Path.Combine(output, "J07-0001")).Points.Count);
			Assert.False(File.Exists(Path.Combine(output, "J09-0001.shp")));
		}

		[Fact]
		public void PluginAnswersTheHostsCalls()
		{
			SMBravo300S machine = new SMBravo300S();
			var imp = machine.Importer;
			// A folder is accepted when it holds a J-numbered .txt file or a .log file. The files
			// may be empty; an empty folder is rejected.
			Assert.True(imp.IsCardCompatible(NewFolder("J01-0001.txt", "")));
			Assert.True(imp.IsCardCompatible(NewFolder("a.log", "")));
			Assert.False(imp.IsCardCompatible(NewFolder()));
			Assert.True(imp.IsAble(MachineCaps.Application));
			Assert.True(imp.IsAble(MachineCaps.FuelUsage));
			Assert.False(imp.IsAble(MachineCaps.Yield));
			Assert.Equal("1.0.0", machine.Version);
			Assert.Equal("ARAG Bravo (*.txt, *.log)", imp.DeviceName);
			Assert.Equal("ARAG Bravo 300S Logs (*.txt, *.log)|*.txt;*.log", imp.FileFilter);

			string card = NewFolder(Card());
			GenericData gd = imp.Connect(card);
			Assert.Equal(0, imp.Load(gd, Path.Combine(card, "J08-0001.txt")));
			imp.Disconnect();
			// Once the importer is disconnected, a Load throws.
			Assert.ThrowsAny<Exception>(() => imp.Load(gd, Path.Combine(card, "J08-0001.txt")));
			System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
			// Loading under a culture whose decimal separator is a comma still parses "39.95" as
			// 39.95, so parsing is culture-independent. The original culture is restored in
			// finally.
			System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try
			{
				gd = imp.Connect(card);
				Assert.Equal(0, imp.Load(gd, Path.Combine(card, "J08-0001.txt")));
				Assert.Equal(0, imp.Load(gd, Path.Combine(card, "Field.log")));
			}
			finally
			{
				System.Globalization.CultureInfo.CurrentCulture = culture;
			}
			SMLog job = (SMLog)gd["Processing Log"].Single(l => l.Name == "J08-0001.txt");
			Assert.Equal(39.95, job.Records.Rows[0]["Latitude"]);
			Assert.Equal(0.5, job.Records.Rows[0]["Flow Rate"]);
			SMLog field = (SMLog)gd["Processing Log"].Single(l => l.Name == "Field.log");
			Assert.Equal(39.9, field.Records.Rows[0]["Latitude"]);
			Assert.Equal(0.305, field.Records.Rows[0]["applied rate"]);
			Assert.Equal("Bravo 300S Job #Field", field.Description);
			// The first record of the loaded log has a distance of 0.
			Assert.Equal(0.0, field.Records.Rows[0]["Distance"]);
		}

		[Fact]
		public void BrokenLogIsSkippedAtConnect()
		{
			// Dump mode is set so the skipped file's error is stored in LastError and written to
			// the log file, not shown in a dialog.
			Log.ErrMode = Log.Mode.Dump;
			string card = NewFolder("Bad.log", "# header\nnot,a,date\n", "Good.log", Card()[7], "J07-0001.txt", Card()[1]);
			GenericData gd = new SMBravo300S().Importer.Connect(card);
			// The unreadable log is skipped, and the other two files still load.
			Assert.Equal(2, gd["Processing Log"].Count);
			Assert.Contains("Bad.log is brocken or of wrong format", Log.LastError);
			Assert.Contains("Bad.log is brocken", CommonTests.ReadLog());
		}
	}

	/// <summary>
	/// Reads back a point shapefile: its points from the .shp (count checked against the .shx)
	/// and its .dbf rows as trimmed text by field name.
	/// </summary>
	public class Shape
	{
		public List<double[]> Points = new List<double[]>();
		public List<Dictionary<string, string>> Rows = new List<Dictionary<string, string>>();

		public static Shape Read(string APathWithoutExtension)
		{
			Shape s = new Shape();
			byte[] shp = File.ReadAllBytes(APathWithoutExtension + ".shp");
			// A point shapefile has a 100-byte header. Each record is 28 bytes: an 8-byte record
			// header, the shape type (1 for Point) and then the X and Y doubles.
			for (int at = 100; at < shp.Length; at += 28)
			{
				Assert.Equal(1, BitConverter.ToInt32(shp, at + 8));
				s.Points.Add(new[] { BitConverter.ToDouble(shp, at + 12), BitConverter.ToDouble(shp, at + 20) });
			}
			// The index file has a 100-byte header plus one 8-byte entry per record.
			Assert.Equal(100 + 8 * s.Points.Count, new FileInfo(APathWithoutExtension + ".shx").Length);

			byte[] dbf = File.ReadAllBytes(APathWithoutExtension + ".dbf");
			// The dBase header stores the record count at offset 4, the header length at 8 and the
			// record length at 10.
			int count = BitConverter.ToInt32(dbf, 4), header = BitConverter.ToInt16(dbf, 8), length = BitConverter.ToInt16(dbf, 10);
			Assert.Equal(s.Points.Count, count);
			List<Tuple<string, int>> fields = new List<Tuple<string, int>>();
			// Field descriptors are 32 bytes each and end at a 0x0D byte. Each holds a null-padded
			// 11-byte name, and its width sits at offset 16.
			for (int f = 32; dbf[f] != 0x0D; f += 32)
				fields.Add(Tuple.Create(Encoding.ASCII.GetString(dbf, f, 11).TrimEnd('\0'), (int)dbf[f + 16]));
			for (int r = 0; r < count; r++)
			{
				// The extra byte skips each record's deletion flag. The fields then follow in
				// descriptor order.
				int at = header + r * length + 1;
				Dictionary<string, string> row = new Dictionary<string, string>();
				foreach (Tuple<string, int> f in fields)
				{
					row[f.Item1] = Encoding.ASCII.GetString(dbf, at, f.Item2).Trim();
					at += f.Item2;
				}
				s.Rows.Add(row);
			}
			return s;
		}
	}
}
