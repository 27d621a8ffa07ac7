using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;
using System.Windows.Forms;

namespace org.symefen.lumos.XNAViews.ListView.Mode.DataGrid
{
    /// <summary>
    /// Represents the cell of a <see cref="Row"/> and a <see cref="Column"/>
    /// </summary>
    public class Cell : DataGridMember
    {
        /// <summary>
        /// The <see cref="CellValueWrapper"/> of this instance
        /// </summary>
        private CellValueWrapper value;
        /// <summary>
        /// The <see cref="Row"/> of this instance
        /// </summary>
        private Row ownerRow;
        /// <summary>
        /// The <see cref="Column"/> of this instance
        /// </summary>
        private Column ownerColumn;

        /// <summary>
        /// Gets a <see cref="Rectangle"/> that represents the bounds of this instance
        /// </summary>
        public virtual Rectangle Bounds
        {
            get
            {
                return Rectangle.Intersect(OwnerRow.Bounds, OwnerColumn.Bounds);
            }
        }
        internal int XValueOffset
        {
            get
            {
                if (OwnerColumn != null)
                    if (OwnerRow is TreeGrid.Node)
                        return ((TreeGrid.Node)OwnerRow).Level * 18;
                return 0;
            }
        }

        /// <summary>
        /// Gets a <see cref="Vector2"/> that represents the position of this cell
        /// </summary>
        public virtual Vector2 Position
        {
            get
            {
                return position;
            }
            protected set
            {
                position = value;
            }
        }

        /// <summary>
        /// Gets the prefered height of this instance
        /// </summary>
        public int PreferedHeight
        {
            get
            {
                return Math.Max(MinHeight, 0);
            }
        }
        /// <summary>
        /// Gets the minimal height of this instance
        /// </summary>
        public virtual int MinHeight
        {
            get
            {
                return OwnerRow.MinHeight;
            }
        }
        /// <summary>
        /// Gets the prefered width of this instance
        /// </summary>
        public virtual int PreferedWidth
        {
            get
            {
                if (OwnerColumn != null)
                    if (OwnerRow is TreeGrid.Node)
                        if (!((TreeGrid.Node)OwnerRow).IsVisible)
                            return MinWidth;
                return Math.Max(MinWidth, Value != null ? Value.StringWidth + Value.ValueBounds.Right : 0);
            }
        }
        /// <summary>
        /// Gets the minimal width of this instance
        /// </summary>
        public virtual int MinWidth
        {
            get
            {
                return OwnerColumn.MinWidth;
            }
        }
        /// <summary>
        /// Gets the back <see cref="Color"/> of this instance
        /// </summary>
        public virtual Color BackColor
        {
            get
            {
                if (Value == null)
                    return Owner.CellNullColor;
                else if (backColor == Color.Transparent)
                    return Owner.CellColor;
                else
                    return backColor;
            }
            set
            {
                backColor = value;
            }
        }

        /// <summary>
        /// Gets the selected back <see cref="Color"/> of this instance
        /// </summary>
        public virtual Color SelectedBackColor
        {
            get
            {
                if (Value == null)
                    return Owner.CellNullColor;
                else if (selectedBackColor == Color.Transparent)
                    return Owner.CellSelectedColor;
                else
                    return selectedBackColor;
            }
            set
            {
                selectedBackColor = value;
            }
        }

        /// <summary>
        /// The back <see cref="Color"/> used for drawing
        /// </summary>
        internal virtual Color DrawBackColor
        {
            get
            {
                return IsSelected ? SelectedBackColor : BackColor;
            }
        }

        /// <summary>
        /// Gets the default fore <see cref="Color"/>
        /// </summary>
        public virtual Color ForeColor
        {
            get
            {
                if (foreColor == Color.Transparent)
                    return Owner.ForeColor;
                else
                    return foreColor;
            }
            set
            {
                foreColor = value;
            }
        }

        /// <summary>
        /// Gets the selected fore <see cref="Color"/> of this instance
        /// </summary>
        public virtual Color SelectedForeColor
        {
            get
            {
                if (selectedForeColor == Color.Transparent)
                    return Owner.ForeColor;
                else
                    return selectedForeColor;
            }
            set
            {
                selectedForeColor = value;
            }
        }

