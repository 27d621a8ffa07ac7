/*
 * Passes a mouse click on a cue list entry to the cue wrapper bound as its data context, so that
 * cue becomes selected.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lumos.GUI.Windows.Softdesk.Controls.ListItems {
    /// <summary>
    /// Interaction logic for CueListItem.xaml
    /// </summary>
    public partial class CueListItem : UserControl {
        public CueListItem() {
            InitializeComponent();
        }

        private void CueItemSelected(object sender, MouseButtonEventArgs e) {
            // Does nothing when the data context is not a cue wrapper, including when it is null.
            if (this.DataContext is SDCueListSelector.CueWrapper cue) {
                cue.Select();
            }
        }
    }
}
