/*
 * Shows the DMX values of one selected universe as a grid of channel items, draws device overlays
 * over the channels each device's DMX addresses cover, and colours each channel by the source that
 * last set it. The user can also set the value of the selected channels from a trackbar or a text
 * box. Kernel messages and full snapshot lookups only fill two pending buffers under a lock. A 10
 * ms timer on the UI thread drains those buffers into the matrix and the legend of active sources.
 * An In/Out mode chooses which kernel universe and message topic are read, and device overlays
 * exist only in Out mode. Connection, project and visibility hooks rebuild or clear the overlays
 * and the device event subscriptions.
 */
using DMXLIB;
using LumosControls;
using LumosControls.Controls;
using LumosControls.Controls.ToolStrip;
using LumosLIB.GUI.Windows;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using Lumos.GUI.ChannelOverview;
using Lumos.GUI.ChannelOverview.DMX;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade;
using Lumos.GUI.Facade.Devices;
using Lumos.GUI.Project;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.DMX;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.Messaging.Listener;
using org.symefen.lumos.Kernel.Messaging.Message;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Themes;

namespace Lumos.GUI.Windows
{
    /// <summary>
    /// Implements IMessageListener so that the DMX value messages it registers for in
    /// OnVisibleChangedHook and dmxInOut_Click arrive through onMessage.
    /// </summary>
    public class DmxOutputPatching : ToolWindow, IMessageListener
    {
        /// <summary>
        /// ProcessSourceData never adds a legend entry for a source with this ID, but that source's
        /// channels are still mapped in dmxSources, so updateTimer_Tick paints them white.
        /// </summary>
        private const String BASELINE_SOURCEID = "{A4BA0DBA-A13D-4369-ABC2-6152EE6F6BEE}";        
        /// <summary>
        /// Raises DoubleClick for the value trackbar. It is built after InitializeComponent has
        /// created dmxValueScrollBar, and it is disposed through DisposeControl from Dispose.
        /// </summary>
        private readonly DoubleClickHelper<LumosTrackBar> _tbHelper;

        /// <summary>
        /// One legend entry for a DMX source: a fixed colour plus a label and a colour swatch in a
        /// Panel. Identity rests on ID alone, so two bags with the same ID are equal whatever their
        /// colour or text.
        /// </summary>
        private class ActiveColorBag
        {
            public readonly Color ActiveColor;
            public readonly String ID;
            public readonly Panel Panel = new Panel();
            private readonly LumosLabel label = new LumosLabel();
            private readonly ColorPreview cp = new ColorPreview();

            /// <summary>
            /// The label and swatch are docked left in a small Panel that can be added to
            /// activeToolsPanel. Text goes straight into the label through the Text property.
            /// </summary>
            public ActiveColorBag ( Color c, String id, String text )
            {
                ID = id;
                Text = text;

                ActiveColor = cp.PreviewColor = c;
                label.AutoSize = true;
                label.Width = 80;
                label.Height = 17;
                cp.Height = cp.Width = 16;

                // Both controls are docked left inside the panel. Because the swatch is added
                // last, it ends up further left than the label.
                label.Dock = cp.Dock = DockStyle.Left;

                cp.AutoSize = false;

                // The panel and both children carry the id as Tag, which lets removeActiveControl
                // find the panel inside activeToolsPanel by comparing Tag with the source id.
                Panel.Tag = label.Tag = cp.Tag = id;
                Panel.Controls.AddRange (new Control[] { label, cp });
                // The width is the 16 px swatch plus the label's preset 80 px, so a legend entry
                // is about 96 px wide.
                Panel.Size = new Size (cp.Width + label.Width, 16);
            }

            public String Text
            {
                get { return label.Text; }
                set { label.Text = value; }
            }

            /// <summary>
            /// The combo box shows items through ToString, so the drop-down lists each bag by its
            /// label text.
            /// </summary>
            public override string ToString ()
            {
                return Text;
            }

            /// <summary>
            /// Equality follows only the source ID, and Object.Equals keeps a null ID from throwing
            /// here.
            /// </summary>
            public override bool Equals ( Object obj )
            {
                if ( obj is ActiveColorBag )
                {
                    ActiveColorBag acb = (ActiveColorBag)obj;
                    return Object.Equals (ID, acb.ID);
                }
                return false;
            }

            /// <summary>
            /// GetHashCode needs a non-null ID. addActiveControl always passes a dictionary key,
            /// which cannot be null.
            /// </summary>
            public override int GetHashCode ()
            {
                return ID.GetHashCode ();
            }
        }

        /// <summary>
        /// Index passed to ControlConstants.GetFixedColor. It advances once per new legend entry
        /// and is set back to 0 in resetActiveControl, so colours are handed out again from the
        /// start after a reset.
        /// </summary>
        private int colorPtr = 0;

        /// <summary>
        /// Key stored in each overlay's Tag, identifying a device or a sub-device. ParentID is null
        /// for top-level devices, so a sub-device ID under two different parents gives two distinct
        /// keys.
        /// </summary>
        private struct DeviceID
        {
            public readonly String ID;
            public readonly String ParentID;

            public DeviceID ( String id, String parentId ) 
            {
                ID = id;
                ParentID = parentId;
            }

            /// <summary>
            /// Resolves the key back to a live facade. A sub-device is found by looking up its
            /// parent first and then asking the parent. The method returns null when the parent or
            /// device is missing or the session is not connected.
            /// </summary>
            public IDeviceFacade GetDevice ()
            {
                try
                {
                    if ( ParentID != null )
                    {
                        IDeviceFacade parent = ConnectionManager.getInstance ().GuiSession.GetDeviceByID (ParentID);
                        return parent == null ? null : parent.GetSubDeviceByID (ID);
                    }
                    return ConnectionManager.getInstance ().GuiSession.GetDeviceByID (ID);
                } catch ( NotConnectedException ) { }

                return null;
            }

            /// <summary>
            /// ID is compared with Equals, so ID must not be null. ParentID goes through
            /// Object.Equals, so two null parents count as equal.
            /// </summary>
            public override bool Equals ( Object obj )
            {
                if ( !( obj is DeviceID ) ) return false;
                DeviceID dId = (DeviceID)obj;
                return dId.ID.Equals (ID) && Object.Equals(dId.ParentID, ParentID);
            }

            public override int GetHashCode ()
            {
                int retVal = ID.GetHashCode ();
                // The parent hash is scaled by 17 before being added, so swapping ID and ParentID
                // usually gives a different hash.
                if ( ParentID != null ) retVal += ParentID.GetHashCode () * 17;
                return retVal;
            }
        } 

        /// <summary>
        /// Starts in Out mode, which matches the designer's "Out" button text and the message topic
        /// OnVisibleChangedHook subscribes to first.
        /// </summary>
        private DmxMode _dmxMode = DmxMode.Out;
        /// <summary>
        /// Pending channel values keyed by the zero-based offset inside the current universe.
        /// refreshCompleteUniverse and onMessage fill it, updateTimer_Tick drains it, and every
        /// access holds lock(dmxValueBuffer).
        /// </summary>
        private readonly Dictionary<int, byte> dmxValueBuffer = new Dictionary<int,byte>(LumosDMXConstants.UNIVERSE_SIZE);
        /// <summary>
        /// Pending source metadata from snapshots and messages. It is guarded by the same lock as
        /// dmxValueBuffer and emptied by updateTimer_Tick after ProcessSourceData has read it.
        /// </summary>
        private readonly List<DMXSourceMetadata> dmxSourceBuffer = new List<DMXSourceMetadata> (20);
        /// <summary>
        /// Maps a zero-based channel offset to the source that last wrote that channel.
        /// updateTimer_Tick reads it to pick each item's LastSourceColor.
        /// </summary>
        private readonly Dictionary<int,DMXSourceMetadata> dmxSources = new Dictionary<int,DMXSourceMetadata>(LumosDMXConstants.UNIVERSE_SIZE);
        /// <summary>
        /// Legend entries by source ID, guarded by lock(activeColors). updateTimer_Tick takes this
        /// lock before the buffer lock.
        /// </summary>
        private readonly Dictionary<String, ActiveColorBag> activeColors = new Dictionary<string, ActiveColorBag> ();

