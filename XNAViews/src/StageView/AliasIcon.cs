/*
 * Shows a second, movable copy of an owner stage icon. It keeps only its own id, position and
 * selection state, and reads name, number, size, font, colours and grid spacing from the owner.
 * Setting Location snaps the point to the owner's grid and rebuilds the icon rectangle and three
 * text rectangles by carrying over each text area's offset from the owner. Each rectangle setter
 * asks the parent stage view to redraw both the old and the new area, and Location also redraws
 * the old and new overall extent. Hit tests, selection and slave-beam queries work on these
 * rectangles or pass through to the owner.
 */
using org.symefen.lumos.Kernel;
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using LumosLIB.XNA;

namespace org.symefen.lumos.XNAViews.StageView
{
    public class AliasIcon : IIcon, IMasterBeam
    {
        #region Private fields

        /// <summary>
        /// Source of all shared appearance data and of the parent stage view. The constructor
        /// rejects null, so members that read it without a null check rely on that.
        /// </summary>
        public readonly AbstractIconBase Owner;
        /// <summary>
        /// Must be non-empty; the constructor throws ArgumentNullException for both null and empty
        /// strings.
        /// </summary>
        private readonly String id;

        #endregion

        #region Bounds fields

        /// <summary>
        /// Icon and text rectangles in stage coordinates. Only the Location setter rewrites them,
        /// and SurroundingBounds unions them.
        /// </summary>
        private RectangleF bounds = new RectangleF();
        private RectangleF textNameBounds = new RectangleF();
        private RectangleF textIdBounds = new RectangleF();
        private RectangleF textSelectedIdBounds = new RectangleF();
        #endregion

        #region Private properties

        public StageView ParentStageView { get { return Owner?.ParentStageView; } }

        /// <summary>
        /// Stays null until the constructor's first Location assignment. Comparing null with any
        /// point is false, so that first set always computes the bounds.
        /// </summary>
        private PointF? location = null;

        #endregion

        #region Constructors

        public AliasIcon(string id, AbstractIconBase owner, PointF? location = null)
        {
            if (String.IsNullOrEmpty(id))
                throw new ArgumentNullException("id");
            if (owner == null)
                throw new ArgumentNullException("owner");

            Owner = owner;
            this.id = id;
            // Goes through the snapping setter, so a missing location becomes the grid-snapped
            // origin. All four rectangles are set before Invalidate runs.
            Location = location ?? PointF.Empty;
            Invalidate();
        }

        #endregion
        #region Public properties

        public GraphicsDevice GraphicsDevice { get { return Owner.GraphicsDevice; } }

        public SpriteFont Font { get { return Owner.Font; } }

        public string ID { get { return id; } }

        public string SelectionID { get { return Owner.SelectionID; } }

        public PointF Location
        {
            get { return location ?? PointF.Empty; }
            set
            {
                // Rounds each coordinate to the nearest grid multiple, with halves going away from
                // zero. With GridSpace 10, (23, 37) becomes (20, 40) and 25 becomes 30. A
                // GridSpace of 0 keeps the point unchanged.
                if (Owner.GridSpace != 0)
                {
                    double X = Math.Round(value.X / Owner.GridSpace, 0, MidpointRounding.AwayFromZero);
                    double Y = Math.Round(value.Y / Owner.GridSpace, 0, MidpointRounding.AwayFromZero);
                    
                    double x = Owner.GridSpace * X;
                    double y = Owner.GridSpace * Y;
                    value = new PointF((float)x, (float)y);
                }


                if (location == value) return;

                location = value;

                // Taken before the rectangles change, so the area the alias left is redrawn as
                // well as the one it now covers.
                var surBounds = this.SurroundingBounds;

                // XWaße neu berechnen
                Bounds = new RectangleF(Location, Size);
                // Keeps the owner's text layout. If the owner sits at (100, 50) with its name at
                // (100, 90), an alias at (20, 40) gets its name at (20, 80), with the same size.
                TextNameBounds = new RectangleF(
                    (Owner.TextNameBounds.X - Owner.Location.X) + Location.X,
                    (Owner.TextNameBounds.Y - Owner.Location.Y) + Location.Y,
                    Owner.TextNameBounds.Width,
                    Owner.TextNameBounds.Height);
                TextIdBounds = new RectangleF(
                    (Owner.TextIdBounds.X - Owner.Location.X) + Location.X,
                    (Owner.TextIdBounds.Y - Owner.Location.Y) + Location.Y,
                    Owner.TextIdBounds.Width,
                    Owner.TextIdBounds.Height);
                TextSelectionIdBounds = new RectangleF(
                    (Owner.TextSelectionIdBounds.X - Owner.Location.X) + Location.X,
                    (Owner.TextSelectionIdBounds.Y - Owner.Location.Y) + Location.Y,
                    Owner.TextSelectionIdBounds.Width,
                    Owner.TextSelectionIdBounds.Height);

                var surBounds2 = this.SurroundingBounds;


                ParentStageView?.InvalidateTransform(surBounds.ToRectangle());
                ParentStageView?.InvalidateTransform(surBounds2.ToRectangle());
            }
        }

