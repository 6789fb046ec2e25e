/*
 * Registers the Bravo 300S module, setting its signature, vendor and description text, and
 * attaches a BravoImporter that performs the actual import.
 */
using System;
using System.Windows.Forms;

using Fenleza.Common;
using MelviDex;
using Fenleza.SmartMachines;
using Fenleza.Resources;

namespace SM3.Bravo300S
{
	/// <summary>
	/// ARAG Bravo 300S Smart Machine module
	/// </summary>
	public class SMBravo300S : SmartMachine
    {
        public override string Version { get { return "1.0.0"; } }

        public SMBravo300S() :
			base()
		{
			_Signature = "Bravo 300S";
			_Vendor = "ARAG Spraying and Irrigation";
			_Description = "Bravo 300S Log Importer";
			_Importer = new BravoImporter();
		}
	}
}