        private bool IsInitTranslated { get; set; }

        /// <summary>
        /// Replaces the designer texts with translations. On any exception it logs a warning and
        /// leaves the remaining designer texts as they were, so IsInitTranslated stays false.
        /// </summary>
        private void TranslateForm()
        {
            try
            {
                dmxInOut.Text = T._p("DmxOutputPatching.dmxInOut.Text", "Out");
                toolStripLabel1.Text = T._p("DmxOutputPatching.toolStripLabel1.Text", "Filter: ");
                toolStripLabel2.Text = T._p("DmxOutputPatching.toolStripLabel2.Text", " Universe:");
                toolStripLabel3.Text = T._p("DmxOutputPatching.toolStripLabel3.Text", "View:");
                toolStripLabel4.Text = T._p("DmxOutputPatching.toolStripLabel4.Text", "Number Format:");
                groupBox1.Text = T._p("DmxOutputPatching.groupBox1.Text", "active Tools");
                patchMatrix.Text = T._p("DmxOutputPatching.patchMatrix.Text", "Patch");
                Text = T._p("DmxOutputPatching.Text", "Channel Overview");
                TabText = T._p("DmxOutputPatching.TabText", "Channel Overview");
                

                dmxInOut.ToolTipText = T._p("DmxOutputPatching.dmxInOut.ToolTipText", "switch DMX in/out");
                IsInitTranslated = true;
            }
            catch (Exception ex)
            {
                log.Warn("Unable to Translate Form: {0}", ex, ex.Message);
            }
        }
        /// <summary>
        /// The order matters here: controls must exist before they are translated and before the
        /// trackbar helper wraps dmxValueScrollBar. Layout is suspended while the lists and the
        /// matrix are filled.
        /// </summary>
        public DmxOutputPatching()
        {
            InitializeComponent();
            TranslateForm();
        
            _tbHelper = new DoubleClickHelper<LumosTrackBar>(dmxValueScrollBar);
            _tbHelper.DoubleClick += _tbHelper_DoubleClick;

            SuspendLayout ();

            universeListBox.Items.Clear ();
            // Universes are listed as 1-based numbers. Selecting index 0 raises
            // SelectedIndexChanged, which already runs refreshDMXChannels(true) before the matrix
            // items below exist.
            Enumerable.Range (1, LumosDMXConstants.MAX_DMX_OUT_UNIVERSES).ForEach (c => universeListBox.Items.Add (c));
            if ( universeListBox.Items.Count > 0 ) universeListBox.SelectedIndex = 0;

            if ( activeToolsListBox.Items.Count > 0 ) activeToolsListBox.SelectedIndex = 0;
            // Setting the view and number format indexes also raises their SelectedIndexChanged
            // handlers, which renumber the items and format the text box.
            if ( listBoxView.Items.Count > 0 ) listBoxView.SelectedIndex = 0;
            if ( listBoxNumberFormat.Items.Count > 0 ) listBoxNumberFormat.SelectedIndex = 0;

            patchMatrix.Items.Clear ();
            List<MatrixItem> list = new List<MatrixItem> ();
            // Creates one item per channel of a universe, labelled universe 1 and channels 1 to
            // UNIVERSE_SIZE. Later universe switches renumber these same items rather than
            // creating new ones, so an item's position in Items stays equal to its zero-based
            // channel offset, which updateTimer_Tick relies on when it indexes Items by buffer
            // key.
            foreach ( Int32 index in Enumerable.Range (1, LumosDMXConstants.UNIVERSE_SIZE) )
            {
                DmxMatrixItem matrixItem = new DmxMatrixItem ((Int16)1, (Int16)index, true);
                // The theme is looked up lazily at each call, so items pick up the theme selected
                // at draw time.
                matrixItem.Theme.ThemeLookup = () => ThemeManager.getInstance().SelectedTheme;
                // Selection changes on any item recompute the shared trackbar value through
                // item_PropertyChanged.
                matrixItem.PropertyChanged += item_PropertyChanged;
                list.Add (matrixItem);
            }
            patchMatrix.Items.AddRange (list);
            patchMatrix.PropertyChanged += patchMatrix_PropertyChanged;
            // No item is selected yet, so this leaves the trackbar at 0 and disabled.
            UpdateDmxValueScrollBar ();
            ResumeLayout ();
        }

        /// <summary>
        /// 1-based universe number from the combo box. With no selection, SelectedIndex is -1 and
        /// this yields 0, which matches no real universe.
        /// </summary>
        private Int16 CurrentUniverseIndex
        {
            get { return (Int16)(universeListBox.SelectedIndex + 1); }
        }

        private void DisposeControl ()
        {
            _tbHelper.Dispose ();
        }

        /// <summary>
        /// Only IsSelected changes matter here. Value changes pushed by the timer call
        /// UpdateDmxValueScrollBar themselves.
        /// </summary>
        void item_PropertyChanged ( object sender, PropertyChangedEventArgs e )
        {
            if ( e.PropertyName == "IsSelected" )
            {
                UpdateDmxValueScrollBar ();
            }
        }

        /// <summary>
        /// Shows the common value of all selected items, in Out mode only. Values 10 and 10 give 10
        /// with the trackbar enabled. Values 10 and 20, no selection, or In mode give null, which
        /// shows 0 with the trackbar disabled.
        /// </summary>
        private void UpdateDmxValueScrollBar ()
        {
            Byte? value = null;
            if ( DMXMode == DmxMode.Out )
            {
                List<Byte> values =
                    patchMatrix.Items.Where ( c => c.IsSelected ).OfType<DmxMatrixItem> ().Select ( c => c.Value ).ToList ();
                if ( values.NotEmpty () )
                {
                    value = values.Same () ? values[0] : (Byte?)null;
                }
            }
            // The handler is detached while Value is set from code, because
            // dmxValueScrollBar_ValueChanged would otherwise send the displayed value back to the
            // kernel as a setDMXChannel command.
            dmxValueScrollBar.ValueChanged -= dmxValueScrollBar_ValueChanged;
            dmxValueScrollBar.Value = value ?? 0;
            dmxValueScrollBar.Enabled = value != null;
            dmxValueScrollBar.ValueChanged += dmxValueScrollBar_ValueChanged;
            UpdateDMXValueTextBox ( (Int32?)value );
        }

        /// <summary>
        /// Writes the value into the text box in the selected number format. A null value is shown
        /// as 0 and disables the box. A format index that matches no case leaves the text
        /// unchanged.
        /// </summary>
        private void UpdateDMXValueTextBox ( Int32? value )
        {
            tbDmxValue.Enabled = value != null;
            switch ( SelectedNumberFormat )
            {
                case DmxMatrixItem.EValueNumberFormat.Dec:
                    tbDmxValue.Text = ( value ?? 0 ).ToString ();
                    break;
                case DmxMatrixItem.EValueNumberFormat.Percent:
                case DmxMatrixItem.EValueNumberFormat.Permille:
                    // Percent and permille both pass the 0..255 value through
                    // LumosTools.RuleOfThree with 255 and 100 as the range ends, truncate the
                    // result, and append "%".
                    tbDmxValue.Text = (Int32)LumosTools.RuleOfThree ( ( value ?? 0 ), 255, 0, 100, 0 ) + "%";
                    break;
                case DmxMatrixItem.EValueNumberFormat.Hex:
                    // Upper-case hex without a prefix, for example 255 becomes "FF".
                    tbDmxValue.Text = ( value ?? 0 ).ToString ( "X" );
                    break;
            }
        }

        void patchMatrix_PropertyChanged ( object sender, PropertyChangedEventArgs e )
        {
        }

