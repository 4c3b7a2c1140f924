/*
 * Holds the settings that shape a rendered table: output format, fonts, titles, row and column
 * handling, cell display, significance tests, decimals, sorting and hiding. Scalar settings carry
 * the [Prop] marker, and nested settings are objects that the constructors allocate up front, so a
 * freshly built object has its whole default tree in place. XSpecProperties extends JSpecSet with
 * three strings and a four-letter flag code that ReadFlags and WriteFlags convert to and from the
 * inherited booleans. Its Serialize passes the Prop attribute type to
 * CommonUtil.SerializeSimpleJoined.
 */
using System;
using System.Linq;

using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Runtime.InteropServices;  // Marshal
using System.Text.Json;
using System.Xml.Serialization;

namespace RALRIRO.Carbon.Shared
{
    /// <summary>
    /// Format has no initializer, so it defaults to XOutputFormat.None, the enum's first member.
    /// </summary>
    public class XOutput
    {
        [Prop]
        public XOutputFormat Format { get; set; }                 // "X-Meta-Output-Format"
    }

    /// <summary>
    /// Priority has no initializer, so it defaults to XPriority.Side, the enum's first member.
    /// </summary>
    public class XCorner
    {
        [Prop]
        public XPriority Priority { get; set; }                   // "X-Meta-Table-Corner-Priority"
    }

    /// <summary>
    /// The constructor allocates Font, so every derived text setting starts with XFont's defaults:
    /// Arial, size 10, regular, left and top, black on white, no wrap.
    /// </summary>
    public class XText
    {
        public XFont Font { get; set; }

        public XText()
        {
            Font = new XFont();
        }
    }

    /// <summary>
    /// Visible defaults to false here. Containers such as XTitles and XCells switch it on for the
    /// parts that should show.
    /// </summary>
    public class XVisibleText : XText
    {
        [Prop]
        public bool Visible { get; set; }                         // "X-Meta-<___>-Text-Visible"
    }

    /// <summary>
    /// Threshold starts at 0.0 because it has no initializer.
    /// </summary>
    public class XThresholdText : XText
    {
        [Prop]
        public double Threshold { get; set; }                     // "X-Meta-<___>-Text-Threshold"
    }

    /// <summary>
    /// Only the Name and Desc flags. XGroups and XLabels use this narrower set, while XLabelling
    /// adds Script and Codes.
    /// </summary>
    public class VLabelling
    {
        [Prop]
        public bool Name { get; set; }                         // "X-Meta-<___>-Labelling-Name"
        [Prop]
        public bool Desc { get; set; }                         // "X-Meta-<___>-Labelling-Desc"
    }

    public class XLabelling : VLabelling
    {
        [Prop]
        public bool Script { get; set; }                       // "X-Meta-<___>-Labelling-Script"
        [Prop]
        public bool Codes { get; set; }                        // "X-Meta-<___>-Labelling-Codes"

        public XLabelling() { }
        /// <summary>
        /// Field-by-field copy of all four flags, so a flag added to XLabelling or VLabelling must
        /// also be added here. A null argument throws NullReferenceException.
        /// </summary>
        public XLabelling(XLabelling xl)
        {
            this.Name = xl.Name;
            this.Desc = xl.Desc;
            this.Script = xl.Script;
            this.Codes = xl.Codes;
        }
    }

    public class XTitles
    {
        public XVisibleText Name { get; set; }                  // "X-Meta-Titles-Name"
        public XVisibleText Top { get; set; }                   // "X-Meta-Titles-Top"
        public XVisibleText Side { get; set; }                  // "X-Meta-Titles-Side"
        public XVisibleText Filter { get; set; }                // "X-Meta-Titles-Filter"
        public XVisibleText Weight { get; set; }                // "X-Meta-Titles-Weight"
        public XVisibleText Status { get; set; }                // "X-Meta-Titles-Status" 

