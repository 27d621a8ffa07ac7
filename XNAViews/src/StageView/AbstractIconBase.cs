/*
 * Base class for icons drawn on a stage view. It holds an icon's position, size, text labels and
 * status flags, and reports each changed screen area to the parent view so that only that area is
 * redrawn. Setting Location or Size snaps or clamps the value and then calls GetBounds, which
 * rebuilds the icon rectangle and the three label rectangles; each bounds setter invalidates both
 * the old and the new area. Alias icons are created with this icon as their parent, and
 * invalidation and selection highlighting reach them too. Before drawing, GetIconEffect records
 * the time, sets the shader's background color, and then hands the effect to the subclass.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LumosLIB.Tools;
using LumosLIB.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Color = Microsoft.Xna.Framework.Color;

namespace org.symefen.lumos.XNAViews.StageView {
    public abstract class AbstractIconBase : IIcon {
        #region IIcon implementation

        private float gridSpace = 0f;

        /// <summary>
        /// Null until the icon is attached to a ParentStageView.
        /// </summary>
        public GraphicsDevice GraphicsDevice => ParentStageView?.GraphicsDevice;

        public StageView ParentStageView { get; internal set; }

        /// <summary>
        /// Updated on every GetIconEffect call, so subclasses read the current time in
        /// OnGetIconEffect.
        /// </summary>
        protected float TIME { get; private set; }

        /// <summary>
        /// Setters return early on an equal value, so repeated assignments cause no redraw;
        /// status-like changes invalidate only the icon rectangle, not the labels.
        /// </summary>
        public EDeviceIconDisplayType DisplayType {
            get { return displayType; }
            set {
                if (displayType == value) return;
                displayType = value;
                Invalidate(true);
            }
        }

        /// <summary>
        /// Looked up on every access rather than cached; yields null when the texture manager has
        /// no texture of that name for the current device.
        /// </summary>
        protected Texture2D ImageTexture => TextureManager.getInstance().HasTexture(GraphicsDevice, DisplayImageName, true) ? TextureManager.getInstance().GetTexture(GraphicsDevice, DisplayImageName) : null;

        /// <summary>
        /// Uses a full invalidation (icon plus labels), unlike the status flags below.
        /// </summary>
        public string DisplayImageName {
            get { return displayImageName; }
            set {
                if (displayImageName == value) return;
                displayImageName = value;
                Invalidate();
            }
        }

        public bool ShowForbidden {
            get { return showForbidden; }
            set {
                if (showForbidden == value) return;
                showForbidden = value;
                Invalidate(true);
            }
        }
        public bool ShowWarning {
            get { return showWarning; }
            set {
                if (showWarning == value) return;
                showWarning = value;
                Invalidate(true);
            }
        }
        public bool ShowReset {
            get { return showReset; }
            set {
                if (showReset == value) return;
                showReset = value;
                Invalidate(true);
            }
        }
        public bool ShowEraseLamp {
            get { return showEraseLamp; }
            set {
                if (showEraseLamp == value) return;
                showEraseLamp = value;
                Invalidate(true);
            }
        }
        public bool ShowStartLamp {
            get { return showStartLamp; }
            set {
                if (showStartLamp == value) return;
                showStartLamp = value;
                Invalidate(true);
            }
        }
        public bool ShowUnknowns {
            get { return showUnknowns; }
            set {
                if (showUnknowns == value) return;
                showUnknowns = value;
                Invalidate(true);
            }
        }
        /// <summary>
        /// True when at least one of the six status flags is set.
        /// </summary>
        internal bool ShowStatusOverlay {
            get {
                return ShowForbidden || ShowWarning || ShowReset || ShowEraseLamp || ShowStartLamp || ShowUnknowns;
            }
        }

        /// <summary>
        /// Every color falls back to Transparent while the icon has no parent view.
        /// </summary>
        public virtual Color IconForeColor => ParentStageView?.XnaIconForeColor ?? Color.Transparent;
        public virtual Color IconForeColorSelected => ParentStageView?.XnaIconForeColorSelected ?? Color.Transparent;
        public virtual Color ForegroundColor => Selected ? IconForeColorSelected : IconForeColor;
        public virtual Color IconBackColor => ParentStageView?.XnaIconBackColor ?? Color.Transparent;
        public virtual Color IconBackColorSelected => ParentStageView?.XnaIconBackColorSelected ?? Color.Transparent;
        public virtual Color IconBackColorRelatedSelected => ParentStageView?.XnaIconBackColorRelatedSelected ?? Color.Transparent;
        /// <summary>
        /// Priority is selected, then related-selected (an alias is selected), then the normal back
        /// color.
        /// </summary>
        public virtual Color BackgroundColor => Selected ? IconBackColorSelected : RelatedSelected ? IconBackColorRelatedSelected : IconBackColor;

        /// <summary>
        /// The first font ever assigned is kept in standartfont and used for all label measurements
        /// afterwards; later assignments change only the font returned here. The label bounds are
        /// recomputed so that they exist as soon as a font is known.
        /// </summary>
        public SpriteFont Font {
            get { return this.font; }
            set {
                if (standartfont == null) { standartfont = value; }
                this.font = value;
                TextNameBounds = GetTextNameBounds(GetTextSize(this.standartfont, this.name), this.Bounds);
                TextIdBounds = GetTextIdBounds(GetTextSize(this.standartfont, this.Number), this.Bounds);
                TextSelectionIdBounds = GetTextSelectionIDBounds(GetTextSize(this.standartfont, this.SelectionID), this.Bounds);
            }
        }
        /// <summary>
        /// Both the old and the new rectangle are invalidated, so the area the label leaves and the
        /// area it moves into are both redrawn. The draw position follows the top-left corner.
        /// </summary>
        public RectangleF TextNameBounds {
            get { return textNameBounds; }
            private set {
                if (textNameBounds == value) return;
                var changedBounds = textNameBounds;
                textNameBounds = value;
                TextNamePosition = new Vector2(textNameBounds.Location.X, textNameBounds.Location.Y);
                ParentStageView?.InvalidateTransform(XNATools.ToRectangle(changedBounds));
                ParentStageView?.InvalidateTransform(XNATools.ToRectangle(textNameBounds));
            }
        }
        public Vector2 TextNamePosition { get; private set; }
        public RectangleF TextIdBounds {
            get { return textIdBounds; }
            private set {
                if (textIdBounds == value) return;
                var changedBounds = textIdBounds;
                textIdBounds = value;
                TextIdPosition = new Vector2(textIdBounds.Location.X, textIdBounds.Location.Y);
                ParentStageView?.InvalidateTransform(XNATools.ToRectangle(changedBounds));
                ParentStageView?.InvalidateTransform(XNATools.ToRectangle(textIdBounds));
            }
        }
        public Vector2 TextIdPosition { get; private set; }
        public RectangleF TextSelectionIdBounds {
            get { return textSelectedIdBounds; }
            private set {
                if (textSelectedIdBounds == value) return;
                var changedBounds = textSelectedIdBounds;
                textSelectedIdBounds = value;
                TextSelectionIdPosition = new Vector2(textSelectedIdBounds.Location.X, textSelectedIdBounds.Location.Y);
                ParentStageView?.InvalidateTransform(XNATools.ToRectangle(changedBounds));
                ParentStageView?.InvalidateTransform(XNATools.ToRectangle(textSelectedIdBounds));
            }
        }
        public Vector2 TextSelectionIdPosition { get; private set; }

        /// <summary>
        /// There is no explicit invalidation: a new name whose measured width equals the old one
        /// leaves TextNameBounds unchanged and so triggers no redraw.
        /// </summary>
        public string Name {
            get {
                return this.name;
            }

            set {
                this.name = value;
                TextNameBounds = GetTextNameBounds(GetTextSize(this.standartfont, this.name), this.Bounds);
            }
        }

        public string ID { get; private set; }

        /// <summary>
        /// Unlike Name and Number, this setter also invalidates explicitly, so the area is redrawn
        /// even when the label size stays the same.
        /// </summary>
        public string SelectionID {
            get {
                return this.selectionId;
            }

            set {
                this.selectionId = value;
                TextSelectionIdBounds = GetTextSelectionIDBounds(GetTextSize(this.standartfont, this.SelectionID), this.Bounds);
                Invalidate();
            }
        }

        public virtual string Number {
            get {
                return this.number;
            }

            set {
                this.number = value;
                TextIdBounds = GetTextIdBounds(GetTextSize(this.standartfont, this.Number), this.Bounds);
            }
        }
        /// <summary>
        /// Changed only through Select, which keeps the equality check and invalidation in one
        /// place.
        /// </summary>
        public bool Selected {
            get {
                return selected;
            }
            private set {
                if (this.selected == value) return;
                this.selected = value;
                Invalidate();
            }
        }

        /// <summary>
        /// True only when this icon itself is unselected but at least one of its alias icons is
        /// selected.
        /// </summary>
        public bool RelatedSelected => !Selected && aliasIcons.Any(ai => ai.Selected);

        public void Select(bool select) {
            this.Selected = select;
        }

        /// <summary>
        /// Is 0 without a parent view, which turns off snapping in Location.
        /// </summary>
        public float GridSpace => ParentStageView?.GridSpace ?? 0;

        public RectangleF Bounds {
            get { return bounds; }
            private set {
                if (bounds == value) return;
                var changedBounds = bounds;
                bounds = value;
                ParentStageView?.InvalidateTransform(XNATools.ToRectangle(changedBounds));
                ParentStageView?.InvalidateTransform(XNATools.ToRectangle(bounds));
            }
        }

        /// <summary>
        /// The union of the icon and its three label rectangles. Example: with bounds (0,0,32,32)
        /// and a 40-wide name, the name rect starts at X = 0+16-20 = -4, Y = 34, so the union
        /// reaches left -4 and bottom 50.
        /// </summary>
        public RectangleF SurroundingBounds {
            get {
                var rects = new[] { bounds, textNameBounds, textIdBounds, textSelectedIdBounds };
                return RectangleF.FromLTRB(rects.Min(r => r.X), rects.Min(r => r.Y), rects.Max(r => r.Right), rects.Max(r => r.Bottom));
            }
        }

        public virtual bool RefreshBounds { get; protected set; }

        /// <summary>
        /// When a grid is set, each coordinate snaps to the nearest multiple, with halves rounded
        /// away from zero. Example: GridSpace 10 and (14, 25) give 1.4→1 and 2.5→3, so the location
        /// is (10, 30). Bounds are always rebuilt afterwards.
        /// </summary>
        public virtual PointF Location {
            get {
                return this.location;
            }

            set {
                if (GridSpace != 0)
                {
                    var x = Math.Round(value.X / GridSpace, 0, MidpointRounding.AwayFromZero);
                    var y = Math.Round(value.Y / GridSpace, 0, MidpointRounding.AwayFromZero);
                    var newX = GridSpace * x;
                    var newY = GridSpace * y;

                    this.location = new PointF((float)newX, (float)newY);
                }
                else
                {
                    this.location = value;
                }

                GetBounds();
            }
        }

        /// <summary>
        /// Each dimension is clamped to 32..1024; for example (10, 2000) becomes (32, 1024).
        /// </summary>
        public virtual Size Size {
            get {
                return this.size;
            }

            set {
                this.size = new Size(Math.Max(32, Math.Min(1024, value.Width)), Math.Max(32, Math.Min(1024, value.Height)));
                this.GetBounds();
            }
        }
        #endregion
        #region private members

        private EDeviceIconDisplayType displayType;
        private string displayImageName;
        private bool showForbidden;
        private bool showWarning;
        private bool showReset;
        private bool showEraseLamp;
        private bool showStartLamp;
        private bool showUnknowns;

        private readonly List<AliasIcon> aliasIcons = new List<AliasIcon>();

        private SpriteFont standartfont;
        private SpriteFont font;

        private RectangleF textNameBounds;
        private RectangleF textIdBounds;
        private RectangleF textSelectedIdBounds;

        private string name;
        private string selectionId;
        private string number;
        private bool selected;

        private RectangleF bounds;

        private PointF location;

        private Size size;
        #endregion

        /// <summary>
        /// Assigning Size runs GetBounds at once; at that point no font exists, so label sizes are
        /// zero, and there is no parent, so nothing is invalidated.
        /// </summary>
        protected AbstractIconBase(string id) { this.ID = id; Size = IconConstants.DefaultIconSize; }

        /// <summary>
        /// With iconOnly set, only the icon rectangle is redrawn; otherwise the labels are
        /// included. Each alias receives the same flag.
        /// </summary>
        public void Invalidate(bool iconOnly = false) {
            if (iconOnly)
                ParentStageView?.InvalidateTransform(XNATools.ToRectangle(Bounds));
            else
                ParentStageView?.InvalidateTransform(XNATools.ToRectangle(SurroundingBounds));
            aliasIcons.ForEach(ai => ai.Invalidate(iconOnly), false);
        }
        /// <summary>
        /// Locks on the ID string to serialize recomputation for this icon. Bounds must be set
        /// first because all three label rectangles derive from it. For master beams, every slave
        /// icon is then recomputed as well, so slaves follow their master.
        /// </summary>
        public RectangleF GetBounds() {
            lock (this.ID) {
                Bounds = new RectangleF(this.Location.X, this.Location.Y, this.Size.Width, this.Size.Height);

                TextNameBounds = GetTextNameBounds(GetTextSize(this.standartfont, this.name), this.Bounds);
                TextIdBounds = GetTextIdBounds(GetTextSize(this.standartfont, this.Number), this.Bounds);
                TextSelectionIdBounds = GetTextSelectionIDBounds(GetTextSize(this.standartfont, this.SelectionID), this.Bounds);

                if (this is IMasterBeam)
                {
                    if (((IMasterBeam)this).SlaveBeams != null)
                    {
                        foreach (AbstractIconBase slave in ((IMasterBeam)this).SlaveBeams)
                        {
                            slave.GetBounds();
                        }
                    }
                }
            }
            return Bounds;
        }

        /// <summary>
        /// A point hits the icon rectangle, or the name label when ShowName is true.
        /// </summary>
        public bool Contains(float X, float Y, bool ShowName = false) {
            if (Bounds.Contains(new PointF(X, Y)))
            {
                return true;
            }
            else if (TextNameBounds.Contains(new PointF(X, Y)) & ShowName)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same rule as Contains, applied to a rectangle instead of a point.
        /// </summary>
        public bool Intersects(RectangleF rect, bool ShowName = false) {
            if (Bounds.IntersectsWith(rect))
            {
                return true;
            }
            else if (TextNameBounds.IntersectsWith(rect) & ShowName)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Without a font the size is zero. Null text is measured as three spaces, so a missing
        /// label still has some width.
        /// </summary>
        private static Vector2 GetTextSize(SpriteFont Font, string Name) {
            if (Font == null)
            {
                return Vector2.Zero;
            }
            return Name != null ? Font.MeasureString(Name) : Font.MeasureString("   ");
        }
        /// <summary>
        /// The name label is centered under the icon with a 2-pixel gap and a fixed height of 16.
        /// </summary>
        private RectangleF GetTextNameBounds(Vector2 TextSize, RectangleF IconBounds) {
            return new RectangleF(IconBounds.X + (IconBounds.Width / 2) - (TextSize.X / 2), IconBounds.Bottom + 2, TextSize.X, 16);
        }
        /// <summary>
        /// The number label sits 2 pixels right of the icon, with its top at the icon's vertical
        /// middle.
        /// </summary>
        private RectangleF GetTextIdBounds(Vector2 TextSize, RectangleF IconBounds) {
            return new RectangleF(IconBounds.Right + 2, IconBounds.Bottom - (IconBounds.Height / 2), TextSize.X, 16);
        }
        /// <summary>
        /// This label is right of the icon and aligned with its top. Because Size keeps the height
        /// at 32 or more, the middle is at least 16 below the top, so this 16-high label never
        /// overlaps the number label.
        /// </summary>
        private RectangleF GetTextSelectionIDBounds(Vector2 TextSize, RectangleF IconBounds) {
            return new RectangleF(IconBounds.Right + 2, IconBounds.Top, TextSize.X, 16);
        }

        /// <summary>
        /// When an alias is given, its colors are used instead of this icon's. Returns null if the
        /// device is disposed. Any failure while setting the parameter is swallowed, so effects
        /// without it still reach OnGetIconEffect.
        /// </summary>
        public Effect GetIconEffect(Effect effect, float time, AliasIcon alias = null) {
            TIME = time;

            IIcon icon = (IIcon)alias ?? this;

            if (effect.GraphicsDevice.IsDisposed) return null;
            try
            {
                effect.Parameters["IconBackgroundColor"].SetValue(icon.BackgroundColor.ToVector4());
            }
            catch (Exception)
            {
            }
            return OnGetIconEffect(effect);
        }

        /// <summary>
        /// Read-only view; changes go through the methods below.
        /// </summary>
        public ReadOnlyCollection<AliasIcon> AliasIcons => aliasIcons.AsReadOnly();
        /// <summary>
        /// The id is not checked for duplicates, and nothing is invalidated here.
        /// </summary>
        public void AddAliasIcon(string id, PointF? location = null) {
            aliasIcons.Add(new AliasIcon(id, this, location));
        }
        /// <summary>
        /// Removes every alias with that id and redraws the whole view, since the removed aliases'
        /// areas are no longer tracked.
        /// </summary>
        public void RemoveAliasIcon(string id) {
            aliasIcons.RemoveAll(ai => ai.ID.Equals(id));
            ParentStageView?.Invalidate();
        }

        public void ClearAliasIcons() {
            aliasIcons.Clear();
            ParentStageView?.Invalidate();
        }

        /// <summary>
        /// Subclass hook that sets icon-specific shader parameters and returns the effect to draw
        /// with.
        /// </summary>
        public abstract Effect OnGetIconEffect(Effect effect);
    }
}
