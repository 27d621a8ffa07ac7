/*
 * Keeps a BladesControl in step with the BLADES and BLADES_INDEX properties of the device group
 * selected in the GUI session. Once the connection is up, each selection change, moved to the UI
 * thread, rebinds both facades. It then copies their bounds and current programmer values into the
 * control, and enables the control only when a blades property exists. Edits in the control are
 * written to the matching facade, and facade changes are pushed into the control. Each direction
 * detaches the opposite handler while it writes, so a value does not echo back.
 */
using LumosControls.FanningControls;
using LumosLIB.GUI.Windows.PropertyGrid;
using LumosLIB.Kernel.Scene.Fanning;
using LumosLIB.Tools.I18n;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Controls.PropertyGrid.Converter;
using Lumos.GUI.Connection;
using org.symefen.lumos.Kernel.PropertyType;
using System;
using System.Linq;
using System.Windows.Forms;

namespace Lumos.GUI.Windows.PropertyPanels
{
    public partial class BladesPanel : AbstractPropertyPanel, IGUIControlInterface
    {

        #region Translation functions
        /// <summary>
        /// Set to true only when both translations succeed.
        /// </summary>
        private bool IsInitTranslated { get; set; }

        private void TranslateForm()
        {
            // A translation failure is logged as a warning, so construction still completes and
            // the panel keeps the designer texts.
            try
            {
                Text = T._p("BladesPanel.Text", "Blades");
                TabText = T._p("BladesPanel.TabText", "Blades");
                IsInitTranslated = true;
            }
            catch (Exception ex)
            {
                log.Warn("Unable to Translate Form: {0}", ex, ex.Message);
            }
        }

        #endregion

        #region Fileds

        private Facade.DeviceProperties.IDevicePropertyFacade _bladesFacade;
        private Facade.DeviceProperties.IDevicePropertyFacade _bladesIndexFacade;
        private BladesControl bladesControl;
        /// <summary>
        /// True while RefreshSelectedGroup rebinds, so control events raised by setting bounds and
        /// values are not written back to the facades.
        /// </summary>
        private volatile bool updating = false;

        #endregion

        public BladesPanel() :
            base()
        {
            InitializeComponent();
            TranslateForm();
            panel.Enabled = false; // selecting BladesControl focuses the panel. this causes ProgGrid to colapse
            // Both stay disabled until RefreshSelectedGroup finds a blades facade.
            bladesControl.Enabled = false;
            bladesControl.ValuesChanged += BladesControl_ValuesChanged;
            bladesControl.IndexValueChanged += BladesControl_IndexValueChanged;
        }

        public override void connectionEstablished()
        {
            base.connectionEstablished();
            var guiSession = ConnectionManager.getInstance().GuiSession;
            guiSession.SelectedDeviceGroupChanged += onSelectedDeviceGroupChanged;
            // Called once directly so the panel shows the group that is already selected when the
            // connection opens.
            onSelectedDeviceGroupChanged(this, EventArgs.Empty);
        }

        public override void connectionClosing()
        {
            base.connectionClosing();
            var guiSession = ConnectionManager.getInstance().GuiSession;
            // The session may already be gone while closing, so unsubscribing is skipped when it
            // is null.
            if (guiSession != null)
                guiSession.SelectedDeviceGroupChanged -= onSelectedDeviceGroupChanged;
        }

        protected override void ClearAllFacades()
        {
            // Handlers are detached before the references are dropped, so the previous group's
            // facades no longer call into this panel.
            if (_bladesFacade != null)
                _bladesFacade.ProgrammerValueChanged -= bladesFacade_ProgrammerValueChanged;
            if (_bladesIndexFacade != null)
                _bladesIndexFacade.ProgrammerValueChanged -= bladesIndexFacade_ProgrammerValueChanged;
            _bladesFacade = null;
            _bladesIndexFacade = null;
        }

        private void BladesControl_ValuesChanged(object sender, EventArgs args)
        {
            if (updating || _bladesFacade == null)
                return;
            // The control's Blades value is wrapped as a fanned value before it is assigned to the
            // facade.
            var value = BladesFannedValue.FromBlades(bladesControl.Value);
            // Detaching around the assignment keeps the facade's change event from pushing the
            // same value straight back into the control.
            _bladesFacade.ProgrammerValueChanged -= bladesFacade_ProgrammerValueChanged;
            _bladesFacade.ProgrammerValue = value;
            _bladesFacade.ProgrammerValueChanged += bladesFacade_ProgrammerValueChanged;
        }

        private void BladesControl_IndexValueChanged(object sender, EventArgs args)
        {
            if (updating || _bladesIndexFacade == null)
                return;
            _bladesIndexFacade.ProgrammerValueChanged -= bladesIndexFacade_ProgrammerValueChanged;
            _bladesIndexFacade.ProgrammerValue = bladesControl.IndexValue;
            _bladesIndexFacade.ProgrammerValueChanged += bladesIndexFacade_ProgrammerValueChanged;
        }

        private void onSelectedDeviceGroupChanged(object sender, EventArgs e)
        {
            // Before the handle exists nothing is done, because OnCreateControl performs the first
            // refresh itself. BeginInvoke queues the refresh without blocking the session's
            // thread.
            if (Created)
            {
                if (InvokeRequired)
                    BeginInvoke(new MethodInvoker(RefreshSelectedGroup));
                else
                    RefreshSelectedGroup();
            }
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            RefreshSelectedGroup();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            bladesControl.Select();
        }

