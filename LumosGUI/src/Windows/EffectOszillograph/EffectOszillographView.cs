/*
 * Plots effect curves on an oscillograph control in one of three modes picked from the tool strip
 * drop-down. DeviceControl shows the live effect from the programmer that is selected in the
 * property grid. Attachable and SavedAttachable show an effect from the attachable library, from
 * groups other than "Saved" or from "Saved". In the attachable modes, the combo box is filled from
 * the kernel's attachable lookup, and a pick in it, or in the attachable window, asks the kernel
 * for a graph that is drawn once. In DeviceControl mode, the kernel is asked for a graph by device
 * group, property and effect ID, the background and callbacks follow the property type, and a 40
 * ms timer keeps pushing fanned vectors to the control. The Mode setter refills the combo box and
 * starts or stops that timer, and the window's event and message hooks are added while it is
 * visible or connected and removed in reverse.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.Connection;
using Lumos.GUI.Facade.Devices;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.Properties;
using Lumos.GUI.Settings;
using Lumos.GUI.Controls.PropertyGrid;
using Lumos.GUI.Windows.Attachable;
using org.symefen.lumos.Kernel;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.DeviceProperties;
using org.symefen.lumos.Kernel.GUISession;
using org.symefen.lumos.Kernel.Messaging.Listener;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.PropertyValue.Attachable;
using org.symefen.lumos.Kernel.PropertyValue.EffectVisalizationData;
using org.symefen.lumos.Kernel.Settings;
using LumosLIB.Kernel.Scene.Fanning;
using LumosLIB.Tools.I18n;
using Lumos.GUI.Facade.DeviceProperties.SubProperties;
using Lumos.GUI.Facade.DeviceProperties;
using LumosLIB.Tools;

namespace Lumos.GUI.Windows.EffectOszillograph
{
    public partial class EffectOszillographView : Lumos.GUI.BaseWindow.ToolWindow, IMessageListener
    {
        private bool IsInitTranslated { get; set; }
        /// <summary>
        /// Replaces the designer texts of the label, window title and tab with translated ones,
        /// each looked up by key with the English text as fallback. If the lookup throws, the
        /// warning is logged and the designer texts stay, and the flag stays false.
        /// </summary>
        private void TranslateForm()
        {
            try
            {
                tslbVisualize.Text = LumosLIB.Tools.I18n.T._p("EffectOszillographView.tslbVisualize.Text", "Visualize:");    
Text = T._p("EffectOszillographView.Text", "Effect Visualizer");    
TabText = T._p("EffectOszillographView.TabText", "Effect Visualizer");
                IsInitTranslated = true;
            }
            catch (Exception ex)
            {
                log.Warn("Unable to Translate Form: {0}", ex, ex.Message);
            }
        }

        /// <summary>
        /// The drop-down only ever offers the last three values. Unknown is the default of the
        /// backing property, so the first assignment in the constructor counts as a change.
        /// </summary>
        public enum EffectOszillographMode { Unknown, DeviceControl, Attachable, SavedAttachable}

        /// <summary>
        /// Assigning a different mode has side effects, in this order: the drop-down caption
        /// becomes the enum name, the effect combo box is rebuilt for the new mode, and then the
        /// refresh timer is switched. Assigning the current mode does nothing, not even a refill.
        /// </summary>
        public EffectOszillographMode Mode
        {
            get { return mode; }
            private set
            {
                if (value != mode)
                {
                    mode = value;
                    tsddVisualize.Text = mode.ToString();
                    fillEffects();

                    // The constructor sets Mode before the timer exists, so this guard keeps the
                    // first assignment from touching a null timer.
                    if (timer != null)
                    {
                        switch (Mode)
                        {
                            // Library modes draw a static graph, so a running live refresh is
                            // stopped and its old curve cleared.
                            case EffectOszillographMode.Attachable:
                            case EffectOszillographMode.SavedAttachable:
                                if (timer.Enabled)
                                {
                                    effectOszillograph1.ClearGraph();
                                    timer.Stop();
                                    timer.Enabled = false;
                                }
                                break;
                            // DeviceControl needs the periodic fanned-vector refresh. It starts
                            // here even before any graph has been fetched. refreshFannedChildren
                            // stops it again if no effect ID is set.
                            case EffectOszillographMode.DeviceControl:
                                if (!timer.Enabled)
                                {
                                    timer.Enabled = true;
                                    timer.Start();
                                }
                                break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Holds the current mode behind the public property, so it can be compared and set without
        /// running the setter's side effects. Starts at Unknown.
        /// </summary>
        private EffectOszillographMode mode { get; set; }

        /// <summary>
        /// Settings key for whether the tool strip is shown. It is registered in the constructor
        /// and matched in the settings-changed handler.
        /// </summary>
        private const string EFFECTOSZILLOGRAPH_VIEW_SHOW_MENU_STRIP = "EFFECTOSZILLOGRAPH_VIEW.SHOW_MENU_STRIP";

        /// <summary>
        /// Last result of the AvailableAttachables lookup. Both library modes filter it.
        /// </summary>
        private ReadOnlyCollection<AttachableMetadata> attachableList;
        /// <summary>
        /// Filtered and ordered view over attachableList that fillEffects builds. select() maps the
        /// combo box index to an element of it, so the combo items must be added in this same
        /// order.
        /// </summary>
        private IOrderedEnumerable<AttachableMetadata> list;
        /// <summary>
        /// Drives the live refresh in DeviceControl mode. It is created in the constructor but only
        /// started by the Mode setter or selectPropertyGrid.
        /// </summary>
        private Timer timer;

        public override EMenuGroups MenuGroup
        {
            get { return EMenuGroups.Programming; }
        }

        /// <summary>
        /// Property ID last reported by the property grid. It is kept across mode changes so that
        /// pg_Enter and the timer can go back to it.
        /// </summary>
        private string SelectedPropertyID;

        /// <summary>
        /// Effect ID last reported by the property grid. When it is null or empty, the live graph
        /// and timer are stopped in selectPropertyGrid and refreshFannedChildren.
        /// </summary>
        private string SelectedEffectID;
        /// <summary>
        /// The setting is registered, and the change handler subscribed, before the first Mode
        /// assignment. That assignment calls fillEffects, which returns early when there is no
        /// connection yet. The timer gets a 40 ms interval, about 25 ticks per second, but stays
        /// stopped until DeviceControl mode is entered.
        /// </summary>
        public EffectOszillographView()
        {
            InitializeComponent();
            TranslateForm();

            // Registers an application-level GUI setting under "Settings:GUI", with the window's
            // (translated) title as its path element. It holds the tool strip visibility under the
            // key above.
            SettingsManager.getInstance().registerGuiSetting(new SettingsMetadata(ESettingsRegisterType.APPLICATION,
                                                                        "Settings:GUI",
                                                                        new[] {Text},
                                                                        LumosLIB.Tools.I18n.T.@_("Show Menu Strip"),
                                                                        EFFECTOSZILLOGRAPH_VIEW_SHOW_MENU_STRIP,
                                                                        string.Empty, null), true);

            SettingsManager.getInstance().GUISettingChanged += EffectOszillographView_GUISettingChanged;

            // The drop-down needs its entries before the Mode setter writes its caption. The click
            // handler parses the entry texts back into the enum.
            fillVisualizeDropDown();

            Mode = EffectOszillographMode.Attachable;
            tsddVisualize.DropDownItemClicked += tsddVisualize_DropDownItemClicked;

            tscbEffect.SelectedIndexChanged += tscbEffect_SelectedIndexChanged;

            timer = new Timer();
            timer.Tick += timer_Tick;
            timer.Interval = 40;
        }

        /// <summary>
        /// Looks up the property grid and attachable windows by their Name and hooks or unhooks
        /// their selection events. The property grid handlers are always removed first, so repeated
        /// calls with true do not stack up duplicate subscriptions. Both the effect-ID and the
        /// property selection events lead to the same handler. The attachable window is only hooked
        /// when the property grid is present, but it is unhooked whenever add is false.
        /// </summary>
        private void registerEvents(bool add)
        {
            WindowManager wm = WindowManager.getInstance();
            PropertyGridView pg = (PropertyGridView)wm.GuiWindows.FirstOrDefault(w => "PropertyGridView".Equals(w.Name));
            AttachableView av = (AttachableView)wm.GuiWindows.FirstOrDefault(w => "AttachableView".Equals(w.Name));

            if (pg != null)
            {
                pg.SelectedPopertyEffectIDChanged -= pg_SelectedPopertyEffectIDChanged;
                pg.SelectedPopertyChanged -= pg_SelectedPopertyEffectIDChanged;
                pg.Enter -= pg_Enter;
                if (add)
                {
                    pg.SelectedPopertyEffectIDChanged += pg_SelectedPopertyEffectIDChanged;
                    pg.SelectedPopertyChanged += pg_SelectedPopertyEffectIDChanged;
                    pg.Enter += pg_Enter;
                    if (av != null)
                        av.SelectedAttachableChanged += av_SelectetAttachableChanged;
                }
            }

            if (av != null && !add)
            {
                av.SelectedAttachableChanged -= av_SelectetAttachableChanged;
            }
        }



        /// <summary>
        /// Rebuilds the drop-down and subscribes to device group changes. It listens for
        /// SceneChanged on the current programmer session's "Programmer/&lt;name&gt;" topic and
        /// follows later session switches through onProgrammerSessionChanged.
        /// </summary>
        public override void connectionEstablished()
        {
            base.connectionEstablished();
            // connectionClosing emptied the modes
            fillVisualizeDropDown();
            var session = ConnectionManager.getInstance().GuiSession;
            session.SelectedDeviceGroupChanged += onSelectedDeviceGroupChanged;

            if (ConnectionManager.getInstance().ProgrammerSession != null)
            {
                string name = ConnectionManager.getInstance().ProgrammerSession.Name;
                ConnectionManager.getInstance().registerMessageListener(this, "Programmer/" + name, "SceneChanged");
            }

            ConnectionManager.getInstance().ProgrammerSessionChanged += onProgrammerSessionChanged;
        }

        /// <summary>
        /// Reverses connectionEstablished. Both tool strip lists are emptied, which is why
        /// connectionEstablished refills the drop-down. The SceneChanged listener is removed under
        /// the programmer session's current name, and only if a GUI session still exists.
        /// </summary>
        public override void connectionClosing()
        {
            base.connectionClosing();
            ConnectionManager.getInstance().ProgrammerSessionChanged -= onProgrammerSessionChanged;
            tscbEffect.Items.Clear();
            tsddVisualize.DropDownItems.Clear();

            var session = ConnectionManager.getInstance().GuiSession;
            if (session != null)
            {
                session.SelectedDeviceGroupChanged -= onSelectedDeviceGroupChanged;

                if (ConnectionManager.getInstance().ProgrammerSession != null)
                {
                    string name = ConnectionManager.getInstance().ProgrammerSession.Name;
                    ConnectionManager.getInstance().deregisterMessageListener(this, "Programmer/" + name, "SceneChanged");
                }
                else
                    log.Error("ProgrammerSession is null. This should not Happen.");
            }
        }

        /// <summary>
        /// Moves the SceneChanged listener from the old programmer session's topic to the new one.
        /// Either side may be null, for example when there was no previous session.
        /// </summary>
        private void onProgrammerSessionChanged(ISessionFacade newSession, ISessionFacade oldSession)
        {
            if (oldSession != null)
                ConnectionManager.getInstance().deregisterMessageListener(this, "Programmer/" + oldSession.Name, "SceneChanged");
            if (newSession != null)
                ConnectionManager.getInstance().registerMessageListener(this, "Programmer/" + newSession.Name, "SceneChanged");
        }


        /// <summary>
        /// Adds the three selectable modes using their enum names as item text. The click handler
        /// relies on this, because Enum.Parse turns the clicked text back into a mode.
        /// </summary>
        private void fillVisualizeDropDown()
        {
            tsddVisualize.DropDownItems.Clear();
            tsddVisualize.DropDownItems.Add(EffectOszillographMode.DeviceControl.ToString());
            tsddVisualize.DropDownItems.Add(EffectOszillographMode.Attachable.ToString());
            tsddVisualize.DropDownItems.Add(EffectOszillographMode.SavedAttachable.ToString());
        }

        /// <summary>
        /// The combo box is emptied first in every mode. In DeviceControl it stays empty, so the
        /// last line hides and disables it. In the library modes it lists the DisplayName of every
        /// attachable whose Type is "Effect", split by whether GroupName is "Saved", ordered by
        /// GroupName. Without a connection it returns before that last line, leaving the combo's
        /// visibility as it was.
        /// </summary>
        private void fillEffects()
        {
            tscbEffect.Items.Clear();
            if (Mode != EffectOszillographMode.DeviceControl)
            {
                tscbEffect.Text = string.Empty;
                if (!ConnectionManager.getInstance().Connected)
                {
                    return;
                }
                var session = ConnectionManager.getInstance().GuiSession;
                ICommand cmd = null;

                // Kernel lookup of all available attachables. Its result is cast directly, so it
                // must be a ReadOnlyCollection of AttachableMetadata.
                cmd = session.getLookupCommand("/AttachableManager/AvailableAttachables");
                attachableList = (ReadOnlyCollection<AttachableMetadata>)cmd.execute();

                switch (Mode)
                {
                    case EffectOszillographMode.Attachable:
                        // OrderBy is a stable sort, so effects within one group keep the kernel's
                        // order. The query is lazy, and select() re-evaluates it over
                        // attachableList when mapping an index.
                        list = attachableList.Where(a => a.Type == "Effect" && a.GroupName != "Saved").OrderBy(a => a.GroupName);
                        break;
                    case EffectOszillographMode.SavedAttachable:
                        list = attachableList.Where(a => a.Type == "Effect" && a.GroupName == "Saved").OrderBy(a => a.GroupName);
                        break;
                }

                if (list != null)
                {
                    foreach (AttachableMetadata metadata in list)
                    {
                        tscbEffect.Items.Add(metadata.DisplayName);
                    }
                }
            }
            // Shows the combo box only when there is something to pick. For example, switching to
            // DeviceControl leaves zero items and hides it.
            tscbEffect.Enabled = tscbEffect.Visible = tscbEffect.Items.Count != 0;
        }

        /// <summary>
        /// Turns the clicked entry's text back into a mode. It then re-runs the selection for that
        /// mode even if the mode did not change, and repaints the graph.
        /// </summary>
        private void tsddVisualize_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            EffectOszillographMode value = (EffectOszillographMode)Enum.Parse(typeof(EffectOszillographMode), e.ClickedItem.Text);
            if (Mode != value)
            {
                Mode = value;
            }
            select();
            effectOszillograph1.Invalidate();
        }

        /// <summary>
        /// Drawing follows the combo box: every index change redraws the graph for the selected
        /// entry.
        /// </summary>
        private void tscbEffect_SelectedIndexChanged(object sender, EventArgs e)
        {
            select();
        }

        /// <summary>
        /// Only reacts to the tool strip visibility key. A new value that is not a bool arrives as
        /// null, and the stored setting is then used.
        /// </summary>
        private void EffectOszillographView_GUISettingChanged(object sender, SettingChangedEventArgs args)
        {
            string p = args.SettingsPath;
            if (p == EFFECTOSZILLOGRAPH_VIEW_SHOW_MENU_STRIP) setMenuStripVisible(args.NewValue as bool?);
        }

        /// <summary>
        /// Only the grid's effect-change event args carry IDs. Other EventArgs leave the remembered
        /// property and effect IDs as they are but still redraw from them.
        /// </summary>
        private void pg_SelectedPopertyEffectIDChanged(object sender, EventArgs e)
        {
            if (e is SelectedPropertyEffectChangedArgs)
            {
                SelectedPropertyID = ((SelectedPropertyEffectChangedArgs)e).PropertyID;
                SelectedEffectID = ((SelectedPropertyEffectChangedArgs)e).EffectID;
            }

            selectPropertyGrid();
        }

        /// <summary>
        /// When the property grid gets focus while a library mode is shown, the remembered grid
        /// selection is drawn again. If the effect ID is set, that also switches back to
        /// DeviceControl.
        /// </summary>
        private void pg_Enter(object sender, EventArgs e)
        {
            if (Mode != EffectOszillographMode.DeviceControl && (!string.IsNullOrEmpty(SelectedPropertyID) || !string.IsNullOrEmpty(SelectedEffectID)))
            {
                selectPropertyGrid();
            }
        }

        /// <summary>
        /// Clearing the combo text first makes selectAttachable write the chosen attachable's
        /// display name into it. The bag of parameters from the attachable window is passed through
        /// to the graph request.
        /// </summary>
        private void av_SelectetAttachableChanged(object sender, SelectetAttachableChanged e)
        {
            tscbEffect.Text = string.Empty;
            selectAttachable(e.AttachableMetadata, e.ParameterBag);
        }

        /// <summary>
        /// The plotted curve belongs to the old device group, so it is cleared. It is not redrawn
        /// here.
        /// </summary>
        private void onSelectedDeviceGroupChanged(object sender, EventArgs e)
        {
            effectOszillograph1.ClearGraph();
        }

        /// <summary>
        /// An explicit value from the change event wins. Otherwise the stored setting is read, and
        /// it defaults to visible (true).
        /// </summary>
        private void setMenuStripVisible(bool? visible)
        {
            bool setVisible = visible ?? SettingsManager.getInstance().getGuiSetting<bool>(EFFECTOSZILLOGRAPH_VIEW_SHOW_MENU_STRIP, true);       
EffectOszillographToolStrip.Visible = setVisible;
        }

        /// <summary>
        /// In the library modes, the combo index picks the element at the same position in list,
        /// for example index 2 gives the third effect in GroupName order. Nothing happens when no
        /// item is selected (-1). DeviceControl redraws from the remembered grid selection.
        /// </summary>
        private void select()
        {
            switch (Mode)
            {
                case EffectOszillographMode.Attachable:
                case EffectOszillographMode.SavedAttachable:
                    if (tscbEffect.SelectedIndex >= 0)
                    {
                        selectAttachable(list.ElementAt(tscbEffect.SelectedIndex), null);
                    }
                    break;
                case EffectOszillographMode.DeviceControl:
                    selectPropertyGrid();
                    break;
            }
        }

        /// <summary>
        /// Draws a library effect once. The mode follows the attachable's group before the type
        /// check, so even a non-effect attachable can switch between Attachable and
        /// SavedAttachable, and the combo box is refilled. Only "Effect" attachables are plotted.
        /// The kernel returns the effect's cardinality and a graph sampled at up to 1000 points.
        /// The parameter bag is null when called from select(). A result that is not
        /// EffectGraphData is ignored.
        /// </summary>
        private void selectAttachable(AttachableMetadata meta, AttachableParameterBag parameterBag)
        {
            if (meta == null)
            {
                return;
            }
            Mode = string.Equals("Saved", meta.GroupName) ? EffectOszillographMode.SavedAttachable : EffectOszillographMode.Attachable;

            if (meta.Type != "Effect")
            {
                return;
            }

            if (string.IsNullOrEmpty(tscbEffect.Text))
            {
                tscbEffect.SelectedText = meta.DisplayName;
            }

            int maxPoints = 1000;
            ICommand cmd = ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "getEffectCardinality");
            int cardinality = (int)cmd.execute(meta);
            cmd = ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "getEffectGraph");
            object c = cmd.execute(meta, maxPoints, parameterBag);
            if (c is EffectGraphData)
            {
                EffectGraphData data = (EffectGraphData)c;

                // Cardinality 2 gets the Colour background and every other value the plain White
                // one.
                if (cardinality == 2)
                {
                    effectOszillograph1.Background = LumosControls.Controls.EffectOszillograph.BackgroundStyle.Colour;
                }
                else
                {
                    effectOszillograph1.Background = LumosControls.Controls.EffectOszillograph.BackgroundStyle.White;
                }

                effectOszillograph1.DrawGraph(data, maxPoints);
            }
        }

        /// <summary>
        /// Draws the effect the property grid has selected. With no effect ID, a running live
        /// refresh is stopped and the graph cleared. Otherwise the mode becomes DeviceControl, and
        /// the kernel is asked for the programmer's graph of that device group, property and
        /// effect. A null result clears the graph and stops the timer, a non-null one makes sure it
        /// runs, and an exception returns silently and leaves the current graph. The background and
        /// the callbacks the control uses to read start values and the amplitude are then chosen
        /// from the property type.
        /// </summary>
        private void selectPropertyGrid()
        {
            if (string.IsNullOrEmpty(SelectedEffectID))
            {
                if (timer.Enabled)
                {
                    effectOszillograph1.ClearGraph();
                    timer.Stop();
                    timer.Enabled = false;
                }
            }
            else
            {
                Mode = EffectOszillographMode.DeviceControl;
                WindowManager wm = WindowManager.getInstance();
                // Single throws unless exactly one window has this name. An exception here escapes
                // this method, because it is outside the try below.
                PropertyGridView pg = (PropertyGridView)wm.GuiWindows.Single(w => "PropertyGridView".Equals(w.Name));

                int maxPoints = 1000;
                ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                ICommand cmd = session.getCommandInstance("Kernel", "getEffectGraphFromProgrammer");
                object c = null;
                // The IDs are copied into locals so the callbacks created below capture this
                // selection, not fields that later grid events overwrite.
                string deviceGroupID = pg.SelectedDeviceGroupID;
                string propertyID = SelectedPropertyID;
                string effectID = SelectedEffectID;
                try
                {
                    c = cmd.execute(maxPoints, session.Name, deviceGroupID, propertyID, effectID);
                    if (c == null)
                    {
                        effectOszillograph1.ClearGraph();
                        if (timer.Enabled)
                        {
                            effectOszillograph1.ClearGraph();
                            timer.Stop();
                            timer.Enabled = false;
                        }
                        return;
                    }
                    else
                    {
                        if (!timer.Enabled)
                        {
                            timer.Enabled = true;
                            timer.Start();
                        }
                    }
                }
                catch (Exception)
                {
                    return;
                }
                if (c is EffectGraphData)
                {
                    EffectGraphData data = (EffectGraphData)c;
                    // Cardinality 2 uses the Colour background without looking up the property.
                    // The callbacks are not touched in this case.
                    if (data.Cardinality == 2)
                    {
                        effectOszillograph1.Background = LumosControls.Controls.EffectOszillograph.BackgroundStyle.Colour;
                    }
                    else
                    {
                        IDeviceGroupFacade dgf = session.GetDeviceGroupByID(deviceGroupID);
                        if (dgf != null)
                        {
                            // Looks among the group's top-level properties first and then through
                            // the whole sub-property tree. For a sub-property, parentProperty
                            // becomes its root property, so start values can be read from the
                            // property that holds the programmer value.
                            IDevicePropertyFacade property = dgf.GUIProperties.FirstOrDefault(p => string.Equals(p.ID, propertyID));
                            IDevicePropertyFacade parentProperty = property;
                            if (property == null)
                            {
                                property = dgf.GUIProperties.Traverse(p => p.GUISubProperties).FirstOrDefault(p => string.Equals(p.ID, propertyID));
                                if (property != null)
                                {
                                    IDeviceSubPropertyFacade sp = property as IDeviceSubPropertyFacade;
                                    if (sp != null)
                                        parentProperty = sp.RootGUIDeviceProperty;
                                    else
                                        parentProperty = property;
                                }

                            }
                            // Cleared before the switch, so a type that sets no callback does not
                            // keep one from an earlier selection.
                            effectOszillograph1.DefaultStart = null;
                            effectOszillograph1.HueStart = null;
                            effectOszillograph1.SaturationStart = null;
                            effectOszillograph1.ValueStart = null;
                            effectOszillograph1.Amplitude1 = null;
                            effectOszillograph1.Amplitude2 = null;

                            if (property != null)
                            switch (property.PropertyType)
                            {
                                case EPropertyType.INTENSITY:
                                    // Each callback is evaluated by the control when it calls it,
                                    // so it reads the current programmer value each time. The
                                    // index argument is ignored and the first fanned value is
                                    // used, or 0 when the value is not numeric.
                                    effectOszillograph1.DefaultStart = (uint index) =>
                                    {
                                        NumericFannedValue programmerValue = parentProperty.ProgrammerValue as NumericFannedValue;
                                        return programmerValue != null ? programmerValue.Values.FirstOrDefault() : 0;
                                    };
                                    // Reads the first value of the "Amplitude" parameter of the
                                    // attachment with the selected effect ID. It returns 0 if that
                                    // attachment, the parameter, or a numeric value is missing.
                                    effectOszillograph1.Amplitude1 = (uint index) =>
                                    {
                                        var attachables = property.AttachedAttachables;
                                        var attachable = attachables.FirstOrDefault(a => a.ID == effectID);
                                        if (attachable == null)
                                            return 0;
                                        var parameter = attachable.Parameters.FirstOrDefault(p => string.Equals(p.Name, "Amplitude"));
                                        if (parameter == null)
                                            return 0;
                                        var value = attachable.getParameter(parameter) as NumericFannedValue;
                                        return value != null ? value.Values.FirstOrDefault() : 0;
                                    };
                                    effectOszillograph1.Background = LumosControls.Controls.EffectOszillograph.BackgroundStyle.Levels;
                                    break;
                                case EPropertyType.BOOLEAN:
                                    effectOszillograph1.Background = LumosControls.Controls.EffectOszillograph.BackgroundStyle.MoveInOut;
                                    break;
                                case EPropertyType.COLOR:
                                    effectOszillograph1.Background = LumosControls.Controls.EffectOszillograph.BackgroundStyle.Rainbow;
                                    effectOszillograph1.HueStart = (uint index) =>
                                    {
                                        // Hue comes from the first colour in the property's own
                                        // programmer value. It falls back to 0 when that value is
                                        // not a colour or holds no colours.
                                        ColorFannedValue programmerValue = property.ProgrammerValue as ColorFannedValue;
                                        return programmerValue != null && programmerValue.Values.NotEmpty() ? programmerValue.Values.First().Hue : 0;
                                    };
                                    effectOszillograph1.Amplitude1 = (uint index) =>
                                    {
                                        var attachables = property.AttachedAttachables;
                                        var attachable = attachables.FirstOrDefault(a => a.ID == effectID);
                                        if (attachable == null)
                                            return 0;
                                        var parameter = attachable.Parameters.FirstOrDefault(p => string.Equals(p.Name, "Amplitude"));
                                        if (parameter == null)
                                            return 0;
                                        var value = attachable.getParameter(parameter) as NumericFannedValue;
                                        return value != null ? value.Values.FirstOrDefault() : 0;
                                    };
                                    break;
                                default:
                                    effectOszillograph1.Background = LumosControls.Controls.EffectOszillograph.BackgroundStyle.White;
                                    // Sub-properties with a description can get a special
                                    // background. When their root property is a colour, the hue,
                                    // saturation and value start callbacks read the root's first
                                    // colour and fall back to 0, 1 and 1, while DefaultStart reads
                                    // this property's own numeric value.
                                    if (!string.IsNullOrEmpty(property.Description))
                                    {
                                        try
                                        {
                                            if (parentProperty.PropertyType == EPropertyType.COLOR)
                                            {
                                                effectOszillograph1.HueStart = (uint index) =>
                                                {
                                                    ColorFannedValue programmerValue = parentProperty.ProgrammerValue as ColorFannedValue;
                                                    return programmerValue != null && programmerValue.Values.NotEmpty() ? programmerValue.Values.First().Hue : 0;
                                                };
                                                effectOszillograph1.SaturationStart = (uint index) =>
                                                {
                                                    ColorFannedValue programmerValue = parentProperty.ProgrammerValue as ColorFannedValue;
                                                    return (programmerValue != null && programmerValue.Values.NotEmpty() ? programmerValue.Values.First().Saturation : 1);
                                                };
                                                effectOszillograph1.ValueStart = (uint index) =>
                                                {
                                                    ColorFannedValue programmerValue = parentProperty.ProgrammerValue as ColorFannedValue;
                                                    return programmerValue != null && programmerValue.Values.NotEmpty() ? programmerValue.Values.First().Value : 1;
                                                };

                                                effectOszillograph1.Amplitude1 = (uint index) =>
                                                {
                                                    var attachables = property.AttachedAttachables;
                                                    var attachable = attachables.FirstOrDefault(a => a.ID == effectID);
                                                    if (attachable == null)
                                                        return 0;
                                                    var parameter = attachable.Parameters.FirstOrDefault(p => string.Equals(p.Name, "Amplitude"));
                                                    if (parameter == null)
                                                        return 0;
                                                    var value = attachable.getParameter(parameter) as NumericFannedValue;
                                                    return value != null ? value.Values.FirstOrDefault() : 0;
                                                };

                                                effectOszillograph1.DefaultStart = (uint index) =>
                                                {
                                                    NumericFannedValue programmerValue = property.ProgrammerValue as NumericFannedValue;
                                                    return programmerValue != null ? programmerValue.Values.FirstOrDefault() : 0;
                                                };
                                            }
                                            // Strips "Property " from the description and parses
                                            // the rest as a background style name, for example
                                            // "Property Levels" gives Levels. Enum.Parse throws on
                                            // a name that is not a style. The catch below then
                                            // keeps White, but any callbacks set above stay in
                                            // place.
                                            effectOszillograph1.Background = (LumosControls.Controls.EffectOszillograph.BackgroundStyle)Enum.Parse(
                                                typeof(LumosControls.Controls.EffectOszillograph.BackgroundStyle),
                                                property.Description.Replace("Property ", "")
                                                );
                                        }
                                        catch (Exception)
                                        {
                                            log.Debug("There is no special Background for: {0}", property.Description);
                                            //Do Nothing. If the Property is not in the Style List, He throws an excpetion
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                    // Drawn with the same 1000-point limit the graph was requested with.
                    effectOszillograph1.DrawGraph(data, maxPoints);
                }

            }
        }

        /// <summary>
        /// Fires every 40 ms while DeviceControl is live.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            refreshFannedChildren();
        }


        /// <summary>
        /// Asks the kernel for the current fanned vectors of the selected device group, property
        /// and effect, and passes them to the control. With no effect ID, it stops the timer and
        /// clears the graph instead. Any exception in a tick, including a missing property grid
        /// window, is swallowed, so the next tick simply tries again.
        /// </summary>
        private void refreshFannedChildren()
        {
            if (string.IsNullOrEmpty(SelectedEffectID))
            {
                if (timer.Enabled)
                {
                    effectOszillograph1.ClearGraph();
                    timer.Stop();
                    timer.Enabled = false;
                }
            }
            else
            {
                try
                {
                    PropertyGridView pg = (PropertyGridView)WindowManager.getInstance().GuiWindows.Single(w => "PropertyGridView".Equals(w.Name));
                    string deviceGroupID = pg.SelectedDeviceGroupID;
                    string propertyID = SelectedPropertyID;
                    string effectID = SelectedEffectID;

                    var attachableIDs = ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "getEffectVectorsFromProgrammer").execute(ConnectionManager.getInstance().GuiSession.Name, deviceGroupID, propertyID, effectID);
                    effectOszillograph1.SetFannedChildren(attachableIDs);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Event hooks and AttachableManager messages are only kept while the window is visible.
        /// When it is shown, the combo box is refilled if connected, so attachable changes made
        /// while hidden are picked up.
        /// </summary>
        protected override void OnVisibleChangedHook()
        {
            if (Visible)
            {
                registerEvents(true);
                ConnectionManager.getInstance().registerMessageListener(this, "AttachableManager", "OnAttachableGroupChanged");
                ConnectionManager.getInstance().registerMessageListener(this, "AttachableManager", "OnAttachableSavedParameterChanged");

                if (ConnectionManager.getInstance().Connected) fillEffects();
            }
            else
            {
                registerEvents(false);
                ConnectionManager.getInstance().deregisterMessageListener(this, "AttachableManager", "OnAttachableGroupChanged");
                ConnectionManager.getInstance().deregisterMessageListener(this, "AttachableManager", "OnAttachableSavedParameterChanged");
            }
        }

        /// <summary>
        /// Only GenericStringMessage is handled, and the work is queued onto the window's UI thread
        /// with BeginInvoke. "SavedParameter" in SavedAttachable mode redraws the selected effect.
        /// Other messages in either library mode refill the combo box, and in DeviceControl mode
        /// they are ignored.
        /// </summary>
        void IMessageListener.onMessage(IMessage message)
        {
            if (message is GenericStringMessage)
            {
                GenericStringMessage stringMessage = (GenericStringMessage)message;
                if (stringMessage.Message == "SavedParameter" && Mode == EffectOszillographMode.SavedAttachable)
                {
                    BeginInvoke((Action)select);
                }
                else
                {
                    if (Mode == EffectOszillographMode.Attachable || Mode == EffectOszillographMode.SavedAttachable)
                    {
                        BeginInvoke((Action)fillEffects);
                    }

                }
            }
        }
    }
}
