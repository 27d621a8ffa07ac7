/*
 * Wizard page that shows and edits the DMX start address held by the DeviceAssistant. When the
 * page is shown, the wizard's address is copied into a spin box limited to 1–512; each later
 * change of the box is written back to the wizard, as long as the step belongs to a
 * DeviceAssistant.
 */
using System;
using System.Windows.Forms;
using TSWizards;

namespace Lumos.GUI.DeviceAssistant
{
    /// <summary>
    /// Wizard page where the user enters the DMX start address the device is connected at
    /// (DeviceAssistant.StartAddress, which the property steps send their test values relative to).
    /// </summary>
    public class StepConnect : BaseInteriorStep
    {
        private readonly Label labelAddress;
        private readonly NumericUpDown nudStartAddress;

        public StepConnect()
        {
            this.labelAddress = new Label();
            this.nudStartAddress = new NumericUpDown();
            this.labelAddress.AutoSize = true;
            this.labelAddress.Location = new System.Drawing.Point(50, 11);
            this.labelAddress.Text = "DMX Start Address:";
            this.nudStartAddress.Location = new System.Drawing.Point(160, 9);
            this.nudStartAddress.Size = new System.Drawing.Size(60, 20);
            // 1 to 512 is the span of one DMX universe, and the spin box rejects any value outside
            // it.
            this.nudStartAddress.Minimum = 1;
            this.nudStartAddress.Maximum = 512;
            this.nudStartAddress.ValueChanged += new EventHandler(this.nudStartAddress_ValueChanged);
            this.Controls.Add(this.labelAddress);
            this.Controls.Add(this.nudStartAddress);
            this.Name = "StepConnect";
            this.PreviousStep = "StepSearchDB";
            this.NextStep = "StepBasics";
            this.StepTitle = "Connect Device";
            this.StepDescription = "Connect your device and enter the DMX start address it is set to.";
            this.ShowStep += new ShowStepEventHandler(this.StepConnect_ShowStep);
        }

        private void StepConnect_ShowStep(object sender, ShowStepEventArgs e)
        {
            DeviceAssistant wizard = Wizard as DeviceAssistant;
            if (wizard != null)
            {
                // The wizard's address is clamped before it is assigned, because the spin box
                // would throw on a value outside its range; for example, 0 becomes 1 and 600
                // becomes 512. If the clamped value differs from the shown one, ValueChanged fires
                // and stores it back in the wizard.
                nudStartAddress.Value = Math.Max(nudStartAddress.Minimum, Math.Min(nudStartAddress.Maximum, wizard.StartAddress));
            }
        }

        private void nudStartAddress_ValueChanged(object sender, EventArgs e)
        {
            DeviceAssistant wizard = Wizard as DeviceAssistant;
            if (wizard != null)
            {
                // The decimal value is a whole number in 1–512, so the cast to int loses nothing.
                wizard.StartAddress = (int)nudStartAddress.Value;
            }
        }
    }
}