        /// <summary>
        /// Changing the mode reloads the value snapshot from the matching kernel universe and
        /// rebuilds the overlays, which refreshCompletePatching adds only in Out mode. Assigning
        /// the current mode again does nothing. Switching the message subscription is left to
        /// dmxInOut_Click.
        /// </summary>
        private DmxMode DMXMode
        {
            get { return _dmxMode; }
            set
            {
                if ( _dmxMode == value ) return;

                _dmxMode = value;
                refreshCompleteUniverse ();
                refreshCompletePatching ();
            }
        }

        public override EMenuGroups MenuGroup
        {
            get
            {
                return EMenuGroups.Display;
            }
        }

        /// <summary>
        /// Index 0 is the "Universe.Channel" view and index 1 is "Channel Only", following the
        /// designer's item order. refreshDMXChannels numbers the items differently for each.
        /// </summary>
        private bool DisplayUniverse
        {
            get { return listBoxView.SelectedIndex == 0; }
        }

        /// <summary>
        /// After connecting, this loads the value snapshot and the overlays, then subscribes to
        /// device add and remove events so later changes update the overlays one at a time.
        /// </summary>
        public override void connectionEstablished ()
        {
            base.connectionEstablished ();
            refreshCompleteUniverse ();
            refreshCompletePatching ();
            AssignEvents (true);
            
        }

        /// <summary>
        /// Drops the overlays and device subscriptions before the session goes away.
        /// </summary>
        public override void connectionClosing ()
        {
            base.connectionClosing ();
            clearPatching ();
            AssignEvents (false);
        }

        /// <summary>
        /// A freshly loaded project has its full device set, so the overlays are rebuilt from
        /// scratch. OnDeviceChanged ignores events until the load has finished.
        /// </summary>
        public override void loadProject ()
        {
            base.loadProject ();
            refreshCompletePatching ();
        }

        /// <summary>
        /// Clears the overlays and the source legend, since the legend colours refer to the closed
        /// project's sources.
        /// </summary>
        public override void closeProject ()
        {
            base.closeProject ();
            clearPatching ();
            resetActiveControl ();
        }

        /// <summary>
        /// Always unsubscribes first, so calling this twice with true still leaves one subscription
        /// per event. Without a session it does nothing.
        /// </summary>
        private void AssignEvents ( Boolean register )
        {
            var guiSession = ConnectionManager.getInstance().GuiSession;
            if ( guiSession == null ) return;
            guiSession.DeviceChanged -= OnDeviceChanged;
            guiSession.SubDeviceChanged -= OnSubDeviceChanged;

            if ( register )
            {
                guiSession.DeviceChanged += OnDeviceChanged;
                guiSession.SubDeviceChanged += OnSubDeviceChanged;
            }
        }

        /// <summary>
        /// First absolute 1-based DMX address of the current universe. For example, universe 3
        /// starts at 2 * UNIVERSE_SIZE + 1.
        /// </summary>
        private Int32 UniverseStart { get { return ( CurrentUniverseIndex - 1 ) * LumosDMXConstants.UNIVERSE_SIZE + 1; } }
        /// <summary>
        /// One past the last address of the current universe. Callers that need an inclusive end
        /// subtract 1.
        /// </summary>
        private Int32 UniverseStop { get { return UniverseStart + LumosDMXConstants.UNIVERSE_SIZE; } }

        /// <summary>
        /// Pulls a full snapshot for the current mode. It clears the legend, fetches the whole byte
        /// array from the In or Out lookup command, and queues the current universe's slice in
        /// dmxValueBuffer for the timer. In Out mode it also clears dmxSources and queues the
        /// source metadata, so the next tick rebuilds the channel-to-source map. If not connected,
        /// it leaves the buffers as they are.
        /// </summary>
        private void refreshCompleteUniverse ()
        {
            resetActiveControl ();
            try
            {
                ICommand cmd = ConnectionManager.getInstance().GuiSession.getLookupCommand ( DMXMode == DmxMode.In ? "/KernelPluginManager/DMXInUniverse" : "/DMXOutputUniverse" );
                Byte[] valueArray = (Byte[])cmd.execute ();

                lock ( dmxValueBuffer )
                {
                    // The array is read by absolute address, so universe 1 copies valueArray[1]
                    // into key 0 and so on. Clamping to the array length keeps a short array from
                    // being read past its end, leaving the missing channels without an entry.
                    Int32 stop = Math.Min ( valueArray.Length, UniverseStop );
                    for ( Int32 index = 0, sIndex = UniverseStart; sIndex < stop; sIndex++, index++ )
                    {
                        dmxValueBuffer[index] = valueArray[sIndex];
                    }
                }

                if ( DMXMode == DmxMode.Out )
                {
                    cmd = ConnectionManager.getInstance().GuiSession.getLookupCommand ( "/DMXOutputUniverse/Source" );
                    DMXSourceMetadata[] list = (DMXSourceMetadata[])cmd.execute ();
                    lock ( dmxValueBuffer )
                    {
                        dmxSources.Clear ();
                        dmxSourceBuffer.AddRange ( list );
                    }
                }
            }
            catch ( NotConnectedException ) { }
        }

        /// <summary>
        /// Runs on the UI thread, re-posting itself with BeginInvoke when called from elsewhere. It
        /// removes every overlay and, while connected, detaches ParameterChanged from each device
        /// in guiSession.Devices.
        /// </summary>
        private void clearPatching ()
        {
            if ( InvokeRequired )
            {
                BeginInvoke ( new Action ( clearPatching ) );
                return;
            }
            patchMatrix.Overlays.Clear ();
            if ( ConnectionManager.getInstance ().Connected )
            {
                var guiSession = ConnectionManager.getInstance().GuiSession;
                foreach ( IDeviceFacade device in guiSession.Devices )
                    device.ParameterChanged -= device_ParameterChanged;
            }
        }

        /// <summary>
        /// Rebuilds all overlays on the UI thread. It clears first so overlays are never doubled,
        /// then adds nothing unless the session is connected and the mode is Out.
        /// </summary>
        private void refreshCompletePatching ()
        {
            if ( InvokeRequired )
            {
                BeginInvoke ( new Action ( refreshCompletePatching ) );
                return;
            }
            clearPatching ();
            if ( !ConnectionManager.getInstance ().Connected ) return;

            if ( DMXMode != DmxMode.Out ) return;

            try
            {
                var guiSession = ConnectionManager.getInstance().GuiSession;
                // Traverse with GUISubDevices collects the devices together with their
                // sub-devices, so sub-device overlays are built in the same pass.
                List<IDeviceFacade> devices =
                    guiSession.Devices.Traverse ( c => c.GUISubDevices ).ToList();


                addDevicePatching ( devices );
            } catch ( NotConnectedException ) { }
        }


        /// <summary>
        /// Single-device overload. A null device, for example a sub-device its parent could not
        /// find, is ignored.
        /// </summary>
        private void addDevicePatching ( IDeviceFacade device )
        {
            if ( device == null ) return;
            addDevicePatching ( device.ToEnumerable () );
        }

