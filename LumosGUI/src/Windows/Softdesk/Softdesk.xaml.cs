/*
 * Hosts a zoomable, rotatable and pannable canvas of desk controls that, in edit mode, lets the
 * user place, select, nudge, delete, copy and paste controls, and that saves and loads its layout
 * as a tree. Controls enter through AddSDControl, whether placed from the preview, cloned by paste
 * or read by LoadFromManagedTree; it attaches them to MainCanvas or a group box's content grid and
 * registers one input source or sink per control ID with the input manager. Deletion takes two
 * steps: SoftdeleteControl hides a control and stacks it so it can be restored, and
 * HarddeleteControls later detaches it and unregisters its input endpoints. The current selection
 * is the set of activated designs on Model.DesignTool; the mouse and key handlers change it and
 * then push it to the design window. Scale, rotate and translate transforms change on wheel, key
 * and touch input, and each change raises RenderTransformChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using LumosLIB.Kernel;
using LumosLIB.Kernel.Log;
using LumosLIB.Tools;
using Lumos.GUI.Windows.Softdesk.Commands;
using Lumos.GUI.Windows.Softdesk.Controls;
using Lumos.GUI.Windows.Softdesk.Controls.Input;
using Lumos.GUI.Windows.Softdesk.Designer;
using Lumos.GUI.Input.v2;
using org.symefen.lumos.Kernel.Input.v2;
using org.symefen.lumos.Kernel.Resource;
using System.Windows.Media.Effects;
using Lumos.GUI.Themes;
using System.Runtime.CompilerServices;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Point = System.Windows.Point;
using UserControl = System.Windows.Controls.UserControl;
using IInputElement = System.Windows.IInputElement;
using InputManager = Lumos.GUI.Input.v2.InputManager;

namespace Lumos.GUI.Windows.Softdesk
{
    /// <summary>
    /// Interaction logic for Softdesk.xaml
    /// </summary>
    public partial class Softdesk : UserControl, INotifyPropertyChanged, IParameterable<GenericParameter>
    {
        #region Event Handler Declaration

        /// <summary>
        /// Signature for RenderTransformChanged listeners; they receive this control's
        /// RenderTransform after a zoom, pan, reset or manipulation step has changed it.
        /// </summary>
        public delegate void d_renderTransformChanged(Transform newTransform);

        #endregion

        /// <summary>
        /// Pairs a display name with a Style read from the merged resource dictionaries; ToString
        /// returns the name, so anything that shows the item as text shows the resource key.
        /// </summary>
        public class ApplyableStyle
        {
            public string Name { get; internal set; }
            public Style style { get; internal set; }

            public ApplyableStyle(string name, Style style)
            {
                Name = name;
                this.style = style;
            }

            public override string ToString() => Name;
        }

        /// <summary>
        /// Shared logger, used for the missing-parent warning while loading and for errors while
        /// starting a rubber-band selection.
        /// </summary>
        private static readonly ILumosLog log = LumosLogger.getInstance<Softdesk>();
        /// <summary>
        /// Backing field for IsEditMode; change it through the setter so that EditModeChanged fires
        /// and the size indicator follows.
        /// </summary>
        private bool _isEditMode;
        /// <summary>
        /// Alignment helper lines for the current PreviewControl; a new instance is made whenever a
        /// non-null preview is set in edit mode, and it is null once the preview is cleared.
        /// </summary>
        public HelperLines Helpers;
        /// <summary>
        /// Canvas-relative point where a rubber-band selection started; it stays null until the
        /// first left press on the bare canvas in edit mode, and mouse move draws the selection
        /// border only when it has a value.
        /// </summary>
        private Point? mouseDownPosition;
        /// <summary>
        /// Starts from the selected theme's back color; only this field is set here, and the
        /// brushes change only when the BackgroundColor setter runs.
        /// </summary>
        private System.Drawing.Color _bgColor = Themes.ThemeManager.getInstance().SelectedTheme.BackColor;

        /// <summary>
        /// Setter converts the System.Drawing color with FromRgb, which uses only R, G and B, so
        /// alpha is dropped: an ARGB of (128, 10, 20, 30) becomes an opaque (10, 20, 30) on the
        /// canvas, this control and AllstarGrid.
        /// </summary>
        public System.Drawing.Color BackgroundColor
        {
            get { return _bgColor; }
            set
            {
                _bgColor = value;
                MainCanvas.Background = new SolidColorBrush(Color.FromRgb(value.R, value.G, value.B));
                this.Background = new SolidColorBrush(Color.FromRgb(value.R, value.G, value.B));
                AllstarGrid.Background = new SolidColorBrush(Color.FromRgb(value.R, value.G, value.B));
            }
        }

        /// <summary>
        /// The ManagedResourceType of this softdesk
        /// </summary>
        public SoftdeskModel Model { get; }

        /// <summary>
        /// When true, touch panning is applied even outside edit mode; in edit mode panning is
        /// always applied.
        /// </summary>
        public bool MoveOnProduction { get; set; }

        /// <summary>
        /// When true, touch pinch zoom is applied outside edit mode as well.
        /// </summary>
        public bool ZoomOnProduction { get; set; }

        /// <summary>
        /// When true, touch rotation is applied outside edit mode as well.
        /// </summary>
        public bool RotateOnProduction { get; set; }

        /// <summary>
        /// Soft-deleted controls: they stay in the visual tree but are collapsed, and GetControls
        /// leaves them out; last in, first out, so Ctrl+Delete restores the most recent one and
        /// HarddeleteControls drains the stack.
        /// </summary>
        private readonly Stack<AbstractSDControl> _deletedControls = new Stack<AbstractSDControl>();
        /// <summary>
        /// Filled once from the merged resource dictionaries in the constructor and exposed
        /// read-only through Styles.
        /// </summary>
        private readonly List<ApplyableStyle> _styles = new List<ApplyableStyle>();

        /// <summary>
        /// Initializes the Softdesk with the given ManagedResourceType
        /// </summary>
        /// <param name="model">the given ManagedResourceType</param>
        public Softdesk(SoftdeskModel model)
        {
            // Must run first, because every later step touches elements created from the XAML,
            // such as MainCanvas and ScaleTransformer.
            InitializeComponent();

            this.AllowDrop = true;
            Model = model;

            // Reads Resources.MergedDictionaries, which are only populated once
            // InitializeComponent has loaded the XAML.
            UpdateStylesFromResources();

            // Binds the XAML against this control's own properties; SDTheme raises PropertyChanged
            // for such bindings.
            this.DataContext = this;

            // Outside edit mode, touch manipulation neither moves, rotates nor zooms until these
            // flags are set through setParameter.
            MoveOnProduction = false;
            RotateOnProduction = false;
            ZoomOnProduction = false;

            // Resizes the scroll area every time the zoom scale changes, so the scrollable extent
            // follows the scaled canvas.
            ScaleTransformer.Changed += ScaleTransformer_Changed;
        }

        /// <summary>
        /// Inits the ScrollAreaGrid's Height and Width property when using virtualize mode
        /// </summary>
        private void ScaleTransformer_Changed(object sender, EventArgs e)
        {
            // A NaN width means the canvas has no explicit size, so the extent is derived from the
            // farthest child edges.
            if (double.IsNaN(MainCanvas.Width))
            {
                // The right extent is the largest margin-left plus actual width among content
                // controls, for example 100+50 and 300+20 give 320; DefaultIfEmpty(0) turns an
                // empty canvas into 0 instead of making Max throw.
                double maxWidth = MainCanvas.Children.OfType<ContentControl>().Select(n => n.Margin.Left + n.ActualWidth).DefaultIfEmpty(0).Max();
                double maxHeight = MainCanvas.Children.OfType<ContentControl>().Select(n => n.Margin.Top + n.ActualHeight).DefaultIfEmpty(0).Max();

                // Scales the derived extent by the zoom, for example 320 at ScaleX 1.5 gives a
                // grid width of 480.
                ScrollAreaGrid.Width = maxWidth * ScaleTransformer.ScaleX;
                ScrollAreaGrid.Height = maxHeight * ScaleTransformer.ScaleY;

                // Diagnostic text showing the sizing mode and the canvas and scroll-area sizes.
                SizeInformation.Text = "Mode: Auto\n";
                SizeInformation.Text += string.Format("Main Cavnas: {0}, {1}\n", MainCanvas.ActualWidth, MainCanvas.ActualHeight);
                SizeInformation.Text += string.Format("Virtualizing: {0}, {1}\n", ScrollAreaGrid.ActualWidth, ScrollAreaGrid.ActualHeight);
            }
            else
            {
                // An explicitly sized canvas uses its actual size times the current scale.
                ScrollAreaGrid.Width = MainCanvas.ActualWidth * ScaleTransformer.ScaleX;
                ScrollAreaGrid.Height = MainCanvas.ActualHeight * ScaleTransformer.ScaleY;

                SizeInformation.Text = "Mode: Manual\n";
                SizeInformation.Text += string.Format("Main Cavnas: {0}, {1}\n", MainCanvas.ActualWidth, MainCanvas.ActualHeight);
                SizeInformation.Text += string.Format("Virtualizing: {0}, {1}\n", ScrollAreaGrid.ActualWidth, ScrollAreaGrid.ActualHeight);
            }
            // Both branches end here, so after the handler the scroll area always measures the
            // canvas's actual size times the scale; for example 800 wide at ScaleX 1.2 gives 960.
            ScrollAreaGrid.Width = MainCanvas.ActualWidth * ScaleTransformer.ScaleX;
            ScrollAreaGrid.Height = MainCanvas.ActualHeight * ScaleTransformer.ScaleY;
        }

        /// <summary>
        /// All resource styles known by this softdesk.
        /// </summary>
        public IReadOnlyCollection<ApplyableStyle> Styles => _styles.AsReadOnly();

        /// <summary>
        /// Collects controls depth first across group boxes, leaving out the preview; Except is
        /// evaluated lazily, so soft-deleted controls are filtered at enumeration time and
        /// duplicates collapse to one entry.
        /// </summary>
        public IEnumerable<ISDControl> GetControls()
        {
            var allControls = new List<ISDControl>();

            traverseControls(allControls, MainCanvas);

            return allControls.Except(_deletedControls);
        }

        /// <summary>
        /// Hides the control, stacks it for a later restore and takes it off the shared clipboard
        /// so a later paste cannot clone it; pass false for deactivateDesigner when the caller
        /// deactivates all designers once after a batch, as the Delete key does.
        /// </summary>
        public void SoftdeleteControl(AbstractSDControl control, bool deactivateDesigner = true)
        {
            control.Visibility = Visibility.Collapsed;
            _deletedControls.Push(control);

            SoftdeskManager.getInstance().SoftdeskClipboard.Remove(control);

            if (deactivateDesigner)
                Model.DesignTool.DeactivateDesignerOnAllControls();
        }

        /// <summary>
        /// Pops every soft-deleted control and removes it for good, detaching it and unregistering
        /// its input endpoints; after this Ctrl+Delete can no longer bring any of them back.
        /// </summary>
        public void HarddeleteControls()
        {
            while (_deletedControls.Count > 0)
                RemoveSDControl(_deletedControls.Pop());
        }

        /// <summary>
        /// Walks a grid's ISDControl children, adding each parent before its nested children and
        /// descending into every SDGroupBox's ContentGrid; SaveToManagedTreeItem relies on that
        /// parent-first order.
        /// </summary>
        private void traverseControls(List<ISDControl> list, Grid grid)
        {
            grid.Children.OfType<ISDControl>().ForEach(n =>
            {
                // While placing, the preview is a real child of MainCanvas, so it must be skipped
                // here to stay out of GetControls.
                if (n == PreviewControl)
                    return;
                list.Add(n);
                if (n is SDGroupBox nd)
                    traverseControls(list, nd.ContentGrid);
            }, false);
        }

        /// <summary>
        /// Softdesks IsEditMode -> property to change Visibility of elements on change
        /// </summary>
        public bool IsEditMode
        {
            // Each read also syncs SizeIndicationBorder's visibility through Dispatcher.Invoke,
            // which runs synchronously on the UI thread.
            get
            {
                this.Dispatcher.Invoke(() => SizeIndicationBorder.Visibility = _isEditMode ? Visibility.Visible : Visibility.Collapsed);
                return _isEditMode;
            }
            private set
            {
                // Returns early on an unchanged value, so EditModeChanged fires only on a real
                // transition.
                if (_isEditMode == value)
                    return;
                // Marshals the visibility change through the dispatcher, so the setter can be
                // reached from a non-UI thread.
                this.Dispatcher.Invoke(() => SizeIndicationBorder.Visibility = value ? Visibility.Visible : Visibility.Collapsed);
                _isEditMode = value;
                if (EditModeChanged != null)
                    EditModeChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Signals changes of the edit mode
        /// </summary>
        public event EventHandler EditModeChanged;

        /// <summary>
        /// Enables the edit mode
        /// </summary>
        public void EnableEditMode()
        {
            IsEditMode = true;
        }

        /// <summary>
        /// Disables the edit mode
        /// </summary>
        public void DisableEditMode()
        {
            // Clears every active designer before leaving edit mode; the key and mouse handlers do
            // nothing once edit mode is off.
            Model.DesignTool.DeactivateDesignerOnAllControls();
            IsEditMode = false;
        }

        /// <summary>
        /// Handles the UC's MouseDown event
        /// </summary>
        private void UserControl_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            
        }

        private AbstractGUITheme _theme;

        /// <summary>
        /// Raises PropertyChanged through SetProperty only when the new theme differs from the
        /// current one.
        /// </summary>
        public AbstractGUITheme SDTheme
        {
            get => _theme;
            set => SetProperty(ref _theme, value);
        }

        /// <summary>
        /// Returns the form wich this softdesk is hosted at. 
        /// Can be null where this is not assigned
        /// </summary>
        public System.Windows.Forms.Form HostingForm { get; set; }

        /// <summary>
        /// Backing field for PreviewControl; the setter decides whether the element is also put on
        /// the canvas.
        /// </summary>
        private AbstractSDControl _previewControl;

        /// <summary>
        /// The control which is thought as a "preview"
        /// If is returns not null, it will be inserted
        /// next to the mouse area on a down (left) click.
        /// </summary>
        public AbstractSDControl PreviewControl
        {
            get => _previewControl;
            // A non-null value is added to MainCanvas with fresh helper lines only in edit mode,
            // otherwise it is just stored; null deactivates and drops the helpers but does not
            // take the old element off the canvas.
            set
            {
                _previewControl = value;
                if (value != null)
                {
                    if (IsEditMode)
                    {
                        MainCanvas.Children.Add(value);
                        Helpers = new HelperLines(value);
                    }
                }
                else
                {
                    Helpers?.Deactivate();
                    Helpers = null;
                }
            }
        }

        /// <summary>
        /// Attaches the control to the given grid or to MainCanvas, then registers one input source
        /// and one sink per control ID as its flags require; onLoad true skips LoadDone because the
        /// loader calls it after applying parameters.
        /// </summary>
        public void AddSDControl(AbstractSDControl ctl, bool onLoad, Grid parent = null)
        {
            // The preview is already on the canvas and must never become a real control through
            // this path.
            if (ctl == PreviewControl)
                return;

            ctl.ParentSoftdesk = this;

            if (parent != null)
            {
                parent.Children.Add(ctl);
            }
            else
            {
                MainCanvas.Children.Add(ctl);
            }

            // Interactive additions, such as preview placement and paste clones, finish loading
            // here.
            if (!onLoad) ctl.LoadDone();

            if (ctl.IsSourceControl)
            {
                // Reuses an existing registration with the same ControlID, so adding the same
                // control again does not register a second source.
                var src = InputManager.getInstance().RegisteredSources.OfType<SDControlInputSource>()
                    .FirstOrDefault(c => c.ControlID == ctl.ID);
                if (src == null)
                {
                    src = new SDControlInputSource(ctl);
                    InputManager.getInstance().RegisterSource(src);
                }
            }
            if (ctl.IsSinkControl)
            {
                // Same lookup for sinks: a new sink is registered only when none with this
                // ControlID exists.
                var snk = InputManager.getInstance().RegisteredSinks.OfType<SDControlInputSink>()
                    .FirstOrDefault(c => c.ControlID == ctl.ID);
                if (snk == null)
                {
                    snk = new SDControlInputSink(ctl);
                    InputManager.getInstance().RegisterSink(snk);
                }
            }
        }

        /// <summary>
        /// Counterpart of AddSDControl: detaches the control from its grid and unregisters every
        /// source and sink whose ControlID matches the control's ID.
        /// </summary>
        private void RemoveSDControl(AbstractSDControl ctl)
        {
            if(ctl.Parent is Grid parent) parent.Children.Remove(ctl);

            if (ctl == null)
                return;

            ctl.ParentSoftdesk = null;

            var srcToRemove = InputManager.getInstance().RegisteredSources.OfType<SDControlInputSource>()
                .Where(c => c.ControlID == ctl.ID);
            InputManager.getInstance().UnregisterSources(srcToRemove, true);
            var snkToRemove = InputManager.getInstance().RegisteredSinks.OfType<SDControlInputSink>()
                .Where(c => c.ControlID == ctl.ID);
            InputManager.getInstance().UnregisterSinks(snkToRemove, true);
        }

        /// <summary>
        /// Moves a decorator from its current grid into the given one and returns that grid; it
        /// returns null when either argument is null or the element's parent is not a Grid. If the
        /// element is already in the target grid it stays there and the grid is still returned.
        /// </summary>
        private Grid ChangeParent(Decorator element, Grid grid)
        {
            if (element == null)
                return null;
            if (grid == null)
                return null;

            var oldParent = element.Parent as Grid;

            if (oldParent != null)
            {
                if (oldParent != grid)
                {
                    oldParent.Children.Remove(element);
                    grid.Children.Add(element);
                }
                return grid;
            }
            return null;
        }

        /// <summary>
        /// Handles the UC's MouseUp event
        /// </summary>
        private void UserControl_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A left release in edit mode either finishes a rubber-band selection, when there is
            // no preview, or drops a copy of the preview as a new control.
            if (IsEditMode && e.ChangedButton == MouseButton.Left)
            {
                if (PreviewControl == null)
                {
                    //deactivate control if a (multi)selection has been clicked empty
                    if (SelectionBorder.Visibility == Visibility.Visible)
                    {
                        // Only children of the grid that holds the selection border are hit-tested
                        // against the rectangle.
                        var parent = SelectionBorder.Parent as Grid;
                        if (parent != null)
                        {
                            // The area is passed as left, top, right, bottom edges, for example
                            // margin (10, 20) with size 100x50 gives (10, 20, 110, 70).
                            var selectedControls = HelperLines.SelectElementsInArea(parent.Children.OfType<ContentControl>(), new Thickness(SelectionBorder.Margin.Left, SelectionBorder.Margin.Top, SelectionBorder.Margin.Left + SelectionBorder.Width, SelectionBorder.Margin.Top + SelectionBorder.Height));
                            // Plain controls in the area are not yet selected; DesignControl
                            // entries are the wrappers of controls that already are.
                            var newSelectedAbstractControls = selectedControls.OfType<AbstractSDControl>();
                            var alreadySelectedControls = selectedControls.OfType<DesignControl>();

                            // Materializes the new controls once, so the query is not run again
                            // for the activation loop.
                            var sdControls = newSelectedAbstractControls as AbstractSDControl[] ??
                                             newSelectedAbstractControls.ToArray();

                            // if STRG is pressed, we have to toggle designers only
                            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                            {
                                // With Ctrl held, already selected controls in the area are
                                // deselected and unselected ones are activated below, which
                                // toggles each one.
                                alreadySelectedControls.ForEach(n =>
                                    Model.DesignTool.DeactivateDesignerOnControl(n.DesigningControl), false);
                            }
                            else
                            {
                                //else if shift is not down, remove the old selection
                                if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
                                {
                                    // Without Shift, a rectangle that hits nothing clears the
                                    // whole selection.
                                    if (newSelectedAbstractControls.Count() == 0 &&
                                        alreadySelectedControls.Count() == 0)
                                    {
                                        Model.DesignTool.DeactivateDesignerOnAllControls();
                                    }
                                    else
                                    {
                                        // Otherwise only the active designs inside the rectangle
                                        // are kept; the loop runs over a snapshot, so the live
                                        // collection may change while designers are deactivated.
                                        Model.DesignTool.ActivatedDesigns.ToList().ForEach(n =>
                                        {
                                            if (!alreadySelectedControls.Contains(n))
                                            {
                                                Model.DesignTool.DeactivateDesignerOnControl(n.DesigningControl);
                                            }
                                        });
                                    }
                                }
                            }

                            //toggle now new selected controls no matter what key is down
                            sdControls.ForEach(
                                n => Model.DesignTool.ActivateDesigner(n), false);

                            // Pushes the resulting selection to the design window as its selected
                            // objects.
                            Model.DesignTool.DesignWindow.SelectedObjects =
                                Model.DesignTool.ActivatedDesigns.Select(n => n.DesigningControl);
                        }
                    }
                }
                else
                {
                    //get a unique name
                    string name = GetControls().Select(c => c.DisplayName).NextName(PreviewControl.Type);

                    // Defaults to where the preview sits; a snap location recommended by the
                    // helper lines takes precedence.
                    double left = PreviewControl.Margin.Left;
                    double top = PreviewControl.Margin.Top;

                    if (Helpers != null)
                    {
                        if (Helpers.HasRecommendedLocation)
                        {
                            left = Helpers.RecommendedLocation.Left;
                            top = Helpers.RecommendedLocation.Top;
                        }
                    }

                    // create a new real control
                    var ctl = ControlFactory.CreateControlFromType(
                        PreviewControl.Type,
                        null,
                        name,
                        left,
                        top,
                        PreviewControl.Width,
                        PreviewControl.Height);

                    // The new control goes into the preview's parent grid; the preview is then
                    // removed and added again so it becomes the last child and draws above the new
                    // control.
                    AddSDControl(ctl, false, PreviewControl.Parent as Grid);
                    MainCanvas.Children.Remove(PreviewControl);
                    MainCanvas.Children.Add(PreviewControl);
                }

                // Resets the border's size so the next drag starts from an empty rectangle.
                SelectionBorder.Width = 0;
                SelectionBorder.Height = 0;
            }

            // Runs on every mouse up, in edit mode or not, so a stale selection border is always
            // hidden.
            SelectionBorder.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Retrieves all styles from the loaded resources
        /// </summary>
        void UpdateStylesFromResources()
        {
            //First resources
            Resources.MergedDictionaries.ForEach(dict =>
            {
                dict.OfType<DictionaryEntry>().ForEach(entry =>
                {
                    string key = entry.Key.ToString();
                    if (!(entry.Key is String)) key = "Default";

                    var aStyle = new ApplyableStyle(key, entry.Value as Style);
                    _styles.Add(aStyle);
                }, false);
            }, false);
        }

        /// <summary>
        /// Saves this softdesk as ManagedTreeItem
        /// </summary>
        /// <returns>the ManagedTreeItem</returns>
        public ManagedTreeItem SaveToManagedTreeItem()
        {
            // Writes a "Softdesk" node with BackgroundColor and one "Control" child per control,
            // in GetControls' parent-first order, which the loader needs to find parents.
            var item = new ManagedTreeItem("Softdesk");

            item.setValue("BackgroundColor", BackgroundColor);

            foreach (var v in GetControls())
            {
                var ctrlItem = new ManagedTreeItem("Control");
                ctrlItem.setValue("Type", v.Type);
                ctrlItem.setValue("DisplayName", v.DisplayName);
                ctrlItem.setValue("ID", v.ID);

                if (v is ContentControl ctl)
                {
                    // Top-level controls get an empty ParentID; nested ones walk up content grid,
                    // GroupBox and SDGroupBox to the owning group box's ID, and if that chain does
                    // not match no ParentID is written, which the loader treats as top level.
                    if (ctl.Parent == MainCanvas)
                        ctrlItem.setValue("ParentID", "");
                    else
                    {
                        Grid grid = ctl.Parent as Grid;
                        GroupBox gbox = grid?.Parent as GroupBox;
                        SDGroupBox newGbox = gbox?.Parent as SDGroupBox;
                        if (newGbox != null)
                            ctrlItem.setValue("ParentID", newGbox.ID);
                    }
                    // Stores the control's parameters under its node; position and size are
                    // expected among them, since the loader creates controls at 0,0.
                    ParameterTools.SaveParameters(v, ctrlItem);

                    // Only controls that are ContentControls get a node in the saved tree.
                    item.AddChild(ctrlItem);
                }
            }

            return item;
        }

        /// <summary>
        /// Loads this softdesk from ManagedTreeItem
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool LoadFromManagedTree(ManagedTreeItem item)
        {
            // A missing BackgroundColor leaves the current color unchanged.
            if (item.hasValue("BackgroundColor"))
                BackgroundColor = item.getValue<System.Drawing.Color>("BackgroundColor");

            foreach (ManagedTreeItem ctrlItem in item.GetChildren("Control"))
            {
                var type = ctrlItem.getValue<string>("Type");
                var id = ctrlItem.getValue<string>("ID");
                var name = ctrlItem.getValue<string>("DisplayName");
                var newControlParent = ctrlItem.getValueOrDefault<string>("ParentID", null);
                // Creates the control at 0,0 with the factory's default size; its real placement
                // comes from the parameters loaded below.
                var ctrlToAdd = ControlFactory.CreateControlFromType(type, id, name, 0, 0);
                // A missing ParentID becomes null and counts as top level through
                // IsNullOrWhiteSpace.
                if (string.IsNullOrWhiteSpace(newControlParent))
                {
                    AddSDControl(ctrlToAdd, true, MainCanvas);
                }
                else
                {
                    // Searches only controls loaded so far, so a parent must appear before its
                    // children in the tree; otherwise a warning is logged and the control is not
                    // added, though its parameters are still loaded.
                    var controls = GetControls();
                    var newParent = controls.FirstOrDefault(n => n.ID == newControlParent);
                    var newGroupBox = newParent as SDGroupBox;
                    if (newGroupBox != null)
                    {
                        AddSDControl(ctrlToAdd, true, newGroupBox.ContentGrid);
                    }
                    else log.Warn("Unable to find Parent for Control {0}.", name);
                }

                // Parameters are applied after the control has a parent, then LoadDone runs, which
                // is why AddSDControl was called with onLoad true.
                ParameterTools.LoadParameters(ctrlToAdd, ctrlItem);
                ctrlToAdd.LoadDone();
            }

            // Every load reports true; a missing parent only produces a warning.
            return true;
        }

        /// <summary>
        /// Keyboard shortcuts act only in edit mode; each key is checked in its own if, so one
        /// keystroke can match several blocks.
        /// </summary>
        private void UserControl_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (IsEditMode)
            {
                if (e.Key == Key.Z)
                {
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        // Ctrl+Z calls Undo on the most recent command, passing the command stack
                        // along.
                        var stack = Model.DesignTool.CommandStack;

                        if (stack.Count > 0)
                            stack.Last().Undo(stack);
                    }
                }

                // Ctrl+Delete restores the most recently soft-deleted control; plain Delete
                // soft-deletes every selected control and then clears the selection once.
                if (e.Key == Key.Delete)
                {
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        if (_deletedControls.Count > 0)
                        {
                            var delControl = _deletedControls.Pop();
                            delControl.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        Model.DesignTool.ActivatedDesigns.ForEach(n =>
                        {
                            SoftdeleteControl(n.DesigningControl, false);
                        }, false);

                        Model.DesignTool.DeactivateDesignerOnAllControls();
                    }
                }

                // F3 toggles a diagnostic overlay: a dark red canvas with guide lines and
                // outlines, and on the second press the theme brush from ThemeManagerHelper rather
                // than the BackgroundColor value.
                if (e.Key == Key.F3)
                {
                    if (lbl_helper.Visibility == Visibility.Collapsed)
                    {
                        lbl_helper.Visibility = Visibility.Visible;
                        MainCanvas.Background = System.Windows.Media.Brushes.DarkRed;
                        GenerateAbsoluteLines();
                    }
                    else
                    {
                        lbl_helper.Visibility = Visibility.Collapsed;
                        MainCanvas.Background = ThemeManagerHelper.Instance.Theme.BrushBackground;
                        RemoveAbsoluteLines();
                    }
                }

                // Escape while placing asks the hosting designer to clear the control being
                // placed, but only when HostingForm is a SoftdeskDesigner.
                if (e.Key == Key.Escape)
                {
                    if (PreviewControl != null)
                    {
                        var host = HostingForm as SoftdeskDesigner;
                        if (host != null)
                        {
                            host.ClearDesigningControl();
                        }
                    }
                }

                // The arrow keys nudge every selected design by 1 unit, or by 10 with Ctrl; for
                // example Ctrl+Up moves a top margin of 50 to 40, and the right and bottom margins
                // are always rebuilt as 0.
                if (e.Key == Key.Up)
                {
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        Model.DesignTool.ActivatedDesigns.ForEach(
                            n => n.Margin = new Thickness(n.Margin.Left, n.Margin.Top - 10, 0, 0), false);
                    }
                    else
                    {
                        Model.DesignTool.ActivatedDesigns.ForEach(
                            n => n.Margin = new Thickness(n.Margin.Left, n.Margin.Top - 1, 0, 0), false);
                    }
                }
                if (e.Key == Key.Down)
                {
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        Model.DesignTool.ActivatedDesigns.ForEach(
                            n => n.Margin = new Thickness(n.Margin.Left, n.Margin.Top + 10, 0, 0), false);
                    }
                    else
                    {
                        Model.DesignTool.ActivatedDesigns.ForEach(
                            n => n.Margin = new Thickness(n.Margin.Left, n.Margin.Top + 1, 0, 0), false);
                    }
                }
                if (e.Key == Key.Left)
                {
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        Model.DesignTool.ActivatedDesigns.ForEach(
                            n => n.Margin = new Thickness(n.Margin.Left - 10, n.Margin.Top, 0, 0), false);
                    }
                    else
                    {
                        Model.DesignTool.ActivatedDesigns.ForEach(
                            n => n.Margin = new Thickness(n.Margin.Left - 1, n.Margin.Top, 0, 0), false);
                    }
                }
                if (e.Key == Key.Right)
                {
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        Model.DesignTool.ActivatedDesigns.ForEach(
                            n => n.Margin = new Thickness(n.Margin.Left + 10, n.Margin.Top, 0, 0), false);
                    }
                    else
                    {
                        Model.DesignTool.ActivatedDesigns.ForEach(
                            n => n.Margin = new Thickness(n.Margin.Left + 1, n.Margin.Top, 0, 0), false);
                    }
                }

                // Copying responds to the left Ctrl key only.
                if (Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    if (e.Key == Key.C)
                    {
                        CopySelectionToClipboard();
                    }
                }

                // Numeric-keypad plus and minus zoom one step.
                if (e.Key == Key.Add)
                {
                    if(IsEditMode)
                        zoomIn();
                }

                if (e.Key == Key.Subtract)
                {
                    if(IsEditMode)
                        zoomOut();
                }
            }
        }

        /// <summary>
        /// Each axis grows by 0.1 while it is below 4; the limit is checked before adding, so the
        /// scale can end up to 0.1 above 4.
        /// </summary>
        private void zoomIn()
        {
            if(ScaleTransformer.ScaleX < 4)
                ScaleTransformer.ScaleX += 0.1;
            if (ScaleTransformer.ScaleY < 4)
                ScaleTransformer.ScaleY += 0.1;

            // Notifies listeners with the updated RenderTransform.
            RenderTransformChanged?.Invoke(this.RenderTransform);
        }

        /// <summary>
        /// Each axis shrinks by 0.1 while it is above 0.75; starting at 1.0 the steps are 0.9, 0.8
        /// and about 0.7, where shrinking stops.
        /// </summary>
        private void zoomOut()
        {
            if(ScaleTransformer.ScaleX > 0.75)
                ScaleTransformer.ScaleX -= 0.1;
            if (ScaleTransformer.ScaleY > 0.75)
                ScaleTransformer.ScaleY -= 0.1;

            RenderTransformChanged?.Invoke(this.RenderTransform);
        }

        /// <summary>
        /// Shifts the pan transform one unit to the right without raising RenderTransformChanged.
        /// </summary>
        private void moveRight()
        {
            TranslateTransformer.X += 1;
        }



        /// <summary>
        /// Leaving the control with the left button down abandons the rubber band, and the preview
        /// is hidden until MouseEnter shows it again.
        /// </summary>
        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (IsEditMode)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    SelectionBorder.Visibility = Visibility.Collapsed;
                }
                if (PreviewControl != null)
                {
                    PreviewControl.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            if (IsEditMode)
            {
                if (PreviewControl != null)
                    PreviewControl.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Replaces the shared clipboard contents with the controls of all active designs and
        /// resets the paste offset, so the first paste lands right next to the originals.
        /// </summary>
        public void CopySelectionToClipboard()
        {
            if (IsEditMode)
            {
                if (Model.DesignTool != null)
                {
                    SoftdeskManager.getInstance().SoftdeskClipboard.Clear();
                    Model.DesignTool.ActivatedDesigns.ForEach(n =>
                    {
                        SoftdeskManager.getInstance().SoftdeskClipboard.Add(n.DesigningControl);
                    }, false);

                    lastPastedPosition = new Point(0, 0);
                }
            }
        }

        /// <summary>
        /// Offset added on top of the computed paste position, growing with each paste of the same
        /// clipboard contents so repeated pastes do not stack on one spot.
        /// </summary>
        private Point lastPastedPosition = new Point(0, 0);

        /// <summary>
        /// Computes the bounding box of the clipboard's dock locations and pastes clones below it
        /// when it is wider than tall, or to its right otherwise. For example, with a box spanning
        /// 100..300 horizontally and 50..100 vertically, each clone keeps its left and gets top
        /// 100+10+0 = 110.
        /// </summary>
        public void PasteClipboard()
        {

            if (SoftdeskManager.getInstance().SoftdeskClipboard.Empty())
                return;

            double firstLeft = SoftdeskManager.getInstance().SoftdeskClipboard.Select(n => HelperLines.GetDockLocations(n).Left).Min();
            double firstTop = SoftdeskManager.getInstance().SoftdeskClipboard.Select(n => HelperLines.GetDockLocations(n).Top).Min();

            double mostRight = SoftdeskManager.getInstance().SoftdeskClipboard.Select(n => HelperLines.GetDockLocations(n).Right).Max();
            double lowest = SoftdeskManager.getInstance().SoftdeskClipboard.Select(n => HelperLines.GetDockLocations(n).Bottom).Max();

            // Gap between the original box, or the previous paste, and the new clones.
            double autoSpace = 10;

            SoftdeskManager.getInstance().SoftdeskClipboard.ForEach(n =>
            {
                double newLeft, newTop;

                // Wider than tall means pasting below; a square box pastes to the right.
                if ((mostRight - firstLeft) > (lowest - firstTop))
                {
                    newLeft = n.Margin.Left;
                    newTop = lowest + autoSpace + lastPastedPosition.Y;
                }
                else
                {
                    newLeft = mostRight + autoSpace + lastPastedPosition.X;
                    newTop = n.Margin.Top;
                }

                // Clones are added as top-level controls on MainCanvas.
                CreateControlClone(n, newLeft, newTop);

            });

            // Advances the offset by the box extent plus the gap in the chosen direction and
            // resets the other axis; in the example Y becomes 0+50+10 = 60, so the next paste
            // lands at top 170.
            if ((mostRight - firstLeft) > (lowest - firstTop))
            {
                lastPastedPosition = new Point(0, lastPastedPosition.Y + (lowest - firstTop) + autoSpace);
            }
            else
            {
                lastPastedPosition = new Point(lastPastedPosition.X + (mostRight - firstLeft) + autoSpace, 0);
            }

        }

        /// <summary>
        /// Creates a clone of the given source control
        /// </summary>
        /// <param name="sourceControl">the source control</param>
        /// <returns>the clone</returns>
        public AbstractSDControl CreateControlClone(AbstractSDControl sourceControl, double x, double y)
        {
            if (sourceControl == null)
                return null;

            //get a unique name
            string name = GetControls().Select(c => c.DisplayName).NextName(sourceControl.Type);

            // create a new real control
            var newControl = ControlFactory.CreateControlFromType(
                sourceControl.Type,
                null,
                name,
                x,
                y,
                sourceControl.ActualWidth,
                sourceControl.ActualHeight);

            if (newControl != null)
            {
                sourceControl.Parameters.Where(c => c.NoClone == false).ForEach(
                    param =>
                    {
                        newControl.setParameter(param, sourceControl.getParameter(param));
                    }, false);

                newControl.Style = sourceControl.Style;

                AddSDControl(newControl, false);
                newControl.CloneDone();
            }

            return newControl;
        }

        #region parameters

        /// <summary>
        /// Builds a new list on every read with the seven parameters handled by getParameter,
        /// setParameter and testParameter, all browsable, readable and writeable.
        /// </summary>
        public virtual List<GenericParameter> Parameters
        {
            get
            {
                var list = new List<GenericParameter>();

                list.Add(new GenericParameter("Name", typeof(string), EGenericParameterOptions.Browsable | EGenericParameterOptions.Readable | EGenericParameterOptions.Writeable));
                list.Add(new GenericParameter("Background", typeof(System.Drawing.Color), EGenericParameterOptions.Browsable | EGenericParameterOptions.Readable | EGenericParameterOptions.Writeable));
                list.Add(new GenericParameter("Width", typeof(double), EGenericParameterOptions.Browsable | EGenericParameterOptions.Readable | EGenericParameterOptions.Writeable));
                list.Add(new GenericParameter("Height", typeof(double), EGenericParameterOptions.Browsable | EGenericParameterOptions.Readable | EGenericParameterOptions.Writeable));
                list.Add(new GenericParameter("MoveOnProduction", typeof(bool), EGenericParameterOptions.Browsable | EGenericParameterOptions.Readable | EGenericParameterOptions.Writeable));
                list.Add(new GenericParameter("ZoomOnProduction", typeof(bool), EGenericParameterOptions.Browsable | EGenericParameterOptions.Readable | EGenericParameterOptions.Writeable));
                list.Add(new GenericParameter("RotateOnProduction", typeof(bool), EGenericParameterOptions.Browsable | EGenericParameterOptions.Readable | EGenericParameterOptions.Writeable));

                return list;
            }
        }

        /// <summary>
        /// Maps parameter names to properties; Name reads the model's softdesk name, and an unknown
        /// name returns null.
        /// </summary>
        public virtual object getParameter(GenericParameter parameter)
        {
            switch (parameter.Name)
            {
                case "Name":
                    return Model.SoftdeskName;
                case "Background":
                    return BackgroundColor;
                case "Width":
                    return Width;
                case "Height":
                    return Height;
                case "MoveOnProduction":
                    return MoveOnProduction;
                case "ZoomOnProduction":
                    return ZoomOnProduction;
                case "RotateOnProduction":
                    return RotateOnProduction;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Callers should check a value with testParameter first: Width, Height and the three flags
        /// are unboxed with direct casts, which throw for other types, and only Background returns
        /// false on a wrong type; unknown names return false.
        /// </summary>
        public virtual bool setParameter(GenericParameter parameter, object value)
        {
            switch (parameter.Name)
            {
                case "Name":
                    Model.SoftdeskName = value.ToString();
                    return true;
                case "Background":
                    if (value is System.Drawing.Color)
                    {
                        BackgroundColor = (System.Drawing.Color) value;
                        return true;
                    }
                    return false;
                case "Width":
                    Width = (double)value;
                    return true;
                case "Height":
                    Height = (double)value;
                    return true;
                case "MoveOnProduction":
                    MoveOnProduction = (bool)value;
                    return true;
                case "ZoomOnProduction":
                    ZoomOnProduction = (bool)value;
                    return true;
                case "RotateOnProduction":
                    RotateOnProduction = (bool)value;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Accepts only the exact boxed type, so an int 5 for Width returns false; unknown names
        /// return false.
        /// </summary>
        public virtual bool testParameter(GenericParameter parameter, object value)
        {
            switch (parameter.Name)
            {
                case "Name":
                    return (value is string);
                case "Background":
                    return (value is System.Drawing.Color);
                case "Width":
                case "Height":
                    return (value is double);
                case "MoveOnProduction":
                case "ZoomOnProduction":
                case "RotateOnProduction":
                    return (value is bool);
                default:
                    return false;
            }
        }

        #endregion

        #region Manipulation/Translation

        protected override void OnManipulationStarting(ManipulationStartingEventArgs e)
        {
            // Makes manipulation deltas relative to this whole control.
            e.ManipulationContainer = this;
        }

        /// <summary>
        /// With nothing selected, gestures transform the whole view; with a selection they resize
        /// and rotate the selected designs instead.
        /// </summary>
        protected override void OnManipulationDelta(ManipulationDeltaEventArgs e)
        {
            // only apply RenderTransform manipulations, if no DesignControl is selected
            if (Model.DesignTool.ActivatedDesigns.Count == 0)
            {
                // The container's own area and the canvas's transformed bounds are compared to
                // stop inertia that carries the canvas outside.
                Rect parentBounds = new Rect(((FrameworkElement)e.ManipulationContainer).RenderSize);
                Rect childBounds = MainCanvas.RenderTransform.TransformBounds(
                    new Rect(MainCanvas.RenderSize)
                );

                // If performing inertia, check to see if the object is entirely within the
                // parent. If not, stop the manipulation.

                if (e.IsInertial && !parentBounds.Contains(childBounds))
                {
                    e.Complete();
                }

                // Rotate the canvas
                Point center = new Point(MainCanvas.RenderSize.Width / 2, MainCanvas.RenderSize.Height / 2);

                // This amounts to edit mode or RotateOnProduction; the zoom and move checks below
                // follow the same pattern.
                if (IsEditMode || (!IsEditMode && RotateOnProduction))
                {
                    RotateTransformer.CenterX = center.X;
                    RotateTransformer.CenterY = center.Y;
                    RotateTransformer.Angle += e.DeltaManipulation.Rotation;
                }

                if (IsEditMode || (!IsEditMode && ZoomOnProduction))
                {
                    ScaleTransformer.CenterX = center.X;
                    ScaleTransformer.CenterY = center.Y;
                    //Scale transformation
                    if (ScaleTransformer.ScaleX * e.DeltaManipulation.Scale.X < 4 && //Only works because we currently do NOT support multi-directional zooming
                        ScaleTransformer.ScaleX * e.DeltaManipulation.Scale.X > 0.75)
                        ScaleTransformer.ScaleX *= e.DeltaManipulation.Scale.X;
                    if(ScaleTransformer.ScaleY * e.DeltaManipulation.Scale.Y < 4 && //Only works because we currently do NOT support multi-directional zooming
                        ScaleTransformer.ScaleY * e.DeltaManipulation.Scale.Y > 0.75)
                        ScaleTransformer.ScaleY *= e.DeltaManipulation.Scale.Y;
                }

                if (IsEditMode || (!IsEditMode && MoveOnProduction))
                {
                    //If max left/right or up/down dont preform transformation for the renderobject
                    if (TranslateTransformer.X + e.DeltaManipulation.Translation.X > -ActualWidth / 2 &&
                        TranslateTransformer.X + e.DeltaManipulation.Translation.X < ActualWidth / 2)
                        TranslateTransformer.X += e.DeltaManipulation.Translation.X;
                    if (TranslateTransformer.Y + e.DeltaManipulation.Translation.Y > -ActualHeight / 2 &&
                        TranslateTransformer.Y + e.DeltaManipulation.Translation.Y < ActualHeight / 2)
                        TranslateTransformer.Y += e.DeltaManipulation.Translation.Y;
                }

                // Notifies listeners once per delta, after all three transforms are updated.
                RenderTransformChanged?.Invoke(this.RenderTransform);

                // The event is marked handled only in the view-transform branch.
                e.Handled = true;
            }
            else
            {
                // Each selected design's size is multiplied by the scale delta and the rotation
                // delta is added to its RotationSave.
                Model.DesignTool.ActivatedDesigns.ForEach(dt =>
                {
                    dt.Width *= e.DeltaManipulation.Scale.X;
                    dt.Height *= e.DeltaManipulation.Scale.Y;
                    dt.RotationSave += e.DeltaManipulation.Rotation;
                }, false);
            }  
        }

        /// <summary>
        /// slowly decelarate the movement to a stop
        /// </summary>
        protected override void OnManipulationInertiaStarting(ManipulationInertiaStartingEventArgs e)
        {
            e.TranslationBehavior = new InertiaTranslationBehavior
            {
                InitialVelocity = e.InitialVelocities.LinearVelocity,
                DesiredDeceleration = 0
            };

            e.ExpansionBehavior = new InertiaExpansionBehavior
            {
                InitialVelocity = e.InitialVelocities.ExpansionVelocity,
                DesiredDeceleration = 9.6
            };

            // The rotation deceleration is set in degrees/(millisecond^2).
            e.RotationBehavior = new InertiaRotationBehavior
            {
                InitialVelocity = e.InitialVelocities.AngularVelocity,
                DesiredDeceleration = 720 / (1000.0 * 1000)
            };
        }
        #endregion

        #region INotifyPropertyChanged Support

        /// <summary>
        /// Raised by SetProperty for properties bound from the XAML, such as SDTheme.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Assigns and raises PropertyChanged with the caller's name only when the value differs,
        /// returning whether it changed.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T newValue,
            [CallerMemberName] string propertyName = null)
        {
            if (!EqualityComparer<T>.Default.Equals(field, newValue))
            {
                field = newValue;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

                return true;
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Left Ctrl or left Alt plus the wheel zooms one step per event in either mode; a zero
        /// delta does nothing, and the wheel is ignored while the middle button is held.
        /// </summary>
        private void Softdesk_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.MiddleButton != MouseButtonState.Pressed)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.LeftAlt))
                {
                    if (e.Delta > 0)
                        zoomIn();
                    else if (e.Delta < 0)
                        zoomOut();
                }
            }

            
        }

        private void Softdesk_OnMouseMove(object sender, MouseEventArgs e)
        {
            // Diagnostic readout: the pointer's X relative to the event source, the current time,
            // the source's type and the sender's type name.
            MouseInformation.Text = e.GetPosition((IInputElement)e.Source).X.ToString() + "\n" + DateTime.Now.ToLongTimeString() + "\n" + e.Source.GetType().ToString() + "\n" + sender.GetType().Name;

            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed && IsEditMode &&
                mouseDownPosition != null && !Keyboard.IsKeyDown(Key.LeftAlt))
            {
                // Measured against the selection border's parent, because its margin is expressed
                // in that grid's coordinates.
                Point mouseCurrent = e.GetPosition((IInputElement)SelectionBorder.Parent);

                // Normalizes the rectangle so it can be dragged in any direction; for example a
                // press at (200,150) and the pointer at (120,180) give left 120, top 150, width 80
                // and height 30.
                var left = Math.Min(mouseDownPosition.Value.X, mouseCurrent.X);
                var top = Math.Min(mouseDownPosition.Value.Y, mouseCurrent.Y);
                var width = Math.Max(mouseDownPosition.Value.X, mouseCurrent.X) - left;
                var height = Math.Max(mouseDownPosition.Value.Y, mouseCurrent.Y) - top;

                SelectionBorder.Margin = new Thickness(left, top, 0, 0);

                // The size changes only once the pointer has moved, so a plain click keeps a
                // zero-size border.
                if (!mouseDownPosition.Value.Equals(mouseCurrent))
                {
                    SelectionBorder.Width = width;
                    SelectionBorder.Height = height;
                }
            }
            else if (e.LeftButton == System.Windows.Input.MouseButtonState.Released && IsEditMode)
            {
                // With the button up, the preview's top-left follows the pointer and the helper
                // lines are recomputed, which supplies the snap location used on release.
                if (PreviewControl != null)
                {
                    PreviewControl.Margin = new Thickness(e.GetPosition(MainCanvas).X, e.GetPosition(MainCanvas).Y, 0,0);
                    if (Helpers != null)
                    {
                        Helpers.UpdateHelperLines();
                    }
                }
            }

            // Once the horizontal offset has reached ScrollableWidth minus ActualWidth, dragging
            // pans the translate transform; otherwise it scrolls the viewer horizontally. In both
            // cases the delta is taken from startTranslatePoint, which this handler does not
            // update.
            if (MainScrollViewer.HorizontalOffset >= (MainScrollViewer.ScrollableWidth - MainScrollViewer.ActualWidth))
            {
                if (e.MiddleButton == MouseButtonState.Pressed ||
                    Keyboard.IsKeyDown(Key.LeftAlt) && e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                {
                    TranslateTransformer.X += (e.GetPosition(MainCanvas).X - startTranslatePoint.X);
                    TranslateTransformer.Y += (e.GetPosition(MainCanvas).Y - startTranslatePoint.Y);
                    RenderTransformChanged?.Invoke(this.RenderTransform);
                }
            }
            else if (e.MiddleButton == MouseButtonState.Pressed ||
                Keyboard.IsKeyDown(Key.LeftAlt) && e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                var newOffset = (MainScrollViewer.HorizontalOffset + (e.GetPosition(MainCanvas).X - startTranslatePoint.X));
                MainScrollViewer.ScrollToHorizontalOffset(newOffset);
            }
        }

        /// <summary>
        /// Canvas-relative anchor for dragging, recorded on a middle press or an Alt+left press.
        /// </summary>
        private Point startTranslatePoint;

        private void Softdesk_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Records the drag anchor before any edit-mode handling, in either mode.
            if (e.MiddleButton == MouseButtonState.Pressed ||
                (e.LeftButton == MouseButtonState.Pressed && Keyboard.IsKeyDown(Key.LeftAlt)))
                startTranslatePoint = e.GetPosition(MainCanvas);

            //reset border (its a selection border)
            if (IsEditMode)
            {
                // determine selection point 
                if (PreviewControl == null && e.LeftButton == MouseButtonState.Pressed)
                {
                    // Only a press on the bare canvas, not on a control, starts a rubber-band
                    // selection.
                    if (ReferenceEquals(e.OriginalSource, MainCanvas))
                    {
                        mouseDownPosition = new Point(e.GetPosition(MainCanvas).X, e.GetPosition(MainCanvas).Y);
                        try
                        {
                            var parent = SelectionBorder.Parent as Grid;
                            if (parent != null)
                            {
                                // Removing and re-adding makes the border the last child, so it
                                // draws above every control.
                                parent.Children.Remove(SelectionBorder);
                                parent.Children.Add(SelectionBorder);
                            }
                            
                            SelectionBorder.Visibility = Visibility.Visible;
                            SelectionBorder.Margin = new Thickness(mouseDownPosition.Value.X, mouseDownPosition.Value.Y, 0,0);
                            SelectionBorder.Width = 0;
                            SelectionBorder.Height = 0;

                            //If Softdesk not in edit mode -> Designwindow not initialized -> throws error while changing selected objects
                            if (Model.DesignTool.DesignWindow == null)
                            {
                                SoftdeskManager.getInstance().DesignSoftdesk(Model);
                            }
                            
                            // Clears the previous selection in the design window; any exception in
                            // this block is logged and swallowed so the mouse handler keeps
                            // working.
                            Model.DesignTool.DesignWindow.SelectedObjects = null;
                        }
                        catch (Exception ex)
                        {
                            log.Error(string.Empty, ex);
                        }
                    }
                    else if (ReferenceEquals(e.OriginalSource, this) || ReferenceEquals(e.OriginalSource, AllstarGrid) || ReferenceEquals(e.OriginalSource, MainScrollViewer))
                    {
                        Model.DesignTool.DeactivateDesignerOnAllControls();
                    }
                }
            }
        }

        /// <summary>
        /// Restores the identity view: scale 1, angle 0 and no offset, then notifies listeners.
        /// </summary>
        public void ResetTranslateScale()
        {
            ScaleTransformer.ScaleX = 1.0;
            ScaleTransformer.ScaleY = 1.0;
            RotateTransformer.Angle = 0;
            TranslateTransformer.X = 0;
            TranslateTransformer.Y = 0;
            RenderTransformChanged?.Invoke(this.RenderTransform);
        }

        /// <summary>
        /// Every element the F3 overlay added, kept so RemoveAbsoluteLines can take exactly those
        /// off the canvas.
        /// </summary>
        private List<UIElement> _absoluteLines = new List<UIElement>();

        /// <summary>
        /// For each direct control of MainCanvas, draws a full-height line at its left edge, a
        /// full-width line at its top edge and a red outline of its bounds; a control at (40,60)
        /// sized 100x30 gives a line at x=40, a line at y=60 and a border at (40,60) sized 100x30.
        /// </summary>
        private void GenerateAbsoluteLines()
        {
            // The loop iterates a snapshot, because it adds elements to the same Children
            // collection, and changing a WPF element collection during enumeration throws.
            MainCanvas.Children.OfType<AbstractSDControl>().ToList().ForEach(ctrl =>
            {
                Line vertical = new Line();
                Line horizontal = new Line();

                vertical.X2 = vertical.X1 = ctrl.Margin.Left;
                vertical.Y1 = 0;
                vertical.Y2 = MainCanvas.ActualHeight;
                // Both lines get DodgerBlue here, and the horizontal one is switched to Chartreuse
                // below.
                vertical.Stroke = horizontal.Stroke = System.Windows.Media.Brushes.DodgerBlue;
                vertical.StrokeThickness = horizontal.StrokeThickness = 2;
                horizontal.X1 = 0;
                horizontal.X2 = MainCanvas.ActualWidth;
                horizontal.Y2 = horizontal.Y1 = ctrl.Margin.Top;
                horizontal.Stroke = System.Windows.Media.Brushes.Chartreuse;

                _absoluteLines.Add(vertical);
                _absoluteLines.Add(horizontal);

                MainCanvas.Children.Add(vertical);
                MainCanvas.Children.Add(horizontal);

                Border b = new Border();
                b.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                b.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                b.Margin = ctrl.Margin;
                b.Width = ctrl.ActualWidth;
                b.Height = ctrl.ActualHeight;
                b.BorderThickness = new Thickness(2);
                b.BorderBrush = System.Windows.Media.Brushes.Red;

                _absoluteLines.Add(b);
                MainCanvas.Children.Add(b);
            });
        }

        private void RemoveAbsoluteLines()
        {
            // Iterates a copy of the list, then empties it, so the next F3 press starts fresh.
            _absoluteLines.ToList().ForEach(n => MainCanvas.Children.Remove(n));
            _absoluteLines.Clear();
        }

        #region Event Declaration
        /// <summary>
        /// Raised after zoom, reset, manipulation and drag panning; moveRight does not raise it.
        /// </summary>
        public event d_renderTransformChanged RenderTransformChanged;
        #endregion

        private void MainCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Handles presses on a control rather than on the bare canvas, only in edit mode.
            if (!ReferenceEquals(e.Source, MainCanvas) && IsEditMode)
            {
                var entry = e.Source as AbstractSDControl;
                var designControl = e.Source as DesignControl;

                // Left Ctrl without Shift toggles: a plain control is activated, and a
                // DesignControl wrapper, which is already selected, is deactivated.
                if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyUp(Key.LeftShift))
                {
                    if (entry != null)
                    {
                        Model.DesignTool.ActivateDesigner(entry);
                    }
                    if (designControl != null)
                    {
                        Model.DesignTool.DeactivateDesignerOnControl(designControl.DesigningControl);
                    }
                }
                else if (Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyUp(Key.LeftCtrl))
                {
                }
                else
                {
                    // Any other press selects only the pressed control.
                    Model.DesignTool.DeactivateDesignerOnAllControls();
                    Model.DesignTool.ActivateDesigner(entry);
                }

                // Syncs the design window with the resulting set of active designs.
                Model.DesignTool.DesignWindow.SelectedObjects = Model.DesignTool.ActivatedDesigns.Select(n => n.DesigningControl);
            }
        }
    }
}
