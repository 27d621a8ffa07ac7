/*
 * Shutter step: the shared DMX controls plus Closed and Open value fields, each 0–255.
 */
namespace Lumos.GUI.DeviceAssistant.Properties
{
    public partial class StepShutter : AbstractPropertyStep
    {
        public StepShutter()
        {
            InitializeComponent();
        }
    }
}
