/*
 * Imports ARAG Bravo 300S sprayer records from a card folder into GenericData logs through a
 * SyncMan. Connect lists the J??-????.txt job files and *.log files. It reads only a header or
 * first data line from each and registers one SMLog per file under its path, calling Merge after
 * the job files and before the .log files. Load is then called once per registered path to fill
 * that log's record table: .log files go through LoadV301, and job files are read from every
 * source SyncMan holds for the log's name. SMan is shared state set by Connect and cleared by
 * Disconnect, so Load needs a prior Connect.
 */
using System;
using System.Windows.Forms;

using System.IO;
using System.Data;
using System.Globalization;
using Fenleza.Common;
using MelviDex;
using Fenleza.SmartMachines;
using Fenleza.Resources;

namespace SM3.Bravo300S
{
	/// <summary>
	/// Keeps one SyncMan from Connect through the Load calls; the progress processor is built once
	/// in the constructor.
	/// </summary>
	class BravoImporter : SMImporter
	{
		private GeneralProcessor _Progress;
		public override GeneralProcessor Progress { get { return _Progress; } }
		/// <summary>
		/// Uses the file-dialog filter form "description|patterns", with both extensions in one
		/// entry.
		/// </summary>
		public override string FileFilter { get { return "ARAG Bravo 300S Logs (*.txt, *.log)|*.txt;*.log"; } }
		public override string DeviceName { get { return "ARAG Bravo (*.txt, *.log)"; } }
		public override string DeviceDescription { get { return "Arag Bravo 300S Log Importer"; } }
		/// <summary>
		/// Set by Connect and dropped by Disconnect; GetLog, SourceOf and PostProcessLog in Load
		/// all go through it.
		/// </summary>
		SyncMan SMan;

		public BravoImporter()
		{
			_Progress = new GeneralProcessor();
			_Progress.Title = "Importing Arag Bravo 300S Data";
			_Progress.Description = "";
		}

		/// <summary>
		/// Check compability of the Card
		/// </summary>
		/// <param name="ACardPath"></param>
		/// <returns></returns>
		public override bool IsCardCompatible(string ACardPath)
		{
			// Looks only at the folder itself, not subfolders, and accepts the card if there is at
			// least one job file or one .log file.
			string[] jobs = Directory.GetFiles(ACardPath, "J??-????.txt");
			string[] logs = Directory.GetFiles(ACardPath, "*.log");
			return (jobs.Length + logs.Length > 0);
		}

		public override bool IsAble(MachineCaps AFeature)
		{
            // Only Application and FuelUsage report true; every other capability falls through to
            // false.
            switch (AFeature)
            {
                case MachineCaps.Application:
                case MachineCaps.FuelUsage: return true;
            }
			return false;
		}

		public override void Disconnect()
		{
			// After this, Load cannot be used until Connect runs again, because Load dereferences
			// SMan.
			SMan = null;
		}