        public XLabelling Labelling { get; set; }             // "X-Meta-Titles-Labelling-[___]"

        /// <summary>
        /// Name, Top and Side titles start visible. Filter, Weight and Status keep XVisibleText's
        /// default of hidden.
        /// </summary>
        public XTitles()
        {
            Name = new XVisibleText { Visible = true };
            Top = new XVisibleText { Visible = true };
            Side = new XVisibleText { Visible = true };
            Filter = new XVisibleText();
            Weight = new XVisibleText();
            Status = new XVisibleText();

            Labelling = new XLabelling();
        }
    }

    public class XRowsCols
    {
        public XGroups Groups { get; set; }                 // X-Meta-Rows-Groups / X-Meta-Cols-Groups
        public XLabels Labels { get; set; }                 // X-Meta-Rows-Labels / X-Meta-Cols-Labels
        public XText Letters { get; set; }                  // X-Meta-Rows-Letters-[___] / X-Meta-Cols-Letter-[___]
        public XSort Sort { get; set; }                     // X-Meta-Rows-Sort-[___] / X-Meta-Cols-Sort-[___]
        public XHide Hide { get; set; }                     // X-Meta-Rows-Hide-[___] / X-Meta-Cols-Hide-[___]

        /// <summary>
        /// Groups and Labels start visible. Letters is plain XText with no Visible flag, and Sort
        /// and Hide start with every switch off.
        /// </summary>
        public XRowsCols()
        {
            this.Groups = new XGroups { Visible = true };
            this.Labels = new XLabels { Visible = true };
            this.Letters = new XText();

            this.Sort = new XSort();
            this.Hide = new XHide();
        }
    }

    public class XCells
    {
        /// <summary>
        /// Frequencies starts visible, while column and row percents are explicitly hidden. Stat1
        /// and Stat2 are hidden through XVisibleText's false default, and PercentSign is visible
        /// through XVisible's true default.
        /// </summary>
        public XCells()
        {
            this.Key = new XText();
            this.Bases = new XText();
            this.Frequencies = new XVisibleText { Visible = true };
            this.ColumnPercents = new XVisibleText { Visible = false };
            this.RowPercents = new XVisibleText { Visible = false };
            this.Stat1 = new XVisibleText();
            this.Stat2 = new XVisibleText();
            this.PercentSign = new XVisible();
        }

        public XText Key { get; set; }                              // X-Meta-Cells-Key
        public XText Bases { get; set; }                            // X-Meta-Cells-Bases
        public XVisibleText Frequencies { get; set; }               // X-Meta-Cells-Freqs
        public XVisibleText ColumnPercents { get; set; }            // X-Meta-Cells-ColP
        public XVisibleText RowPercents { get; set; }               // X-Meta-Cells-RowP
        public XVisibleText Stat1 { get; set; }                     // X-Meta-Cells-Stat1
        public XVisibleText Stat2 { get; set; }                     // X-Meta-Cells-Stat2

        [Prop]
        public bool MissingAsZero { get; set; }                   // X-Meta-Cells-Missing-As-Zero
        [Prop]
        public bool MissingAsBlank { get; set; }
        [Prop]
        public bool ZeroAsBlank { get; set; }                     // X-Meta-Cells-Zero-As-Blank
        [Prop]
        public bool BlankAsChar { get; set; }                     // X-Meta-Cells-Blank-As-Char
        /// <summary>
        /// Character used in place of blank cells. It is '-' unless the spec overrides it.
        /// </summary>
        [Prop]
        public char BlankChar { get; set; } = '-';                // X-Meta-Cells-Blank-Char
        [Prop]
        public bool PercentsAsProportions { get; set; }           // X-Meta-Cells-Percents-As-Proportions
        [Prop]
        public bool ShowRedundant100 { get; set; }                // X-Meta-Cells-Show-Redundant-100

        public XVisible PercentSign { get; set; }                   // X-Meta-Percent-Sign-Visible
    }

