/*
 * A divider control drawn as a grey line on its top pixel row with a white line just below it,
 * which gives an etched look. Its height stays 2 pixels by default and whenever Width is set.
 */
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace TSWizards.Controls
{
    public class EtchedLine : Control
    {
        public EtchedLine()
            : base()
        {
            
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            Graphics g = pe.Graphics;

            // draw a line - *........................*
            // using System.Drawing.Color.FromArgb(128,128,128) for the dark grey line
            // and white just below it...
            using (Pen penGray = new Pen(Color.FromArgb(128, 128, 128)))
            {
                // The grey pen is disposed after use. Pens.White is a shared system pen, so it is
                // not disposed.
                g.DrawLine(penGray, new Point(0, 0), new Point(this.Width, 0));
            }

            g.DrawLine(Pens.White, new Point(0, 1), new Point(this.Width, 1));

            base.OnPaint(pe);
        }

        /// <summary>
        /// This property hides Control.Width. Setting it also resets the height, so Width = 200
        /// gives a Size of 200×2.
        /// </summary>
        [Description("Gets/Sets the width of the line")]
        [Browsable(true)]
        [Category("Layout")]
        public int Width
        {
            get { return this.Size.Width; }
            set { this.Size = new Size(value, 2); }
        }

        protected override Size DefaultSize
        {
            get
            {
                return new Size(75,2);
            }
        }
    }
}
