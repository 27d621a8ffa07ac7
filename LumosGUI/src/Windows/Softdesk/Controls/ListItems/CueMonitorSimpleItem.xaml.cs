/*
 * Starts or stops a scene list when this compact tile is clicked or touched. The tile's data
 * context is expected to be a CueListWrapper; anything else is ignored. Outside the softdesk's
 * edit mode, a press calls go on a list that is STOPPED or PLAYCOMPLETE and stop on a PLAYING one.
 * The list is fetched by Id from the GUI session at the moment of the press.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Lumos.GUI.Connection;
using org.symefen.lumos.Kernel.SceneList;

namespace Lumos.GUI.Windows.Softdesk.Controls.ListItems
{
    /// <summary>
    /// Interaction logic for CueMonitorSimpleItem.xaml
    /// </summary>
    public partial class CueMonitorSimpleItem : UserControl
    {
        public CueMonitorSimpleItem()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            SDCueListMonitor.CueListWrapper wrapper = DataContext as SDCueListMonitor.CueListWrapper;
            if (wrapper != null)
            {
                // Edit mode on the parent softdesk suppresses playback control from this tile.
                if (!wrapper.Parent.ParentSoftdesk.IsEditMode)
                {
                    // Finished and stopped lists are treated alike: both restart with go. Only
                    // PLAYING leads to stop.
                    if (wrapper.State == ESceneListState.PLAYCOMPLETE ||
                        wrapper.State == ESceneListState.STOPPED)
                        ConnectionManager.getInstance().GuiSession.GetSceneListByID(wrapper.Id).go();
                    else if (wrapper.State == ESceneListState.PLAYING)
                        ConnectionManager.getInstance().GuiSession.GetSceneListByID(wrapper.Id).stop();
                }
            }
        }

        private void UIElement_OnTouchDown(object sender, TouchEventArgs e)
        {
            SDCueListMonitor.CueListWrapper wrapper = DataContext as SDCueListMonitor.CueListWrapper;
            if (wrapper != null)
            {
                // Touch gets the same state-based toggle as a mouse press.
                if (!wrapper.Parent.ParentSoftdesk.IsEditMode)
                {
                    if (wrapper.State == ESceneListState.PLAYCOMPLETE ||
                        wrapper.State == ESceneListState.STOPPED)
                        ConnectionManager.getInstance().GuiSession.GetSceneListByID(wrapper.Id).go();
                    else if (wrapper.State == ESceneListState.PLAYING)
                        ConnectionManager.getInstance().GuiSession.GetSceneListByID(wrapper.Id).stop();
                }
            }
        }
    }
}