        /// <summary>
        /// Adds overlays for the given devices on the UI thread. Devices without an address or
        /// address count are skipped. Each address inside the current universe gets one overlay
        /// spanning addressCount channels. Exceptions are logged and not rethrown, so one bad
        /// device stops only this batch.
        /// </summary>
        private void addDevicePatching ( IEnumerable<IDeviceFacade> devices )
        {
            try
            {
                if ( devices.Empty () ) return;

                if ( InvokeRequired )
                {
                    // The same enumerable is handed to the UI thread and enumerated there, after
                    // the caller has already returned.
                    BeginInvoke ( new Action<IEnumerable<IDeviceFacade>> ( addDevicePatching ), devices );
                    return;
                }

                List<MatrixItemOverlay> matrixOverlays = new List<MatrixItemOverlay> ();
                foreach ( IDeviceFacade d in devices )
                {
                    DMXAddress? address = d.GetDmxAddress ();
                    if ( address == null ) continue;
                    int? addressCount = d.GetDmxAddressCount ();
                    if ( addressCount == null ) continue;
                    Int32 ustart = UniverseStart;
                    Int32 ustop = UniverseStop - 1;
                    // Uses the inclusive range UniverseStart to UniverseStop - 1, so only
                    // addresses of the universe on display produce overlays.
                    foreach ( Int32 index in address.Value.Adresses.Where( c=> c.Between(ustart, ustop)) )
                    {
                        DmxDeviceItemOverlay overlay =
                            new DmxDeviceItemOverlay ( d.ID, d.Name, ( index - 1 ) % LumosDMXConstants.UNIVERSE_SIZE, addressCount.Value );
                        // The DeviceID tag is what FindOverlays and removeDevicePatching later
                        // match on, including the parent for sub-devices.
                        overlay.Tag = new DeviceID ( d.ID, d.GUIParentDevice == null ? null : d.GUIParentDevice.ID );
                        matrixOverlays.Add ( overlay );
                    }
                    // Detaching before attaching keeps exactly one handler per device even when
                    // the same device is patched repeatedly.
                    d.ParameterChanged -= device_ParameterChanged;
                    d.ParameterChanged += device_ParameterChanged;
                    d.NameChanged -= device_NameChanged;
                    d.NameChanged += device_NameChanged;
                }

                var guiSession = ConnectionManager.getInstance().GuiSession;
                // Re-subscribed on every call with the same remove-then-add pattern, so the
                // handler stays attached once.
                guiSession.SelectedDeviceGroupChanged -= OnSelectedDeviceGroupChanged;
                guiSession.SelectedDeviceGroupChanged += OnSelectedDeviceGroupChanged;
                if ( matrixOverlays.NotEmpty () )
                {
                    matrixOverlays.ForEach ( o => o.Theme.ThemeLookup = () => ThemeManager.getInstance().SelectedTheme );
                    patchMatrix.Overlays.AddRange ( matrixOverlays );
                }
            } catch ( Exception ex ) { log.Error ( String.Empty, ex ); }
        }

        /// <summary>
        /// Marks as soft-selected every channel covered by any address of any device in the
        /// session's selected group. It uses a blocking Invoke when called off the UI thread. Each
        /// item is first cleared and then tested against every address of every selected device.
        /// </summary>
        private void OnSelectedDeviceGroupChanged ( object sender, EventArgs e )
        {
            if ( InvokeRequired )
            {
                Invoke ( new Action ( () => OnSelectedDeviceGroupChanged ( sender, e ) ) );
                return;
            }

            List<IDeviceFacade> selected = ConnectionManager.getInstance().GuiSession.SelectedDeviceGroup.GUIDevices.ToList();
            patchMatrix.Items.OfType<DmxMatrixItem> ().ForEach ( 
                o =>
                {
                    o.IsSoftSelected = false;
                    selected.ForEach(
                        s =>
                        {
                            DMXAddress? da = s.GetDmxAddress ();
                            Int32? daCount = s.GetDmxAddressCount ();
                            if ( da != null && daCount != null )
                            {
                                da.Value.Adresses.ForEach ( 
                                a =>
                                    {
                                        selectDevicesFromGUISelection ( o, daCount.Value, a );
                                    } );
                            }
                        } );
                } );
            // Repaints right away so the new soft selection is visible without waiting for other
            // invalidation.
            Update ();
        }

        /// <summary>
        /// Splits the absolute address into its universe and channel number, ignores other
        /// universes, and soft-selects the item when its channel lies in the half-open range
        /// [value, value + count). For example, value 10 with count 4 covers channels 10 to 13.
        /// </summary>
        private void selectDevicesFromGUISelection ( DmxMatrixItem o, Int32 count, Int32 address )
        {
            Int32 universe, value;
            DMXAddress.SplitAddressInAddressAndUniverse ( address, out universe, out value );
            if ( universe != CurrentUniverseIndex ) return;
            if ( value <= o.Channel && value + count > o.Channel )
                o.IsSoftSelected = true;
        }

        /// <summary>
        /// Matches overlays by their DeviceID tag. ToList takes a copy, so the result stays valid
        /// while the caller removes those overlays from the collection.
        /// </summary>
        private IEnumerable<MatrixItemOverlay> FindOverlays ( String deviceId, string parentDeviceId = null )
        {
            DeviceID id = new DeviceID ( deviceId, parentDeviceId );
            return patchMatrix.Overlays.Where ( c => Object.Equals ( c.Tag, id ) ).ToList ();
        }

        /// <summary>
        /// Removes a device's overlays on the UI thread and, if the device can still be resolved,
        /// detaches its parameter and name handlers.
        /// </summary>
        private void removeDevicePatching ( String deviceId, String parentDeviceId = null )
        {
            if ( InvokeRequired )
            {
                BeginInvoke ( new Action<String, String> ( removeDevicePatching ), deviceId, parentDeviceId );
                return;
            }
            DeviceID id = new DeviceID ( deviceId, parentDeviceId );

            IEnumerable<MatrixItemOverlay> overlays = FindOverlays ( deviceId, parentDeviceId );
            patchMatrix.Overlays.Remove(overlays);
            
            IDeviceFacade device = id.GetDevice ();
            if ( device != null )
            {
                device.ParameterChanged -= device_ParameterChanged;
                device.NameChanged -= device_NameChanged;
            }
        }

        
        /// <summary>
        /// Empties the legend on the UI thread. The keys are copied first because
        /// removeActiveControl removes entries from activeColors while the loop runs. The
        /// designer's "all" string entry is not an ActiveColorBag, so it stays in the combo box.
        /// </summary>
        private void resetActiveControl ()
        {
            if ( InvokeRequired )
            {
                BeginInvoke ( new Action ( resetActiveControl ) );
                return;
            }
            lock ( activeColors )
            {
                // Each removal goes through removeActiveControl, so the combo item, the panel and
                // the dictionary entry are dropped together.
                activeColors.Keys.ToList ().ForEach ( removeActiveControl );
                colorPtr = 0;
            }
        }

        /// <summary>
        /// Adds a legend entry for a new source ID on the UI thread. An ID that is already present
        /// is ignored, so each source keeps the colour it got first.
        /// </summary>
        private void addActiveControl ( String id, String name )
        {
            if ( InvokeRequired )
            {
                BeginInvoke ( new Action<String, String> ( addActiveControl ), id, name );
                return;
            }
            lock ( activeColors )
            {
                if ( !activeColors.ContainsKey ( id ) )
                {
                    // The colour index advances only here, so the colours follow the order in
                    // which sources first appear after the last reset.
                    Color color = ControlConstants.GetFixedColor ( colorPtr++ );
                    ActiveColorBag bag = new ActiveColorBag ( color, id, name );
                    activeColors[id] = bag;
                    activeToolsListBox.Items.Add ( bag );
                    activeToolsPanel.Controls.Add ( bag.Panel );
                }
            }
        }

        /// <summary>
        /// Removes a source's combo item, legend panel and dictionary entry. An unknown ID does
        /// nothing. SingleOrDefault would throw on two bags with one ID, which addActiveControl's
        /// key check rules out.
        /// </summary>
        private void removeActiveControl ( String id )
        {
            if ( InvokeRequired )
            {
                BeginInvoke ( new Action<String> ( removeActiveControl ), id );
                return;
            }
            lock ( activeColors )
            {
                ActiveColorBag check = activeToolsListBox.Items.OfType<ActiveColorBag> ().SingleOrDefault ( c => c.ID.Equals ( id ) );
                if ( check != null ) activeToolsListBox.Items.Remove ( check );
                
                List<Control> removeArr = activeToolsPanel.Controls.Cast<Control> ().Where ( c => Object.Equals ( c.Tag, id ) ).ToList ();
                foreach ( Control c in removeArr ) activeToolsPanel.Controls.Remove ( c );
                if ( activeColors.ContainsKey ( id ) ) activeColors.Remove ( id );
            }
        }

