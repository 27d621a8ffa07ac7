/*
 * Lays out, draws and handles mouse input for a grid of rows, columns and cells with XNA, where
 * docked rows and columns stay fixed while the rest scrolls. Adding or removing rows and columns,
 * a theme change, RecalculateAll and size changes set two flags, and Update consumes them: it
 * assigns bounds, builds four line-list vertex buffers and splits the cells into four groups by
 * docking. Draw paints each group and buffer with a copy of TransformMatrix that keeps both, one
 * or neither translation axis. getCellFromScreenLocation inverts the same matrices to find the
 * cell under the cursor, and the mouse handlers pass it cell-local coordinates and use it for drag
 * selection.
 */
using Lumos;
using Lumos.GUI.Themes;
using LumosLIB.Tools;
using LumosLIB.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using org.symefen.lumos.XNAViews.ListView.Mode.DataGrid;
using org.symefen.lumos.XNAViews.Modules;
using org.symefen.lumos.XNAViews.Tools;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Point = Microsoft.Xna.Framework.Point;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Color = Microsoft.Xna.Framework.Color;

namespace org.symefen.lumos.XNAViews.ListView.Mode
{
    /// <summary>
    /// List view draw mode that shows rows and columns as a scrollable grid, with a corner header
    /// cell and optional docked rows and columns.
    /// </summary>
    public class DataGridMode : AbstractDrawMode
    {
        private List<Row> rows = new List<Row>();
        private List<Column> columns = new List<Column>();
        private HeaderCell headerCell;
        /// <summary>
        /// The RowSorter property wraps this field and calls InvalidateOwner when the value
        /// changes; assigning the field directly does not call it.
        /// </summary>
        public Comparer rowSorter;
        /// <summary>
        /// Anchor of a left-button drag selection. MouseDown sets it, MouseUp clears it, MouseMove
        /// selects the rectangle from it to the current cell, and MouseClick checks it.
        /// </summary>
        private Cell multyCellSelectionStartCell = null;
        /// <summary>
        /// Set by many members and consumed only in Update. The vertices flag rebuilds the grid
        /// buffers and cell groups, and the bounds flag also reassigns row and column Bounds.
        /// </summary>
        internal bool needUpdateVertices = false;
        internal bool needUpdateChildBounds = false;

        /// <summary>
        /// Created in OnGraphicsDeviceChangedEvent with vertex colours on; DrawVerticesLineList
        /// uses it for every grid line buffer.
        /// </summary>
        private BasicEffect gridEffect;
        /// <summary>
        /// Default colours, replaced by ThemeChanged when a theme is set. GridColor is copied into
        /// the vertices when the buffers are built, so changing it only shows after the next
        /// rebuild.
        /// </summary>
        public Color BackColor = Color.Black;
        public Color GridColor = new Color(0.4f, 0.4f, 0.4f);
        public Color HeaderCellColor = new Color(0.3f, 0.3f, 0.3f);
        public Color HeaderCellSelectedColor = new Color(0.35f, 0.35f, 0.35f);
        public Color CellColor = new Color(0.2f, 0.2f, 0.2f);
        public Color CellNullColor = new Color(0.1f, 0.1f, 0.1f);
        public Color CellSelectedColor = new Color(0.25f, 0.25f, 0.25f);
        public Color ForeColor = Color.White;



