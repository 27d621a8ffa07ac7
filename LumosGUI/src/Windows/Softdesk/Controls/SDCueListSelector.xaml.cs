/*
 * Shows the current session's scene lists in a popup for picking, and sends the picked list's ID
 * as this control's link value. UpdateList rebuilds one CueWrapper per scene list, narrowed to the
 * IDs last passed to SetLinkValue if any were given. It runs on construction, on mouse-down and
 * when the popup opens. The search box filters that rebuilt list by name. Picking a wrapper
 * through Select stores it as SelectedCue, raises the link change, closes the popup and shows the
 * wrapper as the current item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using LumosLIB.Tools;
using org.symefen.lumos.Kernel;
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.Kernel.SceneList;
using Lumos.GUI.Connection;
using Lumos.GUI.Facade.SceneList;
using Lumos.GUI.src.Windows.Softdesk;

namespace Lumos.GUI.Windows.Softdesk.Controls
{
    /// <summary>
    /// Interaction logic for SDCueListSelector.xaml
    /// </summary>
    public partial class SDCueListSelector : AbstractSDControl
    {
        /// <summary>
        /// IDs that UpdateList keeps, where null means every scene list is shown. It is read only
        /// when the list is rebuilt, so a new filter shows up on the next refresh.
        /// </summary>
        private List<string> _prefilteredIDs = null;

        public SDCueListSelector(string id = null) : base(id)
        {
            InitializeComponent();
            
            UpdateList();
        }

        public CueWrapper SelectedCue
        {
            get { return _selectedCue; }
            set { SetProperty(ref _selectedCue, value); }
        }

        /// <summary>
        /// Last list built by UpdateList. The search filters this list, not the session.
        /// </summary>
        private List<CueWrapper> queList;
        public override string Type
        {
            get { return Designer.ControlFactory.CUE_LIST_SELECTOR; }
        }

        public override ESDControlType SDControlType {
            get{ return ESDControlType.Selector; }
        }

        private void SelectionCb_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            UpdateList();
        }


        /// <summary>
        /// Reads the session's scene lists again on each call and replaces both queList and
        /// ItemsSource with new wrappers. ItemsSource becomes the full list whatever text is in the
        /// search box.
        /// </summary>
        private void UpdateList()
        {
            ReadOnlyCollection<ISceneListFacade> lists = ConnectionManager.getInstance().GuiSession.SceneLists; 
            List<CueWrapper> newCueList = new List<CueWrapper>();
            lists.ForEach(n =>
            {
                if (_prefilteredIDs == null)
                {
                    newCueList.Add(new CueWrapper(n, this));
                }
                else
                {
                    if (_prefilteredIDs.Contains(n.ID))
                    {
                        newCueList.Add(new CueWrapper(n, this));
                    }
                }
            }, false);

            queList = newCueList;
            CueListListControl.ItemsSource = queList;
        }

        private CueWrapper _selectedCue;


        /// <summary>
        /// Ignored in edit mode. Each click toggles the popup, and the list is rebuilt only on the
        /// click that opens it.
        /// </summary>
        private void DropDownButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (!ParentSoftdesk.IsEditMode)
            {
                if (!SelectionPopup.IsOpen)
                {
                    UpdateList();
                    // The capture is taken before opening and is released again on closing here
                    // or in CueWrapper.Select once an item is picked.
                    SelectionPopup.CaptureMouse();
                }
                else
                {
                    SelectionPopup.ReleaseMouseCapture();
                }

                SelectionPopup.IsOpen = !SelectionPopup.IsOpen;

              
            }
        }

       
        /// <summary>
        /// As a source the control sends the selected scene list's ID, and as a sink it takes the
        /// ID filter.
        /// </summary>
        public override bool IsSourceControl { get { return true; } }
        public override bool IsSinkControl { get { return true; } }
        /// <summary>
        /// Spaces are removed and commas become semicolons before splitting. "A, B;C" becomes
        /// "A,B;C", then "A;B;C", which gives A, B and C. Null or empty input clears the filter.
        /// </summary>
        public override void SetLinkValue(object newValue)
        {
            if (String.IsNullOrEmpty(newValue?.ToString()))
            {
                _prefilteredIDs = null;
            }
            else
            {
                var val = newValue.ToString().Replace(" ", "");
                val = val.Replace(",", ";");
                _prefilteredIDs = val.Split(';').ToList();
            }
        }

        protected override object GetLinkValueInternal()
        {
            // Null until something has been picked.
            return SelectedCue?.Id;
        }

        /// <summary>
        /// Matches part of Name, ignoring case, with ToLower on both sides: "wash" matches "Front
        /// Wash". Blank or whitespace-only text restores the full queList.
        /// </summary>
        private void Searchbox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if(String.IsNullOrWhiteSpace(Searchbox.Text))
                CueListListControl.ItemsSource = queList;
            else
            {
                var filtered = queList.Where(n => n.Name.ToLower().Contains(Searchbox.Text.ToLower()));
                CueListListControl.ItemsSource = filtered;
            }
        }

        /// <summary>
        /// Touch version of the click toggle. Marking the event handled stops WPF from promoting
        /// the touch to mouse input, which would otherwise also reach the click handler.
        /// </summary>
        private void DropDownButton_TouchDown(object sender, TouchEventArgs e)
        {
            if (!ParentSoftdesk.IsEditMode)
            {
                if (!SelectionPopup.IsOpen)
                {
                    UpdateList();
                    SelectionPopup.CaptureMouse();
                }
                else
                {
                    SelectionPopup.ReleaseMouseCapture();
                }

                SelectionPopup.IsOpen = !SelectionPopup.IsOpen;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Copies the facade's ID, name, state, play mode and scene count when built. After that it
        /// follows only State and Name, so PlayMode and Maximum keep their first values until
        /// UpdateList builds new wrappers.
        /// </summary>
        public class CueWrapper : Notifyable
        {
            private string _id;
            private SDCueListSelector _fireControl;
            private string _name;
            private ESceneListState _state;
            private ESceneListPlayMode _playMode;
            private int _maximum;

            public string Id
            {
                get { return _id; }
                set { SetProperty(ref _id, value); }
            }

            public string Name
            {
                get { return _name; }
                set { SetProperty(ref _name, value); }
            }

            public ESceneListState State
            {
                get { return _state; }
                set { SetProperty(ref _state, value); }
            }

            public ESceneListPlayMode PlayMode
            {
                get { return _playMode; }
                set { SetProperty(ref _playMode, value); }
            }

            public int Maximum
            {
                get { return _maximum; }
                set { SetProperty(ref _maximum, value); }
            }

            /// <summary>
            /// Maximum is the number of GUI scenes at construction. The handler lets the facade
            /// hold a reference to this wrapper for as long as the facade lives.
            /// </summary>
            public CueWrapper(ISceneListFacade facade, SDCueListSelector fireringControl)
            {
                _fireControl = fireringControl;
                Id = facade.ID;
                Name = facade.Name;
                State = facade.State;
                PlayMode = facade.PlayMode;
                Maximum = facade.GUIScenes.Count;
                facade.PropertyChanged += Facade_PropertyChanged;
            }
            
            /// <summary>
            /// Other property names change no field but still run the refresh below. State arrives
            /// as an object and is cast straight to the enum.
            /// </summary>
            private void Facade_PropertyChanged(Object sender, PropertyChangedEventArgs args)
            {
                switch (args.PropertyName)
                {
                    case "State":
                        State = (ESceneListState) args.NewValue;
                        break;
                    case "Name":
                        Name = args.NewValue.ToString();
                        break;
                }
                // Facade events may come in off the UI thread. Invoke marshals the change to the
                // control's dispatcher. It refreshes the shown item only when this wrapper is the
                // selected cue.
                _fireControl?.Dispatcher?.Invoke(new Action(() => { if (_fireControl.SelectedCue == this) _fireControl.SelectedCueItem.DataContext = this; }));
            }

            /// <summary>
            /// SelectedCue is set before OnLinkValueChanged, so GetLinkValueInternal already
            /// returns this Id when the change is raised.
            /// </summary>
            public void Select()
            {
                if (_fireControl != null)
                {
                    _fireControl.SelectedCue = this;
                    _fireControl.OnLinkValueChanged();
                    _fireControl.SelectionPopup.IsOpen = false;
                    _fireControl.SelectionPopup.ReleaseMouseCapture();
                    _fireControl.SelectedCueItem.DataContext = this;
                }
            }
        }
    }
}
