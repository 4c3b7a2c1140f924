using System.Text;

using System.ComponentModel.DataAnnotations;
using System.Runtime.InteropServices;  // Marshal

namespace RALRIRO.Carbon.Shared
{
    /// <summary>
    /// None is first, so an unset format reads as None rather than a real output type.
    /// </summary>
    public enum XOutputFormat
    {
        None,
        TSV,            // Tab-Separated Values
        CSV,            // Comma-Separated Values
        SSV,            // Semicolon-Separated Values
        XLSX,           // Microsoft Excel 2007+
        XML,            // Excel 2002-2004 XML
        HTML,           // HTML Document
        OXT,            // Tab-Oriented Excel (Cell Rendered As-Is)
        OXTNums,        // Tab-Oriented Excel (Cell Rendered Numeric)
        Diamond,        // Ascii-like for Diamond
        MultiCube,      // Diamond MultiCube metadata format
        Pandas,         // For Python Pandas library
    }
}
