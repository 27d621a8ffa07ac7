/*
 * Draws one DMX channel cell of the patch matrix. The channel number, with its universe in front
 * when there is one, goes in the bottom right corner. The value is centred in a large bold font
 * and formatted by NumberFormat, and an optional narrow bar on the left rises with the value.
 * Every setter goes through SetField of MatrixItem, so PropertyChanged is raised only when a value
 * really differs, and the owning control then repaints just this cell. Colours come from the
 * item's MatrixTheme.
 */
using System;
using System.Drawing;

namespace Lumos.GUI.ChannelOverview.DMX
{
    /// <summary>
    /// A DMX channel in the channel overview: its number (and universe), its value in the chosen
    /// number format and, as a bar, the value in the colour of the source that set it last.
    /// </summary>
    public class DmxMatrixItem : MatrixItem
    {
        public enum EValueNumberFormat
        {
            Dec,
            Percent,
            Permille,
            Hex
        }

        private short? universe;
        private short channel;
        private byte value;
        /// <summary>
        /// Colour of the value bar until a source colour is set. It is drawn with alpha 160, so the
        /// cell behind shows through.
        /// </summary>
        private Color lastSourceColor = Color.DeepSkyBlue;
        private EValueNumberFormat numberFormat;

        /// <param name="universe">the universe (shown with the channel number)</param>
        /// <param name="channel">the channel number</param>
        /// <param name="showValueBar">the value is drawn as a bar as well</param>
        public DmxMatrixItem(short universe, short channel, bool showValueBar)
        {
            // The constructor always sets a universe; it becomes null only through the Universe
            // setter.
            this.universe = universe;
            this.channel = channel;
            ShowValueBar = showValueBar;
        }

        public bool ShowValueBar { get; private set; }

        /// <summary>The universe; null when the channel number counts over all universes.</summary>
        public short? Universe
        {
            get { return universe; }
            set { SetField(ref universe, value, "Universe"); }
        }

        public short Channel
        {
            get { return channel; }
            set { SetField(ref channel, value, "Channel"); }
        }

        public byte Value
        {
            get { return value; }
            set { SetField(ref this.value, value, "Value"); }
        }

        public Color LastSourceColor
        {
            get { return lastSourceColor; }
            set { SetField(ref lastSourceColor, value, "LastSourceColor"); }
        }

        public EValueNumberFormat NumberFormat
        {
            get { return numberFormat; }
            set { SetField(ref numberFormat, value, "NumberFormat"); }
        }

        /// <summary>The value as text in the number format.</summary>
        public string ValueText
        {
            get
            {
                // Integer arithmetic truncates. The value 128 gives 12800 / 255 = 50 as "50%",
                // 128000 / 255 = 501 as "501‰" and "80" in hex; 255 gives "100%", "1000‰" and
                // "FF".
                switch (numberFormat)
                {
                    case EValueNumberFormat.Percent:
                        return (value * 100 / 255) + "%";
                    case EValueNumberFormat.Permille:
                        return (value * 1000 / 255) + "‰";
                    case EValueNumberFormat.Hex:
                        return value.ToString("X2");
                    default:
                        return value.ToString();
                }
            }
        }

        public override void Draw(Graphics g, Rectangle bounds, Font font)
        {
            bool selected = IsSelected;
            // Selection wins over soft selection for the back colour; both switch the text to the
            // selected fore colour.
            Color back = selected ? Theme.SelectedBackColor : IsSoftSelected ? Theme.PropertyBackColor : Theme.BackColor;
            Color fore = selected || IsSoftSelected ? Theme.SelectedForeColor : Theme.ForeColor;
            using (var backBrush = new SolidBrush(back))
            using (var foreBrush = new SolidBrush(fore))
            using (var pen = new Pen(Theme.OutlineColor))
            {
                g.FillRectangle(backBrush, bounds);
                if (ShowValueBar && value > 0)
                {
                    // The bar uses the inner height minus two pixels and is at least one pixel
                    // high. In a cell 40 pixels high, the value 128 gives 38 * 128 / 255 = 19
                    // pixels, drawn up from one pixel above the bottom edge and one sixth of the
                    // cell wide.
                    int height = Math.Max(1, (bounds.Height - 2) * value / 255);
                    using (var bar = new SolidBrush(Color.FromArgb(160, lastSourceColor)))
                        g.FillRectangle(bar, bounds.X + 1, bounds.Bottom - height - 1, Math.Max(1, bounds.Width / 6), height);
                }
                // The outline is drawn one pixel short in width and height, so its right and
                // bottom edges stay inside the cell.
                g.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);

                // Universe 1 and channel 17 are written "1.17", and channel 17 without a universe
                // as "17", in the bottom right with a two pixel margin.
                string number = universe.HasValue ? universe.Value + "." + channel : channel.ToString();
                var format = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Far };
                g.DrawString(number, font, foreBrush, new RectangleF(bounds.X + 2, bounds.Y + 2, bounds.Width - 4, bounds.Height - 4), format);
                // The value font grows with the cell, as the smaller of a quarter of its height
                // and a fifth of its width, but never below the given font's size. A cell 50 wide
                // and 40 high gives min(10, 10) = 10.
                using (var big = new Font(font.FontFamily, Math.Max(font.Size, Math.Min(bounds.Height / 4f, bounds.Width / 5f)), FontStyle.Bold, GraphicsUnit.Pixel))
                {
                    var center = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                    g.DrawString(ValueText, big, foreBrush, bounds, center);
                }
            }
        }
    }
}
