/*
 * A row header cell for tree-grid nodes that reserves an expand/collapse box, indented by the
 * node's level, and shifts its content to the right of that box. The box is drawn with an effect
 * technique chosen by whether the node is expanded. A left click inside the box toggles expansion,
 * and a right double click anywhere on the header toggles it as well.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using org.symefen.lumos.XNAViews.Tools;
using System;
using System.Linq;
using System.Windows.Forms;

namespace org.symefen.lumos.XNAViews.ListView.Mode.DataGrid
{
    public class NodeHeaderCell : RowHeaderCell
    {
        private const byte NODEBOXSIZE = 10;

        public Rectangle NodeBox { get; private set; }

        public override Vector2 Position
        {
            get
            {
                // The position is the base position plus the box's right edge plus a 5-pixel gap.
                // The protected setter discards any value assigned to it.
                return new Vector2(base.Position.X + NodeBox.Right + 5, base.Position.Y);
            }

            protected set { }
        }

        public TreeGrid.Node OwnerNode
        {
            get
            {
                return (TreeGrid.Node)OwnerRow;
            }
        }

        internal NodeHeaderCell(TreeGrid.Node ownerRow) : base(ownerRow)
        {
            NodeBox = Rectangle.Empty;
        }

        protected override void Update()
        {
            base.Update();
            // For example, level 2 gives x = 5 + 10 * 2 = 25. The y value centres the 10-pixel box
            // vertically, so a height of 24 gives y = 7.
            int x = 5 + NODEBOXSIZE * OwnerNode.Level;
            int y = (Bounds.Height - NODEBOXSIZE) / 2;
            // A leaf gets a zero-size box at the indented x. The content is still indented, but
            // Draw skips the box and Intersects can never report a click inside it.
            if(OwnerNode.Nodes.Count == 0)
            {
                NodeBox = new Rectangle(x, y, 0, 0);
            }
            else
            {
                NodeBox = new Rectangle(x, y, NODEBOXSIZE, NODEBOXSIZE);
            }

            if(Position.X != -1 && Position.Y != -1)
                Position = new Vector2(Position.X + NodeBox.Right, Position.Y);
        }

        protected override void Draw(Matrix transformMatrix)
        {
            base.Draw(transformMatrix);

            // The technique name is matched case-insensitively, and the first technique is used
            // when none matches.
            EffectTechnique currentTech = Effect.Techniques.FirstOrDefault(t =>
                string.Equals((OwnerNode.IsExpanded ? "NodeExpanded" : "NodeCollapsed").ToLower(), t.Name.ToLower()));
            Effect.CurrentTechnique = currentTech ?? Effect.Techniques.First();

            if (NodeBox.Width > 0 && NodeBox.Height > 0)
            {
                SpriteBatch.Begin(SpriteSortMode.Deferred , BlendState.AlphaBlend, SamplerState.LinearClamp, null, null, Effect, transformMatrix);
                Rectangle rect = NodeBox;
                // NodeBox is relative to the cell, so it is offset by Bounds to get drawing
                // coordinates.
                rect.Offset(Bounds.X, Bounds.Y);
                SpriteBatch.Draw(SimpleTexture, rect,ForeColor);
                SpriteBatch.End();
            }
        }

        internal override bool MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // The mouse coordinates are tested against NodeBox unshifted, so they are treated
                // as relative to the cell.
                if(NodeBox.Intersects(new Rectangle(e.X, e.Y, 1, 1)))
                {
                    this.OwnerNode.IsExpanded = !OwnerNode.IsExpanded;
                    return true;
                }
            }
            return base.MouseClick(sender, e);
        }

        internal override bool MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // A left double click inside the box toggles through MouseClick and returns there. A
            // right double click toggles anywhere on the header.
            if (MouseClick(sender, e))
                return true;
            else if (e.Button == MouseButtons.Right)
            {
                this.OwnerNode.IsExpanded = !OwnerNode.IsExpanded;
                return true;
            }
            return base.MouseDoubleClick(sender, e);
        }
    }
}