		public override GenericData Connect(string ACardPath)
		{
			// ask user to set location of data source
			string src_path;
			// A non-empty ACardPath skips the browse dialog; if the dialog also yields an empty
			// string, Connect returns null and no logs are registered.
			if (ACardPath.Length > 0)
				src_path = ACardPath;
			else
				src_path = BrowseCardPath();
			if (src_path.Length == 0)
				return null;

			GenericData gd = new GenericData();
			gd.Source = src_path;
			string[] jobs = Directory.GetFiles(src_path, "J??-????.txt");
			string[] logs = Directory.GetFiles(src_path, "*.log");
			// Name order, as FrmMain converts them; Mono lists a folder in directory order.
			Array.Sort(jobs);
			Array.Sort(logs);
			SMan = new SyncMan();

			// iterating over job files
			for (int jobindex = 0; jobindex < jobs.Length; jobindex++)
			{
				string pname = Path.GetFileNameWithoutExtension(jobs[jobindex]);
				// Takes the two characters after the leading J, so J05-0001.txt gives "05"; job
				// files sharing those two characters get the same log name.
				string code = pname.Substring(1, 2);
				StreamReader f = new StreamReader(jobs[jobindex]);
				string line = f.ReadLine();
				// Only the header line is read, so the file is closed before it is parsed.
				f.Close();
				CSVParser parser = new CSVParser(line, ",");
				// The header's second field is a dd/mm/yy date, so "30/01/12" splits into day 30,
				// month 1 and year 12, which becomes 2012.
				CSVParser pdate = new CSVParser(parser[1], "/");
				DateTime when = new DateTime(int.Parse(pdate[2]) + 2000, int.Parse(pdate[1]), int.Parse(pdate[0]));

				// Client and farm are fixed placeholder names; the job file path is the stream
				// name that Load later receives.
				SMLog Log = SMan.CreateLog(gd, jobs[jobindex], "Client", "Unknown Farm", code, when.Year, "Product Application");
				SMan.SaveLog(Log, jobs[jobindex]);
			}

			// Runs once, after all job logs and before any .log file is registered.
			SMan.Merge(gd);

			// iterating over application logs
			for (int logindex = 0; logindex < logs.Length; logindex++)
			{
				// A parse failure here is caught per file, unlike the job loop above, where an
				// exception leaves Connect.
				StreamReader f = null;
				try
				{
					string pname = Path.GetFileNameWithoutExtension(logs[logindex]);
					f = new StreamReader(logs[logindex]);
					string line = f.ReadLine();
					// Skips leading '#' comment lines; an empty line or end of file throws and
					// lands in the catch below.
					while (line[0] == '#')
						line = f.ReadLine();
					CSVParser parser = new CSVParser(line, ",");
					CSVParser pdate = new CSVParser(parser[0], "/");
					DateTime when = new DateTime(int.Parse(pdate[2]) + 2000, int.Parse(pdate[1]), int.Parse(pdate[0]));
					// Data lines start with the date and then the time, so "30/01/12" and
					// "10:16:57" give 30 Jan 2012 10:16:57.
					TimeSpan pstart = TimeSpan.Parse(parser[1]);
					when += pstart;

					// A .log file is named by its full file name without extension, not by a
					// two-character code.
					SMLog Log = SMan.CreateLog(gd, logs[logindex], "Client", "Unknown Farm", pname, when.Year, "Product Application");
					SMan.SaveLog(Log, logs[logindex]);
					f.Close();
				}
				catch (System.Exception)
				{
					if (f != null) f.Close();
					// The broken file gets no log and the loop goes on with the next one.
					Fenleza.Common.Log.Err("File " + logs[logindex] + " is brocken or of wrong format.");
				}
			}
			return gd;
		}

