/*
 * Checks shared helpers directly: logging, unit-of-measure values and codes, fuzzy name matching,
 * keyed lists, metadata, fixed-length strings, trees and numeric formatting. The logging test
 * works on the static Log and its file, which other test classes also use, so the assembly
 * attribute turns off parallel test runs.
 */
using System;
using System.Collections;
using System.IO;
using Fenleza.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public class CommonTests
	{
		/// <summary>
		/// Opens the log with FileShare.ReadWrite so it can be read while the logger may still hold
		/// the file open for writing.
		/// </summary>
		public static string ReadLog()
		{
			using (FileStream fs = new FileStream(Log.LogFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (StreamReader r = new StreamReader(fs))
				return r.ReadToEnd();
		}

		[Fact]
		public void LogWritesMessagesAndErrors()
		{
			Log.ErrMode = Log.Mode.Dump;
			Log.Msg("plain message 17");
			Log.Err("first failure 17");
			Assert.Equal("first failure 17", Log.LastError);
			// An error with an exception keeps the message first in LastError and appends the
			// exception's message after 'System Message: '.
			Log.Err("second failure", new InvalidOperationException("inner reason 17"));
			Assert.StartsWith("second failure", Log.LastError);
			Assert.Contains("System Message: inner reason 17", Log.LastError);
			string text = ReadLog();
			Assert.Contains("plain message 17", text);
			Assert.Contains("ERR ", text);
			Assert.Contains("first failure 17", text);
			Assert.Contains("inner reason 17", text);
			Assert.Equal(Log.Mode.Dump, Log.ErrMode);
			Assert.Empty(TorroRoTests.Answering(() => Assert.Equal(Log.Mode.Dump, Log.MsgMode)));
		}

		[Fact]
		public void ValuesConvertWithinTheirDomain()
		{
			SMValue v = new SMValue(1000, "kg");
			Assert.Equal(1, v.GetValueIn("t"), 9);
			Assert.Equal("mass", v.Domain);
			Assert.Equal("1000 kg", v.ToString());
			SMValue rate = new SMValue(1, "kg1ha-1");
			// Codes write each unit with its power, so kg1ha-1 is kg per ha; 1 kg/ha is 2.2046 lb
			// over 2.4711 ac, about 0.892 lb/ac.
			SMValue imp = rate.TranslateTo("lb1ac-1");
			Assert.Equal(0.892, imp.Val, 3);
			Assert.Equal("lb1ac-1", imp.UOM);
			Assert.Equal(1, rate.Val);
			Assert.Equal("kg/ha", rate.Label);
			Assert.Equal("mass/area", rate.Domain);
			Assert.Equal(2.5, new SMValue(2500, "ml").GetValueIn("l"), 9);
			// Kilograms and litres lie in different domains, so converting between them throws.
			Assert.Throws<ArgumentException>(() => v.GetValueIn("l"));
		}

		[Fact]
		public void UnitCodesParseAndDecompose()
		{
			// 'kg/ha' becomes the code form; a slash with nothing after it is dropped, leaving
			// 'kg'.
			Assert.Equal("kg1ha-1", UnitParser.Parse("kg/ha"));
			Assert.Equal("kg", UnitParser.Parse("kg/"));
			string u, p;
			UnitMan.DecomposeFractionalUOM("kg1ha-1", out u, out p);
			Assert.Equal("kg", u);
			Assert.Equal("ha", p);
			UnitMan.DecomposeFractionalUOM("ha", out u, out p);
			Assert.Equal("ha", u);
			Assert.Equal("", p);
		}

		[Fact]
		public void PrecisionValueParsesValueAndUnit()
		{
			MPPrecVal v = new MPPrecVal("sig", "Rate", "Rate applied");
			// Parse reads 'value;unit'; a bare value such as '3' keeps the unit parsed before, so
			// Dump gives '3;kg'.
			v.Parse("2.5;kg");
			Assert.Equal("2.5;kg", v.Dump());
			v.Parse("3");
			Assert.Equal("3;kg", v.Dump());
			Assert.Equal("3", v.DisplayVal);
		}

		[Fact]
		public void FuzzyMatchFindsBestCandidate()
		{
			// Differences in case, spaces and punctuation still pick the intended candidate:
			// 'maxmm' finds 'Max (mm)' and 'FLOW RATE' finds 'Flow_Rate'.
			string[] set = { "Max (mm)", "Flow_Rate", "Speed" };
			Assert.Equal("Speed", StringMaster.Match("Speed", set));
			Assert.Equal("Max (mm)", StringMaster.Match("maxmm", set));
			Assert.Equal("Flow_Rate", StringMaster.Match("FLOW RATE", set));
			double sim;
			Assert.Equal("Speed", StringMaster.Match("Speed", set, out sim));
			Assert.Equal(1, sim);
			Assert.Equal("Flow_Rate", StringMaster.Match("flow%rate", set, out sim));
			Assert.Equal(1, sim, 9);
			// With no candidates the result is an empty string and the similarity -100000.
			Assert.Equal("", StringMaster.Match("x", new string[0]));
			Assert.Equal("", StringMaster.Match("x", new string[0], out sim));
			Assert.Equal(-100000, sim);
			Assert.Equal(2 / 9d, StringMaster.GetSimilarity("ab", "xxab"), 9);
			Assert.Equal(2 / 9d, StringMaster.GetSimilarity("xxab", "ab"), 9);
		}

		[Fact]
		public void DataListKeepsKeysAndValuesParallel()
		{
			DataList dl = new DataList();
			// Keys and values sit in two parallel lists: assigning to an existing key replaces its
			// value, and ClearValues empties the values but keeps the keys.
			dl.Add("a", 1);
			dl.Add("b", 2);
			dl["b"] = 3;
			Assert.Equal(3, dl["b"]);
			Assert.Equal(1, dl.Values[dl.Keys.IndexOf("a")]);
			dl.ClearValues();
			Assert.True(dl.ContainsKey("a"));
			Assert.Null(dl["a"]);
			Assert.ThrowsAny<ArgumentException>(() => dl["zz"]);
		}

		[Fact]
		public void GenericMetadataDefaultsAndClones()
		{
			GenericMethadata md = new GenericMethadata();
			// A missing key reads as an empty string, and the clone is separate: changing it
			// leaves the original's 'v'.
			Assert.Equal("", md["missing"]);
			md["k"] = "v";
			GenericMethadata copy = md.Clone();
			copy["k"] = "changed";
			Assert.Equal("v", md["k"]);
			Assert.Equal("(NA)", md.ToString());
			md.Season = 2012;
			md.Description = "Spray";
			Assert.Equal("-2012-Spray", md.ToString());
		}

		[Fact]
		public void StrDbfCutsToItsLength()
		{
			StrDbf s = new StrDbf(5);
			s.Val = "abcdefgh";
			Assert.Equal("abcde", (string)s);
			// Without a length, the first value assigned fixes it: 'abc' sets 3, so 'abcdef' later
			// reads as 'abc'.
			StrDbf free = new StrDbf();
			free.Val = "abc";
			Assert.Equal(3, free.Length);
			free.Val = "abcdef";
			Assert.Equal("abc", (string)free);
			StrDbf t = new StrDbf("abcdef", 10);
			t.Length = 2;
			Assert.Equal("ab", (string)t);
			Assert.Equal("ab (2)", t.ToString());
			StrDbf unset = new StrDbf().Clone();
			unset.Val = "abcd";
			Assert.Equal(4, unset.Length);
		}

		[Fact]
		public void TreeLinksChildrenUnderParents()
		{
			SMTree tree = new SMTree();
			// -1 marks a root; node 3 names parent 99, which is absent, and counts as a root too,
			// giving 2 roots.
			tree.Add(new SMTreeNode(1, -1));
			tree.Add(new SMTreeNode(2, 1));
			tree.Add(new SMTreeNode(3, 99));
			Assert.Equal(2, tree.RootCount);
			Assert.Equal(3, tree.NodeCount);
			Assert.ThrowsAny<ArgumentException>(() => tree.Add(new SMTreeNode(2, 1)));

			SMTreeNode branch = new SMTreeNode(10, 1);
			branch.AddChild(new SMTreeNode(11, 10));
			SMTree other = new SMTree();
			other.Add(branch);
			other.Add(new SMTreeNode(20, -1));
			// Adding a tree merges it: node 10 and its child 11 join under node 1 and node 20
			// becomes a root, so roots go from 2 to 3 and nodes from 3 to 6.
			tree.Add(other);
			Assert.Equal(2 + 1, tree.RootCount);
			Assert.Equal(3 + 3, tree.NodeCount);
		}

		[Fact]
		public void NumericShowsPrecisionAndLength()
		{
			Assert.Equal(2.5.ToString("N3") + " (13)", new Numeric(2.5, 3).ToString());
			Numeric n = 1.25;
			Assert.Equal(3, n.Precision);
			Assert.Equal(0, new Numeric(7).Precision);
		}
	}
}
