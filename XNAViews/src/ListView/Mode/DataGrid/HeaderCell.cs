/*
 * Header cell of a data grid, used in three roles: row header (it has an OwnerRow), column header
 * (it has an OwnerColumn), or the corner cell (it has only the grid Owner). Its bounds, minimum
 * size and docking come from whichever role it has, and a cell color left as Transparent falls
 * back to the grid's header colors.
 */
using LumosLIB.XNA;
using Microsoft.Xna.Framework.Graphics;

namespace org.symefen.lumos.XNAViews.ListView.Mode.DataGrid
{
    /// <summary>
    /// Represents a cell to display information about a grid column.
    /// </summary>
    public class HeaderCell : Cell
    {
        internal Effect Effect { get; private set; }

        /// <summary>
        /// Gets or sets the background color of the cell.
        /// </summary>
        public override Microsoft.Xna.Framework.Color BackColor
        {
            get
            {
                // Transparent means "not set": the grid's header color is used until a real color
                // is assigned.
                if (this.backColor == Microsoft.Xna.Framework.Color.Transparent)
                {
                    return this.Owner.HeaderCellColor;
                }
                return this.backColor;
            }
            set
            {
                this.backColor = value;
            }
        }

        /// <summary>
        /// Gets the background color for the cell when it is selected.
        /// </summary>
        public override Microsoft.Xna.Framework.Color SelectedBackColor
        {
            get
            {
                if (this.selectedBackColor == Microsoft.Xna.Framework.Color.Transparent)
                {
                    return this.Owner.HeaderCellSelectedColor;
                }
                return this.selectedBackColor;
            }
            set
            {
                this.selectedBackColor = value;
            }
        }

        public override Microsoft.Xna.Framework.Rectangle Bounds
        {
            get
            {
                // A row header fills the left strip at x 0, as tall as its row and as wide as
                // RowHeaderWidth. A column header fills the top strip above its column.
                if (this.OwnerRow != null)
                {
                    return new Microsoft.Xna.Framework.Rectangle(
                        0,
                        this.OwnerRow.Bounds.Top,
                        (int)this.Owner.RowHeaderWidth,
                        this.OwnerRow.Bounds.Height);
                }
                else if (this.OwnerColumn != null)
                {
                    return new Microsoft.Xna.Framework.Rectangle(
                        this.OwnerColumn.Bounds.Left,
                        0,
                        this.OwnerColumn.Bounds.Width,
                        (int)this.Owner.ColumnHeaderHeight);
                }
                // The corner cell covers where the header row and header column meet.
                return new Microsoft.Xna.Framework.Rectangle(0, 0, (int)this.Owner.RowHeaderWidth, (int)this.Owner.ColumnHeaderHeight);
            }
        }

        public override int MinHeight
        {
            get
            {
                // Column and corner headers must be at least the column header height. Row headers
                // use the base rule.
                if(this.OwnerRow != null)
                    return base.MinHeight;
                return (int)this.Owner.ColumnHeaderHeight;
            }
        }

        public override int MinWidth
        {
            get
            {
                // Row and corner headers must be at least the row header width.
                if (this.OwnerColumn != null)
                    return base.MinWidth;
                return (int)this.Owner.RowHeaderWidth;
            }
        }


        /// <summary>
        /// Returns <c>true</c> if the cell is docked and <c>false</c> otherwise.
        /// </summary>
        public bool IsDocked
        {
            get
            {
                // Row and column headers follow their owner's docking. The corner cell counts as
                // docked whenever it belongs to a grid.
                if (this.OwnerColumn != null)
                {
                    if (this.OwnerColumn.IsDocked)
                        return true;
                }
                else if (this.OwnerRow != null)
                {
                    if (this.OwnerRow.IsDocked)
                        return true;
                }
                else if (this.Owner != null)
                {
                    return true;
                }
                return false;
            }
        }

        internal HeaderCell(Row ownerRow)
            : base(ownerRow)
        {
        }
        internal HeaderCell(Column ownerColumn)
            : base(ownerColumn)
        {
        }
        internal HeaderCell(DataGridMode owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Updates the graphics assets for this cell.
        /// </summary>
        protected override void Update()
        {
            // Picks up the grid control's shared effect again when none is set or the graphics
            // device has changed.
            if (this.Owner != null)
                if (this.Effect == null || this.Effect?.GraphicsDevice != this.Owner?.Owner?.GraphicsDevice)
                {
                    this.Effect = this.Owner.Owner.ControlsEffect;
                }
            base.Update();
        }
    }
}
