/*
 * Extends a third-party property grid with theme colours, tooltips and handler-driven content, and
 * applies selected objects asynchronously. Assigning SelectedObject pushes onto a stack and pulses
 * a background thread, which keeps only the newest request, cancels a still-running update through
 * the shared CancellationTokenSource and marshals setObject to the UI thread with BeginInvoke.
 * setObject asks HandlerFactory for a matching IPropertyGridHandler, which fills the grid under a
 * fresh root category or refreshes it in place. Validation failures, F1 and double-clicks on the
 * comments area show tooltips, and an error tip blocks the others until hidden. The worker starts
 * once a handle exists and is stopped from the Disposed handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using LumosControls.Theme;
using LumosLIB.GUI.Windows.PropertyGrid;
using LumosLIB.Kernel.Log;
using Lumos.GUI.Themes;
using LumosLIB.Tools;
using VisualHint.SmartPropertyGrid;
using Lumos.GUI.Controls.DrawHandler.Factory;
using Skybound.VisualTips;
using org.symefen.lumos.Kernel.PropertyValue.Attachable;
using LumosControls;
using LumosLIB.Kernel.Scene.Fanning;
using Lumos.GUI.Theme;
using org.symefen.lumos.Kernel.DeviceProperties;
using Lumos.GUI.Facade.Scene.Fanning;
using Lumos.GUI.Facade.DeviceProperties;
using Lumos.GUI.Facade.PropertyValue;
using Lumos.GUI.Controls.PropertyGrid;
using PropertyChangingEventArgs = VisualHint.SmartPropertyGrid.PropertyChangingEventArgs;

namespace Lumos.GUI.Controls
{
    public class LumosPropertyGrid : VisualHint.SmartPropertyGrid.PropertyGrid, IThemingControl, IVisualToolTipComponent
    {
        private static readonly ILumosLog log = LumosLogger.getInstance(typeof(LumosPropertyGrid));

        /// <summary>
        /// Sets the Theme used for Drawing. Make sure the Theme matches the Theme set to this Control's Parent-Form!
        /// </summary>
        [DefaultValue(null)]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public IGUITheme Theme
        {
            get { return theme; }
            set
            {
                // Reassigning the same theme returns at once, so no font is recreated and no
                // repaint happens. Otherwise every colour, the draw manager and the font family
                // are copied from the theme.
                if (theme == value) return;
                theme = value;

                ForeColor = theme.ForeColor;
                BackColor = theme.BackColorTools;

                CommentsBackColor = theme.PropertyGridCommentsBackColor;
                CommentsForeColor = theme.PropertyGridCommentsForeColor;
                GridBackColor = theme.PropertyGridGridBackColor;
                GridColor = theme.PropertyGridGridColor;
                GridForeColor = theme.PropertyGridGridForeColor;
                DisabledForeColor = theme.PropertyGridDisabledForeColor;
                HighlightedTextColor = theme.PropertyGridHighlightedTextColor;
                ReadOnlyForeColor = theme.PropertyGridReadOnlyForeColor;
                PropertyLabelBackColor = theme.PropertyGridPropertyLabelBackColor;
                PropertyValueBackColor = theme.PropertyGridPropertyValueBackColor;
                SelectedBackColor = theme.PropertyGridSelectedBackColor;
                SelectedNotFocusedBackColor = theme.PropertyGridSelectedNotFocusedBackColor;

                DrawManager = theme.PropertyGridDrawManager;

                // Only the family changes: size, style and unit come from the current font, so a
                // 13 px regular font stays 13 px regular in the theme's font family.
                Font = new Font(theme.FontName, Font.Size, Font.Style, Font.Unit);
                Invalidate();
            }
        }

        /// <summary>
        /// The default matches the font set in the constructor, so the designer does not serialize
        /// it.
        /// </summary>
        [DefaultValue(typeof(Font), "Microsoft Sans Serif; 13px")]
        public override Font Font { get { return base.Font; } set { base.Font = value; } }

        public event EventHandler<ViewModesChangedEventArgs> ViewModesChanged;

        public event EventHandler InPlaceControlLeave;

        /// <summary>
        /// Runs a 2000 ms countdown that ResetToolTipTimer restarts on mouse activity; its Tick
        /// only stops it again.
        /// </summary>
        private System.Windows.Forms.Timer toolTipTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// True while a validation-error tooltip is shown. It keeps comment tooltips, mouse-leave
        /// hiding and timer restarts from touching that tip until hideToolTip clears it.
        /// </summary>
        private bool toolTipSetByError = false;
        /// <summary>
        /// Guards RefreshPropertyGrid against re-entry; it is read and written only while locker is
        /// held.
        /// </summary>
        private bool _refreshGrid = false;
        private readonly object locker = new object();
        private IGUITheme theme;

        /// <summary>
        /// Public delegate field raised from OnPropertySelected with the device property id and
        /// effect id found for the selection.
        /// </summary>
        public EventHandler<PropertyGrid.SelectedPropertyEffectChangedArgs> SelectedPopertyEffectIDChanged;
        private PropertyEnumerator root;

        private IPropertyGridHandler handler;

        private object selectedObject;
        /// <summary>
        /// Replaced by the worker thread for every object it takes. It is cancelled when a new
        /// object arrives while the previous setObject has not completed, so handler fills and
        /// refreshes can stop early.
        /// </summary>
        private CancellationTokenSource cancelTokenSource = new CancellationTokenSource();
        private readonly Thread setObjectThread;
        /// <summary>
        /// Also serves as the monitor between the SelectedObject setter and setObjectRun. Only the
        /// most recently pushed object is applied; older entries are discarded.
        /// </summary>
        private readonly Stack<object> objectToSetStack = new Stack<object>(4);
        /// <summary>
        /// Cleared on Disposed so the worker loop exits.
        /// </summary>
        private bool _threadRunFlag = true;

        private string toolTipText;
        private string toolTipTitle;
        private Image toolTipImage;
        private PropertyEnumerator allowExpandForProperty = null;

        public LumosPropertyGrid()
        {
            Font = new Font("Microsoft Sans Serif", 13F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(0)));
            PropertyVerticalMargin = 10;
            LazyLoading = true;
            toolTipTimer.Interval = 2000;
            toolTipTimer.Tick += toolTipTimer_Tick;
            Disposed += LumosPropertyGrid_Disposed;
            HandleCreated += LumosPropertyGrid_HandleCreated;

            // Created unstarted; LumosPropertyGrid_HandleCreated starts it, and as a background
            // thread it does not keep the process alive.
            setObjectThread = new Thread(setObjectRun);
            setObjectThread.IsBackground = true;
            setObjectThread.Name = "SetObjectThread";
        }

        protected override void OnInPlaceCtrlCreated(InPlaceCtrlCreatedEventArgs e)
        {
            base.OnInPlaceCtrlCreated(e);
            Control ctrl = e.InPlaceCtrl;

            // Removing before adding keeps a single subscription if the same in-place control is
            // reported again, so Leave is forwarded only once.
            ctrl.Leave -= InPlaceCtl_Leave;
            ctrl.Leave += InPlaceCtl_Leave;
        }

        private void InPlaceCtl_Leave(object sender, EventArgs eventArgs)
        {
            // Forwards the in-place control as sender, with empty event args.
            if (InPlaceControlLeave != null)
                InPlaceControlLeave(sender, EventArgs.Empty);
        }

        public PropertyEnumerator Root
        {
            get { return root; }
        }

        /// <summary>
        /// Set by ClearGrid and reset after setObject installs an object. A cleared grid forces the
        /// next matching-handler refresh to rebuild, and it turns refresh exceptions into debug
        /// messages.
        /// </summary>
        public bool Cleared { get; private set; }

        public event EventHandler ToolTipContentChanged;

        [DefaultValue(null)]
        public string ToolTipText
        {
            get { return toolTipText; }
            set
            {
                toolTipText = value;
                if (ToolTipContentChanged != null) ToolTipContentChanged(this, EventArgs.Empty);
            }
        }

        [DefaultValue(null)]
        public string ToolTipTitle
        {
            get { return toolTipTitle; }
            set
            {
                toolTipTitle = value;
                if (ToolTipContentChanged != null) ToolTipContentChanged(this, EventArgs.Empty);
            }
        }

        [DefaultValue(null)]
        public Image ToolTipImage
        {
            get { return toolTipImage; }
            set
            {
                toolTipImage = value;
                if (ToolTipContentChanged != null) ToolTipContentChanged(this, EventArgs.Empty);
            }
        }

        [DefaultValue(null)]
        public string ToolTipHelpURL { get; set; }

        /// <summary>
        /// The setter only queues the object and wakes the worker thread. The getter returns the
        /// object setObject last applied on the UI thread, so reading it right after assigning can
        /// still give the previous object.
        /// </summary>
        public override object SelectedObject
        {
            get { return selectedObject; }
            set
            {
                lock (objectToSetStack)
                {
                    objectToSetStack.Push(value);
                    Monitor.Pulse(objectToSetStack);
                }
            }
        }

        /// <summary>
        /// Assigning disposes the previous handler first. Assigning null, as closeProject does,
        /// disposes the current one and leaves the grid without a handler.
        /// </summary>
        private IPropertyGridHandler Handler
        {
            get { return handler; }
            set
            {
                if (handler != null)
                    handler.Dispose();
                handler = value;
            }
        }


        /// <summary>
        /// Sets the <see cref="IDrawHandlerFactory"/> used for this PropertyGrid
        /// </summary>
        public IDrawHandlerFactory HandlerFactory { get; set; }

        public string ViewMode
        {
            get { return Handler != null ? Handler.ViewMode : null; }
        }

        public bool SetViewMode(string mode)
        {
            if (Handler != null) return Handler.setViewMode(mode);
            return false;
        }

        IEnumerable<string> ViewModes
        {
            get { return Handler != null ? Handler.ViewModes : Enumerable.Empty<string>(); }
        }

        public void RefreshInputContextMenu(PropertyGridContextMenu menu, CancelEventArgs e)
        {
            if (Handler != null) Handler.refreshInputContextMenu(menu, e);
        }

        /// <summary>
        /// Returns null without a handler, false when the handler throws, and true otherwise. The
        /// handler's answer picks the follow-up: RefreshComplete refreshes the shown values in
        /// place, RefreshRebuild clears and refills the grid, and any other result leaves the grid
        /// as it is.
        /// </summary>
        public bool? RefreshProperty(string propertyId)
        {
            try
            {
                if (Handler == null)
                    return null;

                // The token comes from the current source, which the worker cancels when a new
                // object arrives during an unfinished update.
                var cancelToken = cancelTokenSource.Token;
                var res = Handler.refreshProperty(cancelToken, propertyId);
                if (res == ERefresh.RefreshComplete)
                    RefreshPropertyGrid(false);
                else if (res == ERefresh.RefreshRebuild)
                    RefreshPropertyGrid(true);

                return true;

            }
            catch (Exception e)
            {
                // When the grid was cleared while the handler worked, the exception is logged at
                // debug level and the grid is cleared again, so it ends with an empty root.
                if (Cleared)
                {
                    log.Debug("Exception when Refreshing Property. It has been cleared.", e);
                    ClearGrid();
                }
                else
                    log.Warn("Exception when Refreshing Property: {0}", e, e.Message);
                return false;
            }
        }
        /// <summary>
        /// Returns false if a refresh is already running or the handler throws, null without a
        /// handler, and true otherwise. The lock is held for the whole refresh. Because a monitor
        /// is re-entrant, a nested call on the same thread gets past the lock and is turned away by
        /// _refreshGrid instead.
        /// </summary>
        public bool? RefreshPropertyGrid(bool rebuild)
        {
            lock (locker)
            {
                if (_refreshGrid)
                    return false;
            try
            {
                    _refreshGrid = true;
                // A rebuild clears first because ClearGrid creates the new root category that
                // fillPropertyGrid populates. Both steps are skipped once the token has been
                // cancelled.
                if (rebuild)
                {
                    // Clear Grid before
                        if (!cancelTokenSource.IsCancellationRequested)
                            ClearGrid();
                    // Fill the Grid with Our Stuff
                        if (Handler != null && !cancelTokenSource.IsCancellationRequested)
                            Handler.fillPropertyGrid(cancelTokenSource.Token, Root);
                }
                else
                {
                    if (Handler != null && !cancelTokenSource.IsCancellationRequested)
                    {
                        // The selection moves to the root before the handler refreshes values in
                        // place.
                        SelectProperty(Root);
                        Handler.refreshPropertyGrid(cancelTokenSource.Token);
                    }
                }
                    return Handler != null ? true : (bool?)null;

            }
            catch (Exception e)
            {
                if (Cleared)
                {
                    log.Debug("Exception when Refreshing PropertyGrid. It has been cleared.", e);
                    ClearGrid();
                }
                else
                    log.Warn("Exception when Refreshing PropertyGrid: {0}", e, e.Message);
                return false;
            }
            finally
            {
                // Reset in finally so an exception in the handler does not block every later
                // refresh.
                _refreshGrid = false;
        }
            }
        }


        /// <summary>
        /// Worker loop: it sleeps until the stack holds an object, then takes the newest and posts
        /// it to the UI thread. The check after each wake matters because the Disposed handler
        /// clears _threadRunFlag and pushes null only to wake this thread.
        /// </summary>
        private void setObjectRun()
        {
            IAsyncResult res = null;
            while (!IsDisposed && _threadRunFlag)
            {
                object o = null;
                bool cancelRunning = false;
                lock (objectToSetStack)
                {
                    while (objectToSetStack.Count == 0)
                    {
                        Monitor.Wait(objectToSetStack);
                        if (IsDisposed || !_threadRunFlag) return;
                    }
                    // Check update in process
                    if (res != null && !res.IsCompleted)
                    {
                        // If the previously posted setObject is still running, its token is
                        // cancelled and the loop waits in 5 ms slices. Monitor.Wait releases the
                        // lock meanwhile, so further assignments can still be pushed.
                        cancelTokenSource.Cancel();
                        cancelRunning = true;
                        while (!res.IsCompleted && !IsDisposed)
                            Monitor.Wait(objectToSetStack, 5);
                    }

                    // Only the newest entry counts: pushing A, B and C quickly applies C and drops
                    // A and B. A new token source is made for the next update.
                    o = objectToSetStack.Pop();
                    objectToSetStack.Clear();
                    cancelTokenSource = new CancellationTokenSource();
                }
                if (IsDisposed || !_threadRunFlag) return;

                
                // BeginInvoke runs setObject on the UI thread. res is kept so the next iteration
                // can tell whether it finished, and cancelRunning becomes forceRefresh so an
                // interrupted update is redone in full.
                res = BeginInvoke(new Action<object, bool>(setObject), o, cancelRunning);
            }
        }

        private void setObject(object o, bool forceRefresh)
        {
            // A null object clears the grid unless HandlerFactory.InvokeHandlerOnNull returns true
            // for the current handler. A non-null object with no HandlerFactory changes nothing.
            if (o == null && !(HandlerFactory != null && Handler != null && HandlerFactory.InvokeHandlerOnNull(Handler)))
            {
                ClearGrid();
                if (Handler != null)
                    Handler.InformSelectedObjectNull();
                selectedObject = null;
            }
            else if (HandlerFactory != null)
            {
                SuspendLayout();
                try
                {
                    // A new handler is created only when the current one does not match the
                    // object. Otherwise the existing handler refreshes, rebuilding if the grid was
                    // cleared or the previous update was cancelled.
                    if (!HandlerFactory.IsMatchingHandler(Handler, o))
                    {
                        Handler = HandlerFactory.CreateHandler(this, o);
                        // Only rebuild if something visible is there..
                        if (LumosTools.Empty(Handler.ViewModes) || Handler.ViewMode != null)
                            RefreshPropertyGrid(true);
                    }
                    else
                        RefreshPropertyGrid(Cleared | forceRefresh);
                }
                catch (Exception e)
                {
                    // Failures are only logged: selectedObject is still updated, Cleared is reset,
                    // layout is resumed and ViewModesChanged is raised.
                    log.Error("Error when setting Object {0}: {1}", e, o, e.Message);
                }
                
                selectedObject = o;
                Cleared = false;
                ResumeLayout();
                OnViewModesChanged();
            }
            
        }

        /// <summary>
        /// Leaves the grid with a single new root category, created with 1 and an empty label,
        /// which Root returns and a rebuild fills. Any tooltip is hidden along with it.
        /// </summary>
        private void ClearGrid()
        {
            Cleared = true;
            hideToolTip();
            Clear();
            root = AppendRootCategory(1, string.Empty);
        }

        /// <summary>
        /// Sends a snapshot array of the handler's view modes, which is empty when there is no
        /// handler.
        /// </summary>
        protected void OnViewModesChanged()
        {
            if (ViewModesChanged != null)
                ViewModesChanged(this, new ViewModesChangedEventArgs(ViewModes.ToArray()));
        }



        #region Eventing

        protected override void OnPropertySelected(PropertySelectedEventArgs e)
        {
            base.OnPropertySelected(e);

            if (e.PropertyEnum.Property == null)
                return;

            // With a handler, both ids are searched; without one, listeners get two null ids.
            if (handler != null)
            {
                // Both searches use this one handler instance.
                var myHandler = handler;

                IDevicePropertyFacade devProp = null;
                IPropertyAttachableFacade ctrl = null;
                PropertyEnumerator propEnum = e.PropertyEnum;
                // Search a valid Device
                for (int i = 0; i < e.PropertyEnum.Depth; i++)
                {
                    // Walks from the selected entry toward the root, at most Depth steps, and
                    // stops at the first property id that the handler maps to a device property.
                    if (propEnum.Property != null)
                    {
                        devProp = propEnum.Property != null ? myHandler.getDeviceProperty(propEnum.Property.Id) : null;
                        if (devProp != null) break;
                        propEnum = propEnum.Parent;
                    }
                }
                // Search a valid Fan
                propEnum = e.PropertyEnum;
                for (int i = 0; i < e.PropertyEnum.Depth; i++)
                {
                    if (propEnum.Property != null)
                    {
                        // The same upward walk then looks for an effect of the found device; with
                        // no device, ctrl stays null.
                        ctrl = propEnum.Property != null && devProp != null ? myHandler.getDevicePropertyEffect(devProp, propEnum.Property.Id) : null;
                        if (ctrl != null) break;
                        propEnum = propEnum.Parent;
                    }
                }
                
                if (SelectedPopertyEffectIDChanged != null)
                    SelectedPopertyEffectIDChanged(this, new PropertyGrid.SelectedPropertyEffectChangedArgs(devProp != null ? devProp.ID : null, ctrl != null ? ctrl.ID : null));
            }
            else if (SelectedPopertyEffectIDChanged != null)
                SelectedPopertyEffectIDChanged(this, new PropertyGrid.SelectedPropertyEffectChangedArgs(null, null));
        }

        protected override void OnValueValidation(ValueValidationEventArgs e)
        {
            base.OnValueValidation(e);
            // The two reject-and-retry results hide any tooltip and stop here. For the remaining
            // results, an existing error tip is left alone; otherwise a tooltip is filled and
            // shown.
            if (e.ValueValidationResult == VisualHint.SmartPropertyGrid.PropertyValue.ValueValidationResult.ErrorRejectAutoRetry || e.ValueValidationResult == VisualHint.SmartPropertyGrid.PropertyValue.ValueValidationResult.ErrorRejectUserRetry)
            {
                hideToolTip();
                return;
            }
            else if (toolTipSetByError) return; // Prevent Validation Error in other Cells from resetting the Tooltip
            
            if (InPlaceControl == null)
            {
                log.Warn("Something wrong. Value Validation failed. Check Property {0}", e.PropertyEnum.Property.DisplayName);
            }
            else
            {
                    // The exclusion area is the on-screen overlap of the in-place editor and the
                    // grid's own area, and it is handed to ShowToolTip.
                    Rectangle r1 = InPlaceControl.RectangleToScreen(InPlaceControl.ClientRectangle);
                    Rectangle r2 = InternalGrid.RectangleToScreen(InternalGrid.ClientRectangle);
                    Rectangle exclude = Rectangle.Intersect(r1, r2);

                
                // A DeviceGroupHandler supplies the device property element for the details text.
                // Other handlers get the generic text with the exception's message.
                if (handler is DeviceGroupHandler)
                {
                    DeviceGroupHandler groupHandler = (DeviceGroupHandler)handler;
                        if (SetTooltipText(groupHandler.getDeviceProperty(e.PropertyEnum.Property.Id), e))
                            showToolTip(exclude, true);
                }
                else
                {
                        if (SetTooltipText(e))
                            showToolTip(exclude, true);
                    
                }
            }
        }

        public void closeProject()
        {
            Handler = null;
        }

        #endregion

        #region Tooltip
        
        /// <summary>
        /// Also clears the error flag and empties the tip text, so a later showing starts from
        /// blank content.
        /// </summary>
        void hideToolTip()
        {
            this.HideToolTip();
            toolTipSetByError = false;
            SetTooltipText(string.Empty, string.Empty);
        }

        /// <summary>
        /// Any displayed tip is hidden first. The error flag is set only when ShowToolTip reports
        /// that the tip was shown, and error tips are shown with false as its second argument.
        /// </summary>
        void showToolTip(Rectangle exclude, bool error)
        {
            VisualTipProvider provider = this.GetToolTipProvider();
            if (provider == null) return;

            if (provider.IsTipDisplayed)
                provider.HideTip();

            if (this.ShowToolTip(exclude, !error)) toolTipSetByError = error;
        }

        void toolTipTimer_Tick(object sender, EventArgs args)
        {
            toolTipTimer.Enabled = false;
        }

        /// <summary>
        /// When no element is given, the edited property's own tags are searched, with parents
        /// excluded. If nothing is found, it returns false and the caller shows no tip.
        /// </summary>
        bool SetTooltipText(IPropertyGridElement text, ValueValidationEventArgs args)
        {
            if(text == null)
                // Search Tagged IPropertyGridElement in Property-Hierarchy
                text = FindTypeInPropertyEnumeratorTag<IPropertyGridElement>(args.PropertyEnum, false);
            if (text != null)
            {
                StringBuilder error = new StringBuilder()
                    .AppendLine("Value not Valid. Please enter a valid value.")
                    .AppendLine("Cancel edit and restore old value with ESC.");

                string details = GetToolTipAndCommentDetails(text, args);
                if (details != null)
                    error.Append(details);

                SetTooltipText(error.ToString(), "Value not Valid!");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Always fills the tip and returns true; the reason line appears only when validation
        /// carried an exception.
        /// </summary>
        bool SetTooltipText(ValueValidationEventArgs e)
        {
                StringBuilder error = new StringBuilder()
                    .AppendLine("Value not Valid. Please enter a valid value.")
                .AppendLine("Cancel edit and restore old value with ESC.");
            if (e.Exception != null)
            {
                error.AppendLine();
                error.Append("Reason: ");
                error.Append(e.Exception.Message);
            }

                SetTooltipText(error.ToString(), "Value not Valid!");
            return true;
                
        }

        /// <summary>
        /// Does nothing when no VisualTip is attached to the grid.
        /// </summary>
        void SetTooltipText(string text, string title)
        {
            VisualTip tip = this.GetToolTip();
            if (tip != null)
            {
                tip.Title = title;
                tip.Text = text;
            }
        }

        /// <summary>
        /// Handlers without AutoDetails write their own details. Otherwise the text lists examples,
        /// then the range, then one line per valid fanning operator. Example: a single example 5
        /// with bounds 0 and 255 gives a blank line, "Example: 5" and "Range: 0 --&gt; 255", and an
        /// operator op adds "0 op 255" under "Fannings:".
        /// </summary>
        protected string GetToolTipAndCommentDetails(IPropertyGridElement text, ValueValidationEventArgs args)
        {
            if (!Handler.AutoDetails)
                return Handler.getDetails(args);

            StringBuilder details = new StringBuilder();

            // Examples
            object[] examples = text.ValueExamples;
            if (examples != null && examples.Length > 0)
            {
                details.AppendLine();
                if (examples.Length == 1)
                {
                    details.Append("Example: ").Append(examples[0]).AppendLine();
                }
                else
                {
                    details.AppendLine("Examples:");
                    details.Append(examples.Implode(Environment.NewLine));
                }
            }

            // Range
            object lowerBound = text.LowerBound;
            object upperBound = text.UpperBound;
            // The range, and with it the fanning lines, appears only when both bounds are set.
            if (lowerBound != null && upperBound != null)
            {
                details.Append("Range: ").Append(lowerBound).Append(" --> ").Append(upperBound).AppendLine();

                if (text.HasFanning)
                {
                    // ConvertedFanningValues that can be used for this Value
                    var fannings = FannedValueManager.getInstance().ValidOperators.NotNullOrEmpty();
                    if (fannings.NotEmpty())
                    {
                        details.AppendLine("Fannings:");
                        foreach (var fan in fannings)
                        {
                            details.Append(lowerBound).Append(" ").Append(fan);
                            details.Append(" ").Append(upperBound).AppendLine();
                        }
                    }
                }
            }

            return details.ToString();
        }



        void ShowCommentToolTip(Rectangle rect)
        {
            // No Tooltip if Error is shown
            if (toolTipSetByError) return;

            // Needs a selected property with a non-empty comment. The title becomes its display
            // name followed by " Details".
            if (SelectedPropertyEnumerator != null && SelectedPropertyEnumerator.Property != null && !string.IsNullOrEmpty(SelectedPropertyEnumerator.Property.Comment))
            {
                string tmp = "Close this Tooltip with ESC." + Environment.NewLine + SelectedPropertyEnumerator.Property.Comment;
                SetTooltipText(tmp, SelectedPropertyEnumerator.Property.DisplayName + " Details");

                // rect is in client coordinates and is converted to screen coordinates here.
                showToolTip(RectangleToScreen(rect), false);
            }
        }

        void ResetToolTipTimer()
        {
            // Restart Timer if normal Interactions
            if (!toolTipSetByError && (InPlaceControl == null || !InPlaceControl.Visible))
            {
                // Disabling then enabling restarts the 2000 ms countdown from zero. This happens
                // only without an error tip and while no editor is visible.
                toolTipTimer.Enabled = false;
                toolTipTimer.Enabled = true;
            }
        }

        #endregion

        public override string ToString()
        {
            return "LPG: " + Name;
        }

        protected override void OnPropertyCreated(PropertyCreatedEventArgs e)
        {
            base.OnPropertyCreated(e);
            // DoEvents processes pending window messages after each created property. The UI keeps
            // responding during a fill, but input handlers can run in the middle of it.
            Application.DoEvents();
        }

        #region Event Overrides

        protected override void OnMouseEnterProperty(SPGMouseEventArgs e)
        {
            base.OnMouseEnterProperty(e);
            ResetToolTipTimer();
        }

        protected override void OnMouseLeaveProperty(SPGMouseEventArgs e)
        {
            base.OnMouseLeaveProperty(e);
            // An error tip stays when the mouse leaves a property; other displayed tips are
            // hidden.
            if (!toolTipSetByError && this.GetToolTipProvider()?.IsTipDisplayed == true)
                hideToolTip();
        }

        protected override void OnInPlaceCtrlVisible(InPlaceCtrlVisibleEventArgs e)
        {
            base.OnInPlaceCtrlVisible(e);
            // Editing a Property..Hide ToolTip
            toolTipTimer.Enabled = false;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            ResetToolTipTimer();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            IGUIThemePropertyGridDrawManager drawManager = DrawManager as IGUIThemePropertyGridDrawManager;
            if (drawManager != null)
            {
                Rectangle propBounds;
                PropertyEnumerator prop = PropertyItemFromPoint(e.Location, out propBounds);
                // PropertyItemFromPoint may return an enumerator with no Property for empty space;
                // such hits are skipped.
                Rectangle? bounds = prop != null && prop.Property != null ? drawManager.GetPlusMinusBounds(propBounds, prop.Depth, prop.GetType()) : (Rectangle?)null;

                // The theme's draw manager gives the plus/minus glyph bounds, which are tested
                // against a 4x4 box around the click: a click at (50,20) tests the rectangle
                // (48,18,4,4). A hit toggles the expansion before the base class sees the click.
                if (bounds.HasValue)
                    if (bounds.Value.IntersectsWith(new Rectangle(e.X - 2, e.Y - 2, 4, 4)))
                    {
                        allowExpandForProperty = prop;
                        ExpandProperty(prop, !prop.Property.Expanded);
                    }
            }
            base.OnMouseDown(e);
            ResetToolTipTimer();
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);

            // A double-click inside the comments area shows the selected property's comment as a
            // tooltip.
            if (CommentsRect.Contains(e.Location))
                ShowCommentToolTip(CommentsRect);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            // F1 shows the comment tooltip at the selected row, but not while an in-place editor
            // is visible.
            if (e.KeyCode == Keys.F1 && SelectedPropertyEnumerator != null && (InPlaceControl == null || !InPlaceControl.Visible))
            {
                ShowCommentToolTip(GetItemRect(SelectedPropertyEnumerator));
            }
        }

        protected override void OnPropertyChanging(PropertyChangingEventArgs e)
        {
            bool cancel = false;
            // Only properties tagged with an AttachableParameter are checked: a new value
            // implementing IFannedValueContainer must have exactly the parameter's type. Because
            // e.Cancel is assigned unconditionally, every other change reaches the base with
            // Cancel set to false.
            if (e != null && e.PropertyEnum != null && e.PropertyEnum.Property != null)
                if (e.PropertyEnum.Property.Tag is AttachableParameter && e.NewValue != null)
                {
                    Type newValueType = e.NewValue.GetType();
                    Type parameterType = ((AttachableParameter)e.PropertyEnum.Property.Tag).ParameterType;
                    if (ReflectionTools.implementsInterface(newValueType, typeof(IFannedValueContainer)))
                    {
                        // Check Type...If they are not equal Cancel
                        cancel = !Equals(newValueType, parameterType);
                    }
                }

            e.Cancel = cancel;
            base.OnPropertyChanging(e);
        }
        #endregion

        #region Disposing
        private void LumosPropertyGrid_HandleCreated(object sender, EventArgs e)
        {
            // BeginInvoke needs a handle, so the worker starts only once one exists (and only once:
            // the handle is created again when the grid is re-parented, e.g. by the DockPanel).
            if ((setObjectThread.ThreadState & System.Threading.ThreadState.Unstarted) != 0)
                setObjectThread.Start();
        }

        private void LumosPropertyGrid_Disposed(object sender, EventArgs e)
        {
            try
            {
                // The timer is stopped and disposed separately from the worker shutdown, so a
                // failure in one does not skip the other.
                if (toolTipTimer.Enabled) toolTipTimer.Enabled = false;
                toolTipTimer.Dispose();
            }
            catch (Exception ex)
            {
                log.Debug("Exception when Disposing ToolTipTimer: {0}", ex, ex.Message);
            }
            try
            {
                _threadRunFlag = false;
                // Going through the setter pushes null and pulses the stack, which wakes the
                // worker so it sees the cleared flag and returns.
                SelectedObject = null;
            }
            catch (Exception ex)
            {
                log.Debug("Exception when Disposing SetObjectThread: {0}", ex, ex.Message);
            }
        }


        #endregion

        #region Static Help Routines

        /// <summary>
        /// Finds a Type in the <see cref="PropertyEnumerator"/>s tag or in the tag of its value.
        /// </summary>
        /// <param name="enumerator">A given PropertyEnumerator.</param>
        /// <param name="searchParents">If true and the given PEnumerator is not Success, the all Parents are searched too.</param>
        public static T FindTypeInPropertyEnumeratorTag<T>(PropertyEnumerator enumerator, bool searchParents) where T : class
        {
            // Search order: the property's Tag, then its Value's Tag, then the parent recursively
            // if searchParents is true. Returns null when nothing matches, or when the enumerator
            // has no Property and no parent is searched.
            var tag = default(T);
            if (enumerator.Property != null)
                tag = enumerator.Property.Tag as T;
            if (tag == null && enumerator.Property != null && enumerator.Property.Value != null)
                tag = enumerator.Property.Value.Tag as T;

            if (tag == null && searchParents && enumerator.Parent != null)
                tag = FindTypeInPropertyEnumeratorTag<T>(enumerator.Parent, searchParents);
            return tag;
        }

        public class ViewModesChangedEventArgs : EventArgs
        {
            public readonly string[] ViewModes;
            public ViewModesChangedEventArgs(params string[] modes)
            {
                ViewModes = modes;
            }
        }
        #endregion

        /// <summary>
        /// Time of day of the most recent expansion request, used to drop requests that follow
        /// within 100 ms.
        /// </summary>
        TimeSpan lastExpandTimestamp;

        protected override void OnPropertyExpanding(PropertyExpandingEventArgs e)
        {
            // A request within 100 ms of the previous one is marked Handled. The timestamp updates
            // even for dropped requests, so a steady burst stays suppressed. Example: requests at
            // 0, 80 and 160 ms drop the second and third.
            TimeSpan timedifference = DateTime.Now.TimeOfDay - lastExpandTimestamp;
            if (timedifference.TotalMilliseconds <= 100)
            {
                e.Handled = true;
            }
            lastExpandTimestamp = DateTime.Now.TimeOfDay;

            base.OnPropertyExpanding(e);
        }
    }
}
