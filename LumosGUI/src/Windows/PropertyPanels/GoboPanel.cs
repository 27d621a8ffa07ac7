/*
 * Shows a gobo picker for the currently selected device group and passes the user's choices back
 * to that group's property facades. When the connection is up or the selected group changes,
 * RefreshUpdateTabs drops the old facades and tabs, finds the GOBO, GOBO_ROTATION and GOBO_INDEX
 * properties, and feeds them into the main GoboControl. If the gobo property has more than one
 * GOBO sub-property, it also adds one GoboTabPage per sub-property. Writes from a control go
 * through the static SetGobo/SetRotation/SetIndex helpers. Facade change events come back through
 * the static *_ProgrammerValueChanged handlers, which move to the UI thread first.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.Facade;
using Lumos.GUI.Facade.DeviceProperties;
using Lumos.GUI.Facade.DeviceProperties.SubProperties;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.Resource;
using Lumos.GUI.Themes;
using Lumos.GUI.Windows;
using LumosLIB.Kernel.Scene.Fanning;
using LumosControls.Controls;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.DeviceProperties;
using org.symefen.lumos.Kernel.PropertyType;
using LumosLIB.Tools;
using GoboControl = LumosControls.Controls.GoboControl;

#endregion

namespace Lumos.GUI.Windows.PropertyPanels
{
    public class GoboPanel : AbstractPropertyPanel
    {

        /// <summary>
        /// Each of these two delegates is built once in the constructor and kept, so the exact
        /// instance that was subscribed to a facade can be unsubscribed again in ClearAllFacades
        /// and in SetRotation/SetIndex.
        /// </summary>
        private readonly FacadeChangedEvent<object> rotationDelegate;
        private readonly FacadeChangedEvent<object> indexingDelegate;
		/// <summary>
		/// These three fields hold the facades picked by the last RefreshUpdateTabs. Any of them is
		/// null when the selected group lacks that property, and the Set* helpers then do nothing.
		/// </summary>
		private IDevicePropertyFacade goboFacade;
		private IDevicePropertyFacade rotationFacade;
		private IDevicePropertyFacade indexingFacade;
		private LumosTabControl TabContainer;
		private LumosTabPage tabPage2;
		private GoboControl goboControl;
		/// <summary>
		/// Set only when every translated string has been applied.
		/// </summary>
		private bool IsInitTranslated { get; set; }

		private void TranslateForm()
		{
			// If a translation lookup throws, the exception is logged as a warning and the form
			// keeps the designer's texts.
			try
			{
				this.tabPage2.Text = T._p("GoboPanel.tabPage2.Text", "Gobos");
				this.Text = T._p("GoboPanel.Text", "Gobo");
				this.TabText = T._p("GoboPanel.TabText", "Gobo");
				IsInitTranslated = true;
			}
			catch (Exception ex)
			{
				log.Warn("Unable to Translate Form: {0}", ex, ex.Message);
			}
		}
		#region GUI

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
        {
            // ThemeManager is a shared instance that holds a reference to this handler, so the
            // panel unsubscribes here when it is disposed.
            if (disposing) ThemeManager.getInstance().ThemeChanged -= GoboPanel_ThemeChanged;
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer generated Code

        /// <summary>
        ///     Required method for Designer support - do not modify
        ///     the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GoboPanel));
            this.TabContainer = new LumosControls.Controls.LumosTabControl();
            this.tabPage2 = new LumosControls.Controls.LumosTabPage();
            this.goboControl = new LumosControls.Controls.GoboControl();
            this.TabContainer.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // TabContainer
            // 
            this.TabContainer.Controls.Add(this.tabPage2);
            this.TabContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TabContainer.Location = new System.Drawing.Point(0, 0);
            this.TabContainer.Margin = new System.Windows.Forms.Padding(0);
            this.TabContainer.Multiline = true;
            this.TabContainer.Name = "TabContainer";
            this.TabContainer.Padding = new System.Drawing.Point(0, 0);
            this.TabContainer.SelectedIndex = 0;
            this.TabContainer.Size = new System.Drawing.Size(341, 233);
            this.TabContainer.TabIndex = 1;
            // 
            // tabPage2
            // 
            this.tabPage2.BackColor = System.Drawing.Color.Transparent;
            this.tabPage2.Controls.Add(this.goboControl);
            this.tabPage2.Location = new System.Drawing.Point(4, 24);
            this.tabPage2.Margin = new System.Windows.Forms.Padding(0);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Size = new System.Drawing.Size(333, 205);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Gobos";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // goboControl
            // 
            this.goboControl.BackColor = System.Drawing.SystemColors.Control;
            this.goboControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.goboControl.Location = new System.Drawing.Point(0, 0);
            this.goboControl.Margin = new System.Windows.Forms.Padding(0);
            this.goboControl.Name = "goboControl";
            this.goboControl.Size = new System.Drawing.Size(333, 205);
            this.goboControl.TabIndex = 1;
            this.goboControl.GoboPressed += new System.EventHandler<LumosControls.Controls.GoboEventArgs>(this.goboControl_GoboPressed);
            this.goboControl.RotationChanged += new System.EventHandler<LumosControls.Controls.NumericFannedEventArgs>(this.goboControl_RotationChanged);
            this.goboControl.IndexChanged += new System.EventHandler<LumosControls.Controls.NumericFannedEventArgs>(this.goboControl_IndexChanged);
            // 
            // GoboPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(341, 233);
            this.Controls.Add(this.TabContainer);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(0, 0);
            this.MainFormMenu = LumosLIB.GUI.Windows.MenuType.Windows;
            this.MenuIconKey = "gobo";
            this.Name = "GoboPanel";
            this.TabText = "Gobo";
            this.Text = "Gobo";
            this.TabContainer.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        #endregion

        #region ...ctor...

        public GoboPanel()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
			// Runs after InitializeComponent, because that method assigns the designer's literal
			// texts, which would overwrite translations applied earlier.
			TranslateForm();
			// The facade event passes plain objects. The cast to LumosDoubleFannedValue yields
			// null for any other value type, and the handler then leaves the control unchanged.
			this.rotationDelegate = (sender, newValue) => rotationFacade_ProgrammerValueChanged(sender as IDevicePropertyFacade, newValue as LumosDoubleFannedValue, goboControl);
            this.indexingDelegate = (sender, newValue) => indexingFacade_ProgrammerValueChanged(sender as IDevicePropertyFacade, newValue as LumosDoubleFannedValue, goboControl);

            base.HandleThemeChanges = true;
            // Removing the handler before adding it means the panel is subscribed at most once.
            ThemeManager.getInstance().ThemeChanged -= GoboPanel_ThemeChanged;
            ThemeManager.getInstance().ThemeChanged += GoboPanel_ThemeChanged;
            // Applies the current theme right away instead of waiting for the next theme change.
            GoboPanel_ThemeChanged(null, ThemeManager.getInstance().SelectedTheme);

            // Stays disabled until RefreshUpdateTabs finds a GOBO property in the selected group.
            this.TabContainer.Enabled = false;
        }

        private void GoboPanel_ThemeChanged(object sender, AbstractGUITheme theme)
        {
            // A null theme leaves all colours as they are.
            if (theme == null)
            {
                return;
            }

            this.ForeColor = theme.ForeColor;
            this.BackColor = theme.BackColorTools;
            setTheme(this, theme);
        }

        /// <summary>
        /// Walks the whole control tree depth first. Theming controls receive the theme object,
        /// NumericControl children keep their own colours, and every other child gets the theme's
        /// tool background and foreground colours.
        /// </summary>
        private static void setTheme(Control control, AbstractGUITheme theme)
        {
            foreach (Control child in control.Controls)
            {
                if (child is LumosControls.Theme.IThemingControl)
                {
                    ((LumosControls.Theme.IThemingControl)child).Theme = theme;
                }
                else if (!(child is LumosControls.FanningControls.NumericControl))
                {
                    // A colour is written only when it differs, so controls that already match
                    // raise no colour-changed events. GoboTabPage listens for those events and
                    // re-themes itself when they fire.
                    if (child.BackColor != theme.BackColorTools)
                        child.BackColor = theme.BackColorTools;
                    if (child.ForeColor != theme.ForeColor)
                        child.ForeColor = theme.ForeColor;
                }

                // The recursion also enters NumericControl and theming children, so their
                // descendants are still themed.
                setTheme(child, theme);
            }
        }

        /// <summary>
        /// Holds the per-wheel tabs created by LoadSubGoboProperties, so the next refresh can
        /// close, remove and dispose them.
        /// </summary>
        private readonly List<GoboTabPage> tabs = new List<GoboTabPage>();

        #endregion

        #region Connection Management

        public override void connectionEstablished()
        {
            base.connectionEstablished();
            ISessionFacade sessionFacade = ConnectionManager.getInstance().GuiSession;
            sessionFacade.SelectedDeviceGroupChanged +=onSelectedDeviceGroupChanged;
            // Calls the handler once directly so the panel reflects the group already selected
            // when the connection opens.
            onSelectedDeviceGroupChanged(this, EventArgs.Empty);
        }

        public override void connectionClosing()
        {
            base.connectionClosing();
            ISessionFacade sessionFacade = ConnectionManager.getInstance().GuiSession;
            // The session can be null here, so the unsubscribe is guarded.
            if (sessionFacade != null) sessionFacade.SelectedDeviceGroupChanged -= onSelectedDeviceGroupChanged;
        }


        private void onSelectedDeviceGroupChanged(object  sender, EventArgs e)
        {
            // Events that arrive before the window handle exists are ignored, because
            // OnCreateControl runs a full refresh anyway. BeginInvoke needs a created handle.
            if (this.Created)
            {
                if (this.InvokeRequired)
                {
                    // The event can be raised on a non-UI thread. The refresh is posted to the UI
                    // thread without blocking the caller.
                    this.BeginInvoke(new MethodInvoker(RefreshUpdateTabs));
                }
                else RefreshUpdateTabs();
            }
        }



        protected override void OnCreateControl()
        {
            base.OnCreateControl();

            // Picks up any group selection made before the handle existed, since
            // onSelectedDeviceGroupChanged skipped it.
            this.RefreshUpdateTabs();
        }

        #endregion

        protected override void ClearAllFacades()
        {
            // Removes the handlers that ProcessRotationFacade and ProcessIndexFacade added to the
            // previous facades. Without this, each refresh would leave an extra subscription on
            // the old facade.
            if (this.rotationFacade != null) this.rotationFacade.ProgrammerValueChanged -= this.rotationDelegate;
            if (this.indexingFacade != null) this.indexingFacade.ProgrammerValueChanged -= this.indexingDelegate;

            this.goboFacade = null;
            this.rotationFacade = null;
            this.indexingFacade = null;
        }
        
        /// <summary>
        /// Rebuilds the panel for the selected device group. It releases old facades, tears down
        /// the per-wheel tabs, picks the GOBO, GOBO_ROTATION and GOBO_INDEX properties, adds
        /// per-wheel tabs if needed, and reconfigures the main control. When there is no group, the
        /// facade fields stay null and the Process* calls disable and empty the control.
        /// </summary>
        private void RefreshUpdateTabs()
        {
            // While disconnected nothing is touched, and the previous state stays on screen.
            if (!ConnectionManager.getInstance().Connected)
                return;

            var sessionFacade = ConnectionManager.getInstance().GuiSession;
            var deviceGroupFacade = sessionFacade.SelectedDeviceGroup;

            // Must run before the fields below are reassigned, so the handlers are removed from
            // the facades they were attached to.
            this.ClearAllFacades();

            foreach (var tab in this.tabs)
            {
                // close unsubscribes the tab's own facade handlers before the tab is removed and
                // disposed.
                tab.close();
                this.TabContainer.TabPages.Remove(tab);
                tab.Dispose();
            }

            this.tabs.Clear();
            this.TabContainer.Enabled = false;

            if (deviceGroupFacade != null)
            {
                IDevicePropertyFacade gobo = null;
                IDevicePropertyFacade rotationFacade = null;
                IDevicePropertyFacade indexFacade = null;

                // If the group reports several properties of the same type, the last one wins. For
                // example, two GOBO_ROTATION entries leave only the second in rotationFacade.
                foreach (IDevicePropertyFacade p in deviceGroupFacade.GUIProperties)
                {
                    if (p.PropertyType == EPropertyType.GOBO)
                    {
                        gobo = p;
                        this.TabContainer.Enabled = true;
                    }
                    else if (p.PropertyType == EPropertyType.GOBO_ROTATION)
                        rotationFacade = p;
                    else if (p.PropertyType == EPropertyType.GOBO_INDEX)
                        indexFacade = p;
                }

                if (gobo != null)
                {
                    this.goboFacade = gobo;
                }
                if (rotationFacade != null)
                {
                    this.rotationFacade = rotationFacade;
                }
                if (indexFacade != null)
                {
                    this.indexingFacade = indexFacade;
                }

                if (gobo != null)
                    this.LoadSubGoboProperties(gobo, rotationFacade, indexFacade);
            }

            // These calls sit outside the group check and use the fields, which are null after
            // ClearAllFacades when no group or property was found. That clears and disables the
            // main control.
            ProcessGoboFacade(goboFacade, goboControl);
            ProcessRotationFacade(rotationFacade, goboControl, rotationDelegate);
            ProcessIndexFacade(indexingFacade, goboControl, indexingDelegate);
        }

        /// <summary>
        /// Adds one tab per GOBO sub-property, and only when there are more than one. Each tab is
        /// paired with the rotation and index sub-properties that carry the same wheel-index
        /// parameter.
        /// </summary>
        private void LoadSubGoboProperties(IDevicePropertyFacade gobo, IDevicePropertyFacade rotation,
            IDevicePropertyFacade index)
        {
            if (gobo.GUISubProperties.Where(c => c.PropertyType == EPropertyType.GOBO).MoreThen(1))
            {
                foreach (
                    IDeviceSubPropertyFacade subp in
                    gobo.GUISubProperties.Where(c => c.PropertyType == EPropertyType.GOBO))
                {
                    object index1 = subp.getParameter(DevicePropertyParameter.PARA_WHEEL_INDEX);
                    IDeviceSubPropertyFacade rotationFacade = null;
                    IDeviceSubPropertyFacade indexFacade = null;
                    // When the gobo sub-property has no wheel index, or the group lacks a rotation
                    // property, the tab gets a null rotation facade and its rotation control is
                    // left unconfigured.
                    if (index1 != null && rotation != null)
                    {
                        // The match uses object Equals on the parameter values. A gobo
                        // sub-property with wheel index 2 therefore pairs with the rotation
                        // sub-property whose wheel index is also 2, provided both parameters are
                        // boxed as the same type.
                        rotationFacade =
                            rotation.GUISubProperties.FirstOrDefault(
                                c =>
                                    c.PropertyType == EPropertyType.GOBO_ROTATION &&
                                    Equals(index1, c.getParameter(DevicePropertyParameter.PARA_WHEEL_INDEX)));
                    }
                    if (index1 != null && index != null)
                    {
                        indexFacade =
                            index.GUISubProperties.FirstOrDefault(
                                c =>
                                    c.PropertyType == EPropertyType.GOBO_INDEX &&
                                    Equals(index1, c.getParameter(DevicePropertyParameter.PARA_WHEEL_INDEX)));
                    }
                    var tabPage = new GoboTabPage(subp, rotationFacade, indexFacade);
					// The tab title is the sub-property's name, which tells the wheels apart.
					tabPage.Text = subp.Name;
                    this.TabContainer.TabPages.Add(tabPage);
                    this.tabs.Add(tabPage);
                }
            }

        }

        private void goboControl_GoboPressed(object sender, GoboEventArgs e)
        {
            GoboPanel.SetGobo(goboFacade, e);
        }

        private void goboControl_RotationChanged(object sender, NumericFannedEventArgs e)
        {
            GoboPanel.SetRotation(rotationFacade, e, this.rotationDelegate);
        }

        private void goboControl_IndexChanged(object sender, NumericFannedEventArgs e)
        {
            GoboPanel.SetIndex(indexingFacade, e, this.indexingDelegate);
        }

        /// <summary>
        /// Sub-property facades take the control's gobo object as it is. Group-level facades take
        /// it converted to LumosGobo.
        /// </summary>
        private static void SetGobo(IDevicePropertyFacade goboFacade, GoboEventArgs args)
        {
            if (goboFacade != null)
            {
                if (goboFacade is IDeviceSubPropertyFacade)
                    goboFacade.ProgrammerValue = args.Gobo;
                else
                    goboFacade.ProgrammerValue = (LumosGobo)args.Gobo;
            }
        }


        /// <summary>
        /// The panel's own handler is detached while the value is written and then attached again.
        /// A change event raised synchronously by the write therefore does not go back into the
        /// control the user is moving.
        /// </summary>
        private static void SetRotation(IDevicePropertyFacade rotationFacade, NumericFannedEventArgs args,
            FacadeChangedEvent<object> programmerValueChanged)
        {
            if (rotationFacade != null)
            {
                rotationFacade.ProgrammerValueChanged -= programmerValueChanged;
                // Sub-property facades take the control's NumericFannedValue directly. Group-level
                // facades need the LumosDoubleFannedValue form.
                if (rotationFacade is IDeviceSubPropertyFacade)
                    rotationFacade.ProgrammerValue = args.Value;
                else
                    rotationFacade.ProgrammerValue = LumosDoubleFannedValue.FromNumericFannedValue(args.Value);
                rotationFacade.ProgrammerValueChanged += programmerValueChanged;
            }
        }

        /// <summary>
        /// Works the same way as SetRotation, but for the index property: the handler is detached
        /// during the write, and the value type is chosen by facade kind.
        /// </summary>
        private static void SetIndex(IDevicePropertyFacade indexFacade, NumericFannedEventArgs args,
            FacadeChangedEvent<object> programmerValueChanged)
        {
            if (indexFacade != null)
            {
                indexFacade.ProgrammerValueChanged -= programmerValueChanged;
                if (indexFacade is IDeviceSubPropertyFacade)
                    indexFacade.ProgrammerValue = args.Value;
                else
                    indexFacade.ProgrammerValue = LumosDoubleFannedValue.FromNumericFannedValue(args.Value);
                indexFacade.ProgrammerValueChanged += programmerValueChanged;
            }
        }

        /// <summary>
        /// Loads the facade's enum values into the control as gobos, converted by ToGobo with
        /// prependToID set. With no facade, the control is disabled and given an empty list, so
        /// gobos from the previous group are cleared.
        /// </summary>
        private static void ProcessGoboFacade(IDevicePropertyFacade goboFacade, GoboControl goboControl)
        {
            if (goboFacade != null)
            {
                goboControl.Enabled = true;

                var gobos = goboFacade.EnumValues.Select(c => c.ToGobo(prependToID: true)).ToList();

                goboControl.LoadGobos(gobos, ResourceManager.getInstance());
            }
            else
            {
                goboControl.Enabled = false;
                goboControl.LoadGobos(Enumerable.Empty<org.symefen.lumos.Kernel.PropertyType.Gobo>(),
                    ResourceManager.getInstance());
            }
        }


        /// <summary>
        /// Reads the current value and bounds in the shape each facade kind uses. Group facades
        /// hold a LumosDoubleFannedValue and LumosDouble bounds, and sub-property facades hold a
        /// NumericFannedValue and double bounds. It then subscribes the change handler and
        /// configures the control.
        /// </summary>
        private static void ProcessRotationFacade(IDevicePropertyFacade rotFacade, GoboControl goboControl, FacadeChangedEvent<object> programmerValueChanged)
        {
            if (rotFacade != null)
            {
                NumericFannedValue value = null;
                double? lower;
                double? higher;
                lower = null;
                higher = null;

                // A value or bound of an unexpected type is left null rather than throwing, and
                // ConfigureRotation receives that null.
                if (!(rotFacade is IDeviceSubPropertyFacade))
                {
                    var lVal = rotFacade.ProgrammerValue as LumosDoubleFannedValue;
                    if (lVal != null)
                        value = NumericFannedValue.FromLumosDoubleFannedValue(lVal);

                    var lLowerBound = rotFacade.LowerBound as LumosDouble;
                    var lHigherBound = rotFacade.UpperBound as LumosDouble;

                    if (lLowerBound != null) lower = lLowerBound.MinValue;
                    if (lHigherBound != null) higher = lHigherBound.MinValue;
                }
                else
                {
                    value = rotFacade.ProgrammerValue as NumericFannedValue;
                    lower = rotFacade.LowerBound as double?;
                    higher = rotFacade.UpperBound as double?;
                }

                // This subscription is removed later by ClearAllFacades for the main panel, or by
                // GoboTabPage.close for a tab.
                rotFacade.ProgrammerValueChanged += programmerValueChanged;

                goboControl.ConfigureRotation(value, lower, higher);
            }
        }

        /// <summary>
        /// Mirrors ProcessRotationFacade for the index property. It converts the group-level value
        /// and bounds, or casts the sub-property ones, then subscribes the handler and configures
        /// the control's index section.
        /// </summary>
        private static void ProcessIndexFacade(IDevicePropertyFacade indexFacade,
            GoboControl goboControl, FacadeChangedEvent<object> programmerValueChanged)
        {
            if (indexFacade != null)
            {
                NumericFannedValue nCurrent = null;

                double? iLower;
                double? iHigher;
                iHigher = null;
                iLower = null;

                // Group-level facade: a LumosDoubleFannedValue is converted to NumericFannedValue,
                // and the bounds come from LumosDouble.
                if (!(indexFacade is IDeviceSubPropertyFacade))
                {
                    var currentValue = indexFacade.ProgrammerValue as LumosDoubleFannedValue;
                    if (currentValue != null)
                        nCurrent = NumericFannedValue.FromLumosDoubleFannedValue(currentValue);

                    var lower = indexFacade.LowerBound as LumosDouble;
                    var higher = indexFacade.UpperBound as LumosDouble;

                    if (lower!= null)
                        iLower = lower.MinValue;
                    if (higher != null)
                        iHigher = higher.MinValue;
                }
                else
                {

                    // Sub-property facades already store the NumericFannedValue and double bounds
                    // the control expects.
                    nCurrent = indexFacade.ProgrammerValue as NumericFannedValue;

                    iLower = indexFacade.LowerBound as double?;
                    iHigher = indexFacade.UpperBound as double?;
                }


                // The handler is attached after the current value has been read, so later
                // programmer changes keep the control in sync.
                indexFacade.ProgrammerValueChanged += programmerValueChanged;

                goboControl.ConfigureIndex(nCurrent, iLower, iHigher);
            }
        }

        /// <summary>
        /// Facade events can arrive off the UI thread. The handler then re-posts itself to the
        /// control's thread with the same arguments, and on that thread converts the value and
        /// updates the rotation display.
        /// </summary>
        private static void rotationFacade_ProgrammerValueChanged(IDevicePropertyFacade rotationFacade,
            IFannedValueContainer newValue, GoboControl goboControl)
        {
            if (goboControl.InvokeRequired)
                goboControl.BeginInvoke(new Action<IDevicePropertyFacade, IFannedValueContainer, GoboControl>(
                    rotationFacade_ProgrammerValueChanged),
                    rotationFacade, newValue, goboControl);
            else { 
                // A NumericFannedValue is used as it is. A LumosDoubleFannedValue is converted,
                // and any other type leaves val null, so the control is not updated.
                var val = newValue as NumericFannedValue;

                if (val == null && newValue is LumosDoubleFannedValue)
                {
                    if (rotationFacade is IDeviceSubPropertyFacade)
                    {
                        // For a sub-property, the conversion also receives the wheel-index
                        // parameter.
                        int fixtureIndex = (int)rotationFacade.getParameter(DevicePropertyParameter.PARA_WHEEL_INDEX);
                        val = NumericFannedValue.FromLumosDoubleFannedValue((LumosDoubleFannedValue)newValue, fixtureIndex);
                    }
                    else
                    {
                        val = NumericFannedValue.FromLumosDoubleFannedValue((LumosDoubleFannedValue)newValue);
                    }
                }

                if (val != null)
                    goboControl.SetRotation(val);
            }
        }

        /// <summary>
        /// The index counterpart of rotationFacade_ProgrammerValueChanged. It marshals to the
        /// control's thread, converts LumosDoubleFannedValue (with the wheel index for
        /// sub-properties), and updates the index display.
        /// </summary>
        private static void indexingFacade_ProgrammerValueChanged(IDevicePropertyFacade indexingFacade,
            IFannedValueContainer newValue, GoboControl goboControl)
        {
            if (goboControl.InvokeRequired)
                goboControl.BeginInvoke(new Action<IDevicePropertyFacade, IFannedValueContainer, GoboControl>(
                    indexingFacade_ProgrammerValueChanged),
                    indexingFacade, newValue, goboControl);
            else { 
                var val = newValue as NumericFannedValue;

                if (val == null && newValue is LumosDoubleFannedValue)
                {
                    if (indexingFacade is IDeviceSubPropertyFacade)
                    {
                        // The wheel-index parameter is read for sub-properties and passed to the
                        // conversion.
                        int fixtureIndex = (int)indexingFacade.getParameter(DevicePropertyParameter.PARA_WHEEL_INDEX);
                        val = NumericFannedValue.FromLumosDoubleFannedValue((LumosDoubleFannedValue)newValue, fixtureIndex);
                    }
                    else
                    {
                        val = NumericFannedValue.FromLumosDoubleFannedValue((LumosDoubleFannedValue)newValue);
                    }
                }

                if (val != null)
                    goboControl.SetIndexing(val);
            }
        }

        #region Nested type: GoboTabPage

        /// <summary>
        /// One tab per gobo wheel. Each tab owns its own GoboControl bound to a single wheel's
        /// gobo, rotation and index sub-properties, and reuses the panel's static helpers for
        /// reading and writing. close must be called before the tab is disposed so that its facade
        /// handlers are released.
        /// </summary>
        private class GoboTabPage : LumosTabPage
        {
            private readonly GoboControl panel;
            private IDeviceSubPropertyFacade goboFacade;
            private IDeviceSubPropertyFacade rotationFacade;
            private IDeviceSubPropertyFacade indexingFacade;
            private readonly FacadeChangedEvent<object> rotationDelegate;
            private readonly FacadeChangedEvent<object> indexingDelegate;

            public GoboTabPage(IDeviceSubPropertyFacade goboFacade, IDeviceSubPropertyFacade rotationFacade, IDeviceSubPropertyFacade indexingFacade)
            {
                this.panel = new GoboControl();
                this.Controls.Add(this.panel);
                this.panel.GoboPressed += panel_GoboPressed;
                this.panel.RotationChanged += panel_RotationChanged;
                this.panel.IndexChanged += panel_IndexChanged;

                this.Margin = Padding.Empty;
                this.Padding = Padding.Empty;
                this.panel.Margin = Padding.Empty;
                this.panel.Padding = Padding.Empty;


                this.panel.Dock = DockStyle.Fill;

                this.goboFacade = goboFacade;
                this.rotationFacade = rotationFacade;
                this.indexingFacade = indexingFacade;

                // Unlike the main panel's delegates, these pass any IFannedValueContainer through,
                // so both NumericFannedValue and LumosDoubleFannedValue reach the handler. They
                // are bound to this tab's own control.
                this.rotationDelegate = (sender, newValue) => rotationFacade_ProgrammerValueChanged(sender as IDevicePropertyFacade, newValue as IFannedValueContainer, panel);
                this.indexingDelegate = (sender, newValue) => indexingFacade_ProgrammerValueChanged(sender as IDevicePropertyFacade, newValue as IFannedValueContainer, panel);


                // The rotation or index facade can be null when no sub-property with the same
                // wheel index was found. The matching Process call then leaves that part of the
                // control unconfigured.
                ProcessGoboFacade(this.goboFacade, panel);
                ProcessRotationFacade(this.rotationFacade, panel, rotationDelegate);
                ProcessIndexFacade(this.indexingFacade, panel, indexingDelegate);

                // When the panel's setTheme changes this page's colours, these handlers re-theme
                // the page's own children with the selected theme.
                this.BackColorChanged += GoboTabPage_BackColorChanged;
                this.ForeColorChanged += GoboTabPage_ForeColorChanged;
            }

            private void GoboTabPage_BackColorChanged(object sender, EventArgs e)
            {
                GoboPanel.setTheme(this, ThemeManager.getInstance().SelectedTheme);
            }

            private void GoboTabPage_ForeColorChanged(object sender, EventArgs e)
            {
                GoboPanel.setTheme(this, ThemeManager.getInstance().SelectedTheme);
            }

            /// <summary>
            /// Detaches this tab's handlers from its facades and drops the references. After this,
            /// control events on the tab no longer write anything, because the Set* helpers skip
            /// null facades.
            /// </summary>
            public void close()
            {
                if (this.rotationFacade != null) this.rotationFacade.ProgrammerValueChanged -= this.rotationDelegate;
                if (this.indexingFacade != null) this.indexingFacade.ProgrammerValueChanged -= this.indexingDelegate;

                this.goboFacade = null;
                this.rotationFacade = null;
                this.indexingFacade = null;
            }

            private void panel_GoboPressed(object sender, GoboEventArgs e)
            {
                SetGobo(goboFacade, e);
            }

            private void panel_RotationChanged(object sender, NumericFannedEventArgs e)
            {
                // The tab's delegate is passed in so it is detached during the write, which keeps
                // this control from receiving a synchronous echo of its own change.
                SetRotation(rotationFacade, e, this.rotationDelegate);
            }

            private void panel_IndexChanged(object sender, NumericFannedEventArgs e)
            {
                // Writes this wheel's index sub-property, detaching this tab's handler while the
                // value is set.
                SetIndex(indexingFacade, e, this.indexingDelegate);
            }
        }

        #endregion
    }
}
