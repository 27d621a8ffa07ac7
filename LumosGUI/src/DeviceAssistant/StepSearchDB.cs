using TSWizards;

namespace Lumos.GUI.DeviceAssistant
{
    /// <summary>
    /// Second wizard page (after Step1): the user looks for an existing DDF of the device before creating one;
    /// Next leads to "StepConnect".
    /// </summary>
    public class StepSearchDB : BaseInteriorStep
    {
        public StepSearchDB()
        {
            this.Name = "StepSearchDB";
            this.PreviousStep = "Step1";
            this.NextStep = "StepConnect";
            this.StepTitle = "Search DDF";
            this.StepDescription = "Look for an existing DDF of your device in the DDF library. If there is none, go on to create one.";
        }
    }
}
