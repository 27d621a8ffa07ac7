using System.Drawing;
using System.Windows.Forms;
using LumosControls.Controls;

namespace Lumos.GUI.Controls.MasterCtrl
{
    /// <summary>
    /// One master strip of the Master window: its name, a vertical fader, the value text and four
    /// buttons whose meaning the window sets (Flash/Stomp/Full/Black, Double/Half/Learn/Sync...).
    /// The control's Name and the fader's Tag are the master's ID, so the window finds the strip
    /// by ID and the fader handlers know which master moved.
    /// </summary>
    public class MasterControl : UserControl
    {
        private readonly Label _label;

        public MasterControl(string id, string label)
        {
            ID = id;
            Name = id;
            Width = 90;
            MinimumSize = new Size(90, 180);
            Padding = new Padding(2);

            _label = new Label { Dock = DockStyle.Top, Height = 30, TextAlign = ContentAlignment.MiddleCenter, Text = label };
            Value = new Label { Dock = DockStyle.Top, Height = 18, TextAlign = ContentAlignment.MiddleCenter };
            Fader = new MasterFader { Orientation = Orientation.Vertical, Dock = DockStyle.Fill, TickStyle = TickStyle.None, Tag = id, Minimum = 0, Maximum = 100 };
            Button1 = newButton();
            Button2 = newButton();
            Button3 = newButton();
            Button4 = newButton();

            // Docked controls are laid out from the last added, so the buttons stack at the bottom
            // in the order 1..4 and the fader fills the rest.
            Controls.Add(Fader);
            Controls.Add(Button4);
            Controls.Add(Button3);
            Controls.Add(Button2);
            Controls.Add(Button1);
            Controls.Add(Value);
            Controls.Add(_label);
        }

        private static MasterButton newButton()
        {
            return new MasterButton { Dock = DockStyle.Bottom, Height = 24 };
        }

        public string ID { get; private set; }

        public string Label
        {
            get { return _label.Text; }
            set { _label.Text = value; }
        }

        /// <summary>
        /// The fader's range is 0..FaderResolution.
        /// </summary>
        public int FaderResolution
        {
            get { return Fader.Maximum; }
            set { Fader.Maximum = value; }
        }

        /// <summary>
        /// Values outside 0..FaderResolution are clamped.
        /// </summary>
        public int FaderValue
        {
            get { return Fader.Value; }
            set { Fader.Value = System.Math.Max(Fader.Minimum, System.Math.Min(Fader.Maximum, value)); }
        }

        public MasterFader Fader { get; private set; }

        public Label Value { get; private set; }

        public MasterButton Button1 { get; private set; }
        public MasterButton Button2 { get; private set; }
        public MasterButton Button3 { get; private set; }
        public MasterButton Button4 { get; private set; }
    }
}
