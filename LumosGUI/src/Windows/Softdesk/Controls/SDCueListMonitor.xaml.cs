/*
 * Shows a live, searchable list of scene lists picked by ID through a link value, with one row for
 * each match. SetLinkValue looks up the IDs in the GUI session on the control's dispatcher thread.
 * It stores the resulting CueListWrapper rows in _elementList, which both the ItemsSource binding
 * and the search filter read. Each wrapper copies its facade's values, then mirrors later facade
 * changes onto its own change-notifying properties for binding. The ShowSearch parameter shows or
 * hides the search box through the generic get, set and test parameter methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Lumos.GUI.Connection;
using Lumos.GUI.Facade.SceneList;
using Lumos.GUI.Windows.Softdesk.Designer;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.Kernel.SceneList;

namespace Lumos.GUI.Windows.Softdesk.Controls
{
    /// <summary>
    ///     SDCueListMonitor.xaml 的交互逻辑
    /// </summary>
    public partial class SDCueListMonitor
    {
        private bool _showSearchBox = true;

        /// <summary>
        /// Null until the first SetLinkValue and replaced wholesale on each call; wrappers no
        /// longer in it detach themselves on their next facade event.
        /// </summary>
        private List<CueListWrapper> _elementList;

        public SDCueListMonitor(string id = null) : base(id)
        {
            InitializeComponent();
        }

        public bool ShowSearchBox
        {
            get { return _showSearchBox; }
            set
            {
                // Collapsed rather than Hidden, so a hidden box frees its layout space.
                if (value)
                    Searchbox.Visibility = System.Windows.Visibility.Visible;
                else
                    Searchbox.Visibility = System.Windows.Visibility.Collapsed;
                SetProperty(ref _showSearchBox, value);
            }
        }

        public override void SetLinkValue(object newValue)
        {
            // Invoke runs the work synchronously on the list's UI thread, because ItemsSource may
            // only be set on that thread.
            ListControl.Dispatcher.Invoke(() =>
            {
                var val = (string) newValue;
                var list = new List<CueListWrapper>();
                var ids = new List<string>();
                // Null is treated as empty, which gives an empty list and clears the display.
                if (val == null) val = "";
                // Example: "a; b;c" becomes "a;b;c" and splits into a, b and c. Only a single
                // space after a semicolon is removed, and a trailing semicolon gives an empty ID
                // that matches nothing.
                if (val.Contains(";"))
                    ids = val.Replace("; ", ";").Split(';').ToList();
                else
                {
                    if (!string.IsNullOrWhiteSpace(val))
                    {
                        // A lone ID without a semicolon is looked up directly, and an unknown ID
                        // is silently dropped.
                        var f = ConnectionManager.getInstance().GuiSession.SceneLists.FirstOrDefault(n => n.ID == val);
                        if (f != null) list.Add(new CueListWrapper(f, this));
                    }
                }

                // Rows follow the order of the IDs, so a repeated ID adds a second wrapper for the
                // same facade.
                ids.ForEach(a =>
                {
                    var f = ConnectionManager.getInstance().GuiSession.SceneLists.FirstOrDefault(n => n.ID == a);
                    if (f != null) list.Add(new CueListWrapper(f, this));
                });

                // The new list replaces the old one before binding, so wrappers from earlier calls
                // later find they are absent and unsubscribe.
                _elementList = list;
                ListControl.ItemsSource = _elementList;
            });
        }

        public override string Type => ControlFactory.CUE_LIST_MONITOR;

        public override ESDControlType SDControlType => ESDControlType.Monitor;
        public override bool IsSinkControl => true;

        private void SearchTextBox_OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Skipped until a link value has been set.
            if (_elementList != null)
            {
                if (SearchTextBox.Text == "")
                {
                    // Empty text restores the full list.
                    ListControl.ItemsSource = _elementList;
                }
                else
                {
                    // Case-insensitive substring match on Name; for example, typing "int" keeps
                    // "Intro". Where is lazy, so the filter runs when the list control enumerates
                    // it.
                    var f =
                        _elementList.Where(
                            n => n.Name.ToLower().Contains(SearchTextBox.Text.ToLower()));
                    ListControl.ItemsSource = f;
                }
            }
        }

        public override List<GenericParameter> Parameters
        {
            get
            {
                // Adds ShowSearch to the base list. The same name string must be matched in the
                // three switch methods below.
                var ret = base.Parameters;
                ret.Add(new GenericParameter("ShowSearch", typeof(bool)));
                return ret;
            }
        }

        public override object getParameter(GenericParameter parameter)
        {
            switch (parameter.Name)
            {
                case "ShowSearch":
                    return this.ShowSearchBox;
                default:
                    return base.getParameter(parameter);
            }
        }
        public override bool setParameter(GenericParameter parameter, object value)
        {
            switch (parameter.Name)
            {
                case "ShowSearch":
                    // The cast expects a bool, which is the type testParameter accepts.
                    this.ShowSearchBox = (bool)value;
                    return true;
                default:
                    return base.setParameter(parameter, value);
            }
        }
        public override bool testParameter(GenericParameter parameter, object value)
        {
            switch (parameter.Name)
            {
                case "ShowSearch":
                    return (value is bool);
                default:
                    return base.testParameter(parameter, value);
            }
        }

        public class CueListWrapper : System.ComponentModel.INotifyPropertyChanged
        {
            /// <summary>
            /// These are defaults until the constructor copies the facade values. Index stays 0
            /// until the first Index event.
            /// </summary>
            private int _index = 0;
            private int _maximum = 10;
            private double _intensity = 1.0;
            private double _speedFactor = 1.0;
            private double _fadeFactor = 1.0;
            private string _id;
            private string _name;
            private ESceneListState _state;
            private SDCueListMonitor parent;

            public SDCueListMonitor Parent => parent;

            public string Id
            {
                get => _id;
                set
                {
                    _id = value;
                    OnPropertyChanged();
                }
            }

            public string Name
            {
                get => _name;
                set
                {
                    _name = value;
                    OnPropertyChanged();
                }
            }

            public ESceneListState State
            {
                get => _state;
                set
                {
                    _state = value;
                    OnPropertyChanged();
                }
            }

            public int Index
            {
                get => _index;
                set
                {
                    _index = value;
                    OnPropertyChanged();
                }
            }

            public int Maximum
            {
                get => _maximum;
                set
                {
                    _maximum = value;
                    OnPropertyChanged();
                }
            }

            public double Intensity
            {
                get => _intensity;
                set
                {
                    _intensity = value;
                    OnPropertyChanged();
                }
            }

            public double SpeedFactor
            {
                get => _speedFactor;
                set
                {
                    _speedFactor = value;
                    OnPropertyChanged();
                }
            }

            public double FadeFactor
            {
                get => _fadeFactor;
                set
                {
                    _fadeFactor = value;
                    OnPropertyChanged();
                }
            }
            

            public ISceneListFacade Facade { get; set; }

            /// <summary>
            /// Copies the facade's current values first, then subscribes, and sets parent last. A
            /// facade event that arrives while parent is still null does nothing, because the
            /// handler needs parent's dispatcher.
            /// </summary>
            public CueListWrapper(ISceneListFacade facade, SDCueListMonitor element)
            {
                Id = facade.ID;
                Name = facade.Name;
                State = facade.State;
                Maximum = facade.GUIScenes.Count;
                Intensity = facade.Intensity;
                SpeedFactor = facade.SpeedFactor;
                FadeFactor = facade.FadeFactor;
                Facade = facade;
                facade.PropertyChanged += Facade_PropertyChanged;
                facade.CueCollectionChanged += FacadeOnCueCollectionChanged;
                parent = element;
            }

            private void FacadeOnCueCollectionChanged(object sender, string newvalue)
            {
                // Only a SceneListFacade sender updates Maximum, which tracks the cue count: 12
                // cues give 12.
                var f = sender as SceneListFacade;
                if (f != null)
                {
                    Maximum = f.GUIScenes.Count;
                }
            }

            /// <summary>
            /// Detaches this row from its facade once the monitor no longer lists it.
            /// </summary>
            private bool DetachIfStale()
            {
                // Contains compares by reference because Equals is not overridden here. A row from
                // an earlier SetLinkValue therefore counts as stale even if its facade is listed
                // again. Nothing detaches while the monitor has no list.
                if (parent?._elementList == null || parent._elementList.Contains(this)) return false;
                Facade.PropertyChanged -= Facade_PropertyChanged;
                Facade.CueCollectionChanged -= FacadeOnCueCollectionChanged;
                return true;
            }

            private void Facade_PropertyChanged(object sender, PropertyChangedEventArgs args)
            {
                // Runs on the monitor's dispatcher, so the stale check reads _elementList and the
                // bound properties change on the UI thread.
                parent?.Dispatcher.Invoke(() =>
                {
                    if (DetachIfStale()) return;
                    // Unknown property names are ignored, and each case casts NewValue to its
                    // property's type.
                    switch (args.PropertyName)
                    {
                        case "State":
                            State = (ESceneListState) args.NewValue;
                            break;
                        case "Index":
                            // The incoming index is shifted by one, so a NewValue of 0 shows as 1.
                            Index = ((int) args.NewValue) + 1;
                            break;
                        case "Maximum":
                            Maximum = (int) args.NewValue;
                            break;
                        case "Name":
                            Name = (string) args.NewValue;
                            break;
                        case "Intensity":
                            Intensity = (double) args.NewValue;
                            break;
                        case "SpeedFactor":
                            SpeedFactor = (double) args.NewValue;
                            break;
                        case "FadeFactor":
                            FadeFactor = (double) args.NewValue;
                            break;
                    }
                });
            }

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            [NotifyPropertyChangedInvocator]
            protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
            {
                // CallerMemberName supplies the calling property's name, so each setter raises a
                // change for itself.
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
