/*
 * Lays out and draws the visible input ports of a node. CalculatePosition spreads them down the
 * node at an even spacing and sets the hub's footer button and bounds. Draw then paints each
 * port's square, its short name to the right and its preview value to the left, using the
 * rectangles the ports derive from the positions set here.
 */
using LumosLIB.Tools;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;

namespace org.symefen.lumos.XNAViews.InputView {
    /// <summary>
    /// The input ports on the left side of a node, named on the inside.
    /// </summary>
    public class InputPortHub : PortHub {
        public InputPortHub(InputPort[] ports, Node parent)
            : base(ports ?? new InputPort[0], parent) {
        }

        public override void Draw(Node node, SpriteBatch batch, SpriteFont font, Texture2D pixel) {
            var ports = from p in this.Ports where p.Visible select p;
            foreach (var ip in ports) {
                Rectangle p = ip.DrawRectangle;
                // Disabled ports use the shared disabled colour instead of their own.
                batch.Draw(pixel, p, ip.Enabled ? ip.Color : this.Parent.Parent.Parent.DisabledPortColor);
                if (font != null) {
                    Vector2 size = font.MeasureString(ip.ShortName);
                    // The name starts one port width right of the square and is centred on it
                    // vertically.
                    batch.DrawString(font, ip.ShortName, new Vector2(p.Right + p.Width, 1 + p.Location.Y - size.Y * 0.5f + p.Height * 0.5f), this.Parent.Parent.Parent.PortTextColor);
                }
                if (string.IsNullOrWhiteSpace(ip.PreviewValue)) {
                    continue;
                }
                if (font != null) {
                    System.Drawing.RectangleF pr = ip.DrawPreviewValueRectangle;
                    batch.DrawString(font, ip.PreviewValue, new Vector2(pr.X, pr.Y), this.Parent.Parent.Parent.PortPreviewValueColor);
                }
            }
        }

        public override void CalculatePosition(Node node) {
            int i = 0;
            var ports = from p in this.Ports.NullToEmpty() where p.Visible select p;
            bool hubless = node is InputNode | node is OutputNode;
            // InputNode and OutputNode place their ports over the whole draw rectangle by their
            // own count. Other nodes use the area under the header and space ports by the larger
            // visible count of both hubs, so inputs and outputs line up row by row. With 2 visible
            // inputs, 4 outputs and an 80-pixel body, the inputs sit 0 and 20 pixels down, plus
            // the port height and one pixel.
            int count = hubless ? ports.Count() : Math.Max(node.InputHub.Ports.Where(p => p.Visible).Count(), node.OutputHub.Ports.Where(p => p.Visible).Count());
            var drawRect = !hubless ? new Rectangle(node.DrawRect.X, node.HeaderRect.Bottom, node.DrawRect.Width, Math.Max(0, node.DrawRect.Height - node.HeaderRect.Height)) : node.DrawRect;
            foreach (var ip in ports) {
                ip.Position = new Vector2(node.Position.X, drawRect.Y + (!hubless ? ip.Heigth + 1 : ip.Heigth - 1) + drawRect.Height * ((float)i / (float)count));
                i++;
            }

            // A square in the footer, inset by 2 pixels on each side.
            this.ButtonRecta = new Rectangle(this.Parent.FooterRect.Left + 2, this.Parent.FooterRect.Top + 2, this.Parent.FooterRect.Height - 4, this.Parent.FooterRect.Height - 4);
            // With no visible port the bounds are not recomputed and keep their last value.
            if (ports.Count() != 0) {
                this.BoundingRectangle = Rectangle.Union(new Rectangle(ports.Min(p => p.BoundingRectangle.Left), drawRect.Top, 1, 1), this.ButtonRecta);
            }
        }
    }
}