    /// <summary>
    /// Unlike XVisibleText, Visible here defaults to true, so a new XVisible means shown.
    /// </summary>
    public class XVisible
    {
        [Prop]
        public bool Visible { get; set; } = true;                     // "X-Meta-<___>-Visible"
    }

    /// <summary>
    /// Every switch starts off, and Type starts as SingleCell. PropStat and MeanStat default to
    /// XSigStat.Z, the first member. StatsParam and LetterSequence stay null until set.
    /// </summary>
    public class XSignificance
    {
        [Prop]
        public bool Visible { get; set; } = false;                // X-Meta-Column-Test-Letters-Visible
        [Prop]
        public XSigType Type { get; set; } = XSigType.SingleCell; // X-Meta-Column-Test-Letters-Type
        [Prop]
        public XLetters Letters { get; set; } = XLetters.None;    // X-Meta-Column-Test-Heads-Type
        [Prop]
        public bool AppendLetters { get; set; } = false;          // X-Meta-Column-Test-Heads-Append
        [Prop]
        public XSigHeadcount Headcount { get; set; } = XSigHeadcount.Weighted;    // X-Meta-Column-Test-Headcount-Type
        [Prop]
        public bool MeanPoolVariance { get; set; } = false;       // X-Meta-Column-Test-Mean-Pool-Variance
        [Prop]
        public bool PropPooledEst { get; set; } = false;          // X-Meta-Column-Test-Pool-Proportion-Estimates
        [Prop]
        public bool ContinuityCorr { get; set; } = false;         // X-Meta-Column-Test-Continuity-Correction
        [Prop]
        public bool SkipBase30 { get; set; } = false;             // X-Meta-Column-Test-Ignore-Base-30
        [Prop]
        public bool SkipCell5 { get; set; } = false;              // X-Meta-Column-Test-Ignore-Cell-5

        [Prop]
        public bool Letters64 { get; set; } = false;              // X-Meta-Column-Test-64-Letters-Mode
        [Prop]
        public bool OneTailed { get; set; } = false;              // X-Meta-Column-Test-One-Tailed
        [Prop]
        public bool HiLoTest { get; set; } = false;               // X-Meta-Column-Test-Hi-Lo-Tests

        [Prop]
        public XSigStat PropStat { get; set; }                    // X-Meta-Column-Test-Stat-Type-Props
        [Prop]
        public XSigStat MeanStat { get; set; }                    // X-Meta-Column-Test-Stat-Type-Means
        [Prop]
        public string StatsParam { get; set; }                    // X-Meta-Column-Test-T-Tests
        [Prop]
        public string LetterSequence { get; set; }                // X-Meta-Column-Test-Letter-Sequence

        /// <summary>
        /// Allocates the three significance levels. Each starts with threshold 0.0 and a default
        /// font, so callers must set real thresholds.
        /// </summary>
        public XSignificance()
        {
            SigLevel1 = new XThresholdText();
            SigLevel2 = new XThresholdText();
            SigLevel3 = new XThresholdText();
        }

        public XThresholdText SigLevel1 { get; set; }
        public XThresholdText SigLevel2 { get; set; }
        public XThresholdText SigLevel3 { get; set; }
    }

    /// <summary>
    /// Default digit counts: 0 for frequencies, 2 for percents, 1 for statistics and 2 for
    /// expressions.
    /// </summary>
    public class XDecimals
    {
        [Prop]
        public int Frequencies { get; set; } = 0;                     // X-Meta-Default-Decimal-Frequencies
        [Prop]
        public int Percents { get; set; } = 2;                        // X-Meta-Default-Decimal-Percents
        [Prop]
        public int Statistics { get; set; } = 1;                      // X-Meta-Default-Decimal-Means
        [Prop]
        public int Expressions { get; set; } = 2;                     // X-Meta-Default-Decimal-RCE
    }

