/*
 * Checks that display properties start from fixed defaults, write themselves as "Path=Value" lines
 * joined by newlines, read those lines back into a new instance, refuse unknown paths and bad
 * values with coded exceptions, and clear significance letters whose labels are hidden. Each test
 * builds its own instance, so the tests share no state.
 */
using System;
using System.Linq;
using Xunit;

namespace RALRIRO.Carbon.Shared.Tests
{
    public class DisplayPropertiesTests
    {
        [Fact]
        public void NewInstance_HasItsDefaults()
        {
            // The defaults sampled here span several sections, so a change to any one of them
            // shows up.
            var p = new XDisplayProperties();
            Assert.Equal(HAlign.Middle, p.Columns.Labels.Font.HAlign);
            Assert.False(p.Rows.Labels.Labelling.Name);
            Assert.Equal(74, p.Columns.Labels.Width);
            Assert.Equal(XColor.FromString("FFFFFFE1"), p.Cells.Bases.Font.Back);
            Assert.Equal(XColor.FromString("ff0000"), p.Significance.SigLevel1.Font.Color);
            Assert.Equal(XColor.Black, p.Titles.Name.Font.Color);
            Assert.Equal(XColor.White, p.Titles.Name.Font.Back);
        }

        [Fact]
        public void Serialize_AllPathsOrFiltered()
        {
            var p = new XDisplayProperties();
            var all = p.Serialize().Split('\n');
            // This pins the number of lines the default dump produces, so adding or removing a
            // property changes it; the first line shows that titles come first.
            Assert.Equal(263, all.Length);
            Assert.Equal("Titles.Name.Visible=True", all[0]);
            // Colours are written as eight upper-case hex digits, alpha first, so black is
            // FF000000.
            Assert.Contains("Titles.Name.Font.Color=FF000000", all);
            Assert.Contains("Cells.Bases.Font.Back=FFFFFFE1", all);
            // AsString gives the same text as Serialize with no arguments.
            Assert.Equal(p.Serialize(), p.AsString());

            // The filter may separate paths by newline, semicolon or comma, and unknown names such
            // as "nope" are dropped. Output keeps dump order rather than filter order:
            // Corner.Priority is listed first but comes out last, joined by "|".
            Assert.Equal("Titles.Name.Font.Size=10|Corner.Priority=Side",
                p.Serialize("Corner.Priority\nTitles.Name.Font.Size;nope,", "|"));
            // A filter made only of separators selects nothing and yields an empty string.
            Assert.Equal("", p.Serialize(";,"));
        }

        [Fact]
        public void Deserialize_ReadsBackWhatSerializeWrote()
        {
            var p = new XDisplayProperties();
            // Mixed-case hex is accepted here and is read back as 80FF00FF.
            p.DeserializeProp("Titles.Name.Font.Color", "80ff00Ff");
            // The text "0.05" is parsed into the property's own type, which is why GetProp later
            // returns the double 0.05.
            p.SetPropFromString("Significance.SigLevel2.Threshold", "0.05");
            p.SetProp("Cells.BlankChar", '*');
            // This value contains '=', so reading it back works only if each line is split at its
            // first '='.
            p.SetProp("Significance.StatsParam", "a=b");
            p.SetProp("Output.Format", XOutputFormat.HTML);
            var text = p.Serialize();

            // One copy is read from the LF text and one from the same text rejoined with CRLF and
            // given "\r\n" as separator; both must write out exactly the original text.
            foreach (var copy in new[] { new XDisplayProperties(text), new XDisplayProperties(text.Replace("\n", "\r\n"), "\r\n") })
            {
                Assert.Equal(text, copy.Serialize());
                Assert.Equal(XColor.FromString("80FF00FF"), copy.GetProp("Titles.Name.Font.Color"));
                Assert.Equal(0.05, copy.GetProp("Significance.SigLevel2.Threshold"));
                Assert.Equal('*', copy.Cells.BlankChar);
                Assert.Equal("a=b", copy.Significance.StatsParam);
            }

            var partial = new XDisplayProperties();
            // CRLF line ends and an empty line still set both named paths, and the check below
            // shows every other path keeps its default.
            partial.Deserialize("Decimals.Percents=4\r\n\r\nTitles.Top.Visible=False");
            Assert.Equal(4, partial.Decimals.Percents);
            Assert.False(partial.Titles.Top.Visible);
            Assert.Equal(new XDisplayProperties().Serialize("Columns.Labels.Width;Cells.Bases.Font.Back"), partial.Serialize("Columns.Labels.Width;Cells.Bases.Font.Back"));

            // An empty value resets a property to its type's zero rather than to its default: Size
            // becomes 0 and Back becomes 00000000 instead of white.
            var blank = new XDisplayProperties("Titles.Name.Font.Back=\nTitles.Name.Font.Size=");
            Assert.Equal("Titles.Name.Font.Size=0;Titles.Name.Font.Back=00000000", blank.Serialize("Titles.Name.Font.Size;Titles.Name.Font.Back", ";"));
        }

        [Fact]
        public void UnknownPathsAndBadValues_AreRefused()
        {
            var p = new XDisplayProperties();
            // An unknown path gives code 160 and a lower-case path gives 162, so paths are matched
            // with case. A line with no '=' also gives 162, and asking GetProp for a section
            // instead of a leaf gives 164.
            Assert.Equal(160, Assert.Throws<CarbonException>(() => p.SetProp("Titles.Nope", 1)).Code);
            Assert.Equal(162, Assert.Throws<CarbonException>(() => p.SetPropFromString("titles.name.visible", "True")).Code);
            Assert.Equal(162, Assert.Throws<CarbonException>(() => p.Deserialize("Titles.Name.Visible True")).Code);
            Assert.Equal(164, Assert.Throws<CarbonException>(() => p.GetProp("Titles")).Code);
            // SetProp does not convert: a long passed for the int Size throws instead of being
            // narrowed.
            Assert.Throws<InvalidCastException>(() => p.SetProp("Titles.Name.Font.Size", 10L));
            // A three-digit colour is refused, and so are non-hex digits.
            Assert.Throws<FormatException>(() => p.DeserializeProp("Titles.Name.Font.Color", "fff"));
            Assert.Throws<FormatException>(() => XColor.FromString("gg0000"));
        }

        [Fact]
        public void CheckLettersVisibility_DropsLettersOfHiddenLabels()
        {
            var p = new XDisplayProperties();
            // Column letters are dropped when column labels are hidden. Row letters survive while
            // row labels show and are dropped once they are hidden too.
            p.Columns.Labels.Visible = false;
            p.Rows.Labels.Visible = true;
            p.Significance.Letters = XLetters.Column;
            p.CheckLettersVisibility();
            Assert.Equal(XLetters.None, p.Significance.Letters);

            p.Significance.Letters = XLetters.Row;
            p.CheckLettersVisibility();
            Assert.Equal(XLetters.Row, p.Significance.Letters);
            p.Rows.Labels.Visible = false;
            p.CheckLettersVisibility();
            Assert.Equal(XLetters.None, p.Significance.Letters);
        }
    }
}