        private void RefreshSelectedGroup()
        {
            // When not connected it returns early and leaves the facades and the enabled state as
            // they are.
            if (!ConnectionManager.getInstance().Connected)
                return;

            try
            {
                // This must be set before the bounds and values are assigned, because those
                // assignments can raise the control's change events.
                updating = true;

                var guiSession = ConnectionManager.getInstance().GuiSession;
                var selectedGroup = guiSession.SelectedDeviceGroup;
                // Clearing first removes the previous group's subscriptions. With no group
                // selected, both facades stay null and the control ends up disabled.
                ClearAllFacades();

                if (selectedGroup != null)
                {
                    // FirstOrDefault takes the first matching GUI property, or null if the group
                    // has none.
                    _bladesFacade = selectedGroup.GUIProperties.FirstOrDefault(c => c.PropertyType == org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.BLADES);
                    _bladesIndexFacade = selectedGroup.GUIProperties.FirstOrDefault(c => c.PropertyType == org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.BLADES_INDEX);

                    if (_bladesIndexFacade != null)
                    {
                        bladesControl.MaxIndex = (double)_bladesIndexFacade.UpperBound;
                        bladesControl.MinIndex = (double)_bladesIndexFacade.LowerBound;
                        _bladesIndexFacade.ProgrammerValueChanged += bladesIndexFacade_ProgrammerValueChanged;
                        // The handler is called once with the current value so the control is
                        // filled at once instead of waiting for the next change.
                        bladesIndexFacade_ProgrammerValueChanged(_bladesIndexFacade, _bladesIndexFacade.ProgrammerValue);
                    }

                    if (_bladesFacade != null)
                    {
                        bladesControl.Max = (Blades)_bladesFacade.UpperBound;
                        bladesControl.Min = (Blades)_bladesFacade.LowerBound;
                        _bladesFacade.ProgrammerValueChanged += bladesFacade_ProgrammerValueChanged;
                        bladesFacade_ProgrammerValueChanged(_bladesFacade, _bladesFacade.ProgrammerValue);
                    }
                }
            }
            catch (Exception ex)
            {
                // After an exception, execution still continues below, so updating is reset and
                // the enabled state follows whatever facades were bound.
                log.Error("", ex);
            }

            updating = false;
            // Only the blades facade decides this; an index facade on its own leaves the control
            // disabled.
            bladesControl.Enabled = panel.Enabled = _bladesFacade != null;
        }

        protected override void OnProgrammerSceneChanged()
        {
            // no rebind required so just update the control
            if (_bladesFacade != null)
            {
                // The bindings are unchanged, so the current programmer values are simply pushed
                // through the same handlers.
                bladesFacade_ProgrammerValueChanged(_bladesFacade, _bladesFacade.ProgrammerValue);
            }

            if (_bladesIndexFacade != null)
            {
                bladesIndexFacade_ProgrammerValueChanged(_bladesIndexFacade, _bladesIndexFacade.ProgrammerValue);
            }
        }

        private void bladesFacade_ProgrammerValueChanged(object sender, object newValue)
        {
            if (InvokeRequired)
            {
                // Invoke is synchronous, so the raising thread waits until the control has been
                // updated.
                Invoke(new Action<object, object>(bladesFacade_ProgrammerValueChanged), sender, newValue);
                return;
            }

            Blades fval;
            // A value that cannot be converted to Blades is ignored, and the control keeps its
            // previous value.
            if (!FannedValueConverter.ConvertTo(newValue, out fval))
            {
                return;
            }
            // The write-back handler is detached so setting Value does not send the value back to
            // the facade.
            bladesControl.ValuesChanged -= BladesControl_ValuesChanged;
            bladesControl.SuspendUpdate();
            bladesControl.Value = fval;
            bladesControl.ResumeUpdate();
            bladesControl.ValuesChanged += BladesControl_ValuesChanged;
        }

        private void bladesIndexFacade_ProgrammerValueChanged(object sender, object newValue)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<object, object>(bladesIndexFacade_ProgrammerValueChanged), sender, newValue);
                return;
            }

            double fval;
            if (!FannedValueConverter.ConvertTo(newValue, out fval))
            {
                return;
            }

            // Same pattern as the blades path, but the index value is set without SuspendUpdate
            // and ResumeUpdate.
            bladesControl.IndexValueChanged -= BladesControl_IndexValueChanged;
            bladesControl.IndexValue = fval;
            bladesControl.IndexValueChanged += BladesControl_IndexValueChanged;
        }

        #region IGUIControlInterface

        bool IGUIControlInterface.IsActive
        {
            // Focused is read on the UI thread; calls from other threads block on Invoke until it
            // is read.
            get { return InvokeRequired ? (bool)Invoke((Func<bool>)(() => Focused)) : Focused; }
        }

        bool IGUIControlInterface.HandleJogEvent(EJogChannel channel, double delta)
        {
            // Jog input is never consumed by this panel; it always returns false.
            return false;
        }

        bool IGUIControlInterface.HandleButtonEvent(EButtonChannel channel, bool down)
        {
            // Button input is never consumed either; it always returns false.
            return false;
        }

        #endregion
    }
}