    /// <summary>
    /// Inherits Visible and Font from XVisibleText. Size defaults to 0, and the constructor
    /// allocates Labelling so it is never null on a new object.
    /// </summary>
    public class XGroups : XVisibleText
    {
        [Prop]
        public int Size { get; set; }                            // "X-Meta-<___>-Groups-Size"
        public VLabelling Labelling { get; set; }                 // "X-Meta-<___>-Labelling-[___]"

        public XGroups() { Labelling = new VLabelling(); }
    }

    /// <summary>
    /// Width and Height default to 0. Labelling is allocated in the constructor.
    /// </summary>
    public class XLabels : XVisibleText
    {
        [Prop]
        public int Width { get; set; }                            // "X-Meta-<___>-Labels-Width"
        [Prop]
        public int Height { get; set; }                           // "X-Meta-<___>-Labels-Height"

        public VLabelling Labelling { get; set; }                 // "X-Meta-<___>-Labelling-[___]"

        public XLabels() { Labelling = new VLabelling(); }
    }

    /// <summary>
    /// Band and Type default to their first members, First and Value, and Key starts at 0.
    /// </summary>
    public class XSort
    {
        [Prop]
        public bool Active { get; set; } = false;                 // "X-Meta-<___>-Sort-Active"
        [Prop]
        public bool Increasing { get; set; } = false;             // "X-Meta-<___>-Sort-Increasing"
        [Prop]
        public bool Ungrouped { get; set; } = false;              // "X-Meta-<___>-Sort-Ungrouped"
        [Prop]
        public XSortBand Band { get; set; }                       // "X-Meta-<___>-Sort-Band"
        [Prop]
        public XSortType Type { get; set; }                       // "X-Meta-<___>-Sort-Type"
        [Prop]
        public int Key { get; set; } = 0;                         // "X-Meta-<___>-Sort-Key"
    }

    /// <summary>
    /// Vectors is a free-form string left null by default. The booleans all start false.
    /// </summary>
    public class XHide
    {
        [Prop]
        public bool Active { get; set; } = false;                 // "X-Meta-<___>-Hide-Active"
        [Prop]
        public bool Missing { get; set; } = false;                // "X-Meta-<___>-Hide-Missing"
        [Prop]
        public bool Empty { get; set; } = false;                  // "X-Meta-<___>-Hide-Empty"
        [Prop]
        public string Vectors { get; set; }                       // "X-Meta-<___>-Hide-Explicitly"
    }

    /// <summary>
    /// Defaults give Arial 10, regular, left and top aligned, black text on a white background,
    /// without word wrap.
    /// </summary>
    public class XFont
    {
        [Prop]
        public string Name { get; set; } = "Arial";              // "X-Meta-<___>-Text-Name"
        [Prop]
        public int Size { get; set; } = 10;                       // "X-Meta-<___>-Text-Emsize"
        [Prop]
        public XStyle Style { get; set; } = XStyle.Regular;       // "X-Meta-<___>-Text-Style"         
        [Prop]
        public HAlign HAlign { get; set; } = HAlign.Left;               // "X-Meta-<___>-Cell-Halign"
        [Prop]
        public VAlign VAlign { get; set; } = VAlign.Top;               // "X-Meta-<___>-Cell-Valign"

        [Prop]
        public XColor Color { get; set; } = XColor.Black;         // "X-Meta-<___>-Text-Color"
        [Prop]
        public XColor Back { get; set; } = XColor.White;          // "X-Meta-<___>-Text-Back"

        [Prop]
        public bool Wordwrap { get; set; } = false;               // "X-Meta-<___>-Text-Wordwrap"