        /// <summary>
        /// Only writes the locked buffers and leaves all control updates to updateTimer_Tick.
        /// Addresses are absolute and 1-based, and values for other universes are dropped. For
        /// example, address UNIVERSE_SIZE + 1 becomes 0-based UNIVERSE_SIZE, which is universe 2,
        /// key 0.
        /// </summary>
        void IMessageListener.onMessage ( IMessage message )
        {
            if ( message is DMXValuesChangeMessage )
            {
                Int16 ustart = CurrentUniverseIndex;
                DMXValuesChangeMessage dMessage = (DMXValuesChangeMessage)message;
                for ( Int32 index = 0; index < dMessage.DMXAddresses.Length; index++ )
                {
                    Int32 DMXAddress = dMessage.DMXAddresses[index];
                    // Addresses of 0 or below are not valid DMX addresses and would give a
                    // negative key, so they are skipped.
                    if ( DMXAddress <= 0 ) continue;
                    DMXAddress--;
                    byte value = dMessage.DMXValues[index];

                    Int32 address = DMXAddress / LumosDMXConstants.UNIVERSE_SIZE;
                    if ( ( address + 1 ) == ustart )
                    {
                        lock ( dmxValueBuffer )
                        {
                            dmxValueBuffer[DMXAddress % LumosDMXConstants.UNIVERSE_SIZE] = value;
                        }
                    }
                }

                lock ( dmxValueBuffer )
                {
                    // Sources are queued even when none of the message's channels fall in the
                    // current universe. ProcessSourceData filters them by channel later.
                    dmxSourceBuffer.AddRange ( dMessage.Sources );
                }
            }
        }

        /// <summary>
        /// Called from updateTimer_Tick with both locks held. It adds a legend entry for each
        /// non-baseline source and maps that source's channels in the current universe to
        /// zero-based offsets. For example, channel UniverseStart + 2 goes to key 2. A later source
        /// in the list overwrites an earlier one on the same channel.
        /// </summary>
        private void ProcessSourceData ( IEnumerable<DMXSourceMetadata> meta )
        {
            if ( meta == null ) return;
            foreach (DMXSourceMetadata dmxSource in meta.Where ( d => d.DMXChannels != null ) )
            {
                Int32 ustart = UniverseStart;
                Int32 ustop = UniverseStop - 1;
                if ( !dmxSource.SourceID.Equals ( BASELINE_SOURCEID ) )
                {
                    if (!activeColors.ContainsKey(dmxSource.SourceID)) addActiveControl(dmxSource.SourceID, dmxSource.SourceName);
                }
                foreach ( Int32 channel in dmxSource.DMXChannels.Where(c=>c.Between(ustart, ustop)))
                {
                    dmxSources[channel - ustart] = dmxSource;
                }
            }
        }


        /// <summary>
        /// A view change only renumbers the existing items, since the channel values stay the same.
        /// </summary>
        private void listBoxView_SelectedIndexChanged ( object sender, EventArgs e )
        {
            refreshDMXChannels (false);
        }

        /// <summary>
        /// A universe change renumbers the items and also reloads the values and overlays of the
        /// new universe.
        /// </summary>
        private void universeListBox_SelectedIndexChanged ( object sender, EventArgs e )
        {
            refreshDMXChannels (true);
        }

        /// <summary>
        /// Renumbers the items in their current channel order. The universe view sets Universe and
        /// numbers channels 1 upward. The channel-only view clears Universe and uses absolute
        /// numbers, so in universe 2 the first item becomes UNIVERSE_SIZE + 1. With refreshPatch
        /// set, it also resets each value to 0 and its colour to DeepSkyBlue before reloading.
        /// </summary>
        private void refreshDMXChannels ( Boolean refreshPatch )
        {
            SuspendLayout ();
            Int16 index = 0;
            Boolean displayUniverse = DisplayUniverse;
            Int16 universe = CurrentUniverseIndex;
            foreach ( DmxMatrixItem item in patchMatrix.Items.OfType<DmxMatrixItem>().OrderBy(c=>c.Channel) )
            {
                if ( displayUniverse )
                {
                    item.Universe = universe;
                    item.Channel = ++index;
                }
                else
                {
                    item.Channel = (Int16)( ( universe - 1 ) * LumosDMXConstants.UNIVERSE_SIZE + ++index );
                    item.Universe = null;
                }
                if ( refreshPatch )
                {
                    item.Value = 0;
                    item.LastSourceColor = Color.DeepSkyBlue;
                }
            }
            // Renumbering alone needs only a repaint. A universe change needs fresh data, which
            // the two refresh calls queue for the timer.
            if ( !refreshPatch ) patchMatrix.Invalidate ();
            else
            {
                refreshCompleteUniverse ();
                refreshCompletePatching ();
            }
            ResumeLayout ();
        }

        /// <summary>
        /// Toggles between In and Out. The DMXMode setter reloads the data. The message
        /// subscriptions are swapped only while the window is visible, because OnVisibleChangedHook
        /// subscribes by mode when it is shown again.
        /// </summary>
        private void dmxInOut_Click ( object sender, EventArgs e )
        {
            switch ( DMXMode )
            {
                case DmxMode.In:
                    DMXMode = DmxMode.Out;
                    if ( Visible )
                    {
                        ConnectionManager.getInstance ().registerMessageListener ( this, "DMXOutputUniverse", "DMXValuesChanged" );
                        ConnectionManager.getInstance ().deregisterMessageListener ( this, "KernelPluginManager", "DMXInValuesChanged" );
                    }
                    break;
                case DmxMode.Out:
                    DMXMode = DmxMode.In;
                    if ( Visible )
                    {
                        ConnectionManager.getInstance ().deregisterMessageListener ( this, "DMXOutputUniverse", "DMXValuesChanged" );
                        ConnectionManager.getInstance ().registerMessageListener ( this, "KernelPluginManager", "DMXInValuesChanged" );
                    }
                    break;
            }
            // The mode name, "In" or "Out", is passed as the default text for the same translation
            // key the designer text uses.
            dmxInOut.Text = T._p("DmxOutputPatching.dmxInOut.Text", DMXMode.ToString());
            // Disables the trackbar in In mode, because UpdateDmxValueScrollBar yields a value
            // only in Out mode.
            UpdateDmxValueScrollBar ();
        }

        /// <summary>
        /// Adds or removes one device's overlays. Events are ignored while disconnected or while a
        /// project is still loading, since loadProject rebuilds everything once loading ends. A
        /// removal uses only e.ID, so it works even if the lookup no longer finds the device.
        /// </summary>
        private void OnDeviceChanged ( object sender, DeviceChangedEventArgs e )
        {
            if ( !ConnectionManager.getInstance ().Connected ) return;
            if ( !ProjectManager.getInstance ().IsProjectLoadedFinished ) return;
            try
            {
                IDeviceFacade device = ConnectionManager.getInstance().GuiSession.GetDeviceByID(e.ID);
                switch ( e.Type )
                {
                    case AbstractChangedMessage.EChangeType.ADDED:
                        addDevicePatching ( device );
                        break;
                    case AbstractChangedMessage.EChangeType.REMOVED:
                        removeDevicePatching( e.ID);
                        break;
                }
            } catch ( NotConnectedException ) { }
        }

        /// <summary>
        /// Handles sub-devices under their parent. A removal passes the parent ID so it matches the
        /// DeviceID tag that addDevicePatching stored.
        /// </summary>
        private void OnSubDeviceChanged ( object sender, SubDeviceChangedEventArgs e )
        {
            if ( !ConnectionManager.getInstance ().Connected ) return;
            try
            {
                IDeviceFacade parent = ConnectionManager.getInstance().GuiSession.GetDeviceByID(e.ParentID);
                switch ( e.Type )
                {
                    case AbstractChangedMessage.EChangeType.ADDED:
                        addDevicePatching ( parent.GetSubDeviceByID ( e.ID ) );
                        break;
                    case AbstractChangedMessage.EChangeType.REMOVED:
                        removeDevicePatching ( e.ID, parent.ID );
                        break;
                }
            } catch ( NotConnectedException ) { }
        }

        
        /// <summary>
        /// A left double-click jumps the trackbar from its minimum to its maximum and otherwise
        /// back to the minimum. Setting Value raises ValueChanged, so the new value is sent to the
        /// selected channels.
        /// </summary>
        private void _tbHelper_DoubleClick ( object sender, MouseEventArgs e )
        {
            if ( e.Button == MouseButtons.Left )
            {
                if ( _tbHelper.Member.Value == _tbHelper.Member.Minimum )
                    _tbHelper.Member.Value = _tbHelper.Member.Maximum;
                else _tbHelper.Member.Value = _tbHelper.Member.Minimum;
            }

        }


