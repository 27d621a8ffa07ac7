/*
 * Lays out and draws a node's output ports. CalculatePosition spaces the visible ports down the
 * node's right edge and records the footer button and bounding rectangles. Draw then renders each
 * visible port with its label and optional preview value, so positions should be calculated before
 * drawing.
 */
using LumosLIB.Tools;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;

namespace org.symefen.lumos.XNAViews.InputView {
    public class OutputPortHub : PortHub {
        public OutputPortHub(OutputPort[] ports, Node parent)
            : base(ports ?? new OutputPort[0], parent) {
        }

        public override void Draw(Node node, SpriteBatch batch, SpriteFont font, Texture2D pixel) {
            var ports = from p in this.Ports where p.Visible select p;
            foreach (var op in ports) {
                Rectangle p = op.DrawRectangle;
                // Disabled ports are drawn in the shared disabled colour instead of their own
                // colour.
                batch.Draw(pixel, p, op.Enabled ? op.Color : this.Parent.Parent.Parent.DisabledPortColor);
                if (font != null) {
                    Vector2 size = font.MeasureString(op.ShortName);
                    // The label is right-aligned to the left of the port, one port-width away, and
                    // nudged down one pixel from vertical centre.
                    batch.DrawString(font, op.ShortName, new Vector2(p.Location.X - p.Width - size.X, 1 + p.Location.Y - size.Y * 0.5f + p.Height * 0.5f), this.Parent.Parent.Parent.PortTextColor);
                }
                // A blank preview value skips only the preview text; the port and its label are
                // already drawn.
                if (string.IsNullOrWhiteSpace(op.PreviewValue)) {
                    continue;
                }
                if (font != null) {
                    System.Drawing.RectangleF pr = op.DrawPreviewValueRectangle;
                    batch.DrawString(font, op.PreviewValue, new Vector2(pr.X, pr.Y), this.Parent.Parent.Parent.PortPreviewValueColor);
                }
            }
        }

        public override void CalculatePosition(Node node) {
            int i = 0;
            var ports = from p in this.Ports.NullToEmpty() where p.Visible select p;
            bool hubless = node is InputNode | node is OutputNode;
            // Single-hub nodes divide space among their own visible ports. Other nodes use the
            // larger visible count of the two hubs, so ports on both sides share the same spacing.
            // This requires both hubs to be non-null.
            int count = hubless ? ports.Count() : Math.Max(node.InputHub.Ports.Where(p => p.Visible).Count(), node.OutputHub.Ports.Where(p => p.Visible).Count());
            // For normal nodes only the area below the header is used, clamped to zero if the
            // header is taller than the node.
            var drawRect = !hubless ? new Rectangle(node.DrawRect.X, node.HeaderRect.Bottom, node.DrawRect.Width, Math.Max(0, node.DrawRect.Height - node.HeaderRect.Height)) : node.DrawRect;
            foreach (var op in ports) {
                // Port i sits at fraction i/count of the height. For example, with 4 ports and 64
                // pixels, each port is 16 pixels below the previous one.
                op.Position = new Vector2(node.Position.X + node.DrawRect.Width, drawRect.Y + (!hubless ? op.Heigth + 1 : op.Heigth - 1) + drawRect.Height * ((float)i / (float)count));
                i++;
            }

            // The button is a square whose side is the footer height minus 4, inset 2 pixels from
            // the footer's top and right.
            this.ButtonRecta = new Rectangle(this.Parent.FooterRect.Right - (this.Parent.FooterRect.Height - 3), this.Parent.FooterRect.Top + 2, this.Parent.FooterRect.Height - 4, this.Parent.FooterRect.Height - 4);
            // With no visible ports, the bounding rectangle keeps its previous value.
            if (ports.Count() != 0) {
                this.BoundingRectangle = Rectangle.Union(new Rectangle(ports.Max(p => p.BoundingRectangle.Right), drawRect.Top, 1, 1), this.ButtonRecta);
            }
        }
    }
}
