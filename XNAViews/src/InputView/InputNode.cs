/*
 * Represents a node that only emits values. It has no input hub or input edges and hides its
 * footer. Its height follows its visible output ports, and its name is drawn inside the body.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Linq;

namespace org.symefen.lumos.XNAViews.InputView {
    public class InputNode : Node {

        public override PortHub InputHub {
            get {
                return null;
            }
        }

        public override bool HasInputEdges {
            get {
                return false;
            }
        }
        /// <summary>
        /// Each visible output port adds 16 pixels, so three visible ports give 48. Hidden ports
        /// take no space.
        /// </summary>
        protected override int heigth {
            get {
                return this.OutputHub.Ports.Where(p => p.Visible).Count() * 16;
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

        public InputNode(object id, string text, Vector2 position, params OutputPort[] outputs)
            : base(id, text, position, null, outputs) {
        }

        protected override void drawNodeInner(SpriteBatch batch, SpriteFont font, Texture2D pixel) {
            if (font != null) {
                Vector2 fSize = font.MeasureString(this.Name);
                // The name starts 20 pixels in from the left edge and is centred vertically in the
                // draw rectangle.
                batch.DrawString(font, this.Name, new Vector2(DrawRect.X + 20, this.DrawRect.Y - fSize.Y * 0.5f + this.DrawRect.Height * 0.5f), this.Parent.Parent.NodeForeColor);
            }
        }
    }
}