        public string Name { get { return Owner.Name; } }

        public string Number { get { return Owner.Number; } }

        public Size Size
        {
            get { return Owner.Size; }
            // Assignments are ignored; the size always follows the owner.
            set { }
        }

        public RectangleF Bounds
        {
            get { return bounds; }
            private set
            {
                // Skips redraw requests when nothing moved.
                if (bounds == value) return;

                var prevBounds = bounds;
                bounds = value;

                //Invalidate
                ParentStageView?.InvalidateTransform(prevBounds.ToRectangle());
                ParentStageView?.InvalidateTransform(bounds.ToRectangle());
            }
        }

        public RectangleF SurroundingBounds
        {
            get
            {
                var v = new RectangleF[] { bounds, textNameBounds, textIdBounds, textSelectedIdBounds };
                // Smallest rectangle that encloses the icon and all three text areas; used for
                // full redraws.
                return RectangleF.FromLTRB(v.Min(r => r.X), v.Min(r => r.Y), v.Max(r => r.Right), v.Max(r => r.Bottom));
            }
        }

        public RectangleF TextNameBounds
        {
            get { return textNameBounds; }
            private set
            {
                if (textNameBounds == value) return;

                var prevBounds = textNameBounds;
                textNameBounds = value;
                // Text positions are kept as XNA vectors at the rectangle's top-left corner for
                // drawing.
                this.TextNamePosition = new Vector2(textNameBounds.Location.X, textNameBounds.Location.Y);

                //Invalidate
                ParentStageView?.InvalidateTransform(prevBounds.ToRectangle());
                ParentStageView?.InvalidateTransform(textNameBounds.ToRectangle());
            }

        }

        public Vector2 TextNamePosition { get; private set; }


        public RectangleF TextIdBounds
        {
            get { return textIdBounds; }
            private set
            {
                if (textIdBounds == value) return;

                var prevBounds = textIdBounds;
                textIdBounds = value;
                this.TextIdPosition = new Vector2(textIdBounds.Location.X, textIdBounds.Location.Y);

                //Invalidate
                ParentStageView?.InvalidateTransform(prevBounds.ToRectangle());
                ParentStageView?.InvalidateTransform(textIdBounds.ToRectangle());
            }
        }

        public Vector2 TextIdPosition { get; private set; }

        public RectangleF TextSelectionIdBounds
        {
            get { return textSelectedIdBounds; }
            private set
            {
                if (textSelectedIdBounds == value) return;

                var prevBounds = textSelectedIdBounds;
                textSelectedIdBounds = value;
                this.TextSelectionIdPosition = new Vector2(textSelectedIdBounds.Location.X, textSelectedIdBounds.Location.Y);

                //Invalidate
                ParentStageView?.InvalidateTransform(prevBounds.ToRectangle());
                ParentStageView?.InvalidateTransform(textSelectedIdBounds.ToRectangle());
            }
        }

        public Vector2 TextSelectionIdPosition { get; private set; }

