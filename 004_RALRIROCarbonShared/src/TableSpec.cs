/*
 * Holds one table's definition: top and side axis node trees, lock flags, filter and weight text
 * paired with Use flags, and spec properties.
 */
namespace RALRIRO.Carbon.Shared
{
    using System.Linq;

    /// <summary>
    /// Table specificiation.
    /// </summary>
    public sealed class TableSpec
    {
        public GenNode[] TopAxis { get; set; }

        public GenNode[] SideAxis { get; set; }

        public bool TopLock { get; set; }

        public bool SideLock { get; set; }

        public bool UseFilter { get; set; }

        public string Filter { get; set; }

        public bool UseWeight { get; set; }

        public string Weight { get; set; }

        public XSpecProperties SpecProperties { get; set; }

        /// <summary>
        /// Counts include every nested node, and WalkNodes yields nothing for a null axis, so a
        /// spec without axes prints 0,0.
        /// </summary>
        public override string ToString() => $"TableSpec({GenNode.WalkNodes(TopAxis).Count()},{GenNode.WalkNodes(SideAxis).Count()},{(TopLock ? "TLock" : "")},{(SideLock ? "SLock" : "")},{(UseFilter ? "F" : "")},{Filter},{(UseWeight ? "W" : "")},{Weight},{SpecProperties})";
    }
}
