using TSWizards;

namespace Lumos.GUI.DeviceAssistant.Properties
{
    /// <summary>
    /// Base of the property steps (StepShutter, StepDimmer ...), which StepBasics adds to the wizard for each
    /// checked property; a property step leads on to "FinishStep".
    /// </summary>
    public class AbstractStep : BaseInteriorStep
    {
        public AbstractStep()
        {
            this.NextStep = "FinishStep";
        }
    }
}