        /// <summary>
        /// When shown, the window subscribes to the topic of the current mode and, if connected,
        /// reloads the snapshot it may have missed while hidden. When hidden, it deregisters both
        /// topics whatever the mode, so no subscription is left behind.
        /// </summary>
        protected override void OnVisibleChangedHook ()
        {
            if ( Visible )
            {
                switch ( DMXMode )
                {
                    case DmxMode.Out:
                        ConnectionManager.getInstance ().registerMessageListener ( this, "DMXOutputUniverse", "DMXValuesChanged" );
                        break;
                    case DmxMode.In:
                        ConnectionManager.getInstance ().registerMessageListener ( this, "KernelPluginManager", "DMXInValuesChanged" );
                        break;
                }
                if ( ConnectionManager.getInstance ().Connected )
                    refreshCompleteUniverse ();
            }
            else
            {
                ConnectionManager.getInstance ().deregisterMessageListener ( this, "DMXOutputUniverse", "DMXValuesChanged" );
                ConnectionManager.getInstance ().deregisterMessageListener ( this, "KernelPluginManager", "DMXInValuesChanged" );
            }

        }

        /// <summary>
        /// Runs every 10 ms on the UI thread from the Windows Forms timer. It takes activeColors
        /// before dmxValueBuffer and applies the sources before the values, so each changed channel
        /// is coloured from the current source map. Keys outside the item range are ignored.
        /// </summary>
        private void updateTimer_Tick ( object sender, EventArgs ev )
        {
            lock ( activeColors )
            {
                lock ( dmxValueBuffer )
                {
                    if ( dmxValueBuffer.Count > 0 || dmxSourceBuffer.Count > 0 )
                    {
                        ProcessSourceData ( dmxSourceBuffer );
                        dmxSourceBuffer.Clear ();

                        // A channel with a known source gets that source's legend colour, or white
                        // if the source has no legend entry, as with the baseline source. A
                        // channel with no recorded source keeps its previous colour.
                        foreach ( KeyValuePair<int, byte> dmxValue in dmxValueBuffer.Where ( c => c.Key >= 0 && c.Key < patchMatrix.Items.Count ) )
                        {
                            DmxMatrixItem item = patchMatrix.Items[dmxValue.Key] as DmxMatrixItem;
                            if ( item == null ) continue;
                            item.Value = dmxValue.Value;
                            if ( dmxSources.ContainsKey ( dmxValue.Key ) )
                            {
                                DMXSourceMetadata meta = dmxSources[dmxValue.Key];
                                if ( activeColors.ContainsKey ( meta.SourceID ) )
                                    item.LastSourceColor = activeColors[meta.SourceID].ActiveColor;
                                else
                                    item.LastSourceColor = Color.White;
                            }
                        }
                        // Clearing here means each value is applied once, and the trackbar then
                        // reflects the new values of any selected items.
                        dmxValueBuffer.Clear ();
                        UpdateDmxValueScrollBar ();
                    }
                }
            }
        }

        /// <summary>
        /// Shown again means overlays may be stale, so they are rebuilt.
        /// </summary>
        private void DmxOutputPatching_VisibleChanged ( object sender, EventArgs e )
        {
            if ( Visible ) refreshCompletePatching ();
        }

        /// <summary>
        /// When a device's DMX start addresses change while the window is visible, only that
        /// device's overlays are removed and re-added. A sender that is not a device facade causes
        /// a full rebuild instead.
        /// </summary>
        private void device_ParameterChanged ( object sender, string parameterName, object newValue )
        {
            if ( parameterName == DeviceParameter.PARA_DMX_START_ADDRESSES && Visible )
            {
                IDeviceFacade device = sender as IDeviceFacade;
                if ( device != null )
                {
                    removeDevicePatching ( device.ID, device.GUIParentDevice?.ID );
                    addDevicePatching ( device );
                }
                else refreshCompletePatching ();
            }
        }

        /// <summary>
        /// Keeps the name drawn on a device's overlays in step with the device, and only while the
        /// window is visible.
        /// </summary>
        private void device_NameChanged ( object sender, String newValue )
        {
            if ( !Visible ) return;
            IDeviceFacade device = sender as IDeviceFacade;
            if ( device == null ) return;
            var overlays = FindOverlays ( device.ID, device.GUIParentDevice == null ? null : device.GUIParentDevice.ID );
            overlays.OfType<DmxDeviceItemOverlay>().ForEach(c=>c.DeviceName = device.Name);
        }
        /// <summary>
        /// Integer division sets the grid to about 130 px per column and 150 px per row. For
        /// example, the designer size of 666 by 416 gives 5 columns and 2 rows.
        /// </summary>
        private void patchMatrix_Resize ( object sender, EventArgs e )
        {
            patchMatrix.Columns = patchMatrix.Width / 130;
            patchMatrix.Rows = patchMatrix.Height / 150;
        }

        /// <summary>
        /// Casts the combo index straight to the enum, so the designer order Dec, %, ‰, Hex must
        /// match the enum's order.
        /// </summary>
        private DmxMatrixItem.EValueNumberFormat SelectedNumberFormat
        {
            get { return (DmxMatrixItem.EValueNumberFormat)listBoxNumberFormat.SelectedIndex; }
        }

        /// <summary>
        /// Applies the format to every item, repaints them, and reformats the text box from the
        /// trackbar's current value.
        /// </summary>
        private void listBoxNumberFormat_SelectedIndexChanged ( object sender, EventArgs e )
        {
            DmxMatrixItem.EValueNumberFormat format = SelectedNumberFormat;
            patchMatrix.Items.OfType<DmxMatrixItem>().ForEach ( c => c.NumberFormat = format );
            patchMatrix.Invalidate ();
            UpdateDMXValueTextBox(dmxValueScrollBar.Value);
        }

        /// <summary>
        /// Sends the trackbar value to every selected channel as absolute addresses. In the
        /// universe view an item in universe 2, channel 5 becomes UNIVERSE_SIZE + 5. In the
        /// channel-only view Universe is null and Channel is already absolute. The window title is
        /// passed as the third argument of setDMXChannel.
        /// </summary>
        private void dmxValueScrollBar_ValueChanged ( object sender, EventArgs e )
        {
            Int32[] dmxaddresses =
                patchMatrix.Items.SelectedItems.OfType<DmxMatrixItem> ().Select ( c => ( c.Universe != null ? ( c.Universe.Value - 1 ) * LumosDMXConstants.UNIVERSE_SIZE : 0 ) + c.Channel ).ToArray ();
            // Clamped to 0..255, the range of a DMX byte. The text box below is updated even when
            // nothing is sent.
            Int32 dmxValue = dmxValueScrollBar.Value.Limit ( 0, 255 );
            if ( dmxaddresses.Length > 0 && ConnectionManager.getInstance().Connected )
            {
                try
                {
                    ICommand cmd = ConnectionManager.getInstance().GuiSession.getCommandInstance( "Kernel", "setDMXChannel" );
                    cmd.execute( dmxaddresses, dmxValue, Text );
                }
                catch ( NotConnectedException ) { }
            }
            UpdateDMXValueTextBox ( dmxValue );
        }

