/*
 * Models one graph node in the input view: a name header, a body tall enough for the larger column
 * of visible ports, an optional footer and a surrounding border. SetRectangle rebuilds every
 * rectangle from Position and the port hubs, lets each hub lay out its ports, and then invalidates
 * the old and new bounds on the view reached through Parent.Parent. The position, footer and hub
 * setters and the port-update methods feed into this, while the name and selection setters repaint
 * only their own area. Draw paints the border, body, header and footer, then the hubs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using LumosLIB.XNA;

namespace org.symefen.lumos.XNAViews.InputView {
    public class Node : INode
    {
        Vector2 _position;
        string name;
        bool selected;
        /// <summary>
        /// Owning ConnectionSet, whose Parent is the view that supplies colors and invalidation.
        /// Most uses are null-conditional, but Draw and drawNodeInner dereference Parent.Parent
        /// directly, so drawing requires an attached node.
        /// </summary>
        internal ConnectionSet Parent { get; set; }
        PortHub _inputs;
        PortHub _outputs;
        bool footerVisible = true;
        string description;

        /// <summary>
        /// Invoked when <see cref="Position"/> changed
        /// </summary>
        public event EventHandler PositionChanged;

        public object ID { get; private set; }

        public Vector2 Position
        {
            get { return _position; }

            set
            {
                // Returning early on an equal position means no relayout runs and no
                // PositionChanged fires.
                if (_position.Equals(value)) return;
                _position = value;
                SetRectangle();

                if (PositionChanged != null) PositionChanged(this, EventArgs.Empty);
            }
        }

        public string Name {
            get { return name; }
            set
            {
                if (object.Equals(name, value)) return;
                name = value;
                // Only the header shows the name, so only that area is repainted and the layout is
                // left alone.
                Parent?.Parent?.InvalidateTransform(HeaderRect.ToRectangle());
            }
        }

        public bool Selected {
            get { return selected; }
            set
            {
                if (selected == value) return;
                selected = value;
                // Selection changes only the body color, and BorderRect encloses the body.
                Parent?.Parent?.InvalidateTransform(BorderRect.ToRectangle());
            }
        }

        public virtual bool FooterVisible {
            // Reports true while either hub carries hidden ports, even if footerVisible is false,
            // because drawNodeInner draws the hidden-port buttons only inside a visible footer.
            get { return footerVisible || (InputHub?.CarryHidePorts ?? false) || (OutputHub?.CarryHidePorts ?? false); }
            set
            {
                footerVisible = value;
                SetRectangle();
            }
        }

        public Rectangle DrawRect { get; private set; }
        public Rectangle HeaderRect { get; private set; }
        public Rectangle FooterRect { get; private set; }
        public Rectangle BorderRect { get; private set; }

        public Rectangle BoundingRectangle { get; private set; } = Rectangle.Empty;

        /// <summary>
        /// Collects the preview-value rectangles of both hubs' ports. A missing hub or Ports array
        /// contributes nothing, so the array can be empty.
        /// </summary>
        public Rectangle[] PreviewRectangles
        {
            get
            {
                var a = InputHub?.Ports?.Select(p => p.DrawPreviewValueRectangle.ToXnaRectangle());
                var b = OutputHub?.Ports?.Select(p => p.DrawPreviewValueRectangle.ToXnaRectangle());

                List<Rectangle> list = new List<Rectangle>();

                if (a != null) list.AddRange(a);
                if (b != null) list.AddRange(b);

                return list.ToArray();
            }
        }

        protected virtual int heigth
        {
            get
            {
                // The height is a 20-pixel header plus 20 per row, where rows is the larger
                // visible-port count with a minimum of 1. For example, 3 visible inputs and 5
                // visible outputs give 20 + 5*20 = 120.
                var k = 1;
                if (_inputs.Ports != null) k = Math.Max(k, _inputs.Ports.Where(p => p.Visible).Count());
                if (_outputs.Ports != null) k = Math.Max(k, _outputs.Ports.Where(p => p.Visible).Count());

                return 20 + k * 20;
            }
        }

        public virtual PortHub InputHub
        {
            get { return _inputs; }
            private set
            {
                _inputs = value;
                SetRectangle();
            }
        }
        public virtual PortHub OutputHub
        {
            get { return _outputs; }
            private set
            {
                _outputs = value;
                SetRectangle();
            }
        }

        public virtual bool HasInputEdges
        {
            get
            {
                // Comparing with true turns the null from a missing hub or port array into false.
                return InputHub?.Ports?.Any(p => p.Edges.Length != 0) == true;
            }
        }
        public virtual bool HasOutputEdges
        {
            get
            {
                return OutputHub?.Ports?.Any(p => p.Edges.Length != 0) == true;
            }
        }

        public string Description
        {
            get { return description; }
            set
            {
                description = value;
            }
        }

        public Node(object id, string name, Vector2 position, InputPort[] inputs, OutputPort[] outputs)
        {
            if (id == null) throw new ArgumentNullException(nameof(id));

            ID = id;
            // Fields are assigned directly because the Position and hub setters call SetRectangle.
            // Its heigth getter reads both hubs' Ports, so it cannot run until both hubs exist.
            _position = position;
            Name = name;
            _inputs = new InputPortHub(inputs, this);
            _outputs = new OutputPortHub(outputs, this);
            Selected = false;
            // Single layout pass, run once both hubs exist.
            SetRectangle();
        }

        public void UpdateInputPorts(InputPort[] inputs)
        {
            if (inputs == null) return;

            // Ports are compared first by count, then element by element with Equals. Only on a
            // difference is the hub updated and the node laid out again.
            if(inputs.Length != InputHub.Ports.Length || !inputs.Cast<object>().SequenceEqual(InputHub.Ports.Cast<object>()))
            {
                InputHub.UpdatePorts(inputs);
                SetRectangle();
            }
        }

        public void UpdateOutputPorts(OutputPort[] outputs)
        {
            if (outputs == null) return;

            // Same comparison as for inputs, applied to the output hub.
            if (outputs.Length != OutputHub.Ports.Length || !outputs.Cast<object>().SequenceEqual(OutputHub.Ports.Cast<object>()))
            {
                OutputHub.UpdatePorts(outputs);
                SetRectangle();
            }
        }

        public void Draw(SpriteBatch batch, SpriteFont font, Texture2D pixel)
        {
            // The border is drawn first and the body over it, so only the part of BorderRect
            // extending beyond the body stays visible.
            batch.Draw(pixel, BorderRect, Parent.Parent.NodeBorderColor);
            batch.Draw(pixel, DrawRect, Selected ? Parent.Parent.SelectedNodeColor : Parent.Parent.NodeColor);
            drawNodeInner(batch, font, pixel);

            // Hubs are drawn after the node body so their ports appear on top of it.
            InputHub?.Draw(this, batch, font, pixel);
            OutputHub?.Draw(this, batch, font, pixel);
        }

        protected virtual void drawNodeInner(SpriteBatch batch, SpriteFont font, Texture2D pixel)
        {
            batch.Draw(pixel, HeaderRect, Parent.Parent.NodeHeaderColor);

            if (font != null && !string.IsNullOrWhiteSpace(Name))
            {
                Vector2 size = font.MeasureString(Name);

                // Centers the name in the header, truncated to whole pixels. For a header at
                // (0,100) of size 240x20 and text measuring 60x14: x = (int)(120 - 30) = 90 and y
                // = (int)(100 - 7 + 10) = 103.
                batch.DrawString(font, Name, new Vector2((int)(HeaderRect.Center.X - size.X * 0.5f),
                    (int)(HeaderRect.Y - size.Y * 0.5f + HeaderRect.Height * 0.5f)),
                    Parent.Parent.NodeForeColor);
            }

            if (FooterVisible)
            {
                batch.Draw(pixel, FooterRect, Parent.Parent.NodeFooterColor);

                if (InputHub?.CarryHidePorts ?? false) batch.Draw(pixel, InputHub.ButtonRecta, Parent.Parent.HiddenPortButtonColor);
                if (OutputHub?.CarryHidePorts ?? false) batch.Draw(pixel, OutputHub.ButtonRecta, Parent.Parent.HiddenPortButtonColor);
            }
        }

        internal void SetRectangle()
        {
            const int width = 240;

            // The previous bounds are kept so the invalidation below also repaints the area the
            // node is leaving.
            var oldTransRect = BoundingRectangle;

            DrawRect = new Rectangle((int)Position.X, (int)Position.Y, width, heigth);
            HeaderRect = new Rectangle(DrawRect.X, DrawRect.Y, width, 20);
            // The footer sits directly below the body and has zero height when hidden.
            FooterRect = new Rectangle(DrawRect.X, DrawRect.Bottom, width, FooterVisible ? 20 : 0);
            // The border covers the body, plus the footer when it is shown, enlarged by Grow(1).
            BorderRect = Rectangle.Union(DrawRect, FooterVisible && !DrawRect.Equals(HeaderRect) ? FooterRect : DrawRect).Grow(1);

            // Hubs position their ports against the freshly computed rectangles. This must happen
            // before BoundingRectangle is computed, because it unions in the hubs' bounds.
            InputHub?.CalculatePosition(this);
            OutputHub?.CalculatePosition(this);

            BoundingRectangle = Rectangle.Union(BorderRect, Rectangle.Union(InputHub == null ? BorderRect : InputHub.BoundingRectangle, 
                OutputHub == null ? BorderRect : OutputHub.BoundingRectangle));

            // The union of old and new bounds repaints both the vacated area and the newly
            // occupied one.
            Parent?.Parent?.InvalidateTransform(Rectangle.Union(oldTransRect, BoundingRectangle).ToRectangle());
        }
    }
}
