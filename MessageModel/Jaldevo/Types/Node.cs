using System.Collections.Generic;

namespace Jaldevo.Types
{
    /// <summary>
    /// A node of a tree: its data and its child nodes.
    /// </summary>
    public class Node<T>
    {
        public T Data { get; set; }

        public List<Node<T>> Children { get; set; } = new List<Node<T>>();
    }
}