		public override int Load(GenericData FPG, string AStreamName)
		{
			// open logfile
			// read logfile
			// generate logfile raw import data

                if (Path.GetExtension(AStreamName).ToLower() == ".log")
                    // file is version 3.0.1
                    return LoadV301(FPG, AStreamName);

                // The log registered for this path is swapped for the instance stored in FPG under
                // the same UID, so FPG's object is the one filled and saved.
                SMLog Log = SMan.GetLog(AStreamName);
                Log = FPG[Log.UID] as SMLog;
                Log.CreateColumns(StdOperType.Application);
                Log.CSSignature = "WGS 84";
                int SegmentCount = 0;
                // One log name can hold several source files, for example job files with the same
                // code; each is read in turn below.
                object[] LogData = SMan.SourceOf(Log.Name);

                Log.AddColumn("Target Rate", typeof(double));
                Log.AddColumn("Rate Applied", typeof(double));
                Log.AddColumn("Speed", typeof(double));
                Log.AddColumn("Flow Rate", typeof(double));
                Log.AddColumn("Pressure", typeof(double));
                Log.AddColumn("RPM", typeof(double));

                Log.BeginLoadData();
                for (int i = 0; i < LogData.Length; i++)
                {
                    StreamReader f = new StreamReader(LogData[i] as string);
                    string line = f.ReadLine();
                    // Reading stops at the first empty line as well as at end of file, so rows
                    // after a blank line are not imported.
                    while ((line != null) && (line.Length > 0))
                    {
                        try
                        {
                            CSVParser parser = new CSVParser(line, ",");
                            // Job lines carry the date in field 1 and the time in field 2; field 0
                            // is not used.
                            CSVParser pdate = new CSVParser(parser[1], "/");
                            DateTime when = new DateTime(int.Parse(pdate[2]) + 2000, int.Parse(pdate[1]), int.Parse(pdate[0]));
                            TimeSpan pstart = TimeSpan.Parse(parser[2]);
                            when += pstart;
                            DataRow nrow = Log.Records.NewRow();
                            // Column 7 takes the 1-based index of the source file, so rows from
                            // the second file are tagged 2.
                            nrow[7] = i + 1;
                            nrow[3] = when;
                            // Field 3 goes to column 1 and field 4 to column 0, in reverse order.
                            nrow[1] = double.Parse(parser[3], CultureInfo.InvariantCulture);
                            nrow[0] = double.Parse(parser[4], CultureInfo.InvariantCulture);
                            nrow["Target Rate"] = double.Parse(parser[5], CultureInfo.InvariantCulture);
                            nrow["Rate Applied"] = double.Parse(parser[6], CultureInfo.InvariantCulture);
                            nrow["Speed"] = double.Parse(parser[7], CultureInfo.InvariantCulture);
                            nrow["Flow Rate"] = double.Parse(parser[8], CultureInfo.InvariantCulture);
                            // A "nan" pressure leaves the column at its default.
                            if (!parser[9].Contains("nan"))
                                nrow["Pressure"] = double.Parse(parser[9], CultureInfo.InvariantCulture);
                            nrow["RPM"] = double.Parse(parser[10], CultureInfo.InvariantCulture);

                            Log.Records.Rows.Add(nrow);
                        }
                        catch (System.Exception exception)
                        {
                            Fenleza.Common.Log.Msg("Bravo 300S Failed to import: " + line);
                            Fenleza.Common.Log.Msg(exception.Message);
                            Fenleza.Common.Log.Msg(exception.StackTrace);
                            // Answering No ends only the current file; the outer loop still reads
                            // the remaining sources, and the rows already added are post-processed
                            // and saved.
                            if (MessageBox.Show(
                                "Bravo 300S Importer failed to parse source data. The string is corrupted:\r\n" +
                                line + "\r\n\r\nWould you like to continue?", "Data File Corrupted",
                                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                                break;
                        }

                        line = f.ReadLine();
                        //off to next line
                    }
                    f.Close();
                }
                Log.EndLoadData();

                // Runs after EndLoadData, once rows from every source are in the table.
                SMan.PostProcessLog(Log);
                Log.Description = "Bravo 300S Job #" + Log.Paddock.Name;
                Log.Save();
                return 0;
            }

            /// <summary>
            /// Reads a .log file, which has a single source, so every row gets source index 1. Each
            /// line has 18 fields, from date and time through section count, and '#' lines may
            /// appear anywhere.
            /// </summary>
            private int LoadV301(GenericData FPG, string AStreamName)
            {
                // Get SMLog object
                SMLog Log = SMan.GetLog(AStreamName);

                // connect with GenericData object
                Log = FPG[Log.UID] as SMLog;

                // common setup
                Log.CreateColumns(StdOperType.Application);
                // Set to the same coordinate system as the job-file path.
                Log.CSSignature = "WGS 84";

                // get the data source
                string LogPath = SMan.SourceOf(Log.Name)[0].ToString();

                // define article fileds
                Log.AddColumn("sprayed rate", typeof(double));
                Log.AddColumn("applied rate", typeof(double));
                Log.AddColumn("recovery efficency", typeof(double));
                Log.AddColumn("speed", typeof(double));
                Log.AddColumn("flow", typeof(double));
                Log.AddColumn("pressure", typeof(double));
                Log.AddColumn("rpm", typeof(double));
                Log.AddColumn("sprayed quantity", typeof(double));
                Log.AddColumn("applied quantity", typeof(double));
                Log.AddColumn("tank level", typeof(double));
                Log.AddColumn("covered area", typeof(double));
                Log.AddColumn("row width", typeof(double));
                Log.AddColumn("boom type", typeof(string));
                Log.AddColumn("sections", typeof(int));

                // open the file and read line by line
                StreamReader f = new StreamReader(LogPath);
                string line = f.ReadLine();
                // Same stopping rule as Load: end of file or the first empty line ends the import.
                while ((line != null) && (line.Length > 0))
                {
                    // analize the line, skipping comment lines
                    if (line[0] != '#')
                    {
                        try
                        {
                            // 30/01/12,10:16:57,-8.138003,39.910002,0.310,0.310,102.391,15.153,0.310,nan,0.000,12.289,1009.911,0.012,25.200,90.000,10
                            CSVParser parser = new CSVParser(line, ",");
                            CSVParser pdate = new CSVParser(parser[0], "/");
                            DateTime when = new DateTime(int.Parse(pdate[2]) + 2000, int.Parse(pdate[1]), int.Parse(pdate[0]));
                            TimeSpan pstart = TimeSpan.Parse(parser[1]);
                            when += pstart;

                            // create a new row entry
                            DataRow nrow = Log.Records.NewRow();
                            // The constant 1 matches the tag Load gives rows from the first source
                            // file.
                            nrow[7] = 1;
                            nrow[3] = when;
                            // Fields 2 and 3 go to columns 1 and 0, the same swap as in Load.
                            nrow[1] = double.Parse(parser[2], CultureInfo.InvariantCulture);
                            nrow[0] = double.Parse(parser[3], CultureInfo.InvariantCulture);
                            nrow["sprayed rate"] = double.Parse(parser[4], CultureInfo.InvariantCulture);
                            nrow["applied rate"] = double.Parse(parser[5], CultureInfo.InvariantCulture);
                            nrow["recovery efficency"] = double.Parse(parser[6], CultureInfo.InvariantCulture);
                            nrow["speed"] = double.Parse(parser[7], CultureInfo.InvariantCulture);
                            nrow["flow"] = double.Parse(parser[8], CultureInfo.InvariantCulture);
                            // As in Load, a "nan" pressure leaves the column at its default.
                            if (!parser[9].Contains("nan"))
                                nrow["Pressure"] = double.Parse(parser[9], CultureInfo.InvariantCulture);
                            nrow["RPM"] = double.Parse(parser[10], CultureInfo.InvariantCulture);
                            nrow["sprayed quantity"] = double.Parse(parser[11], CultureInfo.InvariantCulture);
                            nrow["applied quantity"] = double.Parse(parser[12], CultureInfo.InvariantCulture);
                            nrow["tank level"] = double.Parse(parser[13], CultureInfo.InvariantCulture);
                            nrow["covered area"] = double.Parse(parser[14], CultureInfo.InvariantCulture);
                            nrow["row width"] = double.Parse(parser[15], CultureInfo.InvariantCulture);
                            nrow["boom type"] = parser[16];
                            nrow["sections"] = int.Parse(parser[17]);

                            // register the row
                            Log.Records.Rows.Add(nrow);
                        }
                        catch (Exception exception)
                        {
                            Fenleza.Common.Log.Msg("Bravo 300S Failed to import: " + line);
                            Fenleza.Common.Log.Msg(exception.Message);
                            Fenleza.Common.Log.Msg(exception.StackTrace);
                            // Answering No stops reading this file, but the rows parsed so far are
                            // still post-processed and saved below.
                            if (MessageBox.Show(
                                "Bravo 300S Importer failed to parse source data. The string is corrupted:\r\n" +
                                line + "\r\n\r\nWould you like to continue?", "Data File Corrupted",
                                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                                break;
                        }
                    }

                    // off to next line
                    line = f.ReadLine();
                }
                f.Close();

                // completed: post-processed and saved as the job files are
                SMan.PostProcessLog(Log);
                Log.Description = "Bravo 300S Job #" + Log.Paddock.Name;
                Log.Save();
                return 0;
            }
        }
}
