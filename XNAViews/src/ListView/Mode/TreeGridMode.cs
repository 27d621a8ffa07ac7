/*
 * A data-grid mode that shows its rows as a tree of Node objects. Every node, root or child, is
 * stored as a flat row through AddRow, and the Rows and Cells views rebuild the tree order and
 * drop rows hidden by collapsed ancestors. With a RowSorter set, roots are sorted and each root is
 * followed by its depth-first subtree, whose children are sorted the same way by Node.Nodes. Nodes
 * report expand changes through RaiseNodeExpanded, which raises NodeExpanded, marks vertices and
 * child bounds for rebuild, updates and invalidates the owner.
 */
namespace org.symefen.lumos.XNAViews.ListView.Mode
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using org.symefen.lumos.XNAViews.ListView.Mode.DataGrid;
    using org.symefen.lumos.XNAViews.ListView.Mode.TreeGrid;
    using org.symefen.lumos.XNAViews.Tools;

    using DGCell = org.symefen.lumos.XNAViews.ListView.Mode.DataGrid.Cell;
    using DGHeaderCell = org.symefen.lumos.XNAViews.ListView.Mode.DataGrid.HeaderCell;
    using DGRow = org.symefen.lumos.XNAViews.ListView.Mode.DataGrid.Row;

    public class TreeGridMode : DataGridMode
    {
        //////////////////////////////////////////////////////////////////////////
        // VARIALBES

        /// <summary>
        /// Die <see cref="DGHeaderCell"/> für die Reihenlatten.
        /// </summary>
        private DGHeaderCell headerCell;

        /// <summary>
        /// Holt die <see cref="DGHeaderCell"/> für die Reihenlatten.
        /// </summary>
        public override DGHeaderCell HeaderCell
        {
            get
            {
                return this.headerCell;
            }
        }

        /// <summary>
        /// Holt eine Liste aller sichtbaren <see cref="DGRow"/>.
        /// </summary>
        public override ReadOnlyCollection<DGRow> Rows
        {
            get
            {
                // Locks on the sorter object while ordering; RowSorter must not be null here,
                // since locking on null throws.
                lock (this.RowSorter)
                {
                    // With no sorter, visible rows are returned in the order they were added.
                    if (ComparerTools.IsNullOrEmpty(this.RowSorter))
                        return
                            this.RowsInternal.OfType<Node>().Where(n => n.IsVisible).ToList<DGRow>().AsReadOnly();

                    // Example: roots R2 and R1 sort to R1, R2; the list becomes R1's subtree then
                    // R2's subtree, and only then are hidden nodes filtered out.
                    List<Node> orderNodes = new List<Node>();
                    foreach (Node node in this.RowsInternal.OfType<Node>().Where(n => n.Parent == null).OrderBy(n => n, this.RowSorter))
                        orderNodes.AddRange(node.GetNodeAndChildNodes);
                    return orderNodes.Where(n => n.IsVisible).ToList<DGRow>().AsReadOnly();
                }
            }
        }

        /// <summary>
        /// Holt eine Liste aller sichtbaren <see cref="DGCell"/>.
        /// </summary>
        public override ReadOnlyCollection<DGCell> Cells
        {
            get
            {
                // Keeps the cells of visible rows, casting every owner row to Node; the Union with
                // the SortHeaderCell instances keeps header cells in the list whatever the row
                // filter decides, and Union also drops duplicates.
                return this.CellsInternal.Where(c => c.OwnerRow != null).Where(c => ((Node)c.OwnerRow).IsVisible).
                    Union(this.CellsInternal.OfType<SortHeaderCell>()).ToList().AsReadOnly();
            }
        }

        //////////////////////////////////////////////////////////////////////////
        // PROPERTIES
        public override uint RowHeaderWidth
        {
            get
            {
                // Fixed row-header width; this mode does not make it configurable.
                return 240u;
            }
        }

        public override uint ColumnHeaderHeight
        {
            get
            {
                return 20u;
            }
        }

        public ReadOnlyCollection<Node> Nodes
        {
            get
            {
                // Only visible nodes, children included, in the same order as Rows.
                return this.Rows.OfType<Node>().ToList().AsReadOnly();
            }
        }

        public EventHandler NodeExpanded { get; set; }

        internal void RaiseNodeExpanded(Node node, EventArgs empty)
        {
            if ( this.NodeExpanded != null)
              this.NodeExpanded(node, EventArgs.Empty);
            // An expand change alters the set of visible rows, so vertices and child bounds are
            // marked for rebuild before Update runs.
            this.needUpdateVertices = this.needUpdateChildBounds = true;
            this.Update();
            // The null-conditional call skips the invalidate when the mode has no owner.
            this.Owner?.Invalidate();
        }

        //////////////////////////////////////////////////////////////////////////
        // CONSTRUCTORS
        public TreeGridMode()
            : base("TreeGrid")
        {
            // The mode's header cell is a SortHeaderCell bound to this mode.
            this.headerCell = new SortHeaderCell(this);
        }

        //////////////////////////////////////////////////////////////////////////
        // OPERATIONS
        internal override void RunTest()
        {
            // Builds sample content: thirteen columns, four leaf roots and three roots with
            // children, one of which has a child with children of its own.
            this.AddColumn("Shutter").HeaderText = "Shutter";
            this.AddColumn("Strobe").HeaderText = "Strobe";
            this.AddColumn("Dimmer").HeaderText = "Dimmer";
            this.AddColumn("Color").HeaderText = "Color";
            this.AddColumn("Colortemperature").HeaderText = "Colortemperature";
            this.AddColumn("Zoom").HeaderText = "Zoom";
            this.AddColumn("Focus").HeaderText = "Focus";
            this.AddColumn("Frost").HeaderText = "Frost";
            this.AddColumn("Iris").HeaderText = "Iris";
            this.AddColumn("Position").HeaderText = "Position";
            this.AddColumn("Boolean").HeaderText = "Boolean";
            this.AddColumn("Nummeric").HeaderText = "Nummeric";
            this.AddColumn("String").HeaderText = "String";

            this.AddNode("simpleNode1");
            this.AddNode("simpleNode2");
            this.AddNode("simpleNode3");
            this.AddNode("simpleNode4");

            Node node = this.AddNode("Node with children1");
            node.AddNode("childNode1.1");
            node.AddNode("childNode1.2");
            node.AddNode("childNode1.3");
            node.AddNode("childNode1.4");

            node = this.AddNode("Node with children2");
            node.AddNode("childNode2.1");
            node.AddNode("childNode2.2");
            Node node2 = node.AddNode("childNode2.3");
            node2.AddNode("childNode2.3.1");
            node2.AddNode("childNode2.3.2");
            node2.AddNode("childNode2.3.3");
            node2.AddNode("childNode2.3.4");
            node.AddNode("childNode2.4");

            node = this.AddNode("Node with children3");
            node.AddNode("childNode3.1");
            node.AddNode("childNode3.2");
            node.AddNode("childNode3.3");
            node.AddNode("childNode3.4");

            // Only plain data cells (exact type match, so subclasses such as header cells are
            // skipped) get sample values; columns without a case keep their default values.
            this.CellsInternal.Where(c => c.GetType() == typeof(DGCell)).ToList().ForEach(
                        c =>
                        {
                            switch (c.OwnerColumn.Name)
                            {
                                case "Shutter":
                                    c.Value = ShutterWrapper.GetTest();
                                    break;
                                case "Strobe":
                                    c.Value = StrobeWrapper.GetTest();
                                    break;
                                case "Dimmer":
                                    c.Value = DimmerWrapper.GetTest();
                                    break;
                                case "Color":
                                    c.Value = ColorWrapper.GetTest();
                                    break;
                                case "Colortemperature":
                                    c.Value = ColorTemperatureWrapper.GetTest();
                                    break;
                                case "Zoom":
                                    c.Value = ZoomWrapper.GetTest();
                                    break;
                                case "Position":
                                    c.Value = PositionWrapper.GetTest();
                                    break;
                            }
                        });
        }

        protected override void Update()
        {
            // Turns the horizontal scrollbar on before the base layout runs.
            if (this.ScrollBar != null)
                this.ScrollBar.HorizontalScrollBar = true;

            base.Update();
        }

        public override bool Draw(Microsoft.Xna.Framework.Rectangle clipingRectangle)
        {
            // Drawing is skipped, reporting true, when there is at most one cell.
            if ( this.Cells.Count > 1 )
            {
                if (!base.Draw(clipingRectangle))
                    return false;

                return base.Draw(clipingRectangle);
            }
            else
                return true;
        }

        public Node AddNode(string name)
        {
            Node node = new Node(this)
            {
                Name = name
            };

            this.AddNode(node);
            return node;
        }

        public void AddNode(Node node)
        {
            // Root and child nodes both end up here; the tree shape is held by the nodes' Parent
            // links and child lists.
            this.AddRow(node);
        }

        public void RemoveNode(Node node)
        {
            // Removes the row, then removes each child through the node's own RemoveNode, which
            // unregisters and disposes it in turn.
            this.RemoveRow(node);
            if (node.Nodes.Count != 0)
                node.Nodes.ToList().ForEach(n => node.RemoveNode(n));
        }

        protected override bool MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (base.MouseDoubleClick(sender, e))
                return true;

            // A right double-click that the base does not handle toggles the expansion of every
            // visible node. The list is taken before toggling, so children revealed by the toggle
            // are not toggled in the same pass.
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                this.Nodes.ToList().ForEach(n => n.IsExpanded = !n.IsExpanded);
                return true;
            }

            return false;
        }
    }
}
