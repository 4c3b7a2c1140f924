namespace RALRIRO.Carbon.Shared
{
    /// <summary>
    /// Specification settings set class.
    /// </summary>
    public class JSpecSet
    {
        /// <summary>
        /// Prop marks the properties that SerializeSimpleJoined writes when it is given the
        /// PropAttribute type.
        /// </summary>
        [Prop]
        public string CaseFilter { get; set; }

        [Prop]
        public bool InitAsMissing { get; set; }

        [Prop]
        public bool ExcludeNE { get; set; }

        [Prop]
        public bool PadHierarchics { get; set; }

        [Prop]
        public bool ArithOverStats { get; set; }

        /// <summary>
        /// Clear to default values.
        /// </summary>
        public virtual void Clear()
        {
            // Clear gives CaseFilter an empty string, not null, so SameAs against a deserialized
            // copy whose filter reads back as null returns false.
            CaseFilter = "";
            InitAsMissing = false;
            ExcludeNE = false;
            PadHierarchics = false;
            ArithOverStats = false;
        }

        /// <summary>
        /// Copy from other.
        /// </summary>
        /// <param name="ss">Source settings.</param>
        public void CopyFrom(JSpecSet ss)
        {
            // Any new Prop property has to be added here, in Clear and in SameAs, or copies and
            // comparisons will miss it.
            CaseFilter = ss.CaseFilter;
            InitAsMissing = ss.InitAsMissing;
            ExcludeNE = ss.ExcludeNE;
            PadHierarchics = ss.PadHierarchics;
            ArithOverStats = ss.ArithOverStats;
        }

        /// <summary>
        /// Equality test.
        /// </summary>
        /// <param name="ss">Other settings.</param>
        /// <returns>True when all are equal.</returns>
        public bool SameAs(JSpecSet ss)
        {
            // String comparison is ordinal and case-sensitive.
            if (CaseFilter != ss.CaseFilter) return false;
            if (InitAsMissing != ss.InitAsMissing) return false;
            if (ExcludeNE != ss.ExcludeNE) return false;
            if (PadHierarchics != ss.PadHierarchics) return false;
            if (ArithOverStats != ss.ArithOverStats) return false;
            return true;
        }
    }
}