        /// <summary>
        /// Enter parses the text in base 16 for Hex and base 10 for the other formats. Percent and
        /// permille input is clamped to 0..100 and scaled back to 0..255. Assigning the trackbar
        /// raises ValueChanged, which sends the value.
        /// </summary>
        private void tbDmxValue_KeyUp ( object sender, KeyEventArgs e )
        {
            if ( e.KeyCode == Keys.Return )
            {
                try
                {
                    DmxMatrixItem.EValueNumberFormat numberFormat = SelectedNumberFormat;
                    Int32 numberBase = numberFormat == DmxMatrixItem.EValueNumberFormat.Hex ? 16 : 10;
                    // Input that Convert.ToInt32 rejects, such as text still carrying the %
                    // suffix, ends in the empty catch below and leaves the trackbar unchanged. So
                    // does any exception raised while the trackbar value is assigned.
                    Int32 newValue = Convert.ToInt32 ( tbDmxValue.Text, numberBase );
                    if ( numberFormat == DmxMatrixItem.EValueNumberFormat.Percent ||
                        numberFormat == DmxMatrixItem.EValueNumberFormat.Permille )
                    {
                        newValue = newValue.Limit ( 0, 100 );
                        newValue = (Int32)LumosTools.RuleOfThree ( newValue, 100, 0, 255, 0 );
                    }
                    dmxValueScrollBar.Value = newValue;
                }
                catch
                {
                }
            }
        }

        #region Disposed Elements

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose ( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose ();
            }
            // The trackbar helper is released through DisposeControl whatever the disposing flag,
            // before the base class tears down the window.
            DisposeControl ();
            base.Dispose ( disposing );
        }

        /// <summary>
        /// Builds and lays out the controls. Several settings are read elsewhere: the order of the
        /// view and number-format items, the trackbar maximum, and the timer interval that drives
        /// all value updates.
        /// </summary>
        private void InitializeComponent ()
        {
            components = new System.ComponentModel.Container ();
            ComponentResourceManager resources = new ComponentResourceManager ( typeof ( DmxOutputPatching ) );
            DMXOutputToolStrip = new LumosControls.Controls.ToolStrip.LumosToolStrip ();
            dmxInOut = new LumosToolStripButton ();
            toolStripLabel1 = new LumosToolStripLabel ();
            activeToolsListBox = new LumosToolStripComboBox ();
            toolStripSeparator1 = new ToolStripSeparator ();
            toolStripLabel2 = new LumosToolStripLabel ();
            universeListBox = new LumosToolStripComboBox ();
            toolStripLabel3 = new LumosToolStripLabel ();
            listBoxView = new LumosToolStripComboBox ();
            toolStripLabel4 = new LumosToolStripLabel ();
            listBoxNumberFormat = new LumosToolStripComboBox ();
            groupBox1 = new LumosGroupBox ();
            activeToolsPanel = new FlowLayoutPanel ();
            toolStripContainer1 = new ToolStripContainer ();
            tableLayoutPanel1 = new TableLayoutPanel ();
            patchMatrix = new PatchMatrixControl ();
            dmxValueScrollBar = new LumosTrackBar ();
            tbDmxValue = new LumosTextBox_v2 ();
            updateTimer = new Timer ( components );
            DMXOutputToolStrip.SuspendLayout ();
            groupBox1.SuspendLayout ();
            toolStripContainer1.ContentPanel.SuspendLayout ();
            toolStripContainer1.TopToolStripPanel.SuspendLayout ();
            toolStripContainer1.SuspendLayout ();
            tableLayoutPanel1.SuspendLayout ();
            ( (ISupportInitialize)dmxValueScrollBar ).BeginInit ();
            SuspendLayout ();
            // 
            // DMXOutputToolStrip
            // 
            DMXOutputToolStrip.Dock = DockStyle.None;
            DMXOutputToolStrip.ImageScalingSize = new Size ( 20, 20 );
            DMXOutputToolStrip.Items.AddRange ( new ToolStripItem[] {
                dmxInOut,
                toolStripLabel1,
                activeToolsListBox,
                toolStripSeparator1,
                toolStripLabel2,
                universeListBox,
                toolStripLabel3,
                listBoxView,
                toolStripLabel4,
                listBoxNumberFormat } );
            DMXOutputToolStrip.Location = new Point ( 0, 0 );
            DMXOutputToolStrip.Name = "DMXOutputToolStrip";
            DMXOutputToolStrip.Size = new Size ( 715, 25 );
            DMXOutputToolStrip.Stretch = true;
            DMXOutputToolStrip.TabIndex = 2;
            DMXOutputToolStrip.Text = "toolStrip1";
            // 
            // dmxInOut
            // 
            dmxInOut.AutoSize = false;
            dmxInOut.BackColor = SystemColors.HotTrack;
            dmxInOut.DisplayStyle = ToolStripItemDisplayStyle.Text;
            dmxInOut.Image = (Image)resources.GetObject ( "dmxInOut.Image" );
            dmxInOut.ImageTransparentColor = Color.Magenta;
            dmxInOut.Name = "dmxInOut";
            dmxInOut.Size = new Size ( 32, 22 );
            dmxInOut.Text = "Out";
            dmxInOut.ToolTipText = "switch DMX in/out";
            dmxInOut.Click += dmxInOut_Click;
            // 
            // toolStripLabel1
            // 
            toolStripLabel1.Name = "toolStripLabel1";
            toolStripLabel1.Size = new Size ( 39, 22 );
            toolStripLabel1.Text = "Filter: ";
            // 
            // activeToolsListBox
            // 
            activeToolsListBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // This "all" entry is a plain string, so removeActiveControl never removes it along
            // with the legend bags.
            activeToolsListBox.Items.AddRange ( new object[] { "all" } );
            activeToolsListBox.Name = "activeToolsListBox";
            activeToolsListBox.Size = new Size ( 75, 25 );
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new Size ( 6, 25 );
            // 
            // toolStripLabel2
            // 
            toolStripLabel2.Name = "toolStripLabel2";
            toolStripLabel2.Size = new Size ( 58, 22 );
            toolStripLabel2.Text = " Universe:";
            // 
            // universeListBox
            // 
            universeListBox.DropDownStyle = ComboBoxStyle.DropDownList;
            universeListBox.Name = "universeListBox";
            universeListBox.Size = new Size ( 75, 25 );
            universeListBox.SelectedIndexChanged += universeListBox_SelectedIndexChanged;
            // 
            // toolStripLabel3
            // 
            toolStripLabel3.Name = "toolStripLabel3";
            toolStripLabel3.Size = new Size ( 35, 22 );
            toolStripLabel3.Text = "View:";
            // 
            // listBoxView
            // 
            listBoxView.DropDownStyle = ComboBoxStyle.DropDownList;
            // Index 0 here is what DisplayUniverse treats as the universe view.
            listBoxView.Items.AddRange ( new object[] { "Universe.Channel", "Channel Only" } );
            listBoxView.Name = "listBoxView";
            listBoxView.Size = new Size ( 121, 25 );
            listBoxView.SelectedIndexChanged += listBoxView_SelectedIndexChanged;
            // 
            // toolStripLabel4
            // 
            toolStripLabel4.Name = "toolStripLabel4";
            toolStripLabel4.Size = new Size ( 95, 22 );
            toolStripLabel4.Text = "Number Format:";
            // 
            // listBoxNumberFormat
            // 
            listBoxNumberFormat.DropDownStyle = ComboBoxStyle.DropDownList;
            // This order maps to DmxMatrixItem.EValueNumberFormat through the cast in
            // SelectedNumberFormat.
            listBoxNumberFormat.Items.AddRange ( new object[] { "Dec", "%", "‰", "Hex" } );
            listBoxNumberFormat.Name = "listBoxNumberFormat";
            listBoxNumberFormat.Size = new Size ( 121, 25 );
            listBoxNumberFormat.SelectedIndexChanged += listBoxNumberFormat_SelectedIndexChanged;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add ( activeToolsPanel );
            groupBox1.Dock = DockStyle.Bottom;
            groupBox1.Location = new Point ( 0, 420 );
            groupBox1.Name = "groupBox1";
            groupBox1.Padding = new Padding ( 2 );
            groupBox1.Size = new Size ( 715, 40 );
            groupBox1.TabIndex = 3;
            groupBox1.TabStop = false;
            groupBox1.Text = "active Tools";
            // 
            // activeToolsPanel
            // 
            activeToolsPanel.Dock = DockStyle.Fill;
            activeToolsPanel.Location = new Point ( 2, 15 );
            activeToolsPanel.Margin = new Padding ( 2 );
            activeToolsPanel.Name = "activeToolsPanel";
            activeToolsPanel.Size = new Size ( 711, 20 );
            activeToolsPanel.TabIndex = 0;
            // 
            // toolStripContainer1
            // 
            toolStripContainer1.ContentPanel.Controls.Add ( tableLayoutPanel1 );
            toolStripContainer1.ContentPanel.Controls.Add ( groupBox1 );
            toolStripContainer1.ContentPanel.Margin = new Padding ( 2 );
            toolStripContainer1.ContentPanel.Size = new Size ( 715, 457 );
            toolStripContainer1.Dock = DockStyle.Fill;
            toolStripContainer1.LeftToolStripPanelVisible = false;
            toolStripContainer1.Location = new Point ( 0, 0 );
            toolStripContainer1.Margin = new Padding ( 2 );
            toolStripContainer1.Name = "toolStripContainer1";
            toolStripContainer1.RightToolStripPanelVisible = false;
            toolStripContainer1.Size = new Size ( 715, 482 );
            toolStripContainer1.TabIndex = 4;
            toolStripContainer1.Text = "toolStripContainer1";
            toolStripContainer1.TopToolStripPanel.Controls.Add ( DMXOutputToolStrip );
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add ( new ColumnStyle ( SizeType.Absolute, 45F ) );
            tableLayoutPanel1.ColumnStyles.Add ( new ColumnStyle ( SizeType.Percent, 100F ) );
            // The trackbar sits above the value box in the narrow 45 px first column, and the
            // matrix spans both rows of the second column.
            tableLayoutPanel1.Controls.Add ( patchMatrix, 1, 0 );
            tableLayoutPanel1.Controls.Add ( dmxValueScrollBar, 0, 0 );
            tableLayoutPanel1.Controls.Add ( tbDmxValue, 0, 1 );
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Location = new Point ( 0, 0 );
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.RowStyles.Add ( new RowStyle ( SizeType.Percent, 100F ) );
            tableLayoutPanel1.RowStyles.Add ( new RowStyle ( SizeType.Absolute, 32F ) );
            tableLayoutPanel1.Size = new Size ( 715, 420 );
            tableLayoutPanel1.TabIndex = 5;
            // 
            // patchMatrix
            // 
            patchMatrix.AllowOverlayMovement = false;
            // With these flags set, overlays stay fixed at their device addresses and selecting an
            // overlay leaves channel selection unchanged.
            patchMatrix.AutoSelectItemsOnOverlaySelection = false;
            patchMatrix.Columns = 6;
            patchMatrix.Dock = DockStyle.Fill;
            patchMatrix.Location = new Point ( 47, 2 );
            patchMatrix.Margin = new Padding ( 2 );
            patchMatrix.Name = "patchMatrix";
            tableLayoutPanel1.SetRowSpan ( patchMatrix, 2 );
            patchMatrix.Size = new Size ( 666, 416 );
            patchMatrix.TabIndex = 0;
            patchMatrix.Text = "Patch";
            patchMatrix.Resize += patchMatrix_Resize;
            // 
            // dmxValueScrollBar
            // 
            dmxValueScrollBar.BackColor = SystemColors.Control;
            dmxValueScrollBar.Dock = DockStyle.Fill;
            dmxValueScrollBar.Location = new Point ( 2, 2 );
            dmxValueScrollBar.Margin = new Padding ( 2 );
            // 255 is the highest DMX value and the upper bound dmxValueScrollBar_ValueChanged
            // clamps to.
            dmxValueScrollBar.Maximum = 255;
            dmxValueScrollBar.Name = "dmxValueScrollBar";
            dmxValueScrollBar.Orientation = Orientation.Vertical;
            dmxValueScrollBar.Size = new Size ( 41, 384 );
            dmxValueScrollBar.TabIndex = 4;
            dmxValueScrollBar.TickFrequency = 26;
            dmxValueScrollBar.TickStyle = TickStyle.Both;
            // 
            // tbDmxValue
            // 
            tbDmxValue.Location = new Point ( 3, 391 );
            tbDmxValue.Name = "tbDmxValue";
            tbDmxValue.Size = new Size ( 39, 20 );
            tbDmxValue.TabIndex = 5;
            tbDmxValue.Text = "0";
            tbDmxValue.TextAlign = HorizontalAlignment.Center;
            tbDmxValue.KeyUp += tbDmxValue_KeyUp;
            // 
            // updateTimer
            // 
            updateTimer.Enabled = true;
            // A 10 ms interval means buffered values show up on screen almost at once.
            updateTimer.Interval = 10;
            updateTimer.Tick += updateTimer_Tick;
            // 
            // DmxOutputPatching
            // 
            AutoScaleDimensions = new SizeF ( 6F, 13F );
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size ( 715, 482 );
            Controls.Add ( toolStripContainer1 );
            Font = new Font ( "Microsoft Sans Serif", 13F, FontStyle.Regular, GraphicsUnit.Pixel, ( (byte)( 0 ) ) );
            Icon = (Icon)resources.GetObject ( "$this.Icon" );
            Location = new Point ( 0, 0 );
            MainFormMenu = MenuType.Windows;
            Margin = new Padding ( 2 );
            MaximizeBox = false;
            MenuIconKey = "table2_16";
            MinimumSize = new Size ( 79, 85 );
            Name = "DmxOutputPatching";
            TabText = "Channel Overview";
            Text = "Channel Overview";
            VisibleChanged += DmxOutputPatching_VisibleChanged;
            DMXOutputToolStrip.ResumeLayout ( false );
            DMXOutputToolStrip.PerformLayout ();
            groupBox1.ResumeLayout ( false );
            toolStripContainer1.ContentPanel.ResumeLayout ( false );
            toolStripContainer1.TopToolStripPanel.ResumeLayout ( false );
            toolStripContainer1.TopToolStripPanel.PerformLayout ();
            toolStripContainer1.ResumeLayout ( false );
            toolStripContainer1.PerformLayout ();
            tableLayoutPanel1.ResumeLayout ( false );
            tableLayoutPanel1.PerformLayout ();
            ( (ISupportInitialize)dmxValueScrollBar ).EndInit ();
            ResumeLayout ( false );
        }

