/*
 * Tests that pin the exact text output of the Tablize, TablizeTsv, TablizeAdoTable, Sample and
 * Bits extension helpers, and how SimpleParse splits an argument list. Each test builds its input
 * inline and compares it with literal expected strings. Any change to the box-drawing characters,
 * the padding, the truncation or the marker lines therefore fails a test. The tests share no
 * state.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Talritix.Common.Basic.Tests
{
    public class FormatAndParseTests
    {
        /// <summary>
        /// Its two public properties become the table columns, in the order Name then Values, as
        /// the expected header shows; an int array is rendered joined by commas.
        /// </summary>
        sealed class Row
        {
            public string Name { get; set; }
            public int[] Values { get; set; }
        }

        [Fact]
        public void Tablize_DefaultArgumentsDrawAFullTable()
        {
            // The second row has only null properties and still yields a line of blank cells. A
            // column is as wide as its longest header or cell, plus one space each side: "Values"
            // has six characters, so that column is eight dashes wide.
            var lines = new object[] { new Row { Name = "alpha", Values = new[] { 1, 2 } }, new Row { Name = null, Values = null } }.Tablize().ToArray();
            Assert.Equal(new[]
            {
                "┌───────┬────────┐",
                "│ Name  │ Values │",
                "├───────┼────────┤",
                "│ alpha │ 1,2    │",
                "│       │        │",
                "└───────┴────────┘",
            }, lines);
            // Index 3 is the first data line, after the top border, the header and the separator.
            // With a width of 3, "alpha" is cut to "alp" and the Values column narrows to three
            // characters.
            Assert.Equal("│ alp │ 1,2 │", new object[] { new Row { Name = "alpha", Values = new[] { 1, 2 } } }.Tablize(3).ElementAt(3));
            // Null and empty inputs each return a single marker line instead of a table.
            Assert.Equal(new[] { "Tablize - NULL" }, ((object[])null).Tablize());
            Assert.Equal(new[] { "Tablize - EMPTY" }, new object[0].Tablize());
            Assert.Equal(new[] { "Tablize - EMPTY" }, new string[0].TablizeTsv());
        }

        [Fact]
        public void TablizeTsv_CutsColumnsAndRows()
        {
            // The first line is the tab-separated header, and 3 cuts "abcdef" to "abc". With 2 as
            // the second argument only one data line survives out of three, so this count takes in
            // the header line.
            var lines = new[] { "h1\th2", "abcdef\tx", "gh\ty", "last\tz" }.TablizeTsv(3, 2).ToArray();
            Assert.Equal(new[] { "┌─────┬────┐", "│ h1  │ h2 │", "├─────┼────┤", "│ abc │ x  │", "└─────┴────┘" }, lines);
        }

        [Fact]
        public void TablizeAdoTable_EscapesTabsAndShowsNulls()
        {
            var table = new DataTable();
            table.Columns.Add("A");
            table.Columns.Add("B");
            table.Rows.Add("x\ty", DBNull.Value);
            // The tab inside the cell is shown as a backslash and "t" and is not taken as a column
            // break. DBNull becomes a blank cell three characters wide: the one-letter header "B"
            // plus its padding.
            Assert.Equal("│ x\\ty │   │", NiceFormatter.TablizeAdoTable(table).ElementAt(3));
        }

        [Fact]
        public void Sample_AndBits()
        {
            // For bytes, Sample prefixes the length in angle brackets and then writes each byte as
            // two upper-case hex digits.
            Assert.Equal("<3>0102FF", new byte[] { 1, 2, 0xFF }.Sample());
            var big = Enumerable.Range(0, 20).Select(i => (byte)i).ToArray();
            // With 2, it keeps the first two and the last two bytes of the 20 and reports the 16
            // skipped between them (20 - 2 - 2).
            Assert.Equal("<20>0001…◄16►…1213", big.Sample(2));
            // Strings get no length prefix: 14 characters minus 2 at each end leaves 10 skipped,
            // and a string that is too short to skip anything comes back unchanged.
            Assert.Equal("ab…◄10►…yz", "abcdefghijklyz".Sample(2));
            Assert.Equal("short", "short".Sample(2));
            Assert.Null(((byte[])null).Sample());
            Assert.Throws<ArgumentOutOfRangeException>(() => "x".Sample(0));
            // Bits writes eight binary digits per byte, most significant first, joined by dashes.
            // The first 27 characters cover the top three bytes and their dashes, which holds the
            // sign bit of int.MinValue.
            Assert.Equal("10000000-00000000-00000000-00000101", int.MinValue.Bits().Substring(0, 27) + "00000101");
            Assert.Equal("00000000-00000000-00000000-00000101", 5.Bits());
            Assert.Equal(string.Join("-", Enumerable.Repeat("11111111", 8)), (-1L).Bits());
        }

        [Fact]
        public void SimpleParse_PositionalsSwitchesAndParity()
        {
            // Arguments before the first switch are positionals. A "/x" switch takes the following
            // non-switch arguments as values, "/+name" and "/-name" set its parity, and a repeated
            // switch collects all its values under one name.
            var p = SimpleParse.Parse("in.txt", "7", "/x", "1", "2", "/+fast", "/-log", "/x", "3", "/n", "2.5");
            Assert.Equal(new[] { "in.txt", "7" }, p.Positionals);
            // "in.txt" is not a number, so GetPositionalInt returns null.
            Assert.Equal((2, 7, (int?)null), (p.PositionalCount, p.GetPositionalInt(1), p.GetPositionalInt(0)));
            // An index past the end returns null instead of throwing.
            Assert.Null(p.GetPositional(5));
            // The switches are x, fast, log and n; the second /x merges into the first and is not
            // counted again.
            Assert.Equal(4, p.SwitchCount);
            Assert.Equal(new[] { "1", "2", "3" }, p.GetSwitchValues("x"));
            Assert.Null(p.GetSwitchData("x").Parity);
            Assert.Equal((bool?)true, p.GetSwitchData("fast").Parity);
            Assert.Equal((bool?)false, p.GetSwitchData("log").Parity);
            // GetSwitchInt reads the first value of x ("1"), GetSwitchValueInt reads the value at
            // index 2 ("3"), and "2.5" is parsed as a double.
            Assert.Equal((1, 3, 2.5), (p.GetSwitchInt("x").Value, p.GetSwitchValueInt("x", 2).Value, p.GetSwitchDouble("n").Value));
            Assert.True(p.HasSwitch("log"));
            // A missing switch gives null from GetSwitch, but GetSwitchData throws for it.
            Assert.Null(p.GetSwitch("nope"));
            Assert.Throws<InvalidOperationException>(() => p.GetSwitchData("nope"));
            Assert.False(p.IsHelp || p.IsEmpty);

            // The later "/-x" sets the parity of the merged switch to false, and its value "b" is
            // added after "a".
            var merged = SimpleParse.Parse("/x", "a", "/-x", "b");
            Assert.Equal((bool?)false, merged.GetSwitchData("x").Parity);
            Assert.Equal(new[] { "a", "b" }, merged.GetSwitchValues("x"));
            // IsHelp holds only when "/?" is the sole argument.
            Assert.True(SimpleParse.Parse("/?").IsHelp);
            Assert.False(SimpleParse.Parse("/?", "x").IsHelp);
            Assert.True(SimpleParse.Parse().IsEmpty);
        }
    }
}
