using TSWizards;

namespace Lumos.GUI.DeviceAssistant
{
    /// <summary>
    /// Closing wizard page: it names no NextStep, so the wizard's Finish button ends the wizard here.
    /// </summary>
    public class FinishStep : BaseExteriorStep
    {
        public FinishStep()
        {
            this.Description.Text = "The device data is complete. Press Finish to close the wizard.";
            this.Name = "FinishStep";
            this.StepTitle = "Finished";
            this.StepDescription = "The device data is complete.";
        }
    }
}