        private LumosControls.Controls.ToolStrip.LumosToolStrip DMXOutputToolStrip;
        private LumosToolStripLabel toolStripLabel1;
        private LumosToolStripComboBox activeToolsListBox;
        private GroupBox groupBox1;
        private ToolStripSeparator toolStripSeparator1;
        private LumosToolStripLabel toolStripLabel2;
        private LumosToolStripComboBox universeListBox;
        private ToolStripContainer toolStripContainer1;
        private FlowLayoutPanel activeToolsPanel;
        private LumosToolStripButton dmxInOut;
        private Timer updateTimer;
        private PatchMatrixControl patchMatrix;
        private LumosToolStripLabel toolStripLabel3;
        private LumosToolStripComboBox listBoxView;
        private LumosTrackBar dmxValueScrollBar;
        private LumosToolStripLabel toolStripLabel4;
        private LumosToolStripComboBox listBoxNumberFormat;
        private TableLayoutPanel tableLayoutPanel1;
        private LumosTextBox_v2 tbDmxValue;
        /// <summary>
        /// Owns the update timer and is disposed in Dispose when disposing is true.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #endregion

        /// <summary>
        /// The T attributes give the translation key for the toggle button's text. dmxInOut_Click
        /// passes ToString() of the current mode as the default text.
        /// </summary>
        private enum DmxMode
        {
            [T("DmxOutputPatching.dmxInOut.Text", "In")]
            In,
            [T("DmxOutputPatching.dmxInOut.Text", "Out")]
            Out
        }
    }
}
