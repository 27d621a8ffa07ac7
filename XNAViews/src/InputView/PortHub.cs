using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace org.symefen.lumos.XNAViews.InputView {
    /// <summary>
    /// The ports on one side of a node: places and draws them.
    /// </summary>
    public abstract class PortHub {
        protected PortHub(Port[] ports, Node parent) {
            this.Parent = parent;
            this.UpdatePorts(ports);
        }

        public Node Parent { get; private set; }

        public Port[] Ports { get; private set; }

        /// <summary>
        /// The button in the node's footer that shows the hidden ports of this side.
        /// </summary>
        public Rectangle ButtonRecta { get; protected set; }

        public Rectangle BoundingRectangle { get; protected set; }

        /// <summary>
        /// Whether a port of this side is hidden.
        /// </summary>
        public bool CarryHidePorts {
            get { return this.Ports.Any(p => !p.Visible); }
        }

        public void UpdatePorts(Port[] ports) {
            this.Ports = ports ?? new Port[0];
            foreach (var p in this.Ports)
                p.Parent = this;
        }

        public abstract void Draw(Node node, SpriteBatch batch, SpriteFont font, Texture2D pixel);

        public abstract void CalculatePosition(Node node);
    }
}
