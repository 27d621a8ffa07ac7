/*
 * Gives the geometry and colour of a port on a node's input side. Its square lies to the left of
 * Position and is centred on it vertically, and its short-name area starts just right of Position.
 * Its colour is InputPortColor of the object four Parent links up.
 */
using Microsoft.Xna.Framework;

namespace org.symefen.lumos.XNAViews.InputView
{
    public class InputPort : Port
    {
        public override Rectangle ShortNameRectangle
        {
            get
            {
                // The short-name area is half the node's draw width wide and 20 pixels high, and
                // starts one pixel right of Position and one port height above it.
                return new Rectangle((int)Position.X + 1, (int)(Position.Y - Heigth), Parent.Parent.DrawRect.Width / 2, 20);
            }
        }
        public override Rectangle DrawRectangle
        {
            get { return new Rectangle((int)Position.X - Width, (int)(Position.Y - Heigth * 0.5), Width, Heigth); }
        }
        public override System.Drawing.RectangleF DrawPreviewValueRectangle
        {
            get
            {
                if (string.IsNullOrWhiteSpace(PreviewValue))
                    return System.Drawing.RectangleF.Empty;

                // If any link or the font is missing, the preview has no area. Otherwise the text
                // ends one port width left of the square's left edge, and its top sits 0.7 of the
                // text height above the square's top, plus one pixel.
                Vector2? size = Parent?.Parent?.Parent?.Parent?.StandartFont?.MeasureString(PreviewValue);
                if (size.HasValue)
                {
                    Rectangle rect = DrawRectangle;
                    return new System.Drawing.RectangleF(rect.Left - rect.Width - size.Value.X, 1 + rect.Location.Y - size.Value.Y * 0.7f, size.Value.X, size.Value.Y);
                }

                return System.Drawing.RectangleF.Empty;
            }
        }

        public override Color Color
        {
            get
            {
                return Parent.Parent.Parent.Parent.InputPortColor;
            }
        }

        public InputPort(object id, string name = "", string shortName = "", bool alwaysVisible = true) : base(id, name, shortName, alwaysVisible)
        {
        }
    }
}
