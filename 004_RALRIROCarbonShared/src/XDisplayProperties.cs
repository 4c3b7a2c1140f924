/*
 * Holds every display setting for a table (titles, column and row headings, cell kinds,
 * significance testing, decimals, output format and corner priority) as a tree of sub-objects that
 * the parameter-less constructor creates and then fills with defaults. Each leaf setting is named
 * by a dotted path in the private DotPaths array. SetProp, SetPropFromString and GetProp are three
 * parallel if-chains that tie each DotPaths index to the same property. Serialize reads values in
 * DotPaths order through GetProp and writes path=value lines using invariant TypeConverter
 * strings. Deserialize splits such text and sends each pair through SetPropFromString and
 * FromInvString.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System;
using System.Collections;

#nullable enable
namespace RALRIRO.Carbon.Shared
{
    /// <summary>
    /// Provides object visiting, enumerating and serialising / de-serialising
    /// </summary>
    public class XDisplayProperties
    {
        #region Ctors and Properties

        /// <summary>
        /// Default parameter-less Ctor initialises standard object members on our behalf
        /// </summary>
        public XDisplayProperties()
        {
            // Every sub-object is created before Defaults runs, because Defaults writes straight
            // into nested members such as Columns.Labels.Font and Significance.SigLevel1.Font. It
            // therefore also relies on the sub-object constructors having created those nested
            // members, since a null anywhere along such a chain would throw during construction.
            Titles = new XTitles();
            // Columns and Rows are two separate instances of the same type, so a setting made
            // through a Columns path never shows up under the matching Rows path. Defaults relies
            // on this when it gives them different sizes, for example Columns.Groups.Size 30
            // against Rows.Groups.Size 23.
            Columns = new XRowsCols();
            Rows = new XRowsCols();
            // Cells is the object ToString reads from. Because it is always created here, the
            // null-conditional operators there only matter after a caller has replaced Cells or
            // one of its members with null through a public setter.
            Cells = new XCells();
            // Significance is read by CheckLettersVisibility together with Columns.Labels and
            // Rows.Labels, so all three must exist before that method is called.
            Significance = new XSignificance();
            Decimals = new XDecimals();
            // Output and Corner each carry a single serialised setting, Output.Format and
            // Corner.Priority, which are the last two DotPaths entries.
            Output = new XOutput();
            Corner = new XCorner();

            // Defaults is the final step of the parameter-less constructor, so its values are the
            // starting point that the deserialising constructor then overwrites. Any setting
            // absent from the serialised text keeps the value given here, or the one its
            // sub-object's own constructor gave it.
            Defaults(); // post initialiser bumf
        }

        /// <summary>
        /// Builds a short tag from the runtime type name and the three cell visibility flags, for
        /// example XDisplayProperties(True,False,False) when only frequencies are visible. A null
        /// anywhere along one of the chains prints as an empty slot between the commas rather than
        /// throwing.
        /// </summary>
        public override string ToString() =>
            $"{GetType().Name}({Cells?.Frequencies?.Visible},{Cells?.ColumnPercents?.Visible},{Cells?.RowPercents?.Visible})";

        /// <summary>
        /// Default values for things like whereabouts in the corner groups and labels should go
        /// </summary>
        private void Defaults()
        {
            // Column labels and both the column groups and column letters are centred
            // horizontally. Only the groups and letters also get a vertical alignment here, so the
            // labels keep whatever VAlign their font object starts with.
            Columns.Labels.Font.HAlign = HAlign.Middle;

            Columns.Groups.Font.HAlign = HAlign.Middle;
            Columns.Groups.Font.VAlign = VAlign.Middle;

            Columns.Letters.Font.HAlign = HAlign.Middle;
            Columns.Letters.Font.VAlign = VAlign.Middle;

            // Group and label headings on both axes default to showing the description and not the
            // name. The four Titles.Labelling flags are left at their constructor values.
            Columns.Groups.Labelling.Name = false;
            Columns.Groups.Labelling.Desc = true;
            Columns.Labels.Labelling.Name = false;
            Columns.Labels.Labelling.Desc = true;
            Rows.Groups.Labelling.Name = false;
            Rows.Groups.Labelling.Desc = true;
            Rows.Labels.Labelling.Name = false;
            Rows.Labels.Labelling.Desc = true;

            // Default integer sizes for the group bands and label cells. Columns.Labels gets width
            // 74 and height 67, while Rows.Labels gets width 81 and height 20; Rows.Labels.Height
            // and Rows.Groups.Size are set but Columns.Groups has no width or height here. These
            // are plain ints that Serialize writes out like any other setting.
            Columns.Groups.Size = 30;
            Columns.Labels.Height = 67;
            Rows.Labels.Height = 20;
            Rows.Groups.Size = 23;
            Rows.Labels.Width = 81;
            Columns.Labels.Width = 74;

            // Each visible cell kind gets its own background colour, parsed by XColor.FromString
            // from a six-character hex string. The Key, Stat1 and Stat2 fonts keep whatever
            // background their constructors give them.
            Cells.Bases.Font.Back = XColor.FromString("ffffe1");
            Cells.Frequencies.Font.Back = XColor.FromString("ffffff");
            Cells.ColumnPercents.Font.Back = XColor.FromString("ceffff");
            Cells.RowPercents.Font.Back = XColor.FromString("fff2f2");

            // The three significance levels are given three different font colours. Their
            // Threshold values are not touched here and keep their constructor values.
            Significance.SigLevel1.Font.Color = XColor.FromString("ff0000");
            Significance.SigLevel2.Font.Color = XColor.FromString("0000ff");
            Significance.SigLevel3.Font.Color = XColor.FromString("008000");
        }

        /// <summary>
        /// Downgrades Significance.Letters to XLetters.None when the heading those letters belong
        /// to is hidden: Column letters need Columns.Labels.Visible and Row letters need
        /// Rows.Labels.Visible. Neither constructor, SetProp nor Deserialize calls it. A caller
        /// that changes label visibility or the letters mode must call it afterwards for the rule
        /// to hold.
        /// </summary>
        public void CheckLettersVisibility()
        {
            // Turn off letters if their labels are not visible
            if (Significance.Letters == XLetters.Column)
                if (!Columns.Labels.Visible)
                    Significance.Letters = XLetters.None;
            // This test runs on the value left by the first one. A Column setting can only change
            // to None, so at most one of the two branches fires in a single call. Any other
            // Letters value passes through untouched.
            if (Significance.Letters == XLetters.Row)
                if (!Rows.Labels.Visible)
                    Significance.Letters = XLetters.None;
        }

        /// <summary>
        /// Unique constructor - initialises all items and de-serialises from the given string
        /// </summary>
        /// <param name="serializedString"></param>
        /// <param name="joiner"></param>
        public XDisplayProperties(string serializedString,
                                  string joiner = "\n"
                                 ) : this() =>
            Deserialize(serializedString, joiner);

        /// <summary>
        /// The Titles Group of code
        /// </summary>
        public XTitles Titles { get; set; }

        /// <summary>
        /// The Columns "subobject" implicitly the top of the table
        /// </summary>
        public XRowsCols Columns { get; set; }

        /// <summary>
        /// The rows subobject implicitly the side of the table
        /// </summary>
        public XRowsCols Rows { get; set; }

        /// <summary>
        /// The "cells" of the table - bases, freqs and percents
        /// </summary>
        public XCells Cells { get; set; }

        /// <summary>
        /// Z-stat group
        /// </summary>
        public XSignificance Significance { get; set; }

        /// <summary>
        /// Rounding for output and stats group
        /// </summary>
        public XDecimals Decimals { get; set; }

        /// <summary>
        /// HTML output param group
        /// </summary>
        public XOutput Output { get; set; }

        /// <summary>
        /// Default area on the output to place decorations and stats group too, typically at WHATEVER duplication level is higher than others (100% for columns 100% for Rows)
        /// </summary>
        public XCorner Corner { get; set; }

        #endregion

        #region Tree Walking to ease get and set via string dotpath - also implements the serialiser

        /// <summary>
        /// Set function which takes its value from the second argument, cast to the type expected by the dotpath's item.
        /// </summary>
        /// <param name="dotpath"></param>
        /// <param name="value"></param>
        /// <exception cref="CarbonException"></exception>
        public void SetProp(string dotpath, object value)
        {
            // Compares dotpath with DotPaths entries one at a time in array order and assigns
            // value to the property at the matching index, so Corner.Priority, the last entry,
            // costs 263 string comparisons. The value must already be of the exact type named by
            // the cast: a boxed int passed for a double Threshold throws InvalidCastException, and
            // null passed for a bool setting throws NullReferenceException. An unknown path throws
            // CarbonException 160.
            if (dotpath == DotPaths[0]) Titles.Name.Visible = (bool)value;
            else if (dotpath == DotPaths[1]) Titles.Name.Font.Name = (string)value;
            else if (dotpath == DotPaths[2]) Titles.Name.Font.Size = (int)value;
            else if (dotpath == DotPaths[3]) Titles.Name.Font.Style = (XStyle)value;
            else if (dotpath == DotPaths[4]) Titles.Name.Font.HAlign = (HAlign)value;
            else if (dotpath == DotPaths[5]) Titles.Name.Font.VAlign = (VAlign)value;
            else if (dotpath == DotPaths[6]) Titles.Name.Font.Color = (XColor)value;
            else if (dotpath == DotPaths[7]) Titles.Name.Font.Back = (XColor)value;
            else if (dotpath == DotPaths[8]) Titles.Name.Font.Wordwrap = (bool)value;
            else if (dotpath == DotPaths[9]) Titles.Top.Visible = (bool)value;
            else if (dotpath == DotPaths[10]) Titles.Top.Font.Name = (string)value;
            else if (dotpath == DotPaths[11]) Titles.Top.Font.Size = (int)value;
            else if (dotpath == DotPaths[12]) Titles.Top.Font.Style = (XStyle)value;
            else if (dotpath == DotPaths[13]) Titles.Top.Font.HAlign = (HAlign)value;
            else if (dotpath == DotPaths[14]) Titles.Top.Font.VAlign = (VAlign)value;
            else if (dotpath == DotPaths[15]) Titles.Top.Font.Color = (XColor)value;
            else if (dotpath == DotPaths[16]) Titles.Top.Font.Back = (XColor)value;
            else if (dotpath == DotPaths[17]) Titles.Top.Font.Wordwrap = (bool)value;
            else if (dotpath == DotPaths[18]) Titles.Side.Visible = (bool)value;
            else if (dotpath == DotPaths[19]) Titles.Side.Font.Name = (string)value;
            else if (dotpath == DotPaths[20]) Titles.Side.Font.Size = (int)value;
            else if (dotpath == DotPaths[21]) Titles.Side.Font.Style = (XStyle)value;
            else if (dotpath == DotPaths[22]) Titles.Side.Font.HAlign = (HAlign)value;
            else if (dotpath == DotPaths[23]) Titles.Side.Font.VAlign = (VAlign)value;
            else if (dotpath == DotPaths[24]) Titles.Side.Font.Color = (XColor)value;
            else if (dotpath == DotPaths[25]) Titles.Side.Font.Back = (XColor)value;
            else if (dotpath == DotPaths[26]) Titles.Side.Font.Wordwrap = (bool)value;
            else if (dotpath == DotPaths[27]) Titles.Filter.Visible = (bool)value;
            else if (dotpath == DotPaths[28]) Titles.Filter.Font.Name = (string)value;
            else if (dotpath == DotPaths[29]) Titles.Filter.Font.Size = (int)value;
            else if (dotpath == DotPaths[30]) Titles.Filter.Font.Style = (XStyle)value;
            else if (dotpath == DotPaths[31]) Titles.Filter.Font.HAlign = (HAlign)value;
            else if (dotpath == DotPaths[32]) Titles.Filter.Font.VAlign = (VAlign)value;
            else if (dotpath == DotPaths[33]) Titles.Filter.Font.Color = (XColor)value;
            else if (dotpath == DotPaths[34]) Titles.Filter.Font.Back = (XColor)value;
            else if (dotpath == DotPaths[35]) Titles.Filter.Font.Wordwrap = (bool)value;
            else if (dotpath == DotPaths[36]) Titles.Weight.Visible = (bool)value;
            else if (dotpath == DotPaths[37]) Titles.Weight.Font.Name = (string)value;
            else if (dotpath == DotPaths[38]) Titles.Weight.Font.Size = (int)value;
            else if (dotpath == DotPaths[39]) Titles.Weight.Font.Style = (XStyle)value;
            else if (dotpath == DotPaths[40]) Titles.Weight.Font.HAlign = (HAlign)value;
            else if (dotpath == DotPaths[41]) Titles.Weight.Font.VAlign = (VAlign)value;
            else if (dotpath == DotPaths[42]) Titles.Weight.Font.Color = (XColor)value;
            else if (dotpath == DotPaths[43]) Titles.Weight.Font.Back = (XColor)value;
            else if (dotpath == DotPaths[44]) Titles.Weight.Font.Wordwrap = (bool)value;
            else if (dotpath == DotPaths[45]) Titles.Status.Visible = (bool)value;
            else if (dotpath == DotPaths[46]) Titles.Status.Font.Name = (string)value;
            else if (dotpath == DotPaths[47]) Titles.Status.Font.Size = (int)value;
            else if (dotpath == DotPaths[48]) Titles.Status.Font.Style = (XStyle)value;
            else if (dotpath == DotPaths[49]) Titles.Status.Font.HAlign = (HAlign)value;
            else if (dotpath == DotPaths[50]) Titles.Status.Font.VAlign = (VAlign)value;
            else if (dotpath == DotPaths[51]) Titles.Status.Font.Color = (XColor)value;
            else if (dotpath == DotPaths[52]) Titles.Status.Font.Back = (XColor)value;
            else if (dotpath == DotPaths[53]) Titles.Status.Font.Wordwrap = (bool)value;
            else if (dotpath == DotPaths[54]) Titles.Labelling.Script = (bool)value;
            else if (dotpath == DotPaths[55]) Titles.Labelling.Codes = (bool)value;
            else if (dotpath == DotPaths[56]) Titles.Labelling.Name = (bool)value;
            else if (dotpath == DotPaths[57]) Titles.Labelling.Desc = (bool)value;
            else if (dotpath == DotPaths[58]) Columns.Groups.Size = (int)value;
            else if (dotpath == DotPaths[59]) Columns.Groups.Labelling.Name = (bool)value;
            else if (dotpath == DotPaths[60]) Columns.Groups.Labelling.Desc = (bool)value;
            else if (dotpath == DotPaths[61]) Columns.Groups.Visible = (bool)value;
            else if (dotpath == DotPaths[62]) Columns.Groups.Font.Name = (string)value;
            else if (dotpath == DotPaths[63]) Columns.Groups.Font.Size = (int)value;
            else if (dotpath == DotPaths[64]) Columns.Groups.Font.Style = (XStyle)value;
            else if (dotpath == DotPaths[65]) Columns.Groups.Font.HAlign = (HAlign)value;
            else if (dotpath == DotPaths[66]) Columns.Groups.Font.VAlign = (VAlign)value;
            else if (dotpath == DotPaths[67]) Columns.Groups.Font.Color = (XColor)value;
            else if (dotpath == DotPaths[68]) Columns.Groups.Font.Back = (XColor)value;
            else if (dotpath == DotPaths[69]) Columns.Groups.Font.Wordwrap = (bool)value;
            else if (dotpath == DotPaths[70]) Columns.Labels.Width = (int)value;
            else if (dotpath == DotPaths[71]) Columns.Labels.Height = (int)value;
            else if (dotpath == DotPaths[72]) Columns.Labels.Labelling.Name = (bool)value;
            else if (dotpath == DotPaths[73]) Columns.Labels.Labelling.Desc = (bool)value;
            else if (dotpath == DotPaths[74]) Columns.Labels.Visible = (bool)value;
            else if (dotpath == DotPaths[75]) Columns.Labels.Font.Name = (string)value;
            else if (dotpath == DotPaths[76]) Columns.Labels.Font.Size = (int)value;
            else if (dotpath == DotPaths[77]) Columns.Labels.Font.Style = (XStyle)value;
            else if (dotpath == DotPaths[78]) Columns.Labels.Font.HAlign = (HAlign)value;
            else if (dotpath == DotPaths[79]) Columns.Labels.Font.VAlign = (VAlign)value;
            else if (dotpath == DotPaths[80]) Columns.Labels.Font.Color = (XColor)value;
            else if (dotpath == DotPaths[81]) Columns.Labels.Font.Back = (XColor)value;
            else if (dotpath == DotPaths[82]) Columns.Labels.Font.Wordwrap = (bool)value;
            else if (dotpath == DotPaths[83]) Columns.Letters.Font.Name = (string)value;
            else if (dotpath == DotPaths[84]) Columns.Letters.Font.Size = (int)value;
            else if (dotpath == DotPaths[85]) Columns.Letters.Font.Style = (XStyle)value;
            else if (dotpath == DotPaths[86]) Columns.Letters.Font.HAlign = (HAlign)value;
            else if (dotpath == DotPaths[87]) Columns.Letters.Font.VAlign = (VAlign)value;
            else if (dotpath == DotPaths[88]) Columns.Letters.Font.Color = (XColor)value;
            else if (dotpath == DotPaths[89]) Columns.Letters.Font.Back = (XColor)value;
            else if (dotpath == DotPaths[90]) Columns.Letters.Font.Wordwrap = (bool)value;
            else if (dotpath == DotPaths[91]) Columns.Sort.Active = (bool)value;
            else if (dotpath == DotPaths[92]) Columns.Sort.Increasing = (bool)value;
            else if (dotpath == DotPaths[93]) Columns.Sort.Ungrouped = (bool)value;
            else if (dotpath == DotPaths[94]) Columns.Sort.Band = (XSortBand)value;
            else if (dotpath == DotPaths[95]) Columns.Sort.Type = (XSortType)value;
            else if (dotpath == DotPaths[96]) Columns.Sort.Key = (int)value;
            else if (dotpath == DotPaths[97]) Columns.Hide.Active = (bool)value;
            else if (dotpath == DotPaths[98]) Columns.Hide.Missing = (bool)value;
            else if (dotpath == DotPaths[99]) Columns.Hide.Empty = (bool)value;
            else if (dotpath == DotPaths[100]) Columns.Hide.Vectors = (string)value;
            else if (dotpath == DotPaths[101]) Rows.Groups.Size = (int)value;
            else if (dotpath == DotPaths[102]) Rows.Groups.Labelling.Name = (bool)value;
            else if (dotpath == DotPaths[103]) Rows.Groups.Labelling.Desc = (bool)value;
            else if (dotpath == DotPaths[104]) Rows.Groups.Visible = (bool)value;
            else if (dotpath == DotPaths[105]) Rows.Groups.Font.Name = (string)value;
            else if (dotpath == DotPaths[106]) Rows.Groups.Font.Size = (int)value;
            else if (dotpath == DotPaths[107]) Rows.Groups.Font.Style = (XStyle)value;
            else if (dotpath == DotPaths[108]) Rows.Groups.Font.HAlign = (HAlign)value;
            else if (dotpath == DotPaths[109]) Rows.Groups.Font.VAlign = (VAlign)value;
            else if (dotpath == DotPaths[110]) Rows.Groups.Font.Color = (XColor)value;
            else if (dotpath == DotPaths[111]) Rows.Groups.Font.Back = (XColor)value;
            else if (dotpath == DotPaths[112]) Rows.Groups.Font.Wordwrap = (bool)value;
            else if (dotpath == DotPaths[113]) Rows.Labels.Width = (int)value;
            else if (dotpath == DotPaths[114]) Rows.Labels.Height = (int)value;
            else if (dotpath == DotPaths[115]) Rows.Labels.Labelling.Name = (bool)value;
            else if (dotpath == DotPaths[116]) Rows.Labels.Labelling.Desc = (bool)value;
            else if (dotpath == DotPaths[117]) Rows.Labels.Visible = (bool)value;
            else if (dotpath == DotPaths[118]) Rows.Labels.Font.Name = (string)value;
            else if (dotpath == DotPaths[119]) Rows.Labels.Font.Size = (int)value;
            else if (dotpath == DotPaths[120]) Rows.Labels.Font.Style = (XStyle)value;
            else if (dotpath == DotPaths[121]) Rows.Labels.Font.HAlign = (HAlign)value;
            else if (dotpath == DotPaths[122]) Rows.Labels.Font.VAlign = (VAlign)value;
            else if (dotpath == DotPaths[123]) Rows.Labels.Font.Color = (XColor)value;
            else if (dotpath == DotPaths[124]) Rows.Labels.Font.Back = (XColor)value;
            else if (dotpath == DotPaths[125]) Rows.Labels.Font.Wordwrap = (bool)value;
            else if (dotpath == DotPaths[126]) Rows.Letters.Font.Name = (string)value;
            else if (dotpath == DotPaths[127]) Rows.Letters.Font.Size = (int)value;
            else if (dotpath == DotPaths[128]) Rows.Letters.Font.Style = (XStyle)value;
            else if (dotpath == DotPaths[129]) Rows.Letters.Font.HAlign = (HAlign)value;
            else if (dotpath == DotPaths[130]) Rows.Letters.Font.VAlign = (VAlign)value;
            else if (dotpath == DotPaths[131]) Rows.Letters.Font.Color = (XColor)value;
            else if (dotpath == DotPaths[132]) Rows.Letters.Font.Back = (XColor)value;
            else if (dotpath == DotPaths[133]) Rows.Letters.Font.Wordwrap = (bool)value;
            else if (dotpath == DotPaths[134]) Rows.Sort.Active = (bool)value;
            else if (dotpath == DotPaths[135]) Rows.Sort.Increasing = (bool)value;
            else if (dotpath == DotPaths[136]) Rows.Sort.Ungrouped = (bool)value;
            else if (dotpath == DotPaths[137]) Rows.Sort.Band = (XSortBand)value;
            else if (dotpath == DotPaths[138]) Rows.Sort.Type = (XSortType)value;
            else if (dotpath == DotPaths[139]) Rows.Sort.Key = (int)value;
            else if (dotpath == DotPaths[140]) Rows.Hide.Active = (bool)value;
            else if (dotpath == DotPaths[141]) Rows.Hide.Missing = (bool)value;
            else if (dotpath == DotPaths[142]) Rows.Hide.Empty = (bool)value;
            else if (dotpath == DotPaths[143]) Rows.Hide.Vectors = (string)value;
            else if (dotpath == DotPaths[144]) Cells.Key.Font.Name = (string)value;
            else if (dotpath == DotPaths[145]) Cells.Key.Font.Size = (int)value;
            else if (dotpath == DotPaths[146]) Cells.Key.Font.Style = (XStyle)value;
            else if (dotpath == DotPaths[147]) Cells.Key.Font.HAlign = (HAlign)value;
            else if (dotpath == DotPaths[148]) Cells.Key.Font.VAlign = (VAlign)value;
            else if (dotpath == DotPaths[149]) Cells.Key.Font.Color = (XColor)value;
            else if (dotpath == DotPaths[150]) Cells.Key.Font.Back = (XColor)value;
            else if (dotpath == DotPaths[151]) Cells.Key.Font.Wordwrap = (bool)value;
            else if (dotpath == DotPaths[152]) Cells.Bases.Font.Name = (string)value;
            else if (dotpath == DotPaths[153]) Cells.Bases.Font.Size = (int)value;
            else if (dotpath == DotPaths[154]) Cells.Bases.Font.Style = (XStyle)value;
            else if (dotpath == DotPaths[155]) Cells.Bases.Font.HAlign = (HAlign)value;
            else if (dotpath == DotPaths[156]) Cells.Bases.Font.VAlign = (VAlign)value;
            else if (dotpath == DotPaths[157]) Cells.Bases.Font.Color = (XColor)value;
            else if (dotpath == DotPaths[158]) Cells.Bases.Font.Back = (XColor)value;
            else if (dotpath == DotPaths[159]) Cells.Bases.Font.Wordwrap = (bool)value;
            else if (dotpath == DotPaths[160]) Cells.Frequencies.Visible = (bool)value;
            else if (dotpath == DotPaths[161]) Cells.Frequencies.Font.Name = (string)value;
            else if (dotpath == DotPaths[162]) Cells.Frequencies.Font.Size = (int)value;
            else if (dotpath == DotPaths[163]) Cells.Frequencies.Font.Style = (XStyle)value;
            else if (dotpath == DotPaths[164]) Cells.Frequencies.Font.HAlign = (HAlign)value;
            else if (dotpath == DotPaths[165]) Cells.Frequencies.Font.VAlign = (VAlign)value;
            else if (dotpath == DotPaths[166]) Cells.Frequencies.Font.Color = (XColor)value;
            else if (dotpath == DotPaths[167]) Cells.Frequencies.Font.Back = (XColor)value;
            else if (dotpath == DotPaths[168]) Cells.Frequencies.Font.Wordwrap = (bool)value;
            else if (dotpath == DotPaths[169]) Cells.ColumnPercents.Visible = (bool)value;
            else if (dotpath == DotPaths[170]) Cells.ColumnPercents.Font.Name = (string)value;
            else if (dotpath == DotPaths[171]) Cells.ColumnPercents.Font.Size = (int)value;
            else if (dotpath == DotPaths[172]) Cells.ColumnPercents.Font.Style = (XStyle)value;
            else if (dotpath == DotPaths[173]) Cells.ColumnPercents.Font.HAlign = (HAlign)value;
            else if (dotpath == DotPaths[174]) Cells.ColumnPercents.Font.VAlign = (VAlign)value;
            else if (dotpath == DotPaths[175]) Cells.ColumnPercents.Font.Color = (XColor)value;
            else if (dotpath == DotPaths[176]) Cells.ColumnPercents.Font.Back = (XColor)value;
            else if (dotpath == DotPaths[177]) Cells.ColumnPercents.Font.Wordwrap = (bool)value;
            else if (dotpath == DotPaths[178]) Cells.RowPercents.Visible = (bool)value;
            else if (dotpath == DotPaths[179]) Cells.RowPercents.Font.Name = (string)value;
            else if (dotpath == DotPaths[180]) Cells.RowPercents.Font.Size = (int)value;
            else if (dotpath == DotPaths[181]) Cells.RowPercents.Font.Style = (XStyle)value;
            else if (dotpath == DotPaths[182]) Cells.RowPercents.Font.HAlign = (HAlign)value;
            else if (dotpath == DotPaths[183]) Cells.RowPercents.Font.VAlign = (VAlign)value;
            else if (dotpath == DotPaths[184]) Cells.RowPercents.Font.Color = (XColor)value;
            else if (dotpath == DotPaths[185]) Cells.RowPercents.Font.Back = (XColor)value;
            else if (dotpath == DotPaths[186]) Cells.RowPercents.Font.Wordwrap = (bool)value;
            else if (dotpath == DotPaths[187]) Cells.Stat1.Visible = (bool)value;
            else if (dotpath == DotPaths[188]) Cells.Stat1.Font.Name = (string)value;
            else if (dotpath == DotPaths[189]) Cells.Stat1.Font.Size = (int)value;
            else if (dotpath == DotPaths[190]) Cells.Stat1.Font.Style = (XStyle)value;
            else if (dotpath == DotPaths[191]) Cells.Stat1.Font.HAlign = (HAlign)value;
            else if (dotpath == DotPaths[192]) Cells.Stat1.Font.VAlign = (VAlign)value;
            else if (dotpath == DotPaths[193]) Cells.Stat1.Font.Color = (XColor)value;
            else if (dotpath == DotPaths[194]) Cells.Stat1.Font.Back = (XColor)value;
            else if (dotpath == DotPaths[195]) Cells.Stat1.Font.Wordwrap = (bool)value;
            else if (dotpath == DotPaths[196]) Cells.Stat2.Visible = (bool)value;
            else if (dotpath == DotPaths[197]) Cells.Stat2.Font.Name = (string)value;
            else if (dotpath == DotPaths[198]) Cells.Stat2.Font.Size = (int)value;
            else if (dotpath == DotPaths[199]) Cells.Stat2.Font.Style = (XStyle)value;
            else if (dotpath == DotPaths[200]) Cells.Stat2.Font.HAlign = (HAlign)value;
            else if (dotpath == DotPaths[201]) Cells.Stat2.Font.VAlign = (VAlign)value;
            else if (dotpath == DotPaths[202]) Cells.Stat2.Font.Color = (XColor)value;
            else if (dotpath == DotPaths[203]) Cells.Stat2.Font.Back = (XColor)value;
            else if (dotpath == DotPaths[204]) Cells.Stat2.Font.Wordwrap = (bool)value;
            else if (dotpath == DotPaths[205]) Cells.PercentSign.Visible = (bool)value;
            else if (dotpath == DotPaths[206]) Cells.MissingAsZero = (bool)value;
            else if (dotpath == DotPaths[207]) Cells.MissingAsBlank = (bool)value;
            else if (dotpath == DotPaths[208]) Cells.ZeroAsBlank = (bool)value;
            else if (dotpath == DotPaths[209]) Cells.BlankAsChar = (bool)value;
            else if (dotpath == DotPaths[210]) Cells.BlankChar = (char)value;
            else if (dotpath == DotPaths[211]) Cells.PercentsAsProportions = (bool)value;
            else if (dotpath == DotPaths[212]) Cells.ShowRedundant100 = (bool)value;
            else if (dotpath == DotPaths[213]) Significance.Visible = (bool)value;
            else if (dotpath == DotPaths[214]) Significance.Type = (XSigType)value;
            else if (dotpath == DotPaths[215]) Significance.PropStat = (XSigStat)value;
            else if (dotpath == DotPaths[216]) Significance.MeanStat = (XSigStat)value;
            else if (dotpath == DotPaths[217]) Significance.StatsParam = (string)value;
            else if (dotpath == DotPaths[218]) Significance.LetterSequence = (string)value;
            else if (dotpath == DotPaths[219]) Significance.Letters = (XLetters)value;
            else if (dotpath == DotPaths[220]) Significance.AppendLetters = (bool)value;
            else if (dotpath == DotPaths[221]) Significance.Headcount = (XSigHeadcount)value;
            else if (dotpath == DotPaths[222]) Significance.MeanPoolVariance = (bool)value;
            else if (dotpath == DotPaths[223]) Significance.PropPooledEst = (bool)value;
            else if (dotpath == DotPaths[224]) Significance.ContinuityCorr = (bool)value;
            else if (dotpath == DotPaths[225]) Significance.SkipBase30 = (bool)value;
            else if (dotpath == DotPaths[226]) Significance.SkipCell5 = (bool)value;
            else if (dotpath == DotPaths[227]) Significance.Letters64 = (bool)value;
            else if (dotpath == DotPaths[228]) Significance.OneTailed = (bool)value;
            else if (dotpath == DotPaths[229]) Significance.HiLoTest = (bool)value;
            else if (dotpath == DotPaths[230]) Significance.SigLevel1.Threshold = (double)value;
            else if (dotpath == DotPaths[231]) Significance.SigLevel1.Font.Name = (string)value;
            else if (dotpath == DotPaths[232]) Significance.SigLevel1.Font.Size = (int)value;
            else if (dotpath == DotPaths[233]) Significance.SigLevel1.Font.Style = (XStyle)value;
            else if (dotpath == DotPaths[234]) Significance.SigLevel1.Font.HAlign = (HAlign)value;
            else if (dotpath == DotPaths[235]) Significance.SigLevel1.Font.VAlign = (VAlign)value;
            else if (dotpath == DotPaths[236]) Significance.SigLevel1.Font.Color = (XColor)value;
            else if (dotpath == DotPaths[237]) Significance.SigLevel1.Font.Back = (XColor)value;
            else if (dotpath == DotPaths[238]) Significance.SigLevel1.Font.Wordwrap = (bool)value;
            else if (dotpath == DotPaths[239]) Significance.SigLevel2.Threshold = (double)value;
            else if (dotpath == DotPaths[240]) Significance.SigLevel2.Font.Name = (string)value;
            else if (dotpath == DotPaths[241]) Significance.SigLevel2.Font.Size = (int)value;
            else if (dotpath == DotPaths[242]) Significance.SigLevel2.Font.Style = (XStyle)value;
            else if (dotpath == DotPaths[243]) Significance.SigLevel2.Font.HAlign = (HAlign)value;
            else if (dotpath == DotPaths[244]) Significance.SigLevel2.Font.VAlign = (VAlign)value;
            else if (dotpath == DotPaths[245]) Significance.SigLevel2.Font.Color = (XColor)value;
            else if (dotpath == DotPaths[246]) Significance.SigLevel2.Font.Back = (XColor)value;
            else if (dotpath == DotPaths[247]) Significance.SigLevel2.Font.Wordwrap = (bool)value;
            else if (dotpath == DotPaths[248]) Significance.SigLevel3.Threshold = (double)value;
            else if (dotpath == DotPaths[249]) Significance.SigLevel3.Font.Name = (string)value;
            else if (dotpath == DotPaths[250]) Significance.SigLevel3.Font.Size = (int)value;
            else if (dotpath == DotPaths[251]) Significance.SigLevel3.Font.Style = (XStyle)value;
            else if (dotpath == DotPaths[252]) Significance.SigLevel3.Font.HAlign = (HAlign)value;
            else if (dotpath == DotPaths[253]) Significance.SigLevel3.Font.VAlign = (VAlign)value;
            else if (dotpath == DotPaths[254]) Significance.SigLevel3.Font.Color = (XColor)value;
            else if (dotpath == DotPaths[255]) Significance.SigLevel3.Font.Back = (XColor)value;
            else if (dotpath == DotPaths[256]) Significance.SigLevel3.Font.Wordwrap = (bool)value;
            else if (dotpath == DotPaths[257]) Decimals.Frequencies = (int)value;
            else if (dotpath == DotPaths[258]) Decimals.Percents = (int)value;
            else if (dotpath == DotPaths[259]) Decimals.Statistics = (int)value;
            else if (dotpath == DotPaths[260]) Decimals.Expressions = (int)value;
            else if (dotpath == DotPaths[261]) Output.Format = (XOutputFormat)value;
            else if (dotpath == DotPaths[262]) Corner.Priority = (XPriority)value;
            else
                throw new CarbonException(160, "Set property '" + dotpath + "' not found (from object)");
        }

        /// <summary>
        /// Specific set function which takes its value as string, stringinvariantly turned back into its type using the type's registered TypeConverter.
        /// Requires dotpaths to have full set list
        /// </summary>
        /// <param name="dotpath"></param>
        /// <param name="stringValue"></param>
        /// <exception cref="CarbonException"></exception>
        public void SetPropFromString(string dotpath, string stringValue)
        {
            // String counterpart of SetProp, used by Deserialize and DeserializeProp, with the
            // same index-for-index match against DotPaths. Font names, Hide.Vectors, StatsParam
            // and LetterSequence take stringValue verbatim; every other type goes through
            // FromInvString. An empty value therefore sets a string setting to empty but a
            // value-type setting to its default, so Decimals.Percents= gives 0. A malformed value
            // makes the type converter throw, and an unknown path throws CarbonException 162.
            if (dotpath == DotPaths[0]) Titles.Name.Visible = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[1]) Titles.Name.Font.Name = stringValue;
            else if (dotpath == DotPaths[2]) Titles.Name.Font.Size = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[3]) Titles.Name.Font.Style = FromInvString<XStyle>(stringValue);
            else if (dotpath == DotPaths[4]) Titles.Name.Font.HAlign = FromInvString<HAlign>(stringValue);
            else if (dotpath == DotPaths[5]) Titles.Name.Font.VAlign = FromInvString<VAlign>(stringValue);
            else if (dotpath == DotPaths[6]) Titles.Name.Font.Color = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[7]) Titles.Name.Font.Back = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[8]) Titles.Name.Font.Wordwrap = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[9]) Titles.Top.Visible = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[10]) Titles.Top.Font.Name = stringValue;
            else if (dotpath == DotPaths[11]) Titles.Top.Font.Size = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[12]) Titles.Top.Font.Style = FromInvString<XStyle>(stringValue);
            else if (dotpath == DotPaths[13]) Titles.Top.Font.HAlign = FromInvString<HAlign>(stringValue);
            else if (dotpath == DotPaths[14]) Titles.Top.Font.VAlign = FromInvString<VAlign>(stringValue);
            else if (dotpath == DotPaths[15]) Titles.Top.Font.Color = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[16]) Titles.Top.Font.Back = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[17]) Titles.Top.Font.Wordwrap = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[18]) Titles.Side.Visible = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[19]) Titles.Side.Font.Name = stringValue;
            else if (dotpath == DotPaths[20]) Titles.Side.Font.Size = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[21]) Titles.Side.Font.Style = FromInvString<XStyle>(stringValue);
            else if (dotpath == DotPaths[22]) Titles.Side.Font.HAlign = FromInvString<HAlign>(stringValue);
            else if (dotpath == DotPaths[23]) Titles.Side.Font.VAlign = FromInvString<VAlign>(stringValue);
            else if (dotpath == DotPaths[24]) Titles.Side.Font.Color = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[25]) Titles.Side.Font.Back = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[26]) Titles.Side.Font.Wordwrap = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[27]) Titles.Filter.Visible = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[28]) Titles.Filter.Font.Name = stringValue;
            else if (dotpath == DotPaths[29]) Titles.Filter.Font.Size = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[30]) Titles.Filter.Font.Style = FromInvString<XStyle>(stringValue);
            else if (dotpath == DotPaths[31]) Titles.Filter.Font.HAlign = FromInvString<HAlign>(stringValue);
            else if (dotpath == DotPaths[32]) Titles.Filter.Font.VAlign = FromInvString<VAlign>(stringValue);
            else if (dotpath == DotPaths[33]) Titles.Filter.Font.Color = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[34]) Titles.Filter.Font.Back = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[35]) Titles.Filter.Font.Wordwrap = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[36]) Titles.Weight.Visible = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[37]) Titles.Weight.Font.Name = stringValue;
            else if (dotpath == DotPaths[38]) Titles.Weight.Font.Size = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[39]) Titles.Weight.Font.Style = FromInvString<XStyle>(stringValue);
            else if (dotpath == DotPaths[40]) Titles.Weight.Font.HAlign = FromInvString<HAlign>(stringValue);
            else if (dotpath == DotPaths[41]) Titles.Weight.Font.VAlign = FromInvString<VAlign>(stringValue);
            else if (dotpath == DotPaths[42]) Titles.Weight.Font.Color = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[43]) Titles.Weight.Font.Back = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[44]) Titles.Weight.Font.Wordwrap = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[45]) Titles.Status.Visible = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[46]) Titles.Status.Font.Name = stringValue;
            else if (dotpath == DotPaths[47]) Titles.Status.Font.Size = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[48]) Titles.Status.Font.Style = FromInvString<XStyle>(stringValue);
            else if (dotpath == DotPaths[49]) Titles.Status.Font.HAlign = FromInvString<HAlign>(stringValue);
            else if (dotpath == DotPaths[50]) Titles.Status.Font.VAlign = FromInvString<VAlign>(stringValue);
            else if (dotpath == DotPaths[51]) Titles.Status.Font.Color = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[52]) Titles.Status.Font.Back = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[53]) Titles.Status.Font.Wordwrap = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[54]) Titles.Labelling.Script = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[55]) Titles.Labelling.Codes = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[56]) Titles.Labelling.Name = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[57]) Titles.Labelling.Desc = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[58]) Columns.Groups.Size = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[59]) Columns.Groups.Labelling.Name = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[60]) Columns.Groups.Labelling.Desc = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[61]) Columns.Groups.Visible = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[62]) Columns.Groups.Font.Name = stringValue;
            else if (dotpath == DotPaths[63]) Columns.Groups.Font.Size = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[64]) Columns.Groups.Font.Style = FromInvString<XStyle>(stringValue);
            else if (dotpath == DotPaths[65]) Columns.Groups.Font.HAlign = FromInvString<HAlign>(stringValue);
            else if (dotpath == DotPaths[66]) Columns.Groups.Font.VAlign = FromInvString<VAlign>(stringValue);
            else if (dotpath == DotPaths[67]) Columns.Groups.Font.Color = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[68]) Columns.Groups.Font.Back = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[69]) Columns.Groups.Font.Wordwrap = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[70]) Columns.Labels.Width = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[71]) Columns.Labels.Height = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[72]) Columns.Labels.Labelling.Name = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[73]) Columns.Labels.Labelling.Desc = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[74]) Columns.Labels.Visible = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[75]) Columns.Labels.Font.Name = stringValue;
            else if (dotpath == DotPaths[76]) Columns.Labels.Font.Size = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[77]) Columns.Labels.Font.Style = FromInvString<XStyle>(stringValue);
            else if (dotpath == DotPaths[78]) Columns.Labels.Font.HAlign = FromInvString<HAlign>(stringValue);
            else if (dotpath == DotPaths[79]) Columns.Labels.Font.VAlign = FromInvString<VAlign>(stringValue);
            else if (dotpath == DotPaths[80]) Columns.Labels.Font.Color = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[81]) Columns.Labels.Font.Back = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[82]) Columns.Labels.Font.Wordwrap = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[83]) Columns.Letters.Font.Name = stringValue;
            else if (dotpath == DotPaths[84]) Columns.Letters.Font.Size = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[85]) Columns.Letters.Font.Style = FromInvString<XStyle>(stringValue);
            else if (dotpath == DotPaths[86]) Columns.Letters.Font.HAlign = FromInvString<HAlign>(stringValue);
            else if (dotpath == DotPaths[87]) Columns.Letters.Font.VAlign = FromInvString<VAlign>(stringValue);
            else if (dotpath == DotPaths[88]) Columns.Letters.Font.Color = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[89]) Columns.Letters.Font.Back = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[90]) Columns.Letters.Font.Wordwrap = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[91]) Columns.Sort.Active = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[92]) Columns.Sort.Increasing = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[93]) Columns.Sort.Ungrouped = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[94]) Columns.Sort.Band = FromInvString<XSortBand>(stringValue);
            else if (dotpath == DotPaths[95]) Columns.Sort.Type = FromInvString<XSortType>(stringValue);
            else if (dotpath == DotPaths[96]) Columns.Sort.Key = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[97]) Columns.Hide.Active = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[98]) Columns.Hide.Missing = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[99]) Columns.Hide.Empty = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[100]) Columns.Hide.Vectors = stringValue;
            else if (dotpath == DotPaths[101]) Rows.Groups.Size = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[102]) Rows.Groups.Labelling.Name = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[103]) Rows.Groups.Labelling.Desc = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[104]) Rows.Groups.Visible = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[105]) Rows.Groups.Font.Name = stringValue;
            else if (dotpath == DotPaths[106]) Rows.Groups.Font.Size = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[107]) Rows.Groups.Font.Style = FromInvString<XStyle>(stringValue);
            else if (dotpath == DotPaths[108]) Rows.Groups.Font.HAlign = FromInvString<HAlign>(stringValue);
            else if (dotpath == DotPaths[109]) Rows.Groups.Font.VAlign = FromInvString<VAlign>(stringValue);
            else if (dotpath == DotPaths[110]) Rows.Groups.Font.Color = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[111]) Rows.Groups.Font.Back = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[112]) Rows.Groups.Font.Wordwrap = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[113]) Rows.Labels.Width = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[114]) Rows.Labels.Height = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[115]) Rows.Labels.Labelling.Name = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[116]) Rows.Labels.Labelling.Desc = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[117]) Rows.Labels.Visible = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[118]) Rows.Labels.Font.Name = stringValue;
            else if (dotpath == DotPaths[119]) Rows.Labels.Font.Size = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[120]) Rows.Labels.Font.Style = FromInvString<XStyle>(stringValue);
            else if (dotpath == DotPaths[121]) Rows.Labels.Font.HAlign = FromInvString<HAlign>(stringValue);
            else if (dotpath == DotPaths[122]) Rows.Labels.Font.VAlign = FromInvString<VAlign>(stringValue);
            else if (dotpath == DotPaths[123]) Rows.Labels.Font.Color = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[124]) Rows.Labels.Font.Back = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[125]) Rows.Labels.Font.Wordwrap = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[126]) Rows.Letters.Font.Name = stringValue;
            else if (dotpath == DotPaths[127]) Rows.Letters.Font.Size = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[128]) Rows.Letters.Font.Style = FromInvString<XStyle>(stringValue);
            else if (dotpath == DotPaths[129]) Rows.Letters.Font.HAlign = FromInvString<HAlign>(stringValue);
            else if (dotpath == DotPaths[130]) Rows.Letters.Font.VAlign = FromInvString<VAlign>(stringValue);
            else if (dotpath == DotPaths[131]) Rows.Letters.Font.Color = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[132]) Rows.Letters.Font.Back = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[133]) Rows.Letters.Font.Wordwrap = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[134]) Rows.Sort.Active = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[135]) Rows.Sort.Increasing = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[136]) Rows.Sort.Ungrouped = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[137]) Rows.Sort.Band = FromInvString<XSortBand>(stringValue);
            else if (dotpath == DotPaths[138]) Rows.Sort.Type = FromInvString<XSortType>(stringValue);
            else if (dotpath == DotPaths[139]) Rows.Sort.Key = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[140]) Rows.Hide.Active = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[141]) Rows.Hide.Missing = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[142]) Rows.Hide.Empty = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[143]) Rows.Hide.Vectors = stringValue;
            else if (dotpath == DotPaths[144]) Cells.Key.Font.Name = stringValue;
            else if (dotpath == DotPaths[145]) Cells.Key.Font.Size = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[146]) Cells.Key.Font.Style = FromInvString<XStyle>(stringValue);
            else if (dotpath == DotPaths[147]) Cells.Key.Font.HAlign = FromInvString<HAlign>(stringValue);
            else if (dotpath == DotPaths[148]) Cells.Key.Font.VAlign = FromInvString<VAlign>(stringValue);
            else if (dotpath == DotPaths[149]) Cells.Key.Font.Color = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[150]) Cells.Key.Font.Back = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[151]) Cells.Key.Font.Wordwrap = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[152]) Cells.Bases.Font.Name = stringValue;
            else if (dotpath == DotPaths[153]) Cells.Bases.Font.Size = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[154]) Cells.Bases.Font.Style = FromInvString<XStyle>(stringValue);
            else if (dotpath == DotPaths[155]) Cells.Bases.Font.HAlign = FromInvString<HAlign>(stringValue);
            else if (dotpath == DotPaths[156]) Cells.Bases.Font.VAlign = FromInvString<VAlign>(stringValue);
            else if (dotpath == DotPaths[157]) Cells.Bases.Font.Color = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[158]) Cells.Bases.Font.Back = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[159]) Cells.Bases.Font.Wordwrap = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[160]) Cells.Frequencies.Visible = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[161]) Cells.Frequencies.Font.Name = stringValue;
            else if (dotpath == DotPaths[162]) Cells.Frequencies.Font.Size = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[163]) Cells.Frequencies.Font.Style = FromInvString<XStyle>(stringValue);
            else if (dotpath == DotPaths[164]) Cells.Frequencies.Font.HAlign = FromInvString<HAlign>(stringValue);
            else if (dotpath == DotPaths[165]) Cells.Frequencies.Font.VAlign = FromInvString<VAlign>(stringValue);
            else if (dotpath == DotPaths[166]) Cells.Frequencies.Font.Color = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[167]) Cells.Frequencies.Font.Back = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[168]) Cells.Frequencies.Font.Wordwrap = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[169]) Cells.ColumnPercents.Visible = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[170]) Cells.ColumnPercents.Font.Name = stringValue;
            else if (dotpath == DotPaths[171]) Cells.ColumnPercents.Font.Size = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[172]) Cells.ColumnPercents.Font.Style = FromInvString<XStyle>(stringValue);
            else if (dotpath == DotPaths[173]) Cells.ColumnPercents.Font.HAlign = FromInvString<HAlign>(stringValue);
            else if (dotpath == DotPaths[174]) Cells.ColumnPercents.Font.VAlign = FromInvString<VAlign>(stringValue);
            else if (dotpath == DotPaths[175]) Cells.ColumnPercents.Font.Color = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[176]) Cells.ColumnPercents.Font.Back = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[177]) Cells.ColumnPercents.Font.Wordwrap = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[178]) Cells.RowPercents.Visible = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[179]) Cells.RowPercents.Font.Name = stringValue;
            else if (dotpath == DotPaths[180]) Cells.RowPercents.Font.Size = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[181]) Cells.RowPercents.Font.Style = FromInvString<XStyle>(stringValue);
            else if (dotpath == DotPaths[182]) Cells.RowPercents.Font.HAlign = FromInvString<HAlign>(stringValue);
            else if (dotpath == DotPaths[183]) Cells.RowPercents.Font.VAlign = FromInvString<VAlign>(stringValue);
            else if (dotpath == DotPaths[184]) Cells.RowPercents.Font.Color = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[185]) Cells.RowPercents.Font.Back = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[186]) Cells.RowPercents.Font.Wordwrap = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[187]) Cells.Stat1.Visible = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[188]) Cells.Stat1.Font.Name = stringValue;
            else if (dotpath == DotPaths[189]) Cells.Stat1.Font.Size = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[190]) Cells.Stat1.Font.Style = FromInvString<XStyle>(stringValue);
            else if (dotpath == DotPaths[191]) Cells.Stat1.Font.HAlign = FromInvString<HAlign>(stringValue);
            else if (dotpath == DotPaths[192]) Cells.Stat1.Font.VAlign = FromInvString<VAlign>(stringValue);
            else if (dotpath == DotPaths[193]) Cells.Stat1.Font.Color = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[194]) Cells.Stat1.Font.Back = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[195]) Cells.Stat1.Font.Wordwrap = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[196]) Cells.Stat2.Visible = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[197]) Cells.Stat2.Font.Name = stringValue;
            else if (dotpath == DotPaths[198]) Cells.Stat2.Font.Size = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[199]) Cells.Stat2.Font.Style = FromInvString<XStyle>(stringValue);
            else if (dotpath == DotPaths[200]) Cells.Stat2.Font.HAlign = FromInvString<HAlign>(stringValue);
            else if (dotpath == DotPaths[201]) Cells.Stat2.Font.VAlign = FromInvString<VAlign>(stringValue);
            else if (dotpath == DotPaths[202]) Cells.Stat2.Font.Color = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[203]) Cells.Stat2.Font.Back = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[204]) Cells.Stat2.Font.Wordwrap = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[205]) Cells.PercentSign.Visible = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[206]) Cells.MissingAsZero = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[207]) Cells.MissingAsBlank = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[208]) Cells.ZeroAsBlank = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[209]) Cells.BlankAsChar = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[210]) Cells.BlankChar = FromInvString<char>(stringValue);
            else if (dotpath == DotPaths[211]) Cells.PercentsAsProportions = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[212]) Cells.ShowRedundant100 = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[213]) Significance.Visible = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[214]) Significance.Type = FromInvString<XSigType>(stringValue);
            else if (dotpath == DotPaths[215]) Significance.PropStat = FromInvString<XSigStat>(stringValue);
            else if (dotpath == DotPaths[216]) Significance.MeanStat = FromInvString<XSigStat>(stringValue);
            else if (dotpath == DotPaths[217]) Significance.StatsParam = stringValue;
            else if (dotpath == DotPaths[218]) Significance.LetterSequence = stringValue;
            else if (dotpath == DotPaths[219]) Significance.Letters = FromInvString<XLetters>(stringValue);
            else if (dotpath == DotPaths[220]) Significance.AppendLetters = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[221]) Significance.Headcount = FromInvString<XSigHeadcount>(stringValue);
            else if (dotpath == DotPaths[222]) Significance.MeanPoolVariance = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[223]) Significance.PropPooledEst = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[224]) Significance.ContinuityCorr = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[225]) Significance.SkipBase30 = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[226]) Significance.SkipCell5 = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[227]) Significance.Letters64 = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[228]) Significance.OneTailed = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[229]) Significance.HiLoTest = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[230]) Significance.SigLevel1.Threshold = FromInvString<double>(stringValue);
            else if (dotpath == DotPaths[231]) Significance.SigLevel1.Font.Name = stringValue;
            else if (dotpath == DotPaths[232]) Significance.SigLevel1.Font.Size = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[233]) Significance.SigLevel1.Font.Style = FromInvString<XStyle>(stringValue);
            else if (dotpath == DotPaths[234]) Significance.SigLevel1.Font.HAlign = FromInvString<HAlign>(stringValue);
            else if (dotpath == DotPaths[235]) Significance.SigLevel1.Font.VAlign = FromInvString<VAlign>(stringValue);
            else if (dotpath == DotPaths[236]) Significance.SigLevel1.Font.Color = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[237]) Significance.SigLevel1.Font.Back = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[238]) Significance.SigLevel1.Font.Wordwrap = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[239]) Significance.SigLevel2.Threshold = FromInvString<double>(stringValue);
            else if (dotpath == DotPaths[240]) Significance.SigLevel2.Font.Name = stringValue;
            else if (dotpath == DotPaths[241]) Significance.SigLevel2.Font.Size = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[242]) Significance.SigLevel2.Font.Style = FromInvString<XStyle>(stringValue);
            else if (dotpath == DotPaths[243]) Significance.SigLevel2.Font.HAlign = FromInvString<HAlign>(stringValue);
            else if (dotpath == DotPaths[244]) Significance.SigLevel2.Font.VAlign = FromInvString<VAlign>(stringValue);
            else if (dotpath == DotPaths[245]) Significance.SigLevel2.Font.Color = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[246]) Significance.SigLevel2.Font.Back = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[247]) Significance.SigLevel2.Font.Wordwrap = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[248]) Significance.SigLevel3.Threshold = FromInvString<double>(stringValue);
            else if (dotpath == DotPaths[249]) Significance.SigLevel3.Font.Name = stringValue;
            else if (dotpath == DotPaths[250]) Significance.SigLevel3.Font.Size = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[251]) Significance.SigLevel3.Font.Style = FromInvString<XStyle>(stringValue);
            else if (dotpath == DotPaths[252]) Significance.SigLevel3.Font.HAlign = FromInvString<HAlign>(stringValue);
            else if (dotpath == DotPaths[253]) Significance.SigLevel3.Font.VAlign = FromInvString<VAlign>(stringValue);
            else if (dotpath == DotPaths[254]) Significance.SigLevel3.Font.Color = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[255]) Significance.SigLevel3.Font.Back = FromInvString<XColor>(stringValue);
            else if (dotpath == DotPaths[256]) Significance.SigLevel3.Font.Wordwrap = FromInvString<bool>(stringValue);
            else if (dotpath == DotPaths[257]) Decimals.Frequencies = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[258]) Decimals.Percents = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[259]) Decimals.Statistics = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[260]) Decimals.Expressions = FromInvString<int>(stringValue);
            else if (dotpath == DotPaths[261]) Output.Format = FromInvString<XOutputFormat>(stringValue);
            else if (dotpath == DotPaths[262]) Corner.Priority = FromInvString<XPriority>(stringValue);
            else
                throw new CarbonException(162, "Set property '" + dotpath + "' not found (from string)");
        }

        /// <summary>
        /// The generic "get" props
        /// </summary>
        /// <param name="dotpath"></param>
        /// <exception cref="CarbonException"></exception>
        public object GetProp(string dotpath)
        {
            // Returns the current value boxed as object, using the same chain over DotPaths as
            // both setters; each branch returns at once, so no else is needed. Whatever this
            // returns is what Serialize hands to ToInvString. Every type returned here therefore
            // needs a TypeConverter that can convert both to and from string, or serialisation
            // fails. The index in each branch must name the same property as the matching branch
            // in SetProp and SetPropFromString.
            if (dotpath == DotPaths[0]) return Titles.Name.Visible;
            // Font names are plain strings. ToInvString passes them through the string converter,
            // and SetPropFromString assigns them back without conversion. A name containing a
            // character of Deserialize's joiner would be cut apart when read back.
            if (dotpath == DotPaths[1]) return Titles.Name.Font.Name;
            // Sizes come back as a boxed int written in invariant digits, so a size of 12 is
            // stored as "12" and read back by FromInvString<int>.
            if (dotpath == DotPaths[2]) return Titles.Name.Font.Size;
            // Style, HAlign and VAlign round-trip through whatever TypeConverter TypeDescriptor
            // finds for their types. ToInvString throws CarbonException 170 and FromInvString
            // throws 172 if that converter cannot go both ways.
            if (dotpath == DotPaths[3]) return Titles.Name.Font.Style;
            if (dotpath == DotPaths[4]) return Titles.Name.Font.HAlign;
            if (dotpath == DotPaths[5]) return Titles.Name.Font.VAlign;
            // Color and Back return XColor values, which Defaults creates with XColor.FromString.
            // Writing them out depends on XColor having a string-capable TypeConverter. One
            // failing type stops the whole Serialize call with an exception rather than skipping
            // that line.
            if (dotpath == DotPaths[6]) return Titles.Name.Font.Color;
            if (dotpath == DotPaths[7]) return Titles.Name.Font.Back;
            // Wordwrap closes every nine-item title block. It is a bool written by the Boolean
            // converter as True or False and parsed back the same way.
            if (dotpath == DotPaths[8]) return Titles.Name.Font.Wordwrap;
            // Titles.Top, Side, Filter, Weight and Status each repeat the nine-item pattern of
            // Titles.Name: Visible, then eight Font settings. That is why their first indices step
            // by nine: 9, 18, 27, 36 and 45.
            if (dotpath == DotPaths[9]) return Titles.Top.Visible;
            if (dotpath == DotPaths[10]) return Titles.Top.Font.Name;
            if (dotpath == DotPaths[11]) return Titles.Top.Font.Size;
            if (dotpath == DotPaths[12]) return Titles.Top.Font.Style;
            if (dotpath == DotPaths[13]) return Titles.Top.Font.HAlign;
            if (dotpath == DotPaths[14]) return Titles.Top.Font.VAlign;
            if (dotpath == DotPaths[15]) return Titles.Top.Font.Color;
            if (dotpath == DotPaths[16]) return Titles.Top.Font.Back;
            if (dotpath == DotPaths[17]) return Titles.Top.Font.Wordwrap;
            // Titles.Side starts at 18, which is two nine-item blocks after Titles.Name. An extra
            // member added to one title block would shift every later index in all three chains
            // and in DotPaths together.
            if (dotpath == DotPaths[18]) return Titles.Side.Visible;
            if (dotpath == DotPaths[19]) return Titles.Side.Font.Name;
            if (dotpath == DotPaths[20]) return Titles.Side.Font.Size;
            if (dotpath == DotPaths[21]) return Titles.Side.Font.Style;
            if (dotpath == DotPaths[22]) return Titles.Side.Font.HAlign;
            if (dotpath == DotPaths[23]) return Titles.Side.Font.VAlign;
            if (dotpath == DotPaths[24]) return Titles.Side.Font.Color;
            if (dotpath == DotPaths[25]) return Titles.Side.Font.Back;
            if (dotpath == DotPaths[26]) return Titles.Side.Font.Wordwrap;
            // Titles.Filter, at 27, is read and written exactly like the other title blocks.
            // Nothing in this class links its Visible flag to any other setting.
            if (dotpath == DotPaths[27]) return Titles.Filter.Visible;
            if (dotpath == DotPaths[28]) return Titles.Filter.Font.Name;
            if (dotpath == DotPaths[29]) return Titles.Filter.Font.Size;
            if (dotpath == DotPaths[30]) return Titles.Filter.Font.Style;
            if (dotpath == DotPaths[31]) return Titles.Filter.Font.HAlign;
            if (dotpath == DotPaths[32]) return Titles.Filter.Font.VAlign;
            if (dotpath == DotPaths[33]) return Titles.Filter.Font.Color;
            if (dotpath == DotPaths[34]) return Titles.Filter.Font.Back;
            if (dotpath == DotPaths[35]) return Titles.Filter.Font.Wordwrap;
            // Titles.Weight, at 36, follows the same nine-item layout; its font members are
            // reached through Titles.Weight.Font.
            if (dotpath == DotPaths[36]) return Titles.Weight.Visible;
            if (dotpath == DotPaths[37]) return Titles.Weight.Font.Name;
            if (dotpath == DotPaths[38]) return Titles.Weight.Font.Size;
            if (dotpath == DotPaths[39]) return Titles.Weight.Font.Style;
            if (dotpath == DotPaths[40]) return Titles.Weight.Font.HAlign;
            if (dotpath == DotPaths[41]) return Titles.Weight.Font.VAlign;
            if (dotpath == DotPaths[42]) return Titles.Weight.Font.Color;
            if (dotpath == DotPaths[43]) return Titles.Weight.Font.Back;
            if (dotpath == DotPaths[44]) return Titles.Weight.Font.Wordwrap;
            // Titles.Status is the last nine-item title block (45 to 53), after which the title
            // group switches to the four Labelling flags.
            if (dotpath == DotPaths[45]) return Titles.Status.Visible;
            if (dotpath == DotPaths[46]) return Titles.Status.Font.Name;
            if (dotpath == DotPaths[47]) return Titles.Status.Font.Size;
            if (dotpath == DotPaths[48]) return Titles.Status.Font.Style;
            if (dotpath == DotPaths[49]) return Titles.Status.Font.HAlign;
            if (dotpath == DotPaths[50]) return Titles.Status.Font.VAlign;
            if (dotpath == DotPaths[51]) return Titles.Status.Font.Color;
            if (dotpath == DotPaths[52]) return Titles.Status.Font.Back;
            if (dotpath == DotPaths[53]) return Titles.Status.Font.Wordwrap;
            // Titles.Labelling carries four bool flags and no Font. Script and Codes are changed
            // only through these paths; Defaults does not set them.
            if (dotpath == DotPaths[54]) return Titles.Labelling.Script;
            if (dotpath == DotPaths[55]) return Titles.Labelling.Codes;
            if (dotpath == DotPaths[56]) return Titles.Labelling.Name;
            if (dotpath == DotPaths[57]) return Titles.Labelling.Desc;
            // Columns.Groups starts at 58. Its Size, two Labelling flags and Visible come ahead of
            // its Font block, so this group's layout is not the nine-item title pattern.
            // Serialised order follows DotPaths, not property declaration order.
            if (dotpath == DotPaths[58]) return Columns.Groups.Size;
            if (dotpath == DotPaths[59]) return Columns.Groups.Labelling.Name;
            if (dotpath == DotPaths[60]) return Columns.Groups.Labelling.Desc;
            // Columns.Groups.Visible is independent of Columns.Labels.Visible. Only the labels
            // flag is consulted by CheckLettersVisibility.
            if (dotpath == DotPaths[61]) return Columns.Groups.Visible;
            if (dotpath == DotPaths[62]) return Columns.Groups.Font.Name;
            if (dotpath == DotPaths[63]) return Columns.Groups.Font.Size;
            if (dotpath == DotPaths[64]) return Columns.Groups.Font.Style;
            if (dotpath == DotPaths[65]) return Columns.Groups.Font.HAlign;
            if (dotpath == DotPaths[66]) return Columns.Groups.Font.VAlign;
            if (dotpath == DotPaths[67]) return Columns.Groups.Font.Color;
            if (dotpath == DotPaths[68]) return Columns.Groups.Font.Back;
            if (dotpath == DotPaths[69]) return Columns.Groups.Font.Wordwrap;
            // Width and Height are the two sizes Defaults sets for Columns.Labels, 74 and 67. They
            // precede the labels' Labelling flags, their Visible flag and their Font block.
            if (dotpath == DotPaths[70]) return Columns.Labels.Width;
            if (dotpath == DotPaths[71]) return Columns.Labels.Height;
            if (dotpath == DotPaths[72]) return Columns.Labels.Labelling.Name;
            if (dotpath == DotPaths[73]) return Columns.Labels.Labelling.Desc;
            // Columns.Labels.Visible is the flag that CheckLettersVisibility tests before allowing
            // Column letters.
            if (dotpath == DotPaths[74]) return Columns.Labels.Visible;
            if (dotpath == DotPaths[75]) return Columns.Labels.Font.Name;
            if (dotpath == DotPaths[76]) return Columns.Labels.Font.Size;
            if (dotpath == DotPaths[77]) return Columns.Labels.Font.Style;
            if (dotpath == DotPaths[78]) return Columns.Labels.Font.HAlign;
            if (dotpath == DotPaths[79]) return Columns.Labels.Font.VAlign;
            if (dotpath == DotPaths[80]) return Columns.Labels.Font.Color;
            if (dotpath == DotPaths[81]) return Columns.Labels.Font.Back;
            if (dotpath == DotPaths[82]) return Columns.Labels.Font.Wordwrap;
            // Columns.Letters exposes only its eight font settings. Whether letters appear is
            // governed by Significance.Letters and CheckLettersVisibility, not by a Visible flag
            // here.
            if (dotpath == DotPaths[83]) return Columns.Letters.Font.Name;
            if (dotpath == DotPaths[84]) return Columns.Letters.Font.Size;
            if (dotpath == DotPaths[85]) return Columns.Letters.Font.Style;
            if (dotpath == DotPaths[86]) return Columns.Letters.Font.HAlign;
            if (dotpath == DotPaths[87]) return Columns.Letters.Font.VAlign;
            if (dotpath == DotPaths[88]) return Columns.Letters.Font.Color;
            if (dotpath == DotPaths[89]) return Columns.Letters.Font.Back;
            if (dotpath == DotPaths[90]) return Columns.Letters.Font.Wordwrap;
            // The Columns.Sort block holds three bools, Band and Type of their own sort types, and
            // an int Key, in that order (91 to 96).
            if (dotpath == DotPaths[91]) return Columns.Sort.Active;
            if (dotpath == DotPaths[92]) return Columns.Sort.Increasing;
            if (dotpath == DotPaths[93]) return Columns.Sort.Ungrouped;
            if (dotpath == DotPaths[94]) return Columns.Sort.Band;
            if (dotpath == DotPaths[95]) return Columns.Sort.Type;
            if (dotpath == DotPaths[96]) return Columns.Sort.Key;
            // Columns.Hide has three bool flags and Vectors, a string that is written out and read
            // back verbatim with no conversion.
            if (dotpath == DotPaths[97]) return Columns.Hide.Active;
            if (dotpath == DotPaths[98]) return Columns.Hide.Missing;
            if (dotpath == DotPaths[99]) return Columns.Hide.Empty;
            if (dotpath == DotPaths[100]) return Columns.Hide.Vectors;
            // The Rows block from 101 to 143 mirrors the Columns block entry for entry, offset by
            // 43. For example, Columns.Groups.Size is 58 and Rows.Groups.Size is 101, and
            // Columns.Hide.Vectors is 100 and Rows.Hide.Vectors is 143.
            if (dotpath == DotPaths[101]) return Rows.Groups.Size;
            if (dotpath == DotPaths[102]) return Rows.Groups.Labelling.Name;
            if (dotpath == DotPaths[103]) return Rows.Groups.Labelling.Desc;
            if (dotpath == DotPaths[104]) return Rows.Groups.Visible;
            if (dotpath == DotPaths[105]) return Rows.Groups.Font.Name;
            if (dotpath == DotPaths[106]) return Rows.Groups.Font.Size;
            if (dotpath == DotPaths[107]) return Rows.Groups.Font.Style;
            if (dotpath == DotPaths[108]) return Rows.Groups.Font.HAlign;
            if (dotpath == DotPaths[109]) return Rows.Groups.Font.VAlign;
            if (dotpath == DotPaths[110]) return Rows.Groups.Font.Color;
            if (dotpath == DotPaths[111]) return Rows.Groups.Font.Back;
            if (dotpath == DotPaths[112]) return Rows.Groups.Font.Wordwrap;
            // Rows.Labels.Width and Height default to 81 and 20 through Defaults. They are read
            // here as boxed ints for serialising.
            if (dotpath == DotPaths[113]) return Rows.Labels.Width;
            if (dotpath == DotPaths[114]) return Rows.Labels.Height;
            if (dotpath == DotPaths[115]) return Rows.Labels.Labelling.Name;
            if (dotpath == DotPaths[116]) return Rows.Labels.Labelling.Desc;
            // Rows.Labels.Visible is the flag that CheckLettersVisibility tests before allowing
            // Row letters.
            if (dotpath == DotPaths[117]) return Rows.Labels.Visible;
            if (dotpath == DotPaths[118]) return Rows.Labels.Font.Name;
            if (dotpath == DotPaths[119]) return Rows.Labels.Font.Size;
            if (dotpath == DotPaths[120]) return Rows.Labels.Font.Style;
            if (dotpath == DotPaths[121]) return Rows.Labels.Font.HAlign;
            if (dotpath == DotPaths[122]) return Rows.Labels.Font.VAlign;
            if (dotpath == DotPaths[123]) return Rows.Labels.Font.Color;
            if (dotpath == DotPaths[124]) return Rows.Labels.Font.Back;
            if (dotpath == DotPaths[125]) return Rows.Labels.Font.Wordwrap;
            // Rows.Letters, like Columns.Letters, has only font settings. Its alignment is not set
            // by Defaults, unlike the column letters.
            if (dotpath == DotPaths[126]) return Rows.Letters.Font.Name;
            if (dotpath == DotPaths[127]) return Rows.Letters.Font.Size;
            if (dotpath == DotPaths[128]) return Rows.Letters.Font.Style;
            if (dotpath == DotPaths[129]) return Rows.Letters.Font.HAlign;
            if (dotpath == DotPaths[130]) return Rows.Letters.Font.VAlign;
            if (dotpath == DotPaths[131]) return Rows.Letters.Font.Color;
            if (dotpath == DotPaths[132]) return Rows.Letters.Font.Back;
            if (dotpath == DotPaths[133]) return Rows.Letters.Font.Wordwrap;
            // The Rows.Sort block uses the same types and order as Columns.Sort, so values can be
            // copied between them path by path with GetProp and SetProp.
            if (dotpath == DotPaths[134]) return Rows.Sort.Active;
            if (dotpath == DotPaths[135]) return Rows.Sort.Increasing;
            if (dotpath == DotPaths[136]) return Rows.Sort.Ungrouped;
            if (dotpath == DotPaths[137]) return Rows.Sort.Band;
            if (dotpath == DotPaths[138]) return Rows.Sort.Type;
            if (dotpath == DotPaths[139]) return Rows.Sort.Key;
            // Rows.Hide, like Columns.Hide, ends with a verbatim string Vectors at 143, the last
            // entry of the Rows block.
            if (dotpath == DotPaths[140]) return Rows.Hide.Active;
            if (dotpath == DotPaths[141]) return Rows.Hide.Missing;
            if (dotpath == DotPaths[142]) return Rows.Hide.Empty;
            if (dotpath == DotPaths[143]) return Rows.Hide.Vectors;
            // Cells.Key and Cells.Bases (144 to 159) have only eight font settings each, with no
            // Visible flag. Their visibility is not controlled through any dotpath.
            if (dotpath == DotPaths[144]) return Cells.Key.Font.Name;
            if (dotpath == DotPaths[145]) return Cells.Key.Font.Size;
            if (dotpath == DotPaths[146]) return Cells.Key.Font.Style;
            if (dotpath == DotPaths[147]) return Cells.Key.Font.HAlign;
            if (dotpath == DotPaths[148]) return Cells.Key.Font.VAlign;
            if (dotpath == DotPaths[149]) return Cells.Key.Font.Color;
            if (dotpath == DotPaths[150]) return Cells.Key.Font.Back;
            if (dotpath == DotPaths[151]) return Cells.Key.Font.Wordwrap;
            // Bases is the first cell kind whose background Defaults sets; reading it here returns
            // that XColor until it is overwritten.
            if (dotpath == DotPaths[152]) return Cells.Bases.Font.Name;
            if (dotpath == DotPaths[153]) return Cells.Bases.Font.Size;
            if (dotpath == DotPaths[154]) return Cells.Bases.Font.Style;
            if (dotpath == DotPaths[155]) return Cells.Bases.Font.HAlign;
            if (dotpath == DotPaths[156]) return Cells.Bases.Font.VAlign;
            if (dotpath == DotPaths[157]) return Cells.Bases.Font.Color;
            if (dotpath == DotPaths[158]) return Cells.Bases.Font.Back;
            if (dotpath == DotPaths[159]) return Cells.Bases.Font.Wordwrap;
            // Frequencies, ColumnPercents and RowPercents each begin with a Visible flag. These
            // three flags are the ones ToString reports.
            if (dotpath == DotPaths[160]) return Cells.Frequencies.Visible;
            if (dotpath == DotPaths[161]) return Cells.Frequencies.Font.Name;
            if (dotpath == DotPaths[162]) return Cells.Frequencies.Font.Size;
            if (dotpath == DotPaths[163]) return Cells.Frequencies.Font.Style;
            if (dotpath == DotPaths[164]) return Cells.Frequencies.Font.HAlign;
            if (dotpath == DotPaths[165]) return Cells.Frequencies.Font.VAlign;
            if (dotpath == DotPaths[166]) return Cells.Frequencies.Font.Color;
            if (dotpath == DotPaths[167]) return Cells.Frequencies.Font.Back;
            if (dotpath == DotPaths[168]) return Cells.Frequencies.Font.Wordwrap;
            // ColumnPercents runs from 169 to 177 in the nine-item pattern, with Visible ahead of
            // its font settings.
            if (dotpath == DotPaths[169]) return Cells.ColumnPercents.Visible;
            if (dotpath == DotPaths[170]) return Cells.ColumnPercents.Font.Name;
            if (dotpath == DotPaths[171]) return Cells.ColumnPercents.Font.Size;
            if (dotpath == DotPaths[172]) return Cells.ColumnPercents.Font.Style;
            if (dotpath == DotPaths[173]) return Cells.ColumnPercents.Font.HAlign;
            if (dotpath == DotPaths[174]) return Cells.ColumnPercents.Font.VAlign;
            if (dotpath == DotPaths[175]) return Cells.ColumnPercents.Font.Color;
            if (dotpath == DotPaths[176]) return Cells.ColumnPercents.Font.Back;
            if (dotpath == DotPaths[177]) return Cells.ColumnPercents.Font.Wordwrap;
            // RowPercents follows at 178 with the same nine-item layout as ColumnPercents.
            if (dotpath == DotPaths[178]) return Cells.RowPercents.Visible;
            if (dotpath == DotPaths[179]) return Cells.RowPercents.Font.Name;
            if (dotpath == DotPaths[180]) return Cells.RowPercents.Font.Size;
            if (dotpath == DotPaths[181]) return Cells.RowPercents.Font.Style;
            if (dotpath == DotPaths[182]) return Cells.RowPercents.Font.HAlign;
            if (dotpath == DotPaths[183]) return Cells.RowPercents.Font.VAlign;
            if (dotpath == DotPaths[184]) return Cells.RowPercents.Font.Color;
            if (dotpath == DotPaths[185]) return Cells.RowPercents.Font.Back;
            if (dotpath == DotPaths[186]) return Cells.RowPercents.Font.Wordwrap;
            // Stat1 and Stat2 (187 to 204) repeat the nine-item layout. Defaults gives them no
            // background colour.
            if (dotpath == DotPaths[187]) return Cells.Stat1.Visible;
            if (dotpath == DotPaths[188]) return Cells.Stat1.Font.Name;
            if (dotpath == DotPaths[189]) return Cells.Stat1.Font.Size;
            if (dotpath == DotPaths[190]) return Cells.Stat1.Font.Style;
            if (dotpath == DotPaths[191]) return Cells.Stat1.Font.HAlign;
            if (dotpath == DotPaths[192]) return Cells.Stat1.Font.VAlign;
            if (dotpath == DotPaths[193]) return Cells.Stat1.Font.Color;
            if (dotpath == DotPaths[194]) return Cells.Stat1.Font.Back;
            if (dotpath == DotPaths[195]) return Cells.Stat1.Font.Wordwrap;
            if (dotpath == DotPaths[196]) return Cells.Stat2.Visible;
            if (dotpath == DotPaths[197]) return Cells.Stat2.Font.Name;
            if (dotpath == DotPaths[198]) return Cells.Stat2.Font.Size;
            if (dotpath == DotPaths[199]) return Cells.Stat2.Font.Style;
            if (dotpath == DotPaths[200]) return Cells.Stat2.Font.HAlign;
            if (dotpath == DotPaths[201]) return Cells.Stat2.Font.VAlign;
            if (dotpath == DotPaths[202]) return Cells.Stat2.Font.Color;
            if (dotpath == DotPaths[203]) return Cells.Stat2.Font.Back;
            if (dotpath == DotPaths[204]) return Cells.Stat2.Font.Wordwrap;
            // PercentSign has only a Visible flag here, at 205; none of its other members are
            // reachable through a dotpath.
            if (dotpath == DotPaths[205]) return Cells.PercentSign.Visible;
            // MissingAsZero, MissingAsBlank, ZeroAsBlank and BlankAsChar are independent bools.
            // Nothing in this class stops two conflicting flags from being true at once.
            if (dotpath == DotPaths[206]) return Cells.MissingAsZero;
            if (dotpath == DotPaths[207]) return Cells.MissingAsBlank;
            if (dotpath == DotPaths[208]) return Cells.ZeroAsBlank;
            if (dotpath == DotPaths[209]) return Cells.BlankAsChar;
            // BlankChar is the only char setting. FromInvString<char> turns an empty value into
            // the zero character through Activator.CreateInstance, and the char converter rejects
            // a value of more than one character.
            if (dotpath == DotPaths[210]) return Cells.BlankChar;
            // PercentsAsProportions and ShowRedundant100 are the last two cell settings, at 211
            // and 212, before the Significance group.
            if (dotpath == DotPaths[211]) return Cells.PercentsAsProportions;
            if (dotpath == DotPaths[212]) return Cells.ShowRedundant100;
            // The Significance group runs from 213 to 256: general switches first, then three
            // nine-item SigLevel blocks.
            if (dotpath == DotPaths[213]) return Significance.Visible;
            if (dotpath == DotPaths[214]) return Significance.Type;
            if (dotpath == DotPaths[215]) return Significance.PropStat;
            if (dotpath == DotPaths[216]) return Significance.MeanStat;
            // StatsParam and LetterSequence are free strings, stored and restored verbatim.
            if (dotpath == DotPaths[217]) return Significance.StatsParam;
            if (dotpath == DotPaths[218]) return Significance.LetterSequence;
            // Letters is the setting CheckLettersVisibility may reset to XLetters.None. A value
            // read here before that call can therefore differ from one read after it.
            if (dotpath == DotPaths[219]) return Significance.Letters;
            if (dotpath == DotPaths[220]) return Significance.AppendLetters;
            // Headcount is returned as its own type and needs a two-way TypeConverter like the
            // other non-string settings.
            if (dotpath == DotPaths[221]) return Significance.Headcount;
            if (dotpath == DotPaths[222]) return Significance.MeanPoolVariance;
            // PropPooledEst, ContinuityCorr, SkipBase30, SkipCell5, Letters64, OneTailed and
            // HiLoTest are plain bool switches from 223 to 229.
            if (dotpath == DotPaths[223]) return Significance.PropPooledEst;
            if (dotpath == DotPaths[224]) return Significance.ContinuityCorr;
            if (dotpath == DotPaths[225]) return Significance.SkipBase30;
            if (dotpath == DotPaths[226]) return Significance.SkipCell5;
            if (dotpath == DotPaths[227]) return Significance.Letters64;
            if (dotpath == DotPaths[228]) return Significance.OneTailed;
            if (dotpath == DotPaths[229]) return Significance.HiLoTest;
            // Threshold is the only double in the model. It is written and parsed with the
            // invariant culture, so 0.05 is stored as "0.05" whatever the thread culture. A value
            // written as "0,05" is not read back as five hundredths.
            if (dotpath == DotPaths[230]) return Significance.SigLevel1.Threshold;
            if (dotpath == DotPaths[231]) return Significance.SigLevel1.Font.Name;
            if (dotpath == DotPaths[232]) return Significance.SigLevel1.Font.Size;
            if (dotpath == DotPaths[233]) return Significance.SigLevel1.Font.Style;
            if (dotpath == DotPaths[234]) return Significance.SigLevel1.Font.HAlign;
            if (dotpath == DotPaths[235]) return Significance.SigLevel1.Font.VAlign;
            if (dotpath == DotPaths[236]) return Significance.SigLevel1.Font.Color;
            if (dotpath == DotPaths[237]) return Significance.SigLevel1.Font.Back;
            if (dotpath == DotPaths[238]) return Significance.SigLevel1.Font.Wordwrap;
            // SigLevel2 and SigLevel3 start at 239 and 248, each a Threshold followed by the eight
            // font settings, nine items apart like the title blocks.
            if (dotpath == DotPaths[239]) return Significance.SigLevel2.Threshold;
            if (dotpath == DotPaths[240]) return Significance.SigLevel2.Font.Name;
            if (dotpath == DotPaths[241]) return Significance.SigLevel2.Font.Size;
            if (dotpath == DotPaths[242]) return Significance.SigLevel2.Font.Style;
            if (dotpath == DotPaths[243]) return Significance.SigLevel2.Font.HAlign;
            if (dotpath == DotPaths[244]) return Significance.SigLevel2.Font.VAlign;
            if (dotpath == DotPaths[245]) return Significance.SigLevel2.Font.Color;
            if (dotpath == DotPaths[246]) return Significance.SigLevel2.Font.Back;
            if (dotpath == DotPaths[247]) return Significance.SigLevel2.Font.Wordwrap;
            // SigLevel3 is the last font-bearing block. Every entry after 256 is a single scalar
            // setting.
            if (dotpath == DotPaths[248]) return Significance.SigLevel3.Threshold;
            if (dotpath == DotPaths[249]) return Significance.SigLevel3.Font.Name;
            if (dotpath == DotPaths[250]) return Significance.SigLevel3.Font.Size;
            if (dotpath == DotPaths[251]) return Significance.SigLevel3.Font.Style;
            if (dotpath == DotPaths[252]) return Significance.SigLevel3.Font.HAlign;
            if (dotpath == DotPaths[253]) return Significance.SigLevel3.Font.VAlign;
            if (dotpath == DotPaths[254]) return Significance.SigLevel3.Font.Color;
            if (dotpath == DotPaths[255]) return Significance.SigLevel3.Font.Back;
            if (dotpath == DotPaths[256]) return Significance.SigLevel3.Font.Wordwrap;
            // The four Decimals settings are ints stored in invariant digits.
            if (dotpath == DotPaths[257]) return Decimals.Frequencies;
            if (dotpath == DotPaths[258]) return Decimals.Percents;
            if (dotpath == DotPaths[259]) return Decimals.Statistics;
            if (dotpath == DotPaths[260]) return Decimals.Expressions;
            // Output.Format at 261 and Corner.Priority at 262 are the final entries. A new setting
            // appended to DotPaths needs a branch at index 263 in all three chains.
            if (dotpath == DotPaths[261]) return Output.Format;
            if (dotpath == DotPaths[262]) return Corner.Priority;
            
            // Reached only when no entry matched, including for a null or empty dotpath, since no
            // DotPaths entry is empty.
            throw new CarbonException(164,"Property dotpath '"+dotpath+"' not found");
        }

        /// <summary>
        /// Serialises to a multiline string a set of name=value pairs. Somewhat like an old-style INI file
        /// </summary>
        /// <returns>the "serialised" set</returns>
        public string AsString()
        {
            // Equivalent to Serialize with no filter and a newline joiner: every setting, in
            // DotPaths order.
            return Serialize();
        }

        /// <summary>
        /// Serialises to a multiline string a set of name=value pairs. Somewhat like an old-style INI file
        /// </summary>
        /// <param name="filterDotpaths">an optional set of dotpaths ONLY to serialise</param>
        /// <param name="joiner">the string with which to join the individual serialisations</param>
        /// <returns>the "serialised" set</returns>
        public string Serialize(string filterDotpaths = null, string joiner = "\n")
        {
            // The filter text is split on newline, comma and semicolon, and empty pieces are
            // dropped. Pieces are not trimmed, so "Decimals.Percents, Output.Format" matches only
            // the first path, because the second piece starts with a space. An empty filter string
            // gives an empty array, so nothing matches and the result is an empty string; only
            // null means no filtering.
            var filters = filterDotpaths?.Split("\n,;".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            // Output order always follows DotPaths, not the filter: a filter of
            // "Output.Format;Decimals.Percents" yields the Decimals line first. Filter names that
            // are not real paths are ignored silently. Each selected value is read through
            // GetProp, and ToArray completes all reads before any text is built.
            var items = DotPaths
                .Where(d => (filters == null || filters.Contains(d)))
                .Select(d => new { Dotpath = d, Valobj = GetProp(d) })
                .ToArray();
            // Each pair becomes path=value, joined with joiner. ToInvString returns null for a
            // null value, which String.Join writes as empty text, giving a line such as
            // Titles.Top.Font.Name=.
            return String.Join(joiner, items.Select(x => x.Dotpath + "=" + ToInvString(x.Valobj)));
        }

        /// <summary>
        /// (re-)de-serialises the items from the one long serialised string back into their appropriate locations. Must set ALL items
        /// </summary>
        /// <param name="serializedString"></param>
        /// <param name="joiner"></param>
        public void Deserialize(string serializedString,
                                string joiner = "\r\n"
                               )
        {
            // A null or empty input returns at once and leaves every current setting as it was.
            if (string.IsNullOrEmpty(serializedString) )
                return;
            // Split treats each character of joiner as a separate separator, so the default "\r\n"
            // cuts on either character and also reads text joined by Serialize's "\n". Empty
            // pieces are dropped. The lazy pattern stops at the first equals sign, so
            // "Significance.StatsParam=a=b" gives the path Significance.StatsParam and the value
            // a=b.
            var pairs = (serializedString
                           .Split(joiner.ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                           .Select(s => Regex.Match(s, "^(.+?)=(.*)"))
                           .Select(m => new
                           {
                               DotPath = m.Groups[1].Value,
                               StringValue = m.Groups[2].Value
                           })
                       ).ToArray();

            // Pairs are applied in input order, so a path that appears twice ends with its last
            // value. If one pair throws, the pairs before it stay applied and those after it are
            // not applied.
            foreach (var p in pairs)
            {
                // A piece without an equals sign does not match the pattern, so its DotPath is
                // empty and SetPropFromString throws CarbonException 162.
                SetPropFromString(p.DotPath, p.StringValue);
            }
        }

        /// <summary>
        /// Single-setting entry point for string values, with the same conversion and errors as a
        /// single line passed through Deserialize.
        /// </summary>
        public void DeserializeProp(string dotpath, string stringValue)
        {
            SetPropFromString(dotpath, stringValue);
        }
        /// <summary>
        /// Splits a dotpath at its last full stop into the parent path and the final name
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static (string, string) SplitFull(string value)
        {
            // Only the last full stop counts: "Titles.Name.Font.Size" gives ("Titles.Name.Font",
            // "Size"), and "Corner" with no full stop gives ("", "Corner").
            int ix = value.LastIndexOf('.');
            return (ix >= 0 ? value.Substring(0,ix) : "", ix >= 0 ? value.Substring(ix + 1) : value);
        }

        /// <summary>
        /// "Visits" each attribute in the object, possibly applying a full-stop-separated prefix as a dot-path.
        /// Can be seen as a tree walk over an anonymous object
        /// </summary>
        /// <param name="source"></param>
        /// <param name="prefix"></param>
        /// <returns></returns>
        private static IEnumerable<PropItem> WalkProperties(
            object? source,
            string prefix)
        {
            // A null source yields nothing. The parent still yields an item for a property whose
            // value is null; only the descent below it is skipped.
            if (source != null)
            {
                // Uses the runtime type, so a property holding a derived object is walked through
                // the derived type's properties.
                Type t = source.GetType();
                // NB exclude strings
                if (t.IsClass && t.Name != typeof(string).Name) 
                {
                    // Type.GetProperties() with no arguments returns public properties in no
                    // guaranteed order. The walk order can therefore differ from DotPaths order.
                    var props = t.GetProperties();
                    foreach (var prop in props)
                    {
                        // Attr is the first PropAttribute on the property, or null when there is
                        // none.
                        var attr = prop.GetCustomAttributes<PropAttribute>().FirstOrDefault();
                        // Each property is yielded before its children, a pre-order walk. The item
                        // carries the parent's prefix, and the property's own name comes from
                        // Propinf.
                        yield return new PropItem { DotPath = prefix, Source = source, Propinf = prop, Attr = attr };
                        // Calls the property getter on source, so any exception from a getter
                        // propagates out of the enumeration.
                        var o = prop.GetValue(source);
                        // Builds the child prefix, for example "" plus Titles gives "Titles", and
                        // then "Titles" plus Name gives "Titles.Name".
                        var newpfx = (prefix.Length == 0 ? "" : prefix+ ".") +prop.Name;
                        // Recursion is lazy and as deep as the object nesting. It stops at value
                        // types such as int, bool and enums, because they are not classes. Strings
                        // are excluded by comparing short type names, so any class named String is
                        // also treated as a leaf. An object graph that refers back to itself would
                        // keep recursing.
                        foreach (var value in WalkProperties(o,newpfx))
                            yield return value;
                    }
                }
            }
        }

        /// <summary>
        /// Converts an object to invariant-string (or throws)
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private static string? ToInvString(object? source)
        {
            // A null value returns null, and Serialize then writes an empty value after the equals
            // sign.
            if (source == null)
                return null;
            Type t = source.GetType();
            // The converter is chosen from the value's runtime type through TypeDescriptor.
            TypeConverter converter = TypeDescriptor.GetConverter(t);
            bool canto = converter.CanConvertTo(typeof(string));
            bool canfrom = converter.CanConvertFrom(typeof(string));
            // Both directions are required even though only writing happens here. Any type that
            // can be written out can then also be parsed back by FromInvString.
            if (!canto || !canfrom)
                throw new CarbonException(170,$"Type {t.FullName} is not two-way serializable (TO:{canto},From:{canfrom}) via [{converter.GetType().FullName}]");
            // Formats with the invariant culture, so true becomes "True" and 0.05 becomes "0.05"
            // regardless of local settings.
            return converter.ConvertToInvariantString(source);

        }
        /// <summary>
        /// Creates an object of Type T from its invariant string, or throws
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private static T? FromInvString<T>(string? source)
        {
            Type t = typeof(T);
            // Null or empty input gives the type's default: false for bool, 0 for int and double,
            // and the zero character for char. Reference types get null.
            if (source == null || source.Length == 0) { return t.IsValueType ? (T?)Activator.CreateInstance(t) : default; }
            // The converter comes from the requested type T, not from the text, so the same text
            // can parse differently depending on which setter branch called it.
            TypeConverter converter = TypeDescriptor.GetConverter(t);
            bool canto = converter.CanConvertTo(typeof(string));
            bool canfrom = converter.CanConvertFrom(typeof(string));
            // The same two-way check as ToInvString, reported as CarbonException 172 so the two
            // directions can be told apart.
            if (!canto || !canfrom)
                throw new CarbonException(172,$"Type {t.FullName} is not two-way serializable (To:{canto},FROM:{canfrom}) via [{converter.GetType().FullName}]");
            // Parses with the invariant culture. Text the converter cannot read, such as "abc" for
            // an int, makes the converter throw, and that exception propagates to the caller.
            return (T)converter.ConvertFromInvariantString(source);

        }

        /// <summary>
        /// Hard-coded list of dotpaths reflecting all the individual items in this object model. Its order is the order in which items are serialised.
        /// If you add an item anywhere, you must add its dotpath in here 
        /// </summary>
        private static readonly string[] DotPaths =
        {
            "Titles.Name.Visible",
            "Titles.Name.Font.Name",
            "Titles.Name.Font.Size",
            "Titles.Name.Font.Style",
            "Titles.Name.Font.HAlign",
            "Titles.Name.Font.VAlign",
            "Titles.Name.Font.Color",
            "Titles.Name.Font.Back",
            "Titles.Name.Font.Wordwrap",
            "Titles.Top.Visible",
            "Titles.Top.Font.Name",
            "Titles.Top.Font.Size",
            "Titles.Top.Font.Style",
            "Titles.Top.Font.HAlign",
            "Titles.Top.Font.VAlign",
            "Titles.Top.Font.Color",
            "Titles.Top.Font.Back",
            "Titles.Top.Font.Wordwrap",
            "Titles.Side.Visible",
            "Titles.Side.Font.Name",
            "Titles.Side.Font.Size",
            "Titles.Side.Font.Style",
            "Titles.Side.Font.HAlign",
            "Titles.Side.Font.VAlign",
            "Titles.Side.Font.Color",
            "Titles.Side.Font.Back",
            "Titles.Side.Font.Wordwrap",
            "Titles.Filter.Visible",
            "Titles.Filter.Font.Name",
            "Titles.Filter.Font.Size",
            "Titles.Filter.Font.Style",
            "Titles.Filter.Font.HAlign",
            "Titles.Filter.Font.VAlign",
            "Titles.Filter.Font.Color",
            "Titles.Filter.Font.Back",
            "Titles.Filter.Font.Wordwrap",
            "Titles.Weight.Visible",
            "Titles.Weight.Font.Name",
            "Titles.Weight.Font.Size",
            "Titles.Weight.Font.Style",
            "Titles.Weight.Font.HAlign",
            "Titles.Weight.Font.VAlign",
            "Titles.Weight.Font.Color",
            "Titles.Weight.Font.Back",
            "Titles.Weight.Font.Wordwrap",
            "Titles.Status.Visible",
            "Titles.Status.Font.Name",
            "Titles.Status.Font.Size",
            "Titles.Status.Font.Style",
            "Titles.Status.Font.HAlign",
            "Titles.Status.Font.VAlign",
            "Titles.Status.Font.Color",
            "Titles.Status.Font.Back",
            "Titles.Status.Font.Wordwrap",
            "Titles.Labelling.Script",
            "Titles.Labelling.Codes",
            "Titles.Labelling.Name",
            "Titles.Labelling.Desc",
            "Columns.Groups.Size",
            "Columns.Groups.Labelling.Name",
            "Columns.Groups.Labelling.Desc",
            "Columns.Groups.Visible",
            "Columns.Groups.Font.Name",
            "Columns.Groups.Font.Size",
            "Columns.Groups.Font.Style",
            "Columns.Groups.Font.HAlign",
            "Columns.Groups.Font.VAlign",
            "Columns.Groups.Font.Color",
            "Columns.Groups.Font.Back",
            "Columns.Groups.Font.Wordwrap",
            "Columns.Labels.Width",
            "Columns.Labels.Height",
            "Columns.Labels.Labelling.Name",
            "Columns.Labels.Labelling.Desc",
            "Columns.Labels.Visible",
            "Columns.Labels.Font.Name",
            "Columns.Labels.Font.Size",
            "Columns.Labels.Font.Style",
            "Columns.Labels.Font.HAlign",
            "Columns.Labels.Font.VAlign",
            "Columns.Labels.Font.Color",
            "Columns.Labels.Font.Back",
            "Columns.Labels.Font.Wordwrap",
            "Columns.Letters.Font.Name",
            "Columns.Letters.Font.Size",
            "Columns.Letters.Font.Style",
            "Columns.Letters.Font.HAlign",
            "Columns.Letters.Font.VAlign",
            "Columns.Letters.Font.Color",
            "Columns.Letters.Font.Back",
            "Columns.Letters.Font.Wordwrap",
            "Columns.Sort.Active",
            "Columns.Sort.Increasing",
            "Columns.Sort.Ungrouped",
            "Columns.Sort.Band",
            "Columns.Sort.Type",
            "Columns.Sort.Key",
            "Columns.Hide.Active",
            "Columns.Hide.Missing",
            "Columns.Hide.Empty",
            "Columns.Hide.Vectors",
            "Rows.Groups.Size",
            "Rows.Groups.Labelling.Name",
            "Rows.Groups.Labelling.Desc",
            "Rows.Groups.Visible",
            "Rows.Groups.Font.Name",
            "Rows.Groups.Font.Size",
            "Rows.Groups.Font.Style",
            "Rows.Groups.Font.HAlign",
            "Rows.Groups.Font.VAlign",
            "Rows.Groups.Font.Color",
            "Rows.Groups.Font.Back",
            "Rows.Groups.Font.Wordwrap",
            "Rows.Labels.Width",
            "Rows.Labels.Height",
            "Rows.Labels.Labelling.Name",
            "Rows.Labels.Labelling.Desc",
            "Rows.Labels.Visible",
            "Rows.Labels.Font.Name",
            "Rows.Labels.Font.Size",
            "Rows.Labels.Font.Style",
            "Rows.Labels.Font.HAlign",
            "Rows.Labels.Font.VAlign",
            "Rows.Labels.Font.Color",
            "Rows.Labels.Font.Back",
            "Rows.Labels.Font.Wordwrap",
            "Rows.Letters.Font.Name",
            "Rows.Letters.Font.Size",
            "Rows.Letters.Font.Style",
            "Rows.Letters.Font.HAlign",
            "Rows.Letters.Font.VAlign",
            "Rows.Letters.Font.Color",
            "Rows.Letters.Font.Back",
            "Rows.Letters.Font.Wordwrap",
            "Rows.Sort.Active",
            "Rows.Sort.Increasing",
            "Rows.Sort.Ungrouped",
            "Rows.Sort.Band",
            "Rows.Sort.Type",
            "Rows.Sort.Key",
            "Rows.Hide.Active",
            "Rows.Hide.Missing",
            "Rows.Hide.Empty",
            "Rows.Hide.Vectors",
            "Cells.Key.Font.Name",
            "Cells.Key.Font.Size",
            "Cells.Key.Font.Style",
            "Cells.Key.Font.HAlign",
            "Cells.Key.Font.VAlign",
            "Cells.Key.Font.Color",
            "Cells.Key.Font.Back",
            "Cells.Key.Font.Wordwrap",
            "Cells.Bases.Font.Name",
            "Cells.Bases.Font.Size",
            "Cells.Bases.Font.Style",
            "Cells.Bases.Font.HAlign",
            "Cells.Bases.Font.VAlign",
            "Cells.Bases.Font.Color",
            "Cells.Bases.Font.Back",
            "Cells.Bases.Font.Wordwrap",
            "Cells.Frequencies.Visible",
            "Cells.Frequencies.Font.Name",
            "Cells.Frequencies.Font.Size",
            "Cells.Frequencies.Font.Style",
            "Cells.Frequencies.Font.HAlign",
            "Cells.Frequencies.Font.VAlign",
            "Cells.Frequencies.Font.Color",
            "Cells.Frequencies.Font.Back",
            "Cells.Frequencies.Font.Wordwrap",
            "Cells.ColumnPercents.Visible",
            "Cells.ColumnPercents.Font.Name",
            "Cells.ColumnPercents.Font.Size",
            "Cells.ColumnPercents.Font.Style",
            "Cells.ColumnPercents.Font.HAlign",
            "Cells.ColumnPercents.Font.VAlign",
            "Cells.ColumnPercents.Font.Color",
            "Cells.ColumnPercents.Font.Back",
            "Cells.ColumnPercents.Font.Wordwrap",
            "Cells.RowPercents.Visible",
            "Cells.RowPercents.Font.Name",
            "Cells.RowPercents.Font.Size",
            "Cells.RowPercents.Font.Style",
            "Cells.RowPercents.Font.HAlign",
            "Cells.RowPercents.Font.VAlign",
            "Cells.RowPercents.Font.Color",
            "Cells.RowPercents.Font.Back",
            "Cells.RowPercents.Font.Wordwrap",
            "Cells.Stat1.Visible",
            "Cells.Stat1.Font.Name",
            "Cells.Stat1.Font.Size",
            "Cells.Stat1.Font.Style",
            "Cells.Stat1.Font.HAlign",
            "Cells.Stat1.Font.VAlign",
            "Cells.Stat1.Font.Color",
            "Cells.Stat1.Font.Back",
            "Cells.Stat1.Font.Wordwrap",
            "Cells.Stat2.Visible",
            "Cells.Stat2.Font.Name",
            "Cells.Stat2.Font.Size",
            "Cells.Stat2.Font.Style",
            "Cells.Stat2.Font.HAlign",
            "Cells.Stat2.Font.VAlign",
            "Cells.Stat2.Font.Color",
            "Cells.Stat2.Font.Back",
            "Cells.Stat2.Font.Wordwrap",
            "Cells.PercentSign.Visible",
            "Cells.MissingAsZero",
            "Cells.MissingAsBlank",
            "Cells.ZeroAsBlank",
            "Cells.BlankAsChar",
            "Cells.BlankChar",
            "Cells.PercentsAsProportions",
            "Cells.ShowRedundant100",
            "Significance.Visible",
            "Significance.Type",
            "Significance.PropStat",
            "Significance.MeanStat",
            "Significance.StatsParam",
            "Significance.LetterSequence",
            "Significance.Letters",
            "Significance.AppendLetters",
            "Significance.Headcount",
            "Significance.MeanPoolVariance",
            "Significance.PropPooledEst",
            "Significance.ContinuityCorr",
            "Significance.SkipBase30",
            "Significance.SkipCell5",
            "Significance.Letters64",
            "Significance.OneTailed",
            "Significance.HiLoTest",
            "Significance.SigLevel1.Threshold",
            "Significance.SigLevel1.Font.Name",
            "Significance.SigLevel1.Font.Size",
            "Significance.SigLevel1.Font.Style",
            "Significance.SigLevel1.Font.HAlign",
            "Significance.SigLevel1.Font.VAlign",
            "Significance.SigLevel1.Font.Color",
            "Significance.SigLevel1.Font.Back",
            "Significance.SigLevel1.Font.Wordwrap",
            "Significance.SigLevel2.Threshold",
            "Significance.SigLevel2.Font.Name",
            "Significance.SigLevel2.Font.Size",
            "Significance.SigLevel2.Font.Style",
            "Significance.SigLevel2.Font.HAlign",
            "Significance.SigLevel2.Font.VAlign",
            "Significance.SigLevel2.Font.Color",
            "Significance.SigLevel2.Font.Back",
            "Significance.SigLevel2.Font.Wordwrap",
            "Significance.SigLevel3.Threshold",
            "Significance.SigLevel3.Font.Name",
            "Significance.SigLevel3.Font.Size",
            "Significance.SigLevel3.Font.Style",
            "Significance.SigLevel3.Font.HAlign",
            "Significance.SigLevel3.Font.VAlign",
            "Significance.SigLevel3.Font.Color",
            "Significance.SigLevel3.Font.Back",
            "Significance.SigLevel3.Font.Wordwrap",
            "Decimals.Frequencies",
            "Decimals.Percents",
            "Decimals.Statistics",
            "Decimals.Expressions",
            "Output.Format",
            "Corner.Priority",
        };

        /// <summary>
        /// An item visited while walking the object model's properties
        /// </summary>
        private struct PropItem
        {
            /// <summary>
            /// Holds the parent prefix, not the full path. The item for Titles.Name.Visible carries
            /// "Titles.Name" here and Visible in Propinf, the same two halves SplitFull produces.
            /// Top-level items carry an empty prefix.
            /// </summary>
            public string DotPath;
            /// <summary>
            /// The object that owns the property, so Propinf can read or write the value on it
            /// directly.
            /// </summary>
            public object Source;
            /// <summary>
            /// Reflection handle for the visited property, from which its name and type are taken.
            /// </summary>
            public PropertyInfo Propinf;
            /// <summary>
            /// Null when the property carries no PropAttribute.
            /// </summary>
            public PropAttribute Attr;
        }

        #endregion
    }
}
