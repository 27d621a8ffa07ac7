/*
 * Wizard page with a DMX channel picker, an optional second channel box for 16-bit channels, and a
 * 0–255 slider. Moving the slider shows the value and, inside a DeviceAssistant, sends it to the
 * chosen channel.
 */
using System;

namespace Lumos.GUI.DeviceAssistant.Properties
{
    /// <summary>
    /// Default Control for Properties without special Configuration
    /// </summary>
    public partial class AbstractPropertyStep : AbstractStep
    {
        protected AbstractPropertyStep()
        {
            InitializeComponent();
        }

        private void cb16Bit_CheckedChanged(object sender, EventArgs e)
        {
            nudChannel16.Visible = cb16Bit.Checked;
        }

        private void trackBarValue_Scroll(object sender, EventArgs e)
        {
            labelValue.Text = trackBarValue.Value.ToString();
            // Any other wizard type, or none, gives null here, so the value is only shown and not
            // sent.
            DeviceAssistant wizard = Wizard as DeviceAssistant;
            if (wizard != null)
            {
                wizard.SetDMXValue((int) nudChannel.Value, trackBarValue.Value);
            }
        }
    }
}
