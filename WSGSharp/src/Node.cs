using System.Collections.Generic;

namespace WSGSharp
{
    /// <summary>
    /// One level of a selection tree. The object tree names C# members; the JSON tree names wire
    /// members (see <see cref="Parser.GetPrefix"/>). Related links a node to its counterpart in
    /// the other tree.
    /// </summary>
    internal class Node
    {
        public Node(string name)
        {
            Name = name;
            Childs = new Dictionary<string, Node>();
        }

        public string Name { get; private set; }
        public Node Parent { get; private set; }
        public Dictionary<string, Node> Childs { get; private set; }
        public Node Related { get; set; }
        public bool IsArray { get; set; }
        public bool IncludeAllProperties { get; set; }
        public bool ContainsAllProperties { get; set; }

        public Node GetOrCreate(string name)
        {
            Node child;
            return Childs.TryGetValue(name, out child) ? child : Create(name);
        }

        /// <summary>
        /// A child of the same name is replaced.
        /// </summary>
        public Node Create(string name)
        {
            var child = new Node(name) { Parent = this };
            Childs[name] = child;
            return child;
        }

        /// <summary>
        /// Moves the children of other under this node; a child that exists on both sides is merged
        /// level by level and keeps the flags of both.
        /// </summary>
        public void MergeChilds(Node other)
        {
            if (other == null)
                return;
            IsArray |= other.IsArray;
            IncludeAllProperties |= other.IncludeAllProperties;
            ContainsAllProperties |= other.ContainsAllProperties;
            if (Related == null)
                Related = other.Related;
            foreach (var child in other.Childs.Values)
            {
                Node mine;
                if (Childs.TryGetValue(child.Name, out mine))
                {
                    mine.MergeChilds(child);
                }
                else
                {
                    child.Parent = this;
                    Childs[child.Name] = child;
                }
            }
        }
    }
}
