/*
 * Output-side port of a node. It sets where the port, its short name and its preview value are
 * drawn relative to Position, and takes its color from the control four Parent levels up (port →
 * hub → node → connection set → control).
 */
using LumosLIB.Tools;
using LumosLIB.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using org.symefen.lumos.XNAViews.InputView;

namespace org.symefen.lumos.XNAViews.InputView
{
    public class OutputPort : Port
    {
        public override Rectangle ShortNameRectangle
        {
            get
            {
                // The label sits left of the port in a box half the node's width and 20 high,
                // raised by the port height.
                return new Rectangle((int)Position.X - Parent.Parent.DrawRect.Width / 2 + 1, (int)(Position.Y - Heigth), Parent.Parent.DrawRect.Width / 2, 20);
            }
        }
        public override Rectangle DrawRectangle
        {
            // The port box starts at Position.X and is centered vertically on Position.Y.
            get { return new Rectangle((int)Position.X, (int)(Position.Y - Heigth * 0.5), Width, Heigth); }
        }
        public override System.Drawing.RectangleF DrawPreviewValueRectangle
        {
            get
            {
                // Blank previews, or a missing link anywhere up the chain to the font, give an
                // empty rectangle, so there is nothing to draw.
                if (string.IsNullOrWhiteSpace(PreviewValue))
                    return System.Drawing.RectangleF.Empty;

                Vector2? size = Parent?.Parent?.Parent?.Parent?.StandartFont?.MeasureString(PreviewValue);
                if (size.HasValue)
                {
                    Rectangle rect = DrawRectangle;
                    // Placed one port width past the port's right edge and raised so the text sits
                    // partly above the port's top, sized to the measured text.
                    return new System.Drawing.RectangleF(rect.Right + rect.Width, 1 + rect.Location.Y - size.Value.Y * 0.7f, size.Value.X, size.Value.Y);
                }

                return System.Drawing.RectangleF.Empty;
            }
        }

        public override Color Color
        {
            get
            {
                return Parent.Parent.Parent.Parent.OutputPortColor;
            }
        }

        public OutputPort(object id, string name = "", string shortName = "", bool alwaysVisible = true) : base(id, name, shortName, alwaysVisible)
        {

        }
    }
}
