using System;

namespace Fenleza.Common
{
	public enum UserAction { Continue, Canceled };

	/// <summary>
	/// Progress of a long job, reported by Update, whose answer tells the job whether to go on.
	/// Nothing shows it here, so nothing cancels: the job always goes on.
	/// </summary>
	public class GeneralProcessor
	{
		public string Title = "";
		public string Description = "";

		public UserAction Update(int APosition, int ACount, string AText)
		{
			return UserAction.Continue;
		}
	}
}