        public Microsoft.Xna.Framework.Color BackgroundColor
        {
            // The alias's own selection wins over related selection, which wins over the plain
            // background colour.
            get { return Selected ? Owner.IconBackColorSelected : RelatedSelected ? Owner.IconBackColorRelatedSelected : Owner.IconBackColor; }
        }

        private bool selected;
        /// <summary>
        /// Liefert oder setzt den Selektiert-Status des Icons.
        /// </summary>
        public Boolean Selected
        {
            get
            {
                return selected;
            }
            set
            {
                if (selected == value) return;
                selected = value;

                //Invalidate
                Invalidate();
            }
        }

        /// <summary>
        /// Liefert einen Wert, ob das Element im Verhältniss der Selektiert-Status hat.
        /// 
        /// Gibt .true. wenn das Icon nicht selbst selektiert ist, aber zu einem selektierten Icon gehört, sonst .false.
        /// </summary>
        public Boolean RelatedSelected
        {
            get
            {
                // True only when this alias is not selected itself but its owner is selected or
                // related-selected.
                return !Selected && (Owner.Selected || Owner.RelatedSelected);
            }
        }

        public bool SlavesVisible
        {
            get
            {
                // Slave beams belong to the owner. An owner that is not a master beam reports none
                // visible, and SlaveBeams then returns null.
                var q = this.Owner as IMasterBeam;

                if (q != null)
                    return q.SlavesVisible;
                else
                    return false;
            }
        }

        public Collection<ISlaveBeam> SlaveBeams
        {
            get
            {
                var q = this.Owner as IMasterBeam;

                if (q != null)
                    return q.SlaveBeams;
                else
                    return null;
            }
        }

        #endregion

        #region Public methods

        /// <summary>Diese Methode ermittelt ob ein Punkt in einem der Bereiche dieses Icons liegt.</summary>
        /// <param name="X">X-Koordinate des Punktes</param>
        /// <param name="Y">Y-Koordinate des Punktes</param>
        /// <param name="ShowName">Gibt an, ob auch der Name des Icons als Bereich interpretiert werden soll.</param>
        /// <returns>Returns .True. wenn der Punkt in diesem Icon liegt, sonst .false.</returns>
        public bool Contains(float X, float Y, bool ShowName = false)
        {
            // The name area counts only when ShowName is true; the icon rectangle always counts.
            if (Bounds.Contains(new PointF(X, Y))) { return true; }
            else if (TextNameBounds.Contains(new PointF(X, Y)) & ShowName) { return true; }
            else return false;
        }

        /// <summary>
        /// Diese Methode ermittelt ob ein Bereich in einem der Bereiche dieses Icons liegt.
        /// </summary>
        /// <param name="rect">Der zu ermittelnde Rechteck</param>
        /// <param name="ShowName">Gibt an, ob auch der Name des Icons als Bereich interpretiert werden soll.</param>
        public bool Intersects(RectangleF rect, bool ShowName = false)
        {
            if (Bounds.IntersectsWith(rect)) { return true; }
            else if (TextNameBounds.IntersectsWith(rect) & ShowName) { return true; }
            else return false;
        }

        /// <summary>
        /// Fordert das Neuzeichen eines Bereiches an.
        /// </summary>
        /// <param name="iconOnly">Gibt an, ob nur das Icon als Bereich interpretiert werden soll.</param>
        public void Invalidate(bool iconOnly = false)
        {
            // iconOnly redraws just the icon rectangle; otherwise the whole extent, including the
            // text areas, is redrawn.
            if (iconOnly)
                ParentStageView?.InvalidateTransform(Bounds.ToRectangle());
            else
                ParentStageView?.InvalidateTransform(SurroundingBounds.ToRectangle());

        }

        /// <summary>
        /// Zeichnet das Icon neu und selektiert es.
        /// </summary>
        /// <param name="select">Der zu setzende Selektiert-Status</param>
        public void Select(Boolean select)
        {
            // Goes through Selected, so an unchanged state triggers no redraw.
            Selected = select;
        }

        public RectangleF GetBounds()
        {
            return Bounds;
        }

        #endregion
    }
}