        public virtual HeaderCell HeaderCell
        {
            get
            {
                return headerCell;
            }
            private set
            {
                headerCell = value;
            }
        }
        /// <summary>
        /// Assigning a different comparer invalidates the owner; assigning the same instance again
        /// does nothing.
        /// </summary>
        internal Comparer RowSorter
        {
            get
            {
                return rowSorter;
            }
            set
            {
                if (rowSorter != value)
                {
                    rowSorter = value;
                    InvalidateOwner();
                }
            }
        }
        /// <summary>
        /// Returns a copy in insertion order, so callers can iterate it while rows are added or
        /// removed.
        /// </summary>
        internal ReadOnlyCollection<Row> RowsInternal
        {
            get
            {
                return rows.ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// Sorts a fresh copy with RowSorter on each call. OrderBy is stable, so rows the comparer
        /// treats as equal keep insertion order. Layout, scrolling and rendering use this sorted
        /// order.
        /// </summary>
        public virtual ReadOnlyCollection<Row> Rows
        {
            get
            {
                lock (RowSorter)
                {
                    return RowsInternal.OrderBy((Row r) => r, RowSorter).ToList().AsReadOnly();
                }
            }
        }
        internal ReadOnlyCollection<Column> ColumnsInternal
        {
            get
            {
                return columns.ToList().AsReadOnly();
            }
        }

        public virtual ReadOnlyCollection<Column> Columns
        {
            get
            {
                return ColumnsInternal;
            }
        }
        /// <summary>
        /// Gathers every row's cells, then each column header, each row header and last the corner
        /// header. Sorting on "is HeaderCell" puts non-header cells first, because false sorts
        /// before true. The sort is stable, so the gathering order holds within each part, and the
        /// groups derived from it draw header cells after body cells.
        /// </summary>
        internal ReadOnlyCollection<Cell> CellsInternal
        {
            get
            {
                var all = new List<Cell>();
                RowsInternal.ForEach(row => all.AddRange(row.Cells));
                ColumnsInternal.ForEach(column => all.Add(column.HeaderCell));
                RowsInternal.ForEach(row => all.Add(row.HeaderCell));
                all.Add(HeaderCell);
                return all.OrderBy(cell => cell is HeaderCell).ToList().AsReadOnly();
            }
        }

        public virtual ReadOnlyCollection<Cell> Cells
        {
            get
            {
                return CellsInternal;
            }
        }
        /// <summary>
        /// The getter filters Cells on IsSelected. The setter only selects the given cells: cells
        /// not in the value keep their state, and the grid is flagged for a vertex rebuild.
        /// </summary>
        public ReadOnlyCollection<Cell> SelectedCells
        {
            get
            {
                return Cells.Where(c => c.IsSelected).ToList().AsReadOnly();
            }
            set
            {
                value.ForEach(c => c.Select(false));
                needUpdateVertices = true;
            }
        }

        /// <summary>
        /// These four groups are filled together at the end of a vertex rebuild in Update and stay
        /// null until then; DrawVerticesCell treats null as empty. Each cell lands in exactly one
        /// group according to whether its row and column are docked.
        /// </summary>
        internal ReadOnlyCollection<Cell> NotTranslatedCells
        {
            get;
            private set;
        }
        internal ReadOnlyCollection<Cell> TopDockedCells
        {
            get;
            private set;
        }
        internal ReadOnlyCollection<Cell> LeftDockedCells
        {
            get;
            private set;
        }
        internal ReadOnlyCollection<Cell> NotDockedCells
        {
            get;
            private set;
        }
        public int RowsCount
        {
            get
            {
                return rows.Count;
            }
        }
        public int ColumnsCount
        {
            get
            {
                return columns.Count;
            }
        }

        /// <summary>
        /// Grid lines are drawn with culling off. Cells are drawn with the scissor test on, so
        /// ScissorRectangle can clip them.
        /// </summary>
        private RasterizerState gridRasterizerState = new RasterizerState();
        private RasterizerState cellRasterizerState = new RasterizerState();
        /// <summary>
        /// Line lists for the scrolled area, the docked columns, the docked rows and the top-left
        /// corner. Update rebuilds them, and Draw pairs each with its own transform.
        /// </summary>
        private VertexBuffer gridVertexBuffer;
        private VertexBuffer gridDockLeftVertexBuffer;
        private VertexBuffer gridDockTopVertexBuffer;
        private VertexBuffer gridDockLeftTopVertexBuffer;
        private bool isValueExpansionEnabled;
        private Rectangle lastExpansionRectangle;

        public DataGridMode() : this("DataGrid")
        {
        }

        /// <summary>
        /// Culling and scissor settings are fixed once here. The corner header, an initial sorter
        /// and value expansion are set up before any row or column exists.
        /// </summary>
        protected DataGridMode(string name) : base(name)
        {
            gridRasterizerState.CullMode = CullMode.None;
            cellRasterizerState.ScissorTestEnable = true;
            HeaderCell = new HeaderCell(this);
            RowSorter = Comparer.Empty;
            IsValueExpansionEnabled = true;
        }

        /// <summary>
        /// The fixed 36-pixel header sizes are the origin for laying out columns and rows. The
        /// grid's scroll maximum and the corner outline use them as well.
        /// </summary>
        public virtual uint RowHeaderWidth
        {
            get
            {
                return 36;
            }
        }

        public virtual uint ColumnHeaderHeight
        {
            get
            {
                return 36;
            }
        }


        /// <summary>
        /// Changing the value asks the owner, when there is one, to update. Draw reads the flag on
        /// each frame to decide whether to show the hovered cell's value expansion.
        /// </summary>
        public bool IsValueExpansionEnabled
        {
            get
            {
                return isValueExpansionEnabled;
            }
            set
            {
                if (isValueExpansionEnabled != value)
                {
                    isValueExpansionEnabled = value;
                    Owner?.UpdateInternal();
                }
            }
        }

        public Rectangle LastExpansionRectangle
        {
            get
            {
                return lastExpansionRectangle;
            }
            set
            {
                lastExpansionRectangle = value;
            }
        }

        /// <summary>
        /// The effect belongs to one device, so it is recreated when the device changes. Buffers
        /// made on the old device are caught in DrawVerticesLineList, which asks for a rebuild.
        /// </summary>
        protected override void OnGraphicsDeviceChangedEvent(object sender, EventArgs e)
        {
            gridEffect = new BasicEffect(GraphicsDevice);
            gridEffect.VertexColorEnabled = true;
        }

        /// <summary>
        /// Fills the grid with 11 columns and 31 rows, the first of each docked.
        /// </summary>
        internal override void RunTest()
        {
            var column = new Column(this);
            column.IsDocked = true;
            AddColumn(column);
            for (var i = 0; i < 10; i++)
            {
                AddColumn(new Column(this));
            }
            var row = new Row(this);
            row.IsDocked = true;
            AddRow(row);
            for (var i = 0; i < 30; i++)
            {
                AddRow(new Row(this));
            }
        }

        /// <summary>
        /// Forces a full relayout and buffer rebuild on the next Update.
        /// </summary>
        public void RecalculateAll()
        {
            needUpdateVertices = needUpdateChildBounds = true;
        }

        /// <summary>
        /// Runs layout when one of the flags is set, builds the line buffers, splits the cells into
        /// groups and then sets the scroll limits and the translatable area.
        /// </summary>
        protected override void Update()
        {
            // The cell list is read once, so the corner lines, the `cells.Count > 1` check and the
            // group split in one rebuild all use the same snapshot.
            var cells = Cells;
            // Any row or column reporting SizeCanBeUpdated forces a full relayout.
            if (Columns.Any(c => c.SizeCanBeUpdated) || Rows.Any(c => c.SizeCanBeUpdated))
            {
                needUpdateVertices = needUpdateChildBounds = true;
            }

            if (cells.Count > 0) cells.ForEach(c => c.RaiseUpdate());
            if (Columns.Count > 0) Columns.ForEach(c => c.RaiseUpdate());
            if (Rows.Count > 0) Rows.ForEach(c => c.RaiseUpdate());

            if (needUpdateVertices)
            {
                // The bounds flag is copied into a local, and both flags are cleared before the
                // rebuild. A flag set while the rebuild runs is therefore kept for the next
                // Update.
                var needUpdateChildBounds = this.needUpdateChildBounds;
                this.needUpdateVertices = false;
                this.needUpdateChildBounds = false;
                var gridBuffer = new List<VertexPositionColor>();
                var gridDockLeftBuffer = new List<VertexPositionColor>();
                var gridDockTopBuffer = new List<VertexPositionColor>();
                var gridDockLeftTopBuffer = new List<VertexPositionColor>();

                // Layout starts past the headers: columns from x = RowHeaderWidth and rows from y
                // = ColumnHeaderHeight.
                var yOffsetFromTop = (int)ColumnHeaderHeight;
                var xOffsetFromLeft = (int)RowHeaderWidth;

                var totalWidth = Columns.Sum(column => column.PreferedWidth);
                var totalHeight = Rows.Sum(row => row.PreferedHeight);

                // Right edge of the docked columns and bottom edge of the docked rows. For
                // example, with a 36-pixel row header and one docked column 100 wide, tctXOffset =
                // 136. These offsets end the short lines in the docked buffers.
                var tctXOffset = (int)RowHeaderWidth + Columns.Where(column => column.IsDocked).Sum(column => column.PreferedWidth);
                var tctYOffset = (int)ColumnHeaderHeight + Rows.Where(row => row.IsDocked).Sum(row => row.PreferedHeight);

                // Docked columns come first, because true sorts before false in a descending sort.
                // They take the leftmost positions: with widths 100 (docked), 80 and 80 they span
                // 36–136, 136–216 and 216–296. When the bounds flag is clear, the existing Bounds
                // are reused.
                foreach (var column in Columns.OrderByDescending((column) => column.IsDocked))
                {
                    if (needUpdateChildBounds)
                    {
                        column.Bounds = new Rectangle(xOffsetFromLeft, yOffsetFromTop, column.PreferedWidth, totalHeight);
                        xOffsetFromLeft = column.Bounds.Right;
                    }
                    // Six vertices make three LineList segments: the column's left and right edges
                    // from 0 down to tctYOffset and a bottom edge at tctYOffset. They go into the
                    // top buffer, which moves only horizontally.
                    gridDockTopBuffer.Add(new VertexPositionColor(new Vector3(column.Bounds.Left, 0, 0), GridColor));
                    gridDockTopBuffer.Add(new VertexPositionColor(new Vector3(column.Bounds.Left, tctYOffset, 0), GridColor));
                    gridDockTopBuffer.Add(new VertexPositionColor(new Vector3(column.Bounds.Right, 0, 0), GridColor));
                    gridDockTopBuffer.Add(new VertexPositionColor(new Vector3(column.Bounds.Right, tctYOffset, 0), GridColor));
                    gridDockTopBuffer.Add(new VertexPositionColor(new Vector3(column.Bounds.Left, tctYOffset, 0), GridColor));
                    gridDockTopBuffer.Add(new VertexPositionColor(new Vector3(column.Bounds.Right, tctYOffset, 0), GridColor));

                    // Full-height edges of docked columns go into the left buffer, which moves
                    // only vertically; the edges of other columns scroll both ways.
                    var target = column.IsDocked ? gridDockLeftBuffer : gridBuffer;

                    target.Add(new VertexPositionColor(new Vector3(column.Bounds.Left, 0, 0), GridColor));
                    target.Add(new VertexPositionColor(new Vector3(column.Bounds.Left, column.Bounds.Bottom, 0), GridColor));
                    target.Add(new VertexPositionColor(new Vector3(column.Bounds.Right, 0, 0), GridColor));
                    target.Add(new VertexPositionColor(new Vector3(column.Bounds.Right, column.Bounds.Bottom, 0), GridColor));
                    target.Add(new VertexPositionColor(new Vector3(column.Bounds.Left, column.Bounds.Bottom, 0), GridColor));
                    target.Add(new VertexPositionColor(new Vector3(column.Bounds.Right, column.Bounds.Bottom, 0), GridColor));
                }
                // Only x is reset; y still holds ColumnHeaderHeight, because the column loop never
                // moves it.
                xOffsetFromLeft = (int)RowHeaderWidth;
                // Docked rows come first and stack downward from the column header.
                foreach (var row in Rows.OrderByDescending((row) => row.IsDocked))
                {
                    if (needUpdateChildBounds)
                    {
                        row.Bounds = new Rectangle(xOffsetFromLeft, yOffsetFromTop, totalWidth, row.PreferedHeight);
                        yOffsetFromTop = row.Bounds.Bottom;
                    }
                    // Three segments: the row's top and bottom edges from x 0 to tctXOffset and a
                    // vertical line at tctXOffset, placed in the left buffer.
                    gridDockLeftBuffer.Add(new VertexPositionColor(new Vector3(0, row.Bounds.Top, 0), GridColor));
                    gridDockLeftBuffer.Add(new VertexPositionColor(new Vector3(tctXOffset, row.Bounds.Top, 0), GridColor));
                    gridDockLeftBuffer.Add(new VertexPositionColor(new Vector3(0, row.Bounds.Bottom, 0), GridColor));
                    gridDockLeftBuffer.Add(new VertexPositionColor(new Vector3(tctXOffset, row.Bounds.Bottom, 0), GridColor));
                    gridDockLeftBuffer.Add(new VertexPositionColor(new Vector3(tctXOffset, row.Bounds.Top, 0), GridColor));
                    gridDockLeftBuffer.Add(new VertexPositionColor(new Vector3(tctXOffset, row.Bounds.Bottom, 0), GridColor));

                    // Full-width row edges from x 0 to totalWidth. Docked rows go into the top
                    // buffer, and the others into the scrolled buffer.
                    var target = row.IsDocked ? gridDockTopBuffer : gridBuffer;

                    target.Add(new VertexPositionColor(new Vector3(0, row.Bounds.Top, 0), GridColor));
                    target.Add(new VertexPositionColor(new Vector3(totalWidth, row.Bounds.Top, 0), GridColor));
                    target.Add(new VertexPositionColor(new Vector3(0, row.Bounds.Bottom, 0), GridColor));
                    target.Add(new VertexPositionColor(new Vector3(totalWidth, row.Bounds.Bottom, 0), GridColor));
                    target.Add(new VertexPositionColor(new Vector3(totalWidth, row.Bounds.Top, 0), GridColor));
                    target.Add(new VertexPositionColor(new Vector3(totalWidth, row.Bounds.Bottom, 0), GridColor));
                }
                // Only body cells whose row and column are both docked add lines, to the corner
                // buffer. Header cells and other cells add nothing here.
                foreach (var cell in cells)
                {
                    List<VertexPositionColor> target = null;
                    if (cell is HeaderCell)
                    {
                    }
                    else if (cell.OwnerRow.IsDocked && cell.OwnerColumn.IsDocked)
                    {
                        target = gridDockLeftTopBuffer;
                    }

                    var b = cell.Bounds;
                    if (target != null)
                    {
                        // Eight vertices make four segments: the vertical lines at Left and Right
                        // from 0 to Bottom, and the horizontal lines at Top and Bottom from 0 to
                        // Right.
                        target.Add(new VertexPositionColor(new Vector3(b.Left, 0, 0), GridColor));
                        target.Add(new VertexPositionColor(new Vector3(b.Left, b.Bottom, 0), GridColor));
                        target.Add(new VertexPositionColor(new Vector3(b.Right, 0, 0), GridColor));
                        target.Add(new VertexPositionColor(new Vector3(b.Right, b.Bottom, 0), GridColor));
                        target.Add(new VertexPositionColor(new Vector3(0, b.Top, 0), GridColor));
                        target.Add(new VertexPositionColor(new Vector3(b.Right, b.Top, 0), GridColor));
                        target.Add(new VertexPositionColor(new Vector3(0, b.Bottom, 0), GridColor));
                        target.Add(new VertexPositionColor(new Vector3(b.Right, b.Bottom, 0), GridColor));
                    }
                }
                // The corner header is always in cells, so a count above one means at least one
                // other cell exists. The two segments outline the corner at ColumnHeaderHeight and
                // RowHeaderWidth.
                if (cells.Count > 1)
                {
                    gridDockLeftTopBuffer.Add(new VertexPositionColor(new Vector3(0, ColumnHeaderHeight, 0), GridColor));
                    gridDockLeftTopBuffer.Add(new VertexPositionColor(new Vector3(RowHeaderWidth, ColumnHeaderHeight, 0), GridColor));
                    gridDockLeftTopBuffer.Add(new VertexPositionColor(new Vector3(RowHeaderWidth, 0, 0), GridColor));
                    gridDockLeftTopBuffer.Add(new VertexPositionColor(new Vector3(RowHeaderWidth, ColumnHeaderHeight, 0), GridColor));
                }
                UpdateVertexBuffer(ref gridVertexBuffer, gridBuffer);
                UpdateVertexBuffer(ref gridDockLeftVertexBuffer, gridDockLeftBuffer);
                UpdateVertexBuffer(ref gridDockTopVertexBuffer, gridDockTopBuffer);
                UpdateVertexBuffer(ref gridDockLeftTopVertexBuffer, gridDockLeftTopBuffer);
                // Split by docking. Cells docked in both directions are never translated,
                // column-docked cells go to the left group, row-docked cells go to the top group
                // and the rest scroll freely. The Except calls keep the groups disjoint.
                NotTranslatedCells = cells.Where(c => c.IsColumnDocked && c.IsRowDocked).ToList().AsReadOnly();
                LeftDockedCells = cells.Except(NotTranslatedCells).Where(c => c.IsColumnDocked).ToList().AsReadOnly();
                TopDockedCells = cells.Except(LeftDockedCells).Except(NotTranslatedCells).Where(c => c.IsRowDocked).ToList().AsReadOnly();
                NotDockedCells = cells.Except(TopDockedCells).Except(LeftDockedCells).Except(NotTranslatedCells).ToList().AsReadOnly();
            }
            // Scrolling may go until the last column's or row's leading edge meets the header. For
            // example, a rightmost column Left of 296 with a 36-pixel row header gives MaxScroll.X
            // = 260. With no columns or rows the limit stays 0.
            var maxXOffset = 0f;
            var maxYOffset = 0f;

            if (Columns.Count != 0) maxXOffset = Columns.Max((c) => c.Bounds.Left) - RowHeaderWidth;
            if (Rows.Count != 0) maxYOffset = Rows.Max((r) => r.Bounds.Top) - ColumnHeaderHeight;
            ScrollBar.MaxScroll = new Vector2(maxXOffset, maxYOffset);
            // The translatable area starts after the widest row header cell and the tallest column
            // header cell. It fills the rest of the owner's size and is shared with the scroll
            // bar.
            var rowHeaderWidth = Rows.Count > 0 ? Rows.Max((r) => r.HeaderCell.PreferedWidth) : 0;
            var colHeaderHeight = Columns.Count > 0 ? Columns.Max((c) => c.HeaderCell.PreferedHeight) : 0;
            ScrollBar.TranslatebleArea = TranslatebleArea = new Rectangle(rowHeaderWidth, colHeaderHeight, Owner.Width - rowHeaderWidth, Owner.Height - colHeaderHeight);
            // Cells, columns and rows are raised again after layout, so this second pass sees the
            // bounds and the area just set.
            if (cells.Count > 0) cells.ForEach(c => c.RaiseUpdate());
            if (Columns.Count > 0) Columns.ForEach(c => c.RaiseUpdate());
            if (Rows.Count > 0) Rows.ForEach(c => c.RaiseUpdate());
        }

        /// <summary>
        /// Later draws paint over earlier ones. The order is scrolled cells and lines, then the
        /// left and top docked groups, then the corner, so fixed regions cover the content
        /// scrolling under them. Any exception is logged and returns false without calling
        /// base.Draw.
        /// </summary>
        public override bool Draw(Rectangle clipingRectangle)
        {
            try
            {
                GraphicsDevice.Clear(BackColor);
                // yTransformMatrix keeps only the X translation (top-docked content),
                // xTransformMatrix keeps only the Y translation (left-docked content), and the
                // third keeps none (corner content).
                Matrix yTransformMatrix = TransformMatrix;
                yTransformMatrix.Translation = new Vector3(TransformMatrix.Translation.X, 0, 0);
                Matrix xTransformMatrix = TransformMatrix;
                xTransformMatrix.Translation = new Vector3(0, TransformMatrix.Translation.Y, 0);
                Matrix notTranslateTransformMatrix = TransformMatrix;
                notTranslateTransformMatrix.Translation = new Vector3(0, 0, 0);

                // The half-pixel shift on both axes is applied to the grid line projections only,
                // not to the cells.
                var projectionMatrixTranslation = Matrix.CreateTranslation(-0.5f, -0.5f, 0f);

                DrawVerticesCell(TransformMatrix, NotDockedCells);
                DrawVerticesLineList(TransformMatrix * projectionMatrixTranslation, gridVertexBuffer);
                DrawVerticesCell(xTransformMatrix, LeftDockedCells);
                DrawVerticesCell(yTransformMatrix, TopDockedCells);
                DrawVerticesLineList(xTransformMatrix * projectionMatrixTranslation, gridDockLeftVertexBuffer);
                DrawVerticesLineList(yTransformMatrix * projectionMatrixTranslation, gridDockTopVertexBuffer);
                DrawVerticesCell(notTranslateTransformMatrix, NotTranslatedCells);
                DrawVerticesLineList(notTranslateTransformMatrix * projectionMatrixTranslation, gridDockLeftTopVertexBuffer);

                // The cursor's client position finds the hovered cell, and its value draws an
                // expansion 12 pixels right and 24 below the cursor without scroll translation.
                // With no cell under the cursor, Draw returns early through base.Draw.
                if (IsValueExpansionEnabled)
                {
                    var point = Owner.PointToClient(System.Windows.Forms.Cursor.Position);
                    var pair = getCellFromScreenLocation(point);
                    if (pair == null) { return base.Draw(clipingRectangle); }
                    var cell = pair.Left;
                    if (cell?.Value != null)
                    {
                        cell.Value.DrawValueExpansion(new Point(point.X + 12, point.Y + 24), notTranslateTransformMatrix);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Debug("Exception in Draw: {0}", ex, ex.Message);
                return false;
            }
            return base.Draw(clipingRectangle);
        }

        /// <summary>
        /// Draws a line buffer as LineList primitives, each from two vertices, hence VertexCount /
        /// 2. A null or disposed buffer is skipped. A buffer from another device is also skipped,
        /// and a rebuild is flagged so the next Update recreates it on the current device.
        /// </summary>
        private void DrawVerticesLineList(Matrix matrix, VertexBuffer buffer)
        {
            if (buffer == null) return;
            if (buffer.IsDisposed) return;
            if (buffer.GraphicsDevice != GraphicsDevice)
            {
                needUpdateVertices = true;
                return;
            }
            lock (buffer)
            {
                gridEffect.Projection = matrix * Owner.Ortographic;
                GraphicsDevice.SetVertexBuffer(buffer);
                GraphicsDevice.RasterizerState = gridRasterizerState;
                foreach (var pass in gridEffect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    GraphicsDevice.DrawPrimitives(PrimitiveType.LineList, 0, buffer.VertexCount / 2);
                }
            }
        }

        /// <summary>
        /// Draws the given cells with the scissor-enabled rasterizer state. The scissor rectangle
        /// is saved and restored around the cells' TryDraw calls. An empty or null sequence returns
        /// before touching any device state.
        /// </summary>
        private void DrawVerticesCell(Matrix matrix, IEnumerable<Cell> cells = null)
        {
            if (cells.NullToEmpty().Empty()) return;
            lock (GraphicsDevice.RasterizerState)
            {
                GraphicsDevice.RasterizerState = cellRasterizerState;
                var savedScissorRectangle = GraphicsDevice.ScissorRectangle;
                cells.ForEach((cell) =>
                {
                    cell.TryDraw(matrix);
                });
                GraphicsDevice.ScissorRectangle = savedScissorRectangle;
            }
        }

        public Row AddRow(string name)
        {
            var row = new Row(this) { Name = name };
            AddRow(row);
            return row;
        }

        /// <summary>
        /// Appends the row without checking for duplicates and flags a full relayout. The sorted
        /// Rows view places it by RowSorter.
        /// </summary>
        public void AddRow(Row row)
        {
            rows.Add(row);
            needUpdateVertices = needUpdateChildBounds = true;
        }

        public Column AddColumn(string name)

        {
            var column = new Column(this) { Name = name };
            AddColumn(column);
            return column;
        }

        public void AddColumn(Column column)
        {
            columns.Add(column);
            needUpdateVertices = needUpdateChildBounds = true;
        }

        /// <summary>
        /// Null is ignored. The row is disposed even when it was not in this grid, but the relayout
        /// is flagged only when it was actually removed.
        /// </summary>
        public void RemoveRow(Row row)
        {
            if (row == null) return;
            if (rows.Contains(row))
            {
                rows.Remove(row);
                needUpdateChildBounds = needUpdateVertices = true;
            }
            row.Dispose();
        }

        /// <summary>
        /// Same as RemoveRow: disposal happens whether or not the column belonged to this grid.
        /// </summary>
        public void RemoveColumn(Column column)
        {
            if (column == null) return;
            if (columns.Contains(column))
            {
                columns.Remove(column);
                needUpdateChildBounds = needUpdateVertices = true;
            }
            column.Dispose();
        }
        #region Input

        /// <summary>
        /// Maps a client point to the cell under it, plus the point relative to that cell's
        /// top-left. The point is inverted once through each of the four transforms, and each cell
        /// kind is tested with the transform it is drawn with. For example, a cell at (136,72) hit
        /// at transformed (150,80) gives (14,8). Returns null when no cell is hit.
        /// </summary>
        private Pair<Cell, Point> getCellFromScreenLocation(System.Drawing.Point location)
        {
            Cell foundCell = null;
            Matrix yTransformMatrix = TransformMatrix;
            yTransformMatrix.Translation = new Vector3(TransformMatrix.Translation.X, 0, 0);
            Matrix xTransformMatrix = TransformMatrix;
            xTransformMatrix.Translation = new Vector3(0, TransformMatrix.Translation.Y, 0);
            Matrix notTranslateTransformMatrix = TransformMatrix;
            notTranslateTransformMatrix.Translation = new Vector3(0, 0, 0);
            // cursorRectX undoes only the X scroll, for cells drawn with yTransformMatrix;
            // cursorRectY undoes only the Y scroll. Each rectangle is one pixel, so Intersect
            // gives the hit pixel itself.
            Vector2 position = Vector2.Transform(new Vector2(location.X, location.Y), Matrix.Invert(TransformMatrix));
            Vector2 cursorTransformedX = Vector2.Transform(new Vector2(location.X, location.Y), Matrix.Invert(yTransformMatrix));
            Vector2 cursorTransformedY = Vector2.Transform(new Vector2(location.X, location.Y), Matrix.Invert(xTransformMatrix));
            Vector2 cursorTransformedNoTranslate = Vector2.Transform(new Vector2(location.X, location.Y), Matrix.Invert(notTranslateTransformMatrix));
            var cursorRect = new Rectangle((int)position.X, (int)position.Y, 1, 1);
            var cursorRectY = new Rectangle((int)cursorTransformedY.X, (int)cursorTransformedY.Y, 1, 1);
            var cursorRectX = new Rectangle((int)cursorTransformedX.X, (int)cursorTransformedX.Y, 1, 1);
            var cursorRectNoTranslate = new Rectangle((int)cursorTransformedNoTranslate.X, (int)cursorTransformedNoTranslate.Y, 1, 1);
            var cells = Cells.ToList();
            var headerCells = cells.OfType<HeaderCell>().ToList();
            var otherHeaderCells = cells.Except(headerCells).ToList();
            // The corner header is tested first, untranslated. In this case the pair carries the
            // intersection location directly rather than an offset from the cell.
            var result = Rectangle.Intersect(HeaderCell.Bounds, cursorRectNoTranslate);
            if (!result.IsEmpty) { return new Pair<Cell, Point>(HeaderCell, result.Location); }
            else
            {
                // The first match wins, in this order: docked headers, column headers, row
                // headers, body cells docked in both directions, column-docked cells, row-docked
                // cells and finally free cells. Fixed regions therefore win over scrolled cells
                // underneath them.
                if (foundCell == null)
                {
                    foundCell = headerCells.Where(c => c.IsDocked).FirstOrDefault(c => c.Bounds.Intersects(cursorRectNoTranslate));
                    if (foundCell != null)
                    {
                        result = Rectangle.Intersect(foundCell.Bounds, cursorRectNoTranslate);
                    }
                }
                if (foundCell == null)
                {
                    foundCell = headerCells.Where(c => c.OwnerColumn != null).FirstOrDefault(c => c.Bounds.Intersects(cursorRectX));
                    if (foundCell != null)
                    {
                        result = Rectangle.Intersect(foundCell.Bounds, cursorRectX);
                    }
                }
                if (foundCell == null)
                {
                    foundCell = headerCells.Where(c => c.OwnerRow != null).FirstOrDefault(c => c.Bounds.Intersects(cursorRectY));
                    if (foundCell != null)
                    {
                        result = Rectangle.Intersect(foundCell.Bounds, cursorRectY);
                    }
                }
                if (foundCell == null)
                {
                    foundCell = otherHeaderCells.Where(c => c.OwnerColumn.IsDocked && c.OwnerRow.IsDocked).FirstOrDefault(c => c.Bounds.Intersects(cursorRectNoTranslate));
                    if (foundCell != null)
                    {
                        result = Rectangle.Intersect(foundCell.Bounds, cursorRectNoTranslate);
                    }
                }
                if (foundCell == null)
                {
                    foundCell = otherHeaderCells.Where(c => c.OwnerColumn.IsDocked).FirstOrDefault(c => c.Bounds.Intersects(cursorRectY));
                    if (foundCell != null)
                    {
                        result = Rectangle.Intersect(foundCell.Bounds, cursorRectY);
                    }
                }
                if (foundCell == null)
                {
                    foundCell = otherHeaderCells.Where(c => c.OwnerRow.IsDocked).FirstOrDefault(c => c.Bounds.Intersects(cursorRectX));
                    if (foundCell != null)
                    {
                        result = Rectangle.Intersect(foundCell.Bounds, cursorRectX);
                    }
                }
                if (foundCell == null)
                {
                    foundCell = otherHeaderCells.FirstOrDefault(c => c.Bounds.Intersects(cursorRect));
                    if (foundCell != null)
                    {
                        result = Rectangle.Intersect(foundCell.Bounds, cursorRect);
                    }
                }
                return foundCell != null ? new Pair<Cell, Point>(foundCell, new Point(result.Location.X - foundCell.Bounds.Location.X, result.Location.Y - foundCell.Bounds.Location.Y)) : null;
            }
        }

        /// <summary>
        /// A cell that handles the press consumes it. Otherwise a left press on a cell becomes the
        /// drag-selection anchor.
        /// </summary>
        protected override bool MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            var pair = getCellFromScreenLocation(e.Location);
            if (pair != null && pair.Left != null)
            {
                if (pair.Left.MouseDown(this, new System.Windows.Forms.MouseEventArgs(e.Button, e.Clicks, pair.Right.X, pair.Right.Y, e.Delta))) return true;
                if (e.Button == System.Windows.Forms.MouseButtons.Left) multyCellSelectionStartCell = pair.Left;
            }
            return base.MouseDown(sender, e);
        }

        /// <summary>
        /// Releasing the left button during a drag only ends the drag and consumes the event, so
        /// the cell's MouseUp is not called then.
        /// </summary>
        protected override bool MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left && multyCellSelectionStartCell != null)
            {
                multyCellSelectionStartCell = null;
                return true;
            }
            var pair = getCellFromScreenLocation(e.Location);
            if (pair != null && pair.Left != null) if (pair.Left.MouseUp(this, new System.Windows.Forms.MouseEventArgs(e.Button, e.Clicks, pair.Right.X, pair.Right.Y, e.Delta))) return true;
            return base.MouseUp(sender, e);
        }

        protected override bool MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            {
                if (Owner.InvokeRequired) { }
                try
                {
                    // During a left drag, every plain cell (exact type Cell, so header cells are
                    // excluded) inside the row and column index box from the anchor to the hovered
                    // cell is selected, and all others are unselected. For example, anchor (row 2,
                    // col 1) to (row 4, col 3) selects 9 cells. Hovering over the anchor itself
                    // changes nothing.
                    var pair = getCellFromScreenLocation(e.Location);
                    if (e.Button == System.Windows.Forms.MouseButtons.Left && multyCellSelectionStartCell != null)
                    {
                        if (pair != null)
                        {
                            if (pair.Left == multyCellSelectionStartCell) return true;
                            var minRowIndex = Math.Min(multyCellSelectionStartCell.RowIndex, pair.Left.RowIndex);
                            var maxRowIndex = Math.Max(multyCellSelectionStartCell.RowIndex, pair.Left.RowIndex);
                            var minColumnIndex = Math.Min(multyCellSelectionStartCell.ColumnIndex, pair.Left.ColumnIndex);
                            var maxColumnIndex = Math.Max(multyCellSelectionStartCell.ColumnIndex, pair.Left.ColumnIndex);
                            CellsInternal.Where((c) => c.GetType() == typeof(Cell)).ToList().ForEach((c) =>
                            {
                                if (c.RowIndex <= maxRowIndex && c.RowIndex >= minRowIndex && c.ColumnIndex <= maxColumnIndex && c.ColumnIndex >= minColumnIndex) c.Select(false);
                                else c.Unselect(false);
                            });
                            multyCellSelectionStartCell.Select();
                        }
                        return true;
                    }
                    if (pair != null && pair.Left != null) if (pair.Left.MouseMove(this, new System.Windows.Forms.MouseEventArgs(e.Button, e.Clicks, pair.Right.X, pair.Right.Y, e.Delta))) return true;
                }
                catch (Exception ex)
                {
                    Log.Debug("Exception in MouseMove: {0}", ex, ex.Message);
                }

                return base.MouseMove(sender, e);
            }
        }

