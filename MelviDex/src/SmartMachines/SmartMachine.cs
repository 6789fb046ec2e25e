using System;
using System.Windows.Forms;

using Fenleza.Common;
using Fenleza.Resources;
using MelviDex;

namespace Fenleza.SmartMachines
{
	/// <summary>
	/// Base of the smart machine modules: who the machine is and the importer of its data.
	/// </summary>
	public abstract class SmartMachine
	{
		protected string _Signature = "";
		protected string _Vendor = "";
		protected string _Description = "";
		protected SMImporter _Importer;

		public SMImporter Importer {get {return _Importer;}}
		public abstract string Version {get;}
	}

	/// <summary>
	/// Base of a machine's importer: Connect registers the logs of a card folder in a new
	/// GenericData, Load fills one of them from its source file.
	/// </summary>
	public abstract class SMImporter
	{
		public abstract GeneralProcessor Progress {get;}
		public abstract string FileFilter {get;}
		public abstract string DeviceName {get;}
		public abstract string DeviceDescription {get;}

		public abstract bool IsCardCompatible(string ACardPath);
		public abstract bool IsAble(MachineCaps AFeature);
		public abstract GenericData Connect(string ACardPath);
		public abstract void Disconnect();
		public abstract int Load(GenericData FPG, string AStreamName);

		/// <summary>
		/// Asks the user for the card folder; "" when cancelled.
		/// </summary>
		protected string BrowseCardPath()
		{
			FolderBrowserDialog dlg = new FolderBrowserDialog();
			dlg.Description = "Please select path to device data";
			dlg.ShowNewFolderButton = false;
			if (dlg.ShowDialog() == DialogResult.OK)
				return dlg.SelectedPath;
			return "";
		}
	}
}
