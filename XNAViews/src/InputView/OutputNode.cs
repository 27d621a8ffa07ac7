/*
 * Represents a node that only receives values. It mirrors the output-only node: it has no output
 * hub or output edges, and its height follows its visible input ports.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Linq;

namespace org.symefen.lumos.XNAViews.InputView {
    public class OutputNode : Node {

        public override PortHub OutputHub {
            get {
                return null;
            }
        }

        public override bool HasOutputEdges {
            get {
                return false;
            }
        }

        protected override int heigth {
            get {
                // Each visible input port adds 16 pixels, so two visible ports give a
                // 32-pixel-high node.
                return this.InputHub.Ports.Where(p => p.Visible).Count() * 16;
            }
        }

        public override bool FooterVisible {
            get {
                return false;
            }
            // Assignments are ignored, so the footer stays hidden.
            set {
            }
        }

        public OutputNode(object id, string text, Vector2 position, params InputPort[] inputs)
            : base(id, text, position, inputs, null) {
        }

        protected override void drawNodeInner(SpriteBatch batch, SpriteFont font, Texture2D pixel) {
            if (font != null) {
                Vector2 fSize = font.MeasureString(this.Name);
                // The name is right-aligned 20 pixels in from the right edge, opposite the input
                // ports.
                batch.DrawString(font, this.Name, new Vector2(DrawRect.Right - fSize.X - 20, this.DrawRect.Y - fSize.Y * 0.5f + this.DrawRect.Height * 0.5f), this.Parent.Parent.NodeForeColor);
            }
        }
    }
}
