/*
 * Selects a device when its list entry is clicked: the mouse handler reads the data context as a
 * DeviceWrapper and calls its Select method.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Lumos.GUI.Windows.Softdesk.Controls.ListItems
{
    /// <summary>
    /// Interaction logic for DeviceListItem.xaml
    /// </summary>
    public partial class DeviceListItem : UserControl
    {
        public DeviceListItem()
        {
            InitializeComponent();
        }

        private void OnDeviceSelected(object sender, MouseButtonEventArgs e)
        {
            // Any other data context type yields null, and the click is ignored.
            SDDeviceSelector.DeviceWrapper wrapper = DataContext as SDDeviceSelector.DeviceWrapper;
            if (wrapper != null)
            {
                wrapper.Select();
            }
        }
    }
}