        /// <summary>
        /// The fore <see cref="Color"/> used for drawing
        /// </summary>
        internal virtual Color DrawForeColor
        {
            get
            {
                return IsSelected ? SelectedForeColor : ForeColor;
            }
        }
        /// <summary>
        /// Gets the value of this cell
        /// </summary>
        public CellValueWrapper Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
                if (value != null)
                    value.Owner = this;
                Owner.needUpdateChildBounds = Owner.needUpdateVertices = true;
            }
        }
        /// <summary>
        /// Gets the <see cref="Row"/> that this instance belongs to
        /// </summary>
        public Row OwnerRow
        {
            get
            {
                return ownerRow;
            }
            private set
            {
                ownerRow = value;
            }
        }
        /// <summary>
        /// Gets the <see cref="Column"/> that this instance belongs to
        /// </summary>
        public Column OwnerColumn
        {
            get
            {
                return ownerColumn;
            }
            private set
            {
                ownerColumn = value;
            }
        }
        Vector2 position = new Vector2(-1, -1);
        protected Color backColor = Color.Transparent, selectedBackColor = Color.Transparent,
            foreColor = Color.Transparent, selectedForeColor = Color.Transparent;

        /// <summary>
        /// Creates a new <see cref="Cell"/> object
        /// </summary>
        public Cell(Row ownerRow, Column ownerColumn)
            : base(ownerRow.Owner)
        {
            if (ownerRow == null || ownerColumn == null)
                throw new NullReferenceException();
            this.ownerRow = ownerRow;
            this.ownerColumn = ownerColumn;
        }

        protected Cell(Row ownerRow)
            : base(ownerRow.Owner)
        {
            if (ownerRow == null)
                throw new NullReferenceException();
            this.ownerRow = ownerRow;
        }

        protected Cell(Column ownerColumn)
            : base(ownerColumn.Owner)
        {
            if (ownerColumn == null)
                throw new NullReferenceException();
            this.ownerColumn = ownerColumn;
        }

        protected Cell(DataGridMode owner)
            : base(owner)
        {
            if (owner == null)
                throw new NullReferenceException();
        }


        /// <summary>
        /// Gets a boolean value indicating whether the corrensponding column is docked or not
        /// </summary>
        public bool IsColumnDocked
        {
            get
            {
                if (ownerColumn != null)
                    return ownerColumn.IsDocked;
                return true;
            }
        }
        /// <summary>
        /// Gets a boolean value indicating whether the corrensponding row is docked or not
        /// </summary>
        public bool IsRowDocked
        {
            get
            {
                if (ownerRow != null)
                    return ownerRow.IsDocked;
                return true;
            }
        }
        /// <summary>
        /// Gets a boolean value indicating whether this instance or one of its parents is selected
        /// </summary>
        public override bool IsSelected
        {
            get
            {
                if (OwnerColumn != null)
                    if (OwnerColumn.IsSelected)
                        return true;
                if (OwnerRow != null)
                    if (OwnerRow.IsSelected)
                        return true;
                return base.IsSelected;
            }
        }

        /// <summary>
        /// Gets the index of this cells row
        /// </summary>
        public int RowIndex
        {
            get
            {
                if (OwnerRow == null)
                    return 0;
                return OwnerRow.Index;
            }
        }
        /// <summary>
        /// Gets the index of this cells column
        /// </summary>
        public int ColumnIndex
        {
            get
            {
                if (OwnerColumn == null)
                    return 0;
                return OwnerColumn.Index;
            }
        }


        /// <summary>
        /// Updates the bounds of this instance
        /// </summary>
        protected override void Update()
        {
            try
            {
                if (Value != null)
                    Value.Update(false);
            }
            catch (Exception e)
            {
                Owner.Log.Error(e.Message, e);
            }
            if (Bounds.Height > 1 && Bounds.Width > 1)
                position = new Vector2(Bounds.X, Bounds.Y);
            else
                position = new Vector2(-1, -1);
        }


        /// <summary>
        /// Draws this cell if possible
        /// </summary>
        internal bool TryDraw(Matrix transformMatrix)
        {
            try
            {
                SpriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, transformMatrix);
                SpriteBatch.Draw(SimpleTexture, Bounds, DrawBackColor);
                SpriteBatch.End();
                if (this is HeaderCell)
                {
                    HeaderCell hc = this as HeaderCell;
                    if (hc.Effect?.GraphicsDevice?.IsDisposed != true)
                        hc.Update();
                }
                Draw(transformMatrix);
                return true;
            }
            catch (Exception e)
            {
                Owner.Log.Error(e.Message, e);
                try
                {
                    SpriteBatch.End();
                }
                catch
                {
                }
                return false;
            }
        }

        /// <summary>
        /// Draws this cell
        /// </summary>
        protected virtual void Draw(Matrix transformMatrix)
        {
            if (Value == null || SpriteBatch == null ||
             (Position.X == -1 && Position.Y == -1))
                return;

            if (Value != null)
            {
                Value?.Draw(transformMatrix);
            }
        }
        internal virtual bool MouseDown(object sender, MouseEventArgs e)
        {
            return false;
        }
        internal virtual bool MouseMove(object sender, MouseEventArgs e)
        {
            return false;
        }
        internal virtual bool MouseUp(object sender, MouseEventArgs e)
        {
            return false;
        }
        internal virtual bool MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (Value != null)
                {
                    Rectangle bounds = Value.ValueBounds;
                    if (bounds.Intersects(new Rectangle(e.Location.X, e.Location.Y, 1, 1)))
                    {
                        Owner.IsValueExpansionEnabled = !Owner.IsValueExpansionEnabled;
                        return true;
                    }
                }

                Owner.RowsInternal.ToList().ForEach(r => r.Unselect(false));
                Owner.ColumnsInternal.ToList().ForEach(c => c.Unselect(false));
                Owner.CellsInternal.ToList().ForEach(cell => { if (cell != this) cell.Unselect(false); });
                Select();
            }
            return false;
        }
        internal virtual bool MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (MouseClick(sender, e))
                return true;
            return false;
        }
        internal virtual bool MouseWheel(object sender, MouseEventArgs e)
        {
            return false;
        }
    }
}
