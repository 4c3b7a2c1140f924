namespace RALRIRO.Carbon.Shared
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// General node can be part of a tree or all alone.
    /// </summary>
    public class GenNode
    {
        public GenNode()
        {
        }

        public GenNode(string type, string name)
        {
            Type = type;
            Value1 = name;
        }

        public string Type { get; set; }

        public int Id { get; set; }

        public int? ParentId { get; set; }

        public bool IsExpanded { get; set; }

        public bool IsFolder { get; set; }

        public string Value1 { get; set; }

        public string Value2 { get; set; }

        public List<MetaData> Meta { get; set; }

        public List<GenNode> Children { get; set; }

        // This is always set and ignored on construct, used for debug
        public int Level { get; set; }

        /// <summary>
        /// Add to this node's children list, creating as necessary.
        /// </summary>
        /// <param name="child">Child node to add.</param>
        public void AddChild(GenNode child)
        {
            if (Children == null) Children = new List<GenNode>();
            // ParentId is taken from this node's Id at the moment of adding, so set Id before
            // adding children.
            child.ParentId = Id;
            Children.Add(child);
        }

        /// <summary>
        /// Add to this node's children list, creating as necessary, batch alternative.
        /// </summary>
        /// <param name="nodes">Child nodes to add.</param>
        public void AddChildRange(IEnumerable<GenNode> nodes)
        {
            if (Children == null) Children = new List<GenNode>();
            // Nodes is enumerated twice, so a lazy sequence must give back the same node objects
            // on each pass or the ParentId values are lost.
            foreach (var child in nodes) child.ParentId = Id;
            Children.AddRange(nodes);
        }

        /// <summary>
        /// Check whether we have any children.
        /// </summary>
        public bool AnyChildren => Children?.Count > 0;

        /// <summary>
        /// Add to this node's metadata.
        /// </summary>
        /// <param name="key">Key to add.</param>
        /// <param name="value">Value to add.</param>
        public void AddMeta(string key, string value)
        {
            if (Meta == null) Meta = new List<MetaData>();
            Meta.Add(new MetaData(key, value));
        }

        /// <summary>
        /// Look up a metadata key value.
        /// </summary>
        /// <param name="key">Key to look up.</param>
        /// <returns>Value we found.</returns>
        public string GetMeta(string key) => Meta?.FirstOrDefault(x => x.Key == key)?.Value;

        /// <summary>
        /// Clone totally recursively.
        /// </summary>
        /// <returns>Clone.</returns>
        public GenNode DeepClone()
        {
            // Level is not copied and stays zero in the clone.
            return new GenNode
            {
                Id = Id,
                ParentId = ParentId,
                IsExpanded = IsExpanded,
                IsFolder = IsFolder,
                Value1 = Value1,
                Value2 = Value2,
                Type = Type,
                Meta = Meta?.Select(m => new MetaData(m.Key, m.Value)).ToList(),
                Children = Children?.Select(c => c.DeepClone()).ToList(),
            };
        }

        public override string ToString()
        {
            // In the Value fields, "Ø" marks null and "∆" marks an empty string, so the two cases
            // can be told apart in trace output.
            return
                $"({Id},{ParentId},{Type},{Level},{(IsExpanded ? "+" : "-")},{(IsFolder ? "F" : "")},{(Value1 == null ? "Ø" : (Value1.Length == 0 ? "∆" : Value1))},{(Value2 == null ? "Ø" : (Value2.Length == 0 ? "∆" : Value2))},{Children?.Count},{(Meta == null ? null : "[" + string.Join(",", Meta.Select(m => m.Key + "=" + m.Value)) + "]")})";
        }

        /// <summary>
        /// Depth-first search; returns the first match in pre-order, or null.
        /// </summary>
        public static GenNode FindId(int id, IEnumerable<GenNode> nodes) => WalkNodes(nodes).FirstOrDefault(n => n.Id == id);

        /// <summary>
        /// Walk a tree of nodes, not necessarily including the parent, and yield every node you find.
        /// </summary>
        /// <param name="nodes">Leafs to walk.</param>
        /// <returns>Every node.</returns>
        public static IEnumerable<GenNode> WalkNodes(IEnumerable<GenNode> nodes)
        {
            if (nodes != null)
            {
                foreach (var node in nodes)
                {
                    // Pre-order: a parent is yielded before its children. Recursion depth follows
                    // tree depth.
                    yield return node;

                    if (node.Children != null)
                    {
                        foreach (var child in WalkNodes(node.Children))
                        {
                            yield return child;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walk a tree of nodes, not necessarily including the parent, and yield text lines for every node you find.
        /// </summary>
        /// <param name="nodes">Leafs to walk.</param>
        /// <returns>Text lines.</returns>
        public static IEnumerable<string> PrintTree(IEnumerable<GenNode> nodes)
        {
            foreach (var node in WalkNodes(nodes))
            {
                // Indentation depends on Level, which nothing here keeps in step with the real
                // depth.
                var pfx = string.Join("", Enumerable.Repeat("|  ", node.Level));
                yield return $"{pfx}{node}";
            }
        }
    }
}
