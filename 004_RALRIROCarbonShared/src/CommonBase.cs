using System;

using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Runtime.InteropServices;  // Marshal

namespace RALRIRO.Carbon.Shared
{
    /// <summary>
    /// Handler for log events
    /// </summary>
    public delegate void LogEventHandler(object sender, LogEventArgs e);

    /// <summary>
    /// Log event "levels" or "priorities"
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Levels rise in severity in declaration order, so numeric comparison can filter by
        /// minimum level.
        /// </summary>
        Trace,          // real debugging
        Debug,          // debugging
        Info,           // standard information about the execution
        Warn,           // information to require attention
        Error,          // a handled error that requires corrective action
        Critical,       // an unhandled error
    }

    public enum DeleteJobFileResult
    {
        Success,
        NotFound,
        Error
    }

    /// <summary>
    /// Side is the first member and therefore the default corner priority.
    /// </summary>
    public enum XPriority
    {
        Side,           // X-Meta-Table-Corner-Priority
        Top
    }

    public enum HAlign
    {
        Left,           // "X-Meta-<___>-Cell-Halign"
        Middle,
        Right
    }
    public enum VAlign
    {
        Top,            // "X-Meta-<___>-Cell-Valign"
        Middle,
        Bottom
    }

    public enum XSigType
    {
        SingleCell,     // "X-Meta-<___>-Test-Letters-Type"
        ColumnGroups,
        RefColumn,
        RowGroups,
        RefRow
    }
    public enum XLetters
    {
        None,           // "X-Meta-<___>-Test-Heads-Type"
        Column,
        Row
    }
    public enum XSigHeadcount
    {
        Weighted,      // "X-Meta-<___>-Test-Headcount-Type"
        Unweighted,
        EffectiveBase
    }
    public enum XSigStat
    {
        Z,              // "X-Meta-<___>-Test-Stat-Type-Props"
        T               // "X-Meta-<___>-Test-Stat-Type-Means"
    }

    public enum XSortBand
    {
        First,         // "X-Meta-<___>-Sort-Band"
        Freq,
        ColPC,
        RowPC
    }
    public enum XSortType
    {
        Value,         // "X-Meta-<___>-Sort-Type"
        Code,
        Label,
    }

    /// <summary>
    /// Flags values are powers of two so styles combine, e.g. Bold | Italic = 3; Regular is 0,
    /// meaning no style bits.
    /// </summary>
    [Flags]
    public enum XStyle
    {
        Regular = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        Strikeout = 8
    }
}
