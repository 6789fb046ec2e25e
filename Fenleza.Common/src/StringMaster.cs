/*
 * Finds the string in a set that comes closest to a sample. Both the sample and each candidate are
 * first reduced to a signature: lower-cased, trimmed, and stripped of quotes, spaces, parentheses,
 * underscores, percent signs and ampersands. The signatures are scored with GetSimilarity. An
 * exact match of the raw strings returns at once; otherwise the highest score wins, and on a tie
 * the first such string is kept.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Fenleza.Common
{
	#region StringMaster

	static public class StringMaster
	{
		public static string Match(string ASample, IEnumerable ASet)
		{
			string SignOfSample = SignatureOf(ASample);
			string BestShot = "";
			double BestShotScore = -1;
			double n;
			foreach (string s in ASet)
			{
				if (ASample == s)
				{
					return ASample;
				}
				n = GetSimilarity(SignOfSample, SignatureOf(s));
				if (n > BestShotScore)
				{
					BestShotScore = n;
					BestShot = s;
				}
			}

			return BestShot;
		}

		public static string Match(string ASample, IEnumerable ASet, out double ASimilarity)
		{
			string SignOfSample = SignatureOf(ASample);
			string BestShot = "";
			// This overload also reports the best score. An exact match reports 1, and an empty
			// set returns an empty string with a score of -100000.
			double BestShotScore = -100000;
			double n;
			foreach (string s in ASet)
			{
				if (ASample == s)
				{
					ASimilarity = 1;
					return ASample;
				}
				n = GetSimilarity(SignOfSample, SignatureOf(s));
				if (n > BestShotScore)
				{
					BestShotScore = n;
					BestShot = s;
				}
			}

			ASimilarity = BestShotScore;
			return BestShot;
		}

		private static string SignatureOf(string AString)
		{
			string trimmed = AString.Trim().ToLower();
			string Res = "";
			for (int i = 0; i < trimmed.Length; i++)
			{
				if (IgnoredChars.IndexOf(trimmed[i]) < 0)
				{
					Res = Res + trimmed[i];
				}
			}
			return Res;
		}

		/// <summary>
		/// Visits each character pair once and adds 1/(|i-j|+1) when the characters are equal, then
		/// divides by the mean length. For example, "ab" against "ab" gives 2/2 = 1, "ab" against
		/// "ba" gives (0.5+0.5)/2 = 0.5, and "aa" against "aa" gives 3/2 = 1.5. Two empty strings
		/// give 0/0, which is NaN and never beats the running best in Match.
		/// </summary>
		public static double GetSimilarity(string str1, string str2)
		{
			double result = 0;

			// The offset runs from -len1 to len2-1, so j = i + offset covers every position of
			// str2 for each i.
			for (int offset = -str1.Length; offset < str2.Length; offset++)
			{
				for (int i = 0; i < str1.Length; i++)
				{
					int j = i + offset;
					if (j >= 0 && j < str2.Length && str1[i] == str2[j])
					{
						result += 1 / (Math.Abs(i - j) + 1d);
					}
				}
			}
			// normalize the results.
			double normalization = (str1.Length + str2.Length) / 2d;
			return result / normalization;
		}

		private static double SumSec(double x)
		{
			return (x * x + x) / 2.0;
		}

		private static string IgnoredChars = "'\" ()_%&";
	}
	#endregion StringMaster
}