        /// <summary>
        /// Acts only when no drag anchor is set or the anchor is the clicked cell. If the cell does
        /// not handle a left click, all cells are unselected and this one is selected. A left click
        /// on no cell clears cell, row and column selection.
        /// </summary>
        protected override bool MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            var pair = getCellFromScreenLocation(e.Location);
            if (pair != null && pair.Left != null)
            {
                if (multyCellSelectionStartCell == null || multyCellSelectionStartCell == pair.Left)
                {
                    if (pair.Left.MouseClick(this, new System.Windows.Forms.MouseEventArgs(e.Button, e.Clicks, pair.Right.X, pair.Right.Y, e.Delta))) return true;
                    if (e.Button == System.Windows.Forms.MouseButtons.Left)
                    {
                        Cells.ForEach(cell => cell.Unselect(false));
                        pair.Left.Select();
                        return true;
                    }
                }
            }
            else if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                CellsInternal.ForEach(cell => cell.Unselect(false));
                RowsInternal.ForEach(row => row.Unselect(false));
                ColumnsInternal.ForEach(column => column.Unselect(false));
                needUpdateVertices = true;
            }
            return base.MouseClick(sender, e);
        }

        /// <summary>
        /// Forwards the double-click to the cell under the cursor with cell-local coordinates;
        /// unhandled events fall through to the base.
        /// </summary>
        protected override bool MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            var pair = getCellFromScreenLocation(e.Location);
            if (pair != null && pair.Left != null) if (pair.Left.MouseDoubleClick(this, new System.Windows.Forms.MouseEventArgs(e.Button, e.Clicks, pair.Right.X, pair.Right.Y, e.Delta))) return true;
            return base.MouseDoubleClick(sender, e);
        }


        protected override bool MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            var pair = getCellFromScreenLocation(e.Location);
            if (pair != null && pair.Left != null) if (pair.Left.MouseWheel(this, new System.Windows.Forms.MouseEventArgs(e.Button, e.Clicks, pair.Right.X, pair.Right.Y, e.Delta))) return true;
            return base.MouseWheel(sender, e);
        }

        /// <summary>
        /// Copies the theme colours and then forces a rebuild, because GridColor is stored in the
        /// line vertices. Returns true even when no theme is set.
        /// </summary>
        protected override bool ThemeChanged(IGUITheme theme)
        {
            if (Theme != null)
            {
                BackColor = Theme.BackColorTools.FromWindowsColor();
                ForeColor = Theme.ForeColor.FromWindowsColor();
                GridColor = Theme.XNADataGridViewGridColor.FromWindowsColor();
                HeaderCellColor = Theme.XNADataGridViewHeaderCellColor.FromWindowsColor();
                HeaderCellSelectedColor = Theme.XNADataGridViewHeaderCellSelectedColor.FromWindowsColor();
                CellColor = Theme.XNADataGridViewCellBackColor.FromWindowsColor();
                CellNullColor = Theme.XNADataGridViewCellNullColor.FromWindowsColor();
                CellSelectedColor = Theme.XNADataGridViewCellSelectedColor.FromWindowsColor();
                RecalculateAll();
            }
            return true;
        }

        /// <summary>
        /// Selection of everything goes through the corner header cell's Select.
        /// </summary>
        public override void SelectAll()
        {
            HeaderCell.Select();
        }

        #endregion
    }
}
