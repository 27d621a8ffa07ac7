/*
 * Lays out and draws a list view as a grid of fixed-size icon cells grouped under caption rows,
 * rendering with XNA and taking input from Windows Forms. Update walks the groups in name order
 * and stacks each group's caption and rows of icons from top to bottom. It gathers a horizontal
 * separator line for each named caption into a vertex buffer, then sizes the scroll bar from the
 * resulting bounds. Draw renders only the icons and groups that meet the clip area, then the
 * separator lines and a tooltip. Mouse events are mapped through the inverse transform to the icon
 * or group under the cursor and forwarded in that item's local coordinates before falling back to
 * the base mode.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LumosLIB.Tools;
using LumosLIB.XNA;
using Lumos.GUI.Themes;
using Microsoft.Xna.Framework.Graphics;
using Color = Microsoft.Xna.Framework.Color;
using Matrix = Microsoft.Xna.Framework.Matrix;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Vector3 = Microsoft.Xna.Framework.Vector3;
using VertexBuffer = Microsoft.Xna.Framework.Graphics.VertexBuffer;
using org.symefen.lumos.XNAViews.ListView.Mode.Icon_;
using org.symefen.lumos.XNAViews.Tools;
using Point = Microsoft.Xna.Framework.Point;





namespace org.symefen.lumos.XNAViews.ListView.Mode
{
    public class IconMode : AbstractDrawMode
    {
        /// <summary>
        /// Icons in insertion order; callers see them through Icons, which sorts a fresh copy on
        /// each access.
        /// </summary>
        private readonly List<Icon_.Icon> icons = new List<Icon_.Icon>();
        public List<Group> groups = new List<Group>();
        public Comparer IconSorter = Comparer.EmptyString;

        /// <summary>
        /// Cell geometry in pixels: with these defaults a cell is 32 + 48 * 2 = 128 wide and 48 +
        /// 32 + 60 = 140 high.
        /// </summary>
        public int IconWidth = 32;
        public int IconHeight = 32;
        public int IconPaddingSides = 48;
        public int IconPaddingTop = 48;
        public int IconPaddingBottom = 60;
        public int IconPaddingText = 8;
        public int GroupCaptionHeight = 16;

        /// <summary>
        /// Default colors, replaced from the theme in ThemeChanged when a theme is set.
        /// </summary>
        public Color BackColor = Color.Black;
        public Color SelectionGridColor = new Color(0.4f, 0.4f, 0.4f);
        public Color IconColor = new Color(0.2f, 0.2f, 0.2f);
        public Color IconSelectedColor = new Color(0.25f, 0.25f, 0.25f);
        public Color HighlightColor = new Color(1f, 0f, 0f, 0.25f);
        public Color ToolTipColor = new Color(1f, 0f, 0f, 0.25f);
        public Color GroupForeColor = Color.White;
        public Color ForeColor = Color.White;

        /// <summary>
        /// Culling is turned off in the constructor so the separator lines are drawn whatever their
        /// winding.
        /// </summary>
        private RasterizerState gridRasterizerState = new RasterizerState();

        private BasicEffect groupEffect;
        private VertexBuffer groupVertexBuffer;

        /// <summary>
        /// Raised when selection, the icon set, size or theme changes; this class only sets these
        /// flags and never reads them.
        /// </summary>
        internal bool needUpdateVertices;
        internal bool needUpdateChildBounds;

        /// <summary>
        /// Icon keys in display order, recorded by Update only when every icon already has bounds,
        /// so that the next Update can detect a reordering.
        /// </summary>
        private string[] _lastIconOrder;

        /// <summary>
        /// Rebuilt and re-sorted on every read: first by group name, then by IconSorter within a
        /// group.
        /// </summary>
        private List<Icon_.Icon> IconsInternal =>
            icons.OrderBy(i => i.Group.Name).ThenBy(i => i, IconSorter).ToList();

        public virtual ReadOnlyCollection<Icon_.Icon> Icons => IconsInternal.AsReadOnly();

        /// <summary>
        /// The getter snapshots the currently selected icons in sorted order. The setter selects
        /// each given icon but does not unselect the others.
        /// </summary>
        public ReadOnlyCollection<Icon_.Icon> SelectedIcons
        {
            get => Icons.Where(i => i.IsSelected).ToList().AsReadOnly();
            set
            {
                value.ForEach(i => i.Select(false, false));
                needUpdateVertices = true;
                RaiseSelectedIconChanged();
                InvalidateOwner();
            }
        }

        public event EventHandler SelectedIconsChanged;

        /// <summary>
        /// Invalidates the owner before notifying, so handlers run with a redraw already requested.
        /// </summary>
        internal void RaiseSelectedIconChanged()
        {
            InvalidateOwner();
            if (SelectedIconsChanged != null) SelectedIconsChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// One entry per distinct group name, in the order the group first appears in the unsorted
        /// icon list. Groups with no icons never appear here.
        /// </summary>
        internal ReadOnlyCollection<Group> GroupsInternal => icons.Select(i => i.Group)
            .DistinctBy(g => g.Name).ToList().AsReadOnly();
        public virtual ReadOnlyCollection<Group> Groups => GroupsInternal;

        /// <summary>
        /// Integer division. A 500-pixel-wide owner with 128-pixel cells gives 3 columns. An owner
        /// narrower than one cell gives 0, and Update then places each icon on its own row.
        /// </summary>
        public int Columns => Owner.Width / TotalIconWidth;

        public int TotalIconWidth => IconWidth + IconPaddingSides * 2;
        public int TotalIconHeight => IconPaddingTop + IconHeight + IconPaddingBottom;

        public int IconsCount => icons.Count;

        public bool IsToolTipEnabled { get; set; }

        #region Constructors

        /// <summary>
        /// The default name "DataGrid" is passed on to the base mode.
        /// </summary>
        public IconMode() : this("DataGrid")
        {
        }

        protected IconMode(string name) : base(name)
        {
            gridRasterizerState.CullMode = CullMode.None;
            IsToolTipEnabled = true;
        }

        #endregion

        #region Overrides

        protected override void OnGraphicsDeviceChangedEvent(object sender, EventArgs e)
        {
            // groupEffect is created only here. DrawVerticesLineList relies on it, so it depends
            // on this having run for the current device.
            groupEffect = new BasicEffect(GraphicsDevice);
            groupEffect.VertexColorEnabled = true;
        }

        internal override void RunTest()
        {
            // Fills the view with 30 icons spread over three named groups, then 30 ungrouped icons
            // with long names.
            for (var i = 0; i < 30; i++)
                AddIcon(string.Format("Icon{0}", i), string.Format("Group{0}", i % 3));

            for (var i = 30; i < 60; i++) AddIcon(string.Format("Icon with a large Name{0}", i), "");
        }

        public void RecalculateAll()
        {
            needUpdateVertices = needUpdateChildBounds = true;
        }

        protected override void Update()
        {
            // Text can't be measured without a font, so layout is skipped until the owner has one.
            if (Owner.ScaleFont == null) return;
            var groups = Groups.OrderBy(g => g.Name).ToList().AsReadOnly();

            var visibleArea = GetVisibleArea(Owner.Bounds.ToXnaRectangle());

            var vertices = new List<VertexPositionColor>();


            // arrange the icons
            var arrangeNeeded = false;
            // The order check runs only once every icon has been placed. The first time, there is
            // no earlier order, so the order is just recorded. Later, any difference (for example
            // a changed sorter or an icon inserted mid-list) forces a full re-layout.
            if (Icons.Count(i => i.TotalBounds.IsEmpty) == 0)
            {
                var newLastOrder = Icons.Where(i => !i.TotalBounds.IsEmpty).Select(i => i.Key).ToArray();
                if (_lastIconOrder != null) arrangeNeeded = !newLastOrder.SequenceEqual(_lastIconOrder);
                _lastIconOrder = newLastOrder;
            }

            var lastY = 0;
            var fontHight = Owner.ScaleFont.MeasureString("Q").Y;
            // Stays true unless the only group already has bounds. In that case layout resumes at
            // that group's Y, and the separator buffer is left as it is.
            var normalMode = true;
            foreach (var group in groups)
            {
                if (groups.Count == 1 && !group.TotalBounds.IsEmpty)
                {
                    lastY = group.TotalBounds.Y;
                    normalMode = false;
                }

                // A caption row takes the full visible width and the text height. The two vertices
                // form one line at its vertical middle, running from 5 pixels right of the caption
                // text to 4 pixels short of the right edge.
                if (!string.IsNullOrWhiteSpace(group.Name) && group.Icons.Count > 0)
                {
                    var txtSize = Owner.ScaleFont.MeasureString(group.Name);
                    group.TotalBounds = new Rectangle(0, lastY, visibleArea.Right, (int) txtSize.Y);
                    group.RaiseUpdate(true);

                    vertices.Add(new VertexPositionColor(
                        new Vector3(5 + group.TextBounds.Right, group.TotalBounds.Y + group.TotalBounds.Height / 2, 0),
                        GroupForeColor));
                    vertices.Add(new VertexPositionColor(
                        new Vector3(group.TotalBounds.Right - 4, group.TotalBounds.Y + group.TotalBounds.Height / 2, 0),
                        GroupForeColor));
                    lastY += (int) txtSize.Y;
                }

                var lastX = 0;
                var column = 0;

                // Fast mode keeps existing positions and places only icons without bounds. It is
                // allowed only for a single unnamed group that has no bounds yet and only when the
                // order has not changed.
                var fastMode = groups.Count == 1 && group.TotalBounds.IsEmpty &&
                               string.IsNullOrWhiteSpace(group.Name);
                if (arrangeNeeded) fastMode = false;
                if (fastMode)
                {
                    // If the first icon of the second row (index Columns) still sits at Y 0, the
                    // column count no longer matches the stored layout, so everything is
                    // re-placed.
                    if (Columns < group.Icons.Count)
                        if (group.Icons[Columns].TotalBounds.Y == 0)
                            fastMode = false;
                }

                if (fastMode)
                {
                    // Likewise, any icon in the first row that is not at Y 0 means the stored
                    // layout is stale.
                    for (var i = 0; i < Columns; i++)
                        if (i < group.Icons.Count)
                            if (group.Icons[i].TotalBounds.Y != 0)
                            {
                                fastMode = false;
                                break;
                            }
                }

                var lastIcon = group.Icons.Last();

                // Cells are placed left to right. After Columns cells, or after the group's last
                // icon, the cursor returns to X 0 below the cell just placed. Example with 3
                // columns: X 0, 128, 256, then the fourth icon goes to X 0, Y 140. Closing the
                // last row means the next group's caption starts below it.
                foreach (var icon in group.Icons)
                {
                    if (!fastMode || icon.TotalBounds.IsEmpty)
                        icon.TotalBounds = new Rectangle(lastX, lastY, IconWidth + IconPaddingSides * 2,
                            IconHeight + IconPaddingTop + IconPaddingBottom);

                    lastX = icon.TotalBounds.Right;

                    column++;
                    if (column >= Columns || lastIcon == icon)
                    {
                        column = 0;
                        lastX = 0;
                        lastY = icon.TotalBounds.Bottom;
                    }
                }

                // Runs after each group with the lines gathered so far, so after the loop the
                // buffer holds the lines of every named group.
                if (normalMode) UpdateVertexBuffer(ref groupVertexBuffer, vertices);
            }

            calculateScrollBar();
        }

        private void calculateScrollBar()
        {
            var fontHight = Owner.ScaleFont.MeasureString("Q").Y;

            // With no icons there is nothing to scroll, and the scroll bar is left unchanged.
            var iconGroup = Icons.NullToEmpty();
            if (iconGroup.Empty()) return;

            // Despite its name, this is the largest top edge among the icons, so scrolling can go
            // until the last row's top reaches the view's top.
            var maxAvailableWidth = iconGroup.Max(i => i.TotalBounds.Top);

            var iconHeight = iconGroup.FirstOrDefault().TotalBounds.Height;
            var rect = ScrollBar.TranslatebleArea;
            var max = ScrollBar.MaxScroll;
            // The view height is rounded down to whole rows, minus one. Example: height 500 with
            // 140-pixel cells gives 500 / 140 = 3 rows, so 420 - 1 = 419.
            ScrollBar.TranslatebleArea =
                new Rectangle(0, 0, Owner.Width, Owner.Height / iconHeight * iconHeight - 1);
            ScrollBar.MaxScroll = new Vector2(0, Math.Max(0, maxAvailableWidth));

            // The scroll bar is refreshed, and its track redrawn, only when the area or the
            // maximum actually changed.
            if (!rect.Equals(ScrollBar.TranslatebleArea) || !max.Equals(ScrollBar.MaxScroll))
            {
                ScrollBar.Update();
                Owner.Invalidate(ScrollBar.TrackV.ToRectangle());
            }
        }

        #endregion

        #region Drawing

        public override bool Draw(Rectangle clipingRectangle)
        {
            try
            {
                GraphicsDevice.Clear(BackColor);

                // A copy of the transform without translation, so the tooltip follows the cursor
                // in screen space instead of scrolling with the content.
                var tMatrix = TransformMatrix;
                tMatrix.Translation = new Vector3(0, 0, 0);
                // The half-pixel shift puts the one-pixel separator lines on pixel centers.
                var gridOffsetTranslation = Matrix.CreateTranslation(-.5f, -.5f, 0);
                var timer = new Stopwatch();
                var visibleArea = GetVisibleArea(clipingRectangle);

                timer.Start();
                // Only items that meet the clip area are drawn. Captions and lines follow the
                // icons, and the tooltip comes last so it sits on top.
                DrawIcons(TransformMatrix, Icons.Where(i => i.TotalBounds.Intersects(visibleArea)).ToList());
                timer.Stop();
                DrawGroups(TransformMatrix, Groups.Where(g => g.TotalBounds.Intersects(visibleArea)).ToList());
                DrawVerticesLineList(TransformMatrix * gridOffsetTranslation, groupVertexBuffer);

                if (IsToolTipEnabled)
                {
                    var cursor = Owner.PointToClient(Cursor.Position);
                    var icon = GetIconFromScreenLocation(cursor);
                    // Returns the same base result as the normal path when no icon is under the
                    // cursor.
                    if (icon == null) return base.Draw(clipingRectangle);

                    var hitedIcon = icon.Left;
                    // The tooltip is drawn 12 pixels right of and 24 pixels below the cursor.
                    hitedIcon?.DrawToolTip(new Point(cursor.X + 12, cursor.Y + 24), tMatrix);
                }
            }
            catch (Exception e)
            {
                // Any drawing failure is logged and reported as false, and the base drawing is
                // skipped.
                Log.Debug("Exception in Draw: {0}", e, e.Message);
                return false;
            }
            

            return base.Draw(clipingRectangle);
        }

        private void DrawVerticesLineList(Matrix matrix, VertexBuffer buffer)
        {
            if (buffer == null) return;
            if (buffer.IsDisposed) return;

            // Locks the buffer for the whole draw while it is bound to the device.
            lock (buffer)
            {
                groupEffect.Projection = matrix * Owner.Ortographic;

                GraphicsDevice.SetVertexBuffer(buffer);
                GraphicsDevice.RasterizerState = gridRasterizerState;


                foreach (var pass in groupEffect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    // A line list uses two vertices per segment, so the primitive count is half
                    // the vertex count.
                    GraphicsDevice.DrawPrimitives(PrimitiveType.LineList, 0, buffer.VertexCount / 2);
                }
            }
        }

        #endregion


        private void DrawIcons(Matrix matrix, IEnumerable<Icon_.Icon> icons = null)
        {
            if (!icons.NullToEmpty().Empty())
                lock (GraphicsDevice.RasterizerState)
                {
                    // The scissor rectangle is saved and restored so that a change made while
                    // drawing one icon does not affect drawing that follows.
                    var scissorRect = GraphicsDevice.ScissorRectangle;
                    icons.ForEach(icon => { icon.TryDraw(matrix); });
                    GraphicsDevice.ScissorRectangle = scissorRect;

                    
                }
        }

        private void DrawGroups(Matrix matrix, IEnumerable<Group> groups = null)
        {
            if (!icons.NullToEmpty().Empty())
                lock (GraphicsDevice.RasterizerState)
                {
                    // Saves and restores the scissor rectangle around the group drawing for the
                    // same reason as in DrawIcons.
                    var scissorRect = GraphicsDevice.ScissorRectangle;
                    groups.ForEach(group => { group.TryDraw(matrix); });
                    GraphicsDevice.ScissorRectangle = scissorRect;


                }
        }

       
        /// <summary>
        /// Builds the icon with this mode as its owner and sets its image. This overload does not
        /// touch the icon list itself; only the internal overload below adds to it.
        /// </summary>
        public Icon_.Icon AddIcon(string name, string group = "", Bitmap image = null, string key="")
        {
            var icon = new Icon_.Icon(this, name, group, key);
            icon.SetImage(key, image);
            return icon;
        }

        internal void AddIcon(Icon_.Icon icon)
        {
            // Layout is recomputed immediately, so each added icon gets bounds before the next one
            // arrives.
            icons.Add(icon);
            Update();
            InvalidateOwner();
        }

        public void RemoveIcon(Icon_.Icon icon)
        {
            // A null icon is ignored. An icon not in the list is still disposed.
            if (icon == null) return;
            if (icons.Contains(icon))
            {
                icons.Remove(icon);
                needUpdateChildBounds = needUpdateVertices = true;
            }

            icon.Dispose();
            Update();
        }

        public void Clear()
        {
            // Icons are only dropped from the list. Unlike RemoveIcon, nothing is disposed and
            // Update is not called here.
            icons.Clear();
            needUpdateVertices = needUpdateChildBounds = true;
            InvalidateOwner();
        }

        public Pair<Icon_.Icon, Point> GetIconFromScreenLocation(System.Drawing.Point location)
        {
            Icon_.Icon hitedIcon = null;
            // The inverse transform maps the client point into layout space, undoing scroll and
            // scale, so it can be compared with icon bounds.
            var transLocation =
                Vector2.Transform(new Vector2(location.X, location.Y), Matrix.Invert(TransformMatrix));
            var cursorRect = new Rectangle((int) transLocation.X, (int) transLocation.Y, 1, 1);

            var icons = Icons.ToArray();
            var intersection = Rectangle.Empty;
            {
                if (hitedIcon == null)
                {
                    // The first icon in sorted order whose bounds contain the point wins. The
                    // returned point is relative to the icon's top-left. Example: an icon at (128,
                    // 140) hit at (150, 200) gives (22, 60). Null means no icon is under the
                    // point.
                    hitedIcon = icons.FirstOrDefault(i => i.TotalBounds.Intersects(cursorRect));
                    if (hitedIcon != null) intersection = Rectangle.Intersect(hitedIcon.TotalBounds, cursorRect);
                }
            }

            return hitedIcon != null
                ? new Pair<Icon_.Icon, Point>(hitedIcon, new Point(intersection.Location.X - hitedIcon.TotalBounds.Location.X,
                    intersection.Location.Y - hitedIcon.TotalBounds.Location.Y))
                : null;
        }

        /// <summary>
        /// Uses the same inverse-transform hit test as for icons, but against group caption bounds.
        /// </summary>
        public Pair<Group, Point> GetGroupFromScreenLocation(System.Drawing.Point location)
        {
            Group hitedGroup = null;
            var transLocation =
                Vector2.Transform(new Vector2(location.X, location.Y), Matrix.Invert(TransformMatrix));
            var cursorRect = new Rectangle((int) transLocation.X, (int) transLocation.Y, 1, 1);

            var groups = Groups.ToList();
            var intersection = Rectangle.Empty;
            {
                if (hitedGroup == null)
                {
                    hitedGroup = groups.ToArray().FirstOrDefault(g => g.TotalBounds.Intersects(cursorRect));
                    if (hitedGroup != null) intersection = Rectangle.Intersect(hitedGroup.TotalBounds, cursorRect);
                }
            }

            return hitedGroup != null
                ? new Pair<Group, Point>(hitedGroup,
                    new Point(intersection.Location.X - hitedGroup.TotalBounds.Location.X,
                        intersection.Location.Y - hitedGroup.TotalBounds.Location.Y))
                : null;
        }


        #region InputEvents

        protected override bool MouseDown(object sender, MouseEventArgs e)
        {
            // Icons take precedence: the group is tried only when no icon consumes the event. Each
            // handler receives the position in its own local coordinates.
            var icon = GetIconFromScreenLocation(e.Location);
            if (icon != null && icon.Left != null)
                if (icon.Left.MouseDown(this,
                    new MouseEventArgs(e.Button, e.Clicks, icon.Right.X, icon.Right.Y, e.Delta)))
                    return true;

            var group = GetGroupFromScreenLocation(e.Location);
            if (group != null && group.Left != null)
                if (group.Left.MouseDown(this,
                    new MouseEventArgs(e.Button, e.Clicks, group.Right.X, group.Right.Y, e.Delta)))
                    return true;

            return base.MouseDown(sender, e);
        }

        protected override bool MouseUp(object sender, MouseEventArgs e)
        {
            var icon = GetIconFromScreenLocation(e.Location);
            if (icon != null && icon.Left != null)
                if (icon.Left.MouseUp(this,
                    new MouseEventArgs(e.Button, e.Clicks, icon.Right.X, icon.Right.Y, e.Delta)))
                    return true;

            var group = GetGroupFromScreenLocation(e.Location);
            if (group != null && group.Left != null)
                if (group.Left.MouseUp(this,
                    new MouseEventArgs(e.Button, e.Clicks, group.Right.X, group.Right.Y, e.Delta)))
                    return true;

            return base.MouseUp(sender, e);
        }

        protected override bool MouseMove(object sender, MouseEventArgs e)
        {
            // Hover is tracked from the current cursor position, not e.Location. Hovered items no
            // longer under the cursor get MouseLeave. The hit item receives e unchanged, unlike
            // the other handlers.
            var globalResult = false;

            var hovered = Icons.Where(i => i.IsHovered);
            var cursor = Owner.PointToClient(Cursor.Position);
            var hitedIcon = GetIconFromScreenLocation(cursor);

            if (hitedIcon == null) hovered.ForEach(i => i.MouseLeave(sender, e));
            if (hitedIcon != null && hitedIcon.Left != null)
            {
                hovered.Where(i => i != hitedIcon.Left).ForEach(i => i.MouseLeave(sender, e));
                if (hitedIcon.Left.MouseMove(this, e))
                    globalResult = true;
            }


            var hovered2 = Groups.Where(g => g.IsHovered);
            var hitedGroup = GetGroupFromScreenLocation(cursor);

            if (hitedGroup == null) hovered2.ForEach(g => g.MouseLeave(sender, e));
            if (hitedGroup != null && hitedGroup.Left != null)
            {
                hovered2.Where(g => g != hitedGroup.Left).ForEach(g => g.MouseLeave(sender, e));
                if (hitedGroup.Left.MouseMove(this, e))
                    globalResult = true;
            }

            // The base handler runs only when neither the icon nor the group consumed the move.
            if (globalResult) return true;

            return base.MouseMove(sender, e);
        }

        protected override bool MouseClick(object sender, MouseEventArgs e)
        {
            var icon = GetIconFromScreenLocation(e.Location);
            if (icon != null && icon.Left != null)
            {
                if (icon.Left.MouseClick(this,
                    new MouseEventArgs(e.Button, e.Clicks, icon.Right.X, icon.Right.Y, e.Delta)))
                    return true;

                // A plain left click on an icon, with no rubber-band selection in progress,
                // replaces the selection. It adds to the selection only when Ctrl is held and
                // MultiSelect is on.
                if (e.Button == MouseButtons.Left)
                    if (SelectionRectangle == Rectangle.Empty)
                    {
                        if (!Owner.PressedKeys.Contains(Keys.ControlKey) || !MultiSelect)
                            Icons.ForEach(icon2 => icon2.Unselect(false, true));
                        icon.Left.Select(true, true);
                        return true;
                    }
            }
            else
            {
                var group = GetGroupFromScreenLocation(e.Location);
                if (group != null && group.Left != null)
                {
                    if (group.Left.MouseClick(this,
                        new MouseEventArgs(e.Button, e.Clicks, group.Right.X, group.Right.Y, e.Delta)))
                        return true;
                } else
                    if (e.Button == MouseButtons.Left)
                    if (SelectionRectangle == Rectangle.Empty)
                    {
                        IconsInternal.ForEach(icon2 => icon2.Unselect(false, true));
                        return needUpdateVertices = true;
                    }
            }


            return base.MouseClick(sender, e);
        }

        protected override bool MouseDoubleClick(object sender, MouseEventArgs e)
        {
            var icon = GetIconFromScreenLocation(e.Location);
            if (icon != null && icon.Left != null)
                if (icon.Left.MouseDoubleClick(this,
                    new MouseEventArgs(e.Button, e.Clicks, icon.Right.X, icon.Right.Y, e.Delta)))
                    return true;

            var group = GetGroupFromScreenLocation(e.Location);
            if (group != null && group.Left != null)
                if (group.Left.MouseDoubleClick(this,
                    new MouseEventArgs(e.Button, e.Clicks, group.Right.X, group.Right.Y, e.Delta)))
                    return true;

            return base.MouseDoubleClick(sender, e);
        }

        protected override bool MouseWheel(object sender, MouseEventArgs e)
        {
            // Wheel scrolling is switched on for the scroll bar before dispatch. The event is
            // always reported as handled, and the base handler is never called.
            ScrollBar.ScrollOnMouseWheel = true;

            var icon = GetIconFromScreenLocation(e.Location);
            if (icon != null && icon.Left != null)
                if (icon.Left.MouseWheel(this,
                    new MouseEventArgs(e.Button, e.Clicks, icon.Right.X, icon.Right.Y, e.Delta)))
                    return true;

            var group = GetGroupFromScreenLocation(e.Location);
            if (group != null && group.Left != null)
                if (group.Left.MouseWheel(this,
                    new MouseEventArgs(e.Button, e.Clicks, group.Right.X, group.Right.Y, e.Delta)))
                    return true;

            return true;
        }

        protected override bool MouseLeave(object sender, EventArgs e)
        {
            // Sends MouseLeave to whichever icon and group lie under the last cursor position.
            var cursor = Owner.PointToClient(Cursor.Position);
            var icon = GetIconFromScreenLocation(cursor);
            if (icon != null && icon.Left != null) icon.Left.MouseLeave(this, e);

            var group = GetGroupFromScreenLocation(cursor);
            if (group != null && group.Left != null) group.Left.MouseLeave(this, e);

            return base.MouseLeave(sender, e);
        }

        protected override bool Resize(object sender, EventArgs e)
        {
            RecalculateAll();
            return base.Resize(sender, e);
        }

        protected override bool SelectionRectanglChanged(object sender, EventArgs e)
        {
            // An empty rectangle leaves the selection as it is and reports the event unhandled.
            if (SelectionRectangle == Rectangle.Empty) return false;

            // Icons touching the rectangle are selected and all others unselected, so the
            // selection always matches the rectangle's current extent.
            Icons.ForEach(i =>
            {
                if (i.TotalBounds.Intersects(SelectionRectangle))
                {
                    if (!i.IsSelected) i.Select(true, true);
                }
                else
                {
                    if (i.IsSelected) i.Unselect(true, true);
                }
            });
            return base.SelectionRectanglChanged(sender, e);
        }

        protected override bool ThemeChanged(IGUITheme theme)
        {
            // Colors are taken from the Theme property, not the theme parameter. Layout is updated
            // and the owner redrawn even when no theme is set.
            if (Theme != null)
            {
                BackColor = Theme.BackColorTools.FromWindowsColor();
                ForeColor = Theme.ForeColor.FromWindowsColor();
                SelectionGridColor = Theme.XNAIconViewSelectionGridColor.FromWindowsColor();
                IconColor = Theme.XNAIconViewIconBackColor.FromWindowsColor();
                IconSelectedColor = Theme.XNAIconViewIconSelectedColor.FromWindowsColor();
                HighlightColor = Theme.XNAIconViewHighlightColor.FromWindowsColor();
                ToolTipColor = Theme.XNAIconViewToolTipColor.FromWindowsColor();
                GroupForeColor = Theme.XNAIconViewGroupForeColor.FromWindowsColor();
                RecalculateAll();
            }

            Update();
            InvalidateOwner();
            return true;
        }

        public override void SelectAll()
        {
            Icons.ForEach(i => i.Select(true, true));
        }

        #endregion
    }
}
