namespace RALRIRO.Carbon.Shared
{
    using System.IO;

    /// <summary>
    /// Constants.
    /// </summary>
    public static class Key
    {
        //
        // Node type constants (framework side only reports, C++ side defines)
        //
        public const string NodeTypeArith = "Arith";
        /// <summary>
        /// These strings are exchanged with the C++ side, so changing a value here breaks matching
        /// with that side.
        /// </summary>
        public const string NodeTypeAxis = "Axis";
        public const string NodeTypeBase = "Base";
        public const string NodeTypeCode = "Code";
        public const string NodeTypeCodeframe = "Codeframe";
        public const string NodeTypeDir = "Dir";
        public const string NodeTypeFile = "File";
        public const string NodeTypeFilter = "Filter";
        public const string NodeTypeFolder = "Folder";
        public const string NodeTypeFunction = "Function";
        public const string NodeTypeLevel = "Level";
        public const string NodeTypeMetaData = "MetaData";
        public const string NodeTypeNet = "Net";
        public const string NodeTypeSpacer = "Spacer";
        public const string NodeTypeStat = "Stat";
        public const string NodeTypeTabAxis = "TabAxis";
        public const string NodeTypeUndefined = "Undefined";
        public const string NodeTypeVariable = "Variable";
        public const string NodeTypeWeight = "Weight";
        public const string NodeTypeTable = "Table";

        //
        // Codeframe constants (framework side only reports, C++ side defines)
        //
        public const string CFTypeSimple = "Simple";
        /// <summary>
        /// These are XML element and attribute names, so the spelling and case must match exactly.
        /// </summary>
        public const string CFTypeUncoded = "Uncoded";
        public const string CFTypeHierarchic = "Hierarchic";
        public const string CFElemRoot = "meta";
        public const string CFElemNameCodeframes = "codeframes";
        public const string CFElemNameCodeframe = "codeframe";
        public const string CFElemNameCode = "code";
        public const string CFElemNameNet = "net";
        public const string CFElemNameArith = "arith";
        public const string CFAttrNameType = "type"; // Go to CodeframeType
        public const string CFAttrNameName = "name"; // Go to Item/Description
        public const string CFAttrNameInfo = "info"; // Go to Item/QValue
        public const string CFAttrNameLevel = "level"; // Go to Item/Level

        //
        // Constructor constants (framework side only reports, C++ side defines)
        // A constructor line contains codes to be matched, inside quotes, to match the codefarame, this is a single line <line filter="x" increment="y">
        // A constructor contains lines, and can be named, <constructor name="variable">lines...</constructor>
        //
        public const string ConElemName = "constructor";
        /// <summary>
        /// A filter holds quoted codes to match in the codeframe, and an increment holds the amount
        /// added for each match.
        /// </summary>
        public const string ConLineElemName = "line";
        public const string ConFilterAttrName = "filter";
        public const string ConIncrementAttrName = "increment";

        //
        // Meta data constants (framework side only reports, C++ side defines)
        //
        public const string MetaKeyType = "Type";
        public const string MetaKeyDates = "Dates";
        public const string MetaKeyDesc = "Desc";
        public const string MetaKeyCases = "Cases";
        public const string MetaKeyMJD = "DataMJD";
        /// <summary>
        /// This is the value of the DataMJD key, not a key itself.
        /// </summary>
        public const string MetaValueMJDNo = "no";
        public const string MetaKeyBasePrefix = "Base";

        //
        // Generic Blob API utility constants that form conventions
        //
        public const char BlobPathSepChar = '/'; // Separator which denotes a path element
        /// <summary>
        /// This is the same separator as BlobPathSepChar in string form, for APIs that take
        /// strings.
        /// </summary>
        public static readonly string BlobPathSepString = new string(new[] { BlobPathSepChar }); // As a string constant
        public const string ProgramDataChildFolder = "Northwind Tabulation"; // As found under System ProgramData common directory containing our app configs etc
        /// <summary>
        /// The path uses forward slashes like blob paths, not the local directory separator.
        /// </summary>
        public const string TablesUserPath = "Tables/User"; // Standard path to follow for user tables;

        //
        // Report file extension
        //
        public const string ReportExtension = ".cbt";
        /// <summary>
        /// Each extension must stay in step with its search pattern.
        /// </summary>
        public const string ReportPattern = "*.cbt";
        public const string VartreeExtension = ".vtr";
        public const string VartreePattern = "*.vtr";
        public const string AxtreeExtension = ".atr";
        public const string AxtreePattern = "*.atr";
    }
}