        /// <summary>
        /// Overwrites every font setting in one call. The color parameters have their own defaults,
        /// separate from the property initializers.
        /// </summary>
        public void Assign(string name, int size, XStyle style = XStyle.Regular, HAlign halign = HAlign.Left, VAlign valign = VAlign.Top,
                            string color = "FFFFFFFF", string back = "FF000000", bool wrap = false)
        {
            this.Name = name;
            this.Size = size;
            this.Style = style;
            this.HAlign = halign;
            this.VAlign = valign;
            this.Wordwrap = wrap;
            // A null or empty color string falls back to Black, and a null or empty back string to
            // White. Any other text goes through XColor.FromString.
            if (string.IsNullOrEmpty(color)) this.Color = XColor.Black;
            else this.Color = XColor.FromString(color);
            if (string.IsNullOrEmpty(back)) this.Back = XColor.White;
            else this.Back = XColor.FromString(back);
        }

        /// <summary>
        /// Maps HAlign to HTML/CSS alignment keywords. Middle becomes "center" because that is the
        /// keyword HTML uses, and any value outside the enum falls back to "left".
        /// </summary>
        public string HTMLHAlign()
        {
            switch (HAlign)
            {
                case HAlign.Left: return "left";
                case HAlign.Right: return "right";
                case HAlign.Middle: return "center";
                default: return "left";
            }
        }

        /// <summary>
        /// Maps VAlign to CSS vertical-align keywords. A value outside the enum falls back to
        /// "top".
        /// </summary>
        public string HTMLVAlign()
        {
            switch (VAlign)
            {
                case VAlign.Top: return "top";
                case VAlign.Bottom: return "bottom";
                case VAlign.Middle: return "middle";
                default: return "top";
            }
        }
    }


    /// <summary>
    /// Adds three string settings to JSpecSet, along with copy, serialization and flag-code
    /// helpers.
    /// </summary>
    public sealed class XSpecProperties : JSpecSet
    {
        [Prop]
        public string TopInsert { get; set; }
        [Prop]
        public string SideInsert { get; set; }
        [Prop]
        public string Level { get; set; }

        /// <summary>
        /// Calls base.Clear first, then resets the three local strings to empty rather than null.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            TopInsert = "";
            SideInsert = "";
            Level = "";
        }
        /// <summary>
        /// Runs the inherited CopyFrom first, then assigns the three strings declared in this
        /// class. A new local property needs its own line here.
        /// </summary>
        public void XCopyFrom(XSpecProperties ss)
        {
            this.CopyFrom(ss);
            TopInsert = ss.TopInsert;
            SideInsert = ss.SideInsert;
            Level = ss.Level;
        }
        /// <summary>
        /// Properties are joined with newline unless another joiner is given. The Prop attribute
        /// type is handed to the helper along with this object.
        /// </summary>
        public string Serialize(string joiner="\n") {
            return CommonUtil.SerializeSimpleJoined(this, typeof(PropAttribute), joiner);
        }
        /// <summary>
        /// For example, with InitAsMissing and PadHierarchics set, TopInsert "a" and empty
        /// SideInsert and Level, this yields "SProps(MP,a,,)".
        /// </summary>
        public override string ToString() => $"SProps({WriteFlags()},{TopInsert},{SideInsert},{Level})";
        /// <summary>
        /// Each flag is true exactly when its letter appears anywhere in the string, so order and
        /// repeats do not matter and unknown letters are ignored. "MXA" sets InitAsMissing and
        /// ArithOverStats and clears the other two. A null argument throws.
        /// </summary>
        public void ReadFlags(string flgs)
        {
            InitAsMissing = flgs.Contains("M");
            ExcludeNE = flgs.Contains("E");
            PadHierarchics = flgs.Contains("P");
            ArithOverStats = flgs.Contains("A");
        }
        /// <summary>
        /// Letters are appended in the fixed order M, E, P, A, so ReadFlags(WriteFlags()) restores
        /// all four flags. When every flag is false the result is an empty string.
        /// </summary>
        public string WriteFlags()
        {
            string flags = "";
            if (InitAsMissing)  flags += "M";
            if (ExcludeNE)      flags += "E";
            if (PadHierarchics) flags += "P";
            if (ArithOverStats) flags += "A";
            return flags;
        }
    }
}
