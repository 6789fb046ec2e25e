using System;

namespace Fenleza.Resources
{
	/// <summary>
	/// What a smart machine's importer can be asked to deliver (SMImporter.IsAble).
	/// </summary>
	public enum MachineCaps { Application, FuelUsage, Yield };
}
