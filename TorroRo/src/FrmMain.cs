/*
 * Runs a two-step conversion. The first dialog picks a folder, gathers its J*.txt and .log files,
 * and connects the importer to that folder; the Convert button is enabled only when both steps
 * find data. The second dialog picks an output folder. Each gathered file is then loaded into the
 * shared GenericData, and each processing log found there is written as a point shapefile named
 * after that file. The three fields carry state from the first click to the second, so ConvertFile
 * depends on Machine and GD having been set by a successful folder selection.
 */
using System;
using System.Data;
using System.IO;

using System.Windows.Forms;
using MelviDex;
using Fenleza.Map;

using SM3.Bravo300S;
using Fmt.ESRI;

namespace TorroRo
{
    public partial class FrmMain : Form
    {
        /// <summary>
        /// Raw files come first, then logs, each group sorted. Filled by btSelectFiles_Click and
        /// walked in this order by btConvert_Click.
        /// </summary>
        string[] SourceFiles;
        SMBravo300S Machine;
        GenericData GD;

        public FrmMain()
        {
            InitializeComponent();
        }

        private void btSelectFiles_Click(object sender, EventArgs e)
        {
            // Reset first, so that a cancelled or failed selection leaves nothing from an earlier
            // folder to convert.
            btConvert.Enabled = false;
            SourceFiles = null;

            string LastPath = TorroRo.Properties.Settings.Default.LastPath;
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            if (LastPath.Length > 0)
            {
                dlg.SelectedPath = LastPath;
            }
            dlg.ShowNewFolderButton = false;
            dlg.Description = "Please select path to device data";
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                TorroRo.Properties.Settings.Default.LastPath = dlg.SelectedPath;
                TorroRo.Properties.Settings.Default.Save();

                String[] RawFiles = System.IO.Directory.GetFiles(dlg.SelectedPath, "J*.txt");
                String[] LogFiles = System.IO.Directory.GetFiles(dlg.SelectedPath, "*.log");
                // Sorted as the importer sorts them, so files convert in the order of its logs.
                Array.Sort(RawFiles);
                Array.Sort(LogFiles);
                // Example: two J*.txt files and one .log file give a three-entry array with the
                // .log at index 2.
                SourceFiles = new string[RawFiles.Length + LogFiles.Length];
                for (int i = 0; i < RawFiles.Length; i++)
                {
                    SourceFiles[i] = RawFiles[i];
                }
                for (int i = 0; i < LogFiles.Length; i++)
                {
                    SourceFiles[i + RawFiles.Length] = LogFiles[i];
                }

                if (SourceFiles.Length < 1)
                {
                    MessageBox.Show("There are no CALREVIK Bravo files in the selected folder", "Files not found", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    return;
                }

                //Connect to Machine
                Machine = new SMBravo300S();
                GD = Machine.Importer.Connect(dlg.SelectedPath);
                // Files alone are not enough, because the importer must also find data in the
                // folder; otherwise Convert stays disabled.
                if (GD == null || GD.Count <= 0)
                {
                    MessageBox.Show("CALREVIK Bravo data is not found in the selected folder", "Data not found", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    return;
                }

                btConvert.Enabled = true;
                lbFiles.Text = SourceFiles.Length.ToString() + " file(s) loaded";
            }
        }

        private void btConvert_Click(object sender, EventArgs e)
        {
            if (SourceFiles != null && SourceFiles.Length > 0)
            {
                string LastPath = TorroRo.Properties.Settings.Default.LastOutputPath;
                FolderBrowserDialog dlg = new FolderBrowserDialog();
                if (LastPath.Length > 0)
                {
                    dlg.SelectedPath = LastPath;
                }
                dlg.ShowNewFolderButton = true;
                dlg.Description = "Please select output path for ESRI Shape files";
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    TorroRo.Properties.Settings.Default.LastOutputPath = dlg.SelectedPath;
                    TorroRo.Properties.Settings.Default.Save();

                    // The bar counts files, not records: with 3 files it shows 1, 2 and 3 as each
                    // file starts.
                    pBar.Maximum = SourceFiles.Length;
                    for (int i = 0; i < SourceFiles.Length; i++)
                    {
                        pBar.Value = i + 1;
                        ConvertFile(SourceFiles[i], dlg.SelectedPath);
                    }
                }
                // These lines run whether or not an output folder was chosen. Convert is then
                // disabled, so a folder must be selected again before another run.
                pBar.Value = 0;
                lbFiles.Text = "Done";

                btConvert.Enabled = false;
            }
        }

        private void ConvertFile(string AStreamName, string AnOutputFolder)
        {

            // Loads this file into the GD returned by Connect; the logs below are read from GD,
            // not from the file directly.
            Machine.Importer.Load(GD, AStreamName);

            //Export Shape files
            FmtESRI Fmt = new FmtESRI();

            foreach (GenericObject GO in GD["Processing Log"])
            {
                FPMap LogMap = new FPMap("LogMap");
                PointLayer LogLayer = new PointLayer();
                LogLayer.Name = "Calrevik Bravo 300 Log";
                LogMap.Add(LogLayer);

                if (GO is SMLog)
                {
                    SMLog Log = GO as SMLog;
                    DataTable Table = Log.Records;
                    for (int i = 0; i < Log.Count; i++)
                    {
                        DataRow Row = Table.Rows[i];
                        if (Row[Log.XColumn] != DBNull.Value && Row[Log.YColumn] != DBNull.Value)
                        {
                            // Labels are 1-based row numbers, and rows missing X or Y are skipped
                            // without renumbering: if row 1 of three has no Y, the points read "1"
                            // and "3". The cells are unboxed as double, so those columns must hold
                            // doubles.
                            Pt3Text pt = new Pt3Text((double)Row[Log.XColumn], (double)Row[Log.YColumn], (i+1).ToString());
                            LogLayer.Add(pt);
                        }
                    }
                    foreach (DataColumn Column in Table.Columns)
                    {
                        // Spaces become underscores in the attribute names, so a column "A B" is
                        // exported as "A_B".
                        Column.ColumnName = Column.ColumnName.Replace(" ", "_");
                    }
                    LogLayer.Tag = Table;

                    // The shapefile takes the source file's name, so J0001.txt becomes J0001.shp
                    // in the output folder.
                    Fmt.Export(LogMap, AnOutputFolder + "\\" + Path.GetFileNameWithoutExtension(AStreamName) + ".shp");
                    // Emptied once written, so that a later file's conversion writes only the log
                    // that its own Load filled, not this one again under its name.
                    Table.Rows.Clear();
                }
            }
        }
    }
}
