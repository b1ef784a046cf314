/*
 * A generic tree that files items under backslash-separated paths. Add walks or creates one named
 * child node per path segment and stores the item in the node where the path ends. Clear replaces
 * the root with a new empty node.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net4
{
    class Tree<T>
    {
        public Tree()
        {
            this.Root = new Node();
        }

        public Node Root { get; private set; }
        
        public void Add(string path, T item)
        {
            Root.Add(path, item);
        }

        public void Clear()
        {
            this.Root = new Node();
        }

        public class Node
        {
            public Node(string name = "")
            {
                this.Name = name;
                this.Contents = new List<T>();
                this.Children = new List<Node>();
            }

            public void Add(string path, T item)
            {
                // A null or empty path stores the item in this node, so items added with an empty
                // path sit in the root's Contents.
                if (string.IsNullOrEmpty(path))
                {
                    this.Contents.Add(item);
                    return;
                }

                string remainder;
                string next = path.BisectAt('\\', out remainder);
                
                // Names are compared with ==, so matching is case-sensitive. The first child with
                // that name receives the item; otherwise a new child is appended.
                foreach (var child in this.Children)
                {
                    if (child.Name == next)
                    {
                        child.Add(remainder, item);
                        return;
                    }
                }

                Node node = new Node(next);
                this.Children.Add(node);
                node.Add(remainder, item);
            }

            public string Name { get; set; }

            public List<T> Contents { get; private set; }

            public List<Node> Children { get; private set; }
        }
    }
}
