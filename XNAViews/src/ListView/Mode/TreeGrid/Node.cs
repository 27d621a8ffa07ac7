/*
 * Tree rows for the tree grid: each Node is a data-grid row that keeps its child nodes, a parent
 * link, and expanded and visible flags. Children are held in their parent's list and, through the
 * owning TreeGridMode, also as flat rows, so the grid can draw them like any other row.
 * Visibility, selection and level are worked out by walking up the Parent chain. Expanding or
 * collapsing a node sets its direct children's visibility and then asks the owner to raise the
 * expand event and redraw.
 */
namespace org.symefen.lumos.XNAViews.ListView.Mode.TreeGrid
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    using org.symefen.lumos.XNAViews.ListView.Mode.DataGrid;
    using org.symefen.lumos.XNAViews.Tools;

    public class Node : Row
    {
        //////////////////////////////////////////////////////////////////////////
        // Variablen
        private HeaderCell headerCell;
        /// <summary>
        /// Direct children only; deeper descendants live in each child's own list.
        /// </summary>
        private List<Node> nodes = new List<Node>();
        private bool isVisible;
        /// <summary>
        /// Raw expand flag; the IsExpanded getter also requires at least one child before it
        /// reports true.
        /// </summary>
        public bool isExpanded;

        //////////////////////////////////////////////////////////////////////////
        // Properties
        public override HeaderCell HeaderCell
        {
            get
            {
                // Created on first read and then reused for this node.
                if (this.headerCell == null)
                    this.headerCell = new NodeHeaderCell(this);

                return this.headerCell;
            }
        }

        public new TreeGridMode Owner
        {
            get
            {
                return (TreeGridMode)base.Owner;
            }
        }

        public override string Name
        {
            get
            {
                return base.Name;
            }

            set
            {
                base.Name = value;
                // Keeps the header cell showing the name: a new StringWrapper is made only if the
                // cell does not already hold one, otherwise its text is updated in place.
                if (!(this.HeaderCell.Value is StringWrapper))
                    this.HeaderCell.Value = new StringWrapper(value);
                else
                {
                    this.HeaderCell.Value.Value = value;
                }
            }
        }
      
        public ReadOnlyCollection<Node> Nodes
        {
            get
            {
                // Without a sorter, children keep the order they were added in; otherwise they are
                // ordered with the owner's RowSorter, the same comparer used for root rows.
                if (ComparerTools.IsNullOrEmpty(this.Owner.RowSorter))
                    return this.nodes.OfType<Node>().ToList().AsReadOnly();

                return this.nodes.OfType<Node>().OrderBy(n => n, this.Owner.RowSorter).ToList().AsReadOnly();
            }
        }

        internal ReadOnlyCollection<Node> GetNodeAndChildNodes
        {
            get
            {
                // Depth-first, pre-order flattening: this node first, then each child's subtree in
                // Nodes order, so a node A with children B (which has child C) and D gives A, B,
                // C, D. Hidden nodes are included; callers filter them.
                List<Node> nodes = new List<Node>();
                nodes.Add(this);
                this.Nodes.ToList().ForEach(n => {
                    nodes.AddRange(n.GetNodeAndChildNodes);
                });

                return nodes.ToList().AsReadOnly();
            }
        }

        public override bool IsSelected
        {
            get
            {
                // A node counts as selected if any ancestor is, because the check recurses up
                // through Parent.IsSelected.
                if (this.Parent != null)
                    if (this.Parent.IsSelected)
                        return true;

                return base.IsSelected;
            }
        }

        public bool IsVisible
        {
            get
            {
                // Roots are always visible; a child is visible only when its own flag is set and
                // every ancestor is visible, so collapsing a parent hides the whole subtree
                // without changing the grandchildren's flags.
                if (this.Parent == null)
                    return true;

                if (!this.Parent.IsVisible)
                    return false;

                return this.isVisible;
            }

            private set
            {
                // Roots cannot be hidden.
                if (this.Parent == null)
                    this.isVisible = true;
                else
                    this.isVisible = value;
            }
        }

        public bool IsExpanded
        {
            get
            {
                return this.nodes.Count != 0 && this.isExpanded;
            }

            set
            {
                // The getter reports false for a childless node whatever the stored flag holds.
                if (this.nodes.Count == 0)
                    this.isExpanded = false;

                if (this.isExpanded == value)
                    return;

                this.isExpanded = value;

                // Only direct children's flags change; deeper descendants keep their own flags and
                // show again only if their own parent is expanded too.
                if (this.isExpanded)
                {
                    this.nodes.ForEach(n => n.IsVisible = true);
                }
                else
                {
                    this.nodes.ForEach(n => n.IsVisible = false);
                }

                // Raised after the flags change, so the owner's refresh sees the new visibility.
                this.Owner.RaiseNodeExpanded(this, EventArgs.Empty);
            }
        }

        public int Level
        {
            get
            {
                // Depth from the root: a root is 0, its child 1, a grandchild 2.
                if (this.Parent == null)
                    return 0;

                return this.Parent.Level + 1;
            }
        }

        public Node Parent { get; set; }

        /// <summary>
        /// Initalisiert eine neue Instanz der <see cref="Node"/> Klasse.
        /// </summary>
        /// <param name="owner"></param>
        public Node(TreeGridMode owner)
           : base(owner)
        { }

        //////////////////////////////////////////////////////////////////////////
        // Methoden
        public Node AddNode(string name)
        {
            Node node = new Node(this.Owner)
            {
                Name = name
            };

            this.AddNode(node);
            return node;
        }

        public void AddNode(Node node)
        {
            // The child is linked to this parent and also added to the owner's flat row list,
            // which is where Rows looks for it.
            node.Parent = this;
            this.nodes.Add(node);
            this.Owner.AddNode(node);
        }

        public void RemoveNode(Node node)
        {
            // Unregisters the child from the owner's rows and from this list, detaches it, then
            // removes its own children recursively before disposing it.
            this.Owner.RemoveNode(node);
            this.nodes.Remove(node);

            node.Parent = null;
            if (node.Nodes.Count != 0)
                node.Nodes.ToList().ForEach(n => node.RemoveNode(n));

            // Guarded by IsDisposed so a node that is already disposed is not disposed again.
            if (!node.IsDisposed)
                node.Dispose();
        }

        public bool Contains(Node node)
        {
            // Recursive search over the whole subtree, using the Nodes view at each level.
            if (this.Nodes.Contains(node))
                return true;

            bool res = false;
            this.Nodes.ToList().ForEach(n => {
                if (n.Contains(node))
                    res = true;
            });

            return res;
        }
    }
}
