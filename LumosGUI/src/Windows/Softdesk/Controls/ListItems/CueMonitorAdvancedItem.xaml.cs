/*
 * Sends playback commands and fader values for one scene list to the GUI session. When the data
 * context changes, it is cached as a CueListWrapper in _wrapper. Each handler looks up the scene
 * list facade by the wrapper's Id through the connection manager and then calls go, goBack, pause
 * or stop, or sets Intensity, SpeedFactor or FadeFactor. The slider handlers skip the write when
 * the new value already equals the wrapper's value. Double-clicking a slider resets its factor to
 * 1.0.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lumos.GUI.Connection;
using Lumos.GUI.Facade.SceneList;
using org.symefen.lumos.Kernel.SceneList;
using Slider = System.Windows.Controls.Slider;

namespace Lumos.GUI.Windows.Softdesk.Controls.ListItems
{
    /// <summary>
    /// Interaction logic for CueMonitorAdvancedItem.xaml
    /// </summary>
    public partial class CueMonitorAdvancedItem : UserControl
    {
        /// <summary>
        /// Set only in UserControl_DataContextChanged, and null while the data context is not a
        /// CueListWrapper; the handlers that test it then do nothing.
        /// </summary>
        private SDCueListMonitor.CueListWrapper _wrapper;

        public CueMonitorAdvancedItem()
        {
            InitializeComponent();
        }

        private void GoBackButton_Click(object sender, RoutedEventArgs e)
        {
            if (_wrapper != null)
            {
                // The facade is looked up again on every click rather than kept. A null result,
                // meaning no list with this Id in the session, turns the click into a no-op.
                var facade = ConnectionManager.getInstance().GuiSession.GetSceneListByID(_wrapper.Id);
                if (facade != null)
                    facade.goBack();
            }
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The as cast gives null for any other data context type, which disables the guarded
            // handlers until a wrapper is assigned again.
            _wrapper = e.NewValue as SDCueListMonitor.CueListWrapper;
        }


        private void PauseButton_Click(object sender, RoutedEventArgs e)
        {
            if (_wrapper != null)
            {
                var facade = ConnectionManager.getInstance().GuiSession.GetSceneListByID(_wrapper.Id);
                if (facade != null)
                    facade.pause();
            }
        }

        
        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            if (_wrapper != null)
            {
                var facade = ConnectionManager.getInstance().GuiSession.GetSceneListByID(_wrapper.Id);
                if (facade != null)
                    facade.stop();
            }
        }

        private void GoButton_Click(object sender, RoutedEventArgs e)
        {
            var facade = ConnectionManager.getInstance().GuiSession.GetSceneListByID(_wrapper.Id);
            if (facade != null)
                facade.go();
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_wrapper != null)
            {
                // This is an exact double comparison. If the wrapper holds an Intensity of 0.5, a
                // change to 0.5 sends nothing, while 0.51 is written to the scene list.
                if (e.NewValue != _wrapper.Intensity)
                {
                    // The facade is cast to IGUISceneList to reach the Intensity setter.
                    var facade = ConnectionManager.getInstance().GuiSession.GetSceneListByID(_wrapper.Id);
                    if (facade != null)
                        ((IGUISceneList)facade).Intensity = e.NewValue;
                }
            }
        }
       
        private void SliderSpeedFactor_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_wrapper != null)
            {
                // Same guard as the intensity slider, compared against the wrapper's SpeedFactor,
                // so a value already held is not sent again.
                if (e.NewValue != _wrapper.SpeedFactor)
                {
                    var facade = ConnectionManager.getInstance().GuiSession.GetSceneListByID(_wrapper.Id);
                    if (facade != null)
                        ((IGUISceneList)facade).SpeedFactor = e.NewValue;
                }
            }
        }

        private void SliderFadeFactor_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_wrapper != null)
            {
                // Same guard, compared against the wrapper's FadeFactor.
                if (e.NewValue != _wrapper.FadeFactor)
                {
                    var facade = ConnectionManager.getInstance().GuiSession.GetSceneListByID(_wrapper.Id);
                    if (facade != null)
                        ((IGUISceneList)facade).FadeFactor = e.NewValue;
                }
            }
        }

        /// <summary>
        /// Resets the fade factor to 1.0 directly, with no comparison against the wrapper's current
        /// value.
        /// </summary>
        private void SliderFadeFactor_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (_wrapper != null)
            {
                var facade = ConnectionManager.getInstance().GuiSession.GetSceneListByID(_wrapper.Id);
                if (facade != null)
                    ((IGUISceneList) facade).FadeFactor = 1.0;
            }
        }

        /// <summary>
        /// Resets the speed factor of the looked-up scene list to 1.0.
        /// </summary>
        private void SliderSpeedFactor_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var facade = ConnectionManager.getInstance().GuiSession.GetSceneListByID(_wrapper.Id);
            if (facade != null)
                ((IGUISceneList)facade).SpeedFactor=1.0;
        }

        /// <summary>
        /// Resets the intensity of the looked-up scene list to 1.0.
        /// </summary>
        private void Slider_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var facade = ConnectionManager.getInstance().GuiSession.GetSceneListByID(_wrapper.Id);
            if (facade != null)
                ((IGUISceneList)facade).Intensity=1.0;
        }
    }
}
