/*
 * Base class for a node's connection port. It holds identity, names, tooltip texts, attached
 * edges, and visible and enabled flags, while subclasses supply the drawing rectangles and color.
 * Parent is a PortHub, Parent.Parent the Node, and two further steps reach the view, which the
 * setters call to repaint only the rectangles that changed. A port that is AlwaysVisible or has
 * edges always reports Visible, and setting Visible makes the owning node lay itself out again.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using LumosLIB.XNA;

namespace org.symefen.lumos.XNAViews.InputView {
    /// <summary>
    /// Represents an Port of a node.
    /// </summary>
    public abstract class Port : IPort
    {
        /// <summary>
        /// Attached edges. The field is internal, so code elsewhere in the assembly mutates it,
        /// while Edges hands out a copied array.
        /// </summary>
        internal List<Edge> edges = new List<Edge>();

        string previewValue = string.Empty;
        bool visible = true;
        bool enabled = true;

        public PortHub Parent { get; internal set; }
        public Edge[] Edges
        {
            get
            {
                return edges.ToArray();
            }
        }
        public System.Drawing.Rectangle BoundingRectangle
        {
            get
            {
                // Without a preview rectangle, the bounds are just the port's own drawing
                // rectangle.
                if (DrawPreviewValueRectangle.IsEmpty) return DrawRectangle.ToRectangle();
                else return System.Drawing.Rectangle.Union(DrawRectangle.ToRectangle(), DrawPreviewValueRectangle.ToRectangle());
            }
        }
        public System.Drawing.Rectangle HitBoxRectangle { get; private set; }
        public object ID { get; private set; }
        public string Name { get; private set; }
        public string ShortName { get; private set; }
        Vector2 _position;
        string description = "DESCRIPTION";
        string shortDescription = "SHORT_DESCRIPTION";
        public string PreviewValue
        {
            get { return previewValue; }

            set
            {
                if (previewValue == value) return;
                // The old preview rectangle is captured before the value changes so the repaint
                // covers both the old and the new preview area.
                var old = DrawPreviewValueRectangle;
                previewValue = value;

                Parent?.Parent?.Parent?.Parent?.InvalidateTransform(RectangleF.Union(old, DrawPreviewValueRectangle).ToRectangle());
            }
        }
        public Vector2 Position
        {
            get { return _position; }

            set
            {
                // Rectangles are captured before moving so both the old and the new positions get
                // repainted.
                var old = DrawRectangle;
                var oldPrev = DrawPreviewValueRectangle;
                _position = value;
                // PortChanged fires before HitBoxRectangle is updated, so handlers still see the
                // previous hit box.
                OnPortChanged();
                // The hit box is a 16x16 square centered on the port, larger than the 9-pixel
                // Width and Heigth. For example, a center of (100, 50) gives (92, 42, 16, 16).
                HitBoxRectangle = new System.Drawing.Rectangle((int)(Center.X - 8), (int)(Center.Y - 8), 16, 16);

                Parent?.Parent?.Parent?.Parent?.InvalidateTransform(System.Drawing.Rectangle.Union(old.ToRectangle(), DrawRectangle.ToRectangle()));
                // The preview area is repainted only if one existed before the move.
                if (!oldPrev.IsEmpty) Parent?.Parent?.Parent?.Parent?.InvalidateTransform(RectangleF.Union(oldPrev, DrawPreviewValueRectangle).ToRectangle());
            }
        }
        public Vector2 Center
        {
            get { return new Vector2(DrawRectangle.Center.X, DrawRectangle.Center.Y); }
        }
        public int Width
        {
            get { return 9; }
        }
        public int Heigth
        {
            get { return 9; }
        }

        /// <summary>
        /// Defines the <see cref="Visible"/> can be set to false or not
        /// </summary>
        public bool AlwaysVisible { get; private set; }
        public bool Visible
        {
            // Parsed as (AlwaysVisible || has edges) ? true : visible, so the stored flag matters
            // only for a hideable port with no edges.
            get { return AlwaysVisible || edges.Count > 0 ? true : visible; }
            set
            {
                visible = value;
                // Visibility changes the node's height, which counts visible ports, so the node
                // recomputes its layout.
                Parent?.Parent?.SetRectangle();
            }
        }
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                enabled = value;
                // Only the port's own drawing rectangle is repainted.
                Parent?.Parent?.Parent?.Parent?.InvalidateTransform(DrawRectangle.ToRectangle());
            }
        }
        public abstract Microsoft.Xna.Framework.Rectangle ShortNameRectangle { get; }
        public abstract Microsoft.Xna.Framework.Rectangle DrawRectangle { get; }
        public abstract System.Drawing.RectangleF DrawPreviewValueRectangle { get; }
        public abstract Microsoft.Xna.Framework.Color Color { get; }

        public event EventHandler PortChanged;

        /// <summary>
        /// Description of the port<br />
        /// Upper Text in Tooltip
        /// </summary>
        public string Description
        {
            get { return description; }
            set
            {
                description = value;
            }
        }
        /// <summary>
        /// Description of the port<br />
        /// Lower Text in Tooltip
        /// </summary>
        public string ShortDescription
        {
            get { return shortDescription; }
            set
            {
                shortDescription = value;
            }
        }

        public Port(object id, string name = "", string shortName = "", bool alwaysVisible = true)
        {
            // A null id throws NullReferenceException rather than ArgumentNullException.
            if (id == null) throw new NullReferenceException();

            ID = id;
            Name = name ?? "";
            ShortName = shortName ?? "";
            // Both flags come from alwaysVisible. Passing false makes a port hideable but also
            // starts it hidden, until Visible is set or an edge is attached.
            AlwaysVisible = visible = alwaysVisible;
        }

        protected virtual void OnPortChanged()
        {
            if (PortChanged != null)
            {
                PortChanged(this, EventArgs.Empty);
            }
        }
    }
}
