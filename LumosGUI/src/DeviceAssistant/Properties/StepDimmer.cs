/*
 * Dimmer step: the shared DMX controls plus 0% and 100% value fields, each 0–255.
 */
namespace Lumos.GUI.DeviceAssistant.Properties
{
    public partial class StepDimmer : AbstractPropertyStep
    {
        public StepDimmer()
        {
            InitializeComponent();
        }
    }
}
