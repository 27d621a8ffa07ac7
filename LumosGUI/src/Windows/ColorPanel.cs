/*
 * Lets the user set the color of the session's selected device group through an HSV picker, a tab
 * of the group's enumerated colors and a tab of default colors from a named item list. When the
 * selected group changes, refreshSelectedGroup finds the group's first COLOR and MATRIX
 * properties, subscribes to the color property's programmer-value changes, and shows or hides the
 * two swatch tabs. User edits go the other way: picker changes and swatch presses write a color
 * value to the color property and a filled matrix to the matrix property. Incoming values are
 * pushed into the picker with its change handler detached so they are not written back, and the
 * updating flag blocks writes while the panel reloads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.Facade;
using Lumos.GUI.Facade.Devices;
using Lumos.GUI.Facade.DeviceProperties;
using Lumos.GUI.Settings;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.DeviceProperties;
using org.symefen.lumos.Kernel.HAL.Lists;
using org.symefen.lumos.Kernel.PropertyType;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.Controls.PropertyGrid.Converter;
using LumosControls.Controls;
using LumosLIB.GUI.Windows;
using LumosLIB.GUI.Windows.PropertyGrid;
using LumosLIB.Kernel.Scene.Fanning;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Settings;

namespace Lumos.GUI.Windows
{
    public class ColorPanel : AbstractPropertyPanel
    {
        private readonly HSBColorPicker2 cp;
        private readonly EnumColorControl ecc;
        private readonly EnumColorControl eccDefault;
        private LumosTabControl tabControlColors;
        private LumosTabPage tabPageHsv;
        private LumosTabPage tabPageColors;
        private LumosTabPage tabPageDefaultColors;
        /// <summary>
        /// Set only after every caption in TranslateForm has been assigned without an exception.
        /// </summary>
        private bool IsInitTranslated { get; set; }

        /// <summary>
        /// Replaces the designer captions with translated ones; if a lookup throws, the warning is
        /// logged and the captions not yet reached keep their designer text.
        /// </summary>
        private void TranslateForm()
        {
            try {
                tabPageHsv.Text = T._p("ColorPanel.tabPageHsv.Text", "HSV");
                tabPageColors.Text = T._p("ColorPanel.tabPageColors.Text", "Colors");
                tabPageDefaultColors.Text = T._p("ColorPanel.tabPageDefaultColors.Text", "Default Colors");

                Text = T._p("ColorPanel.Text", "Color");
                TabText = T._p("ColorPanel.TabText", "Color");
                IsInitTranslated = true;
            } catch (Exception ex) {
                log.Warn("Unable to Translate Form: {0}", ex, ex.Message);
            }
        }

        /// <summary>
        /// First COLOR property of the selected group, or null when the group has none; while set,
        /// this panel is subscribed to its ProgrammerValueChanged.
        /// </summary>
        private IDevicePropertyFacade _colorFacade = null;
        /// <summary>
        /// First MATRIX property of the selected group; every color choice is written to it as a
        /// whole matrix of one color.
        /// </summary>
        private IDevicePropertyFacade _matrixFacade = null;
        /// <summary>
        /// Fill dimensions for the matrix, copied from the matrix property's upper bound in
        /// refreshSelectedGroup and only used while _matrixFacade is set.
        /// </summary>
        private int _rows = 1, _columns = 1;

        /// <summary>
        /// True while refreshSelectedGroup rebuilds the panel, so ColorChanged and ColorPressed do
        /// not write values back into the properties being loaded.
        /// </summary>
        private volatile bool updating = false;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// InitializeComponent must run first because TranslateForm and the control setup below use
        /// the tab pages it creates.
        /// </summary>
        public ColorPanel()
        {
            InitializeComponent();

            // Windows Language
            TranslateForm();

            // hsv control
            cp = new HSBColorPicker2();
            // The picker is not docked; tabPageHsv_SizeChanged sizes and centers it.
            tabPageHsv.Controls.Add(cp);
            cp.Enabled = false;
            cp.Padding = new Padding(0);
            cp.Margin = new Padding(0);
            cp.SelectedColorChanged += ColorChanged;

            ecc = new EnumColorControl();
            tabPageColors.Controls.Add(ecc);
            ecc.Dock = DockStyle.Fill;
            ecc.Enabled = false;
            ecc.Padding = new Padding(0);
            ecc.Margin = new Padding(0);
            ecc.ColorPressed += ColorPressed;

            // default colors
            eccDefault = new EnumColorControl();
            tabPageDefaultColors.Controls.Add(eccDefault);
            eccDefault.Dock = DockStyle.Fill;
            eccDefault.Enabled = false;
            eccDefault.Padding = new Padding(0);
            eccDefault.Margin = new Padding(0);
            eccDefault.ColorPressed += ColorPressed;

            //remove the color tab page until a color programmer is loaded
            tabControlColors.TabPages.Remove(tabPageColors);
            tabControlColors.TabPages.Remove(tabPageDefaultColors);
            tabControlColors.Enabled = false;
        }

        /// <summary>
        /// Starts following the session's selected group; connectionClosing removes the same
        /// handler.
        /// </summary>
        public override void connectionEstablished()
        {
            base.connectionEstablished();
            ISessionFacade session = ConnectionManager.getInstance().GuiSession;
            session.SelectedDeviceGroupChanged += onSelectedDeviceGroupChanged;
        }

        public override void connectionClosing()
        {
            base.connectionClosing();
            ISessionFacade session = ConnectionManager.getInstance().GuiSession;
            if (session != null)
            {
                session.SelectedDeviceGroupChanged -= onSelectedDeviceGroupChanged;
            }
        }

        /// <summary>
        /// Writes the picker's color to the selected group when the user changes it.
        /// </summary>
        private void ColorChanged(Object sender, EventArgs args)
        {
            if (!updating)
            {
                if (_colorFacade != null)
                {
                    // Detached during the write so the property's change event does not call back
                    // into the picker with the value just set.
                    _colorFacade.ProgrammerValueChanged -= colorFacade_ProgrammerValueChanged;
                    // An existing ColorFannedValue only has its "color" sub-value replaced,
                    // keeping the rest of that value; otherwise a new value is built from the
                    // color.
                    var previous = _colorFacade.ProgrammerValue as ColorFannedValue;
                    if (previous != null)
                    {
                        ((ILumosValue)previous).SetSubValue("color", cp.CurrentColor);
                        _colorFacade.ProgrammerValue = previous;
                    }
                    else
                    {
                        _colorFacade.ProgrammerValue = ColorFannedValue.FromLumosColor(new LumosColor() { ColorValue = cp.CurrentColor });
                    }
                    _colorFacade.ProgrammerValueChanged += colorFacade_ProgrammerValueChanged;
                }

                if (_matrixFacade != null)
                {
                    // Fills every cell of a _rows by _columns matrix with the picker color, for
                    // example 2 by 4 gives 8 cells of that color.
                    _matrixFacade.ProgrammerValue = Matrix.FromColor(_rows, _columns, cp.CurrentColor);
                }
            }
        }

        /// <summary>
        /// Handles a swatch press from either swatch tab.
        /// </summary>
        private void ColorPressed(object sender, EnumColorEventArgs e)
        {
            if (!updating)
            {
                // The picker is updated silently first so its own change handler does not write
                // the color a second time.
                if (_colorFacade != null || _matrixFacade != null)
                    UpdateColorPickerWithoutColorChangeEventFired(e.Color.ColorColor);
                if (_colorFacade != null)
                    _colorFacade.ProgrammerValue = e.Color.ToWheellessValue();
                if (_matrixFacade != null)
                    _matrixFacade.ProgrammerValue = Matrix.FromColor(_rows, _columns, e.Color.ColorColor);
            }
        }

        /// <summary>
        /// Unsubscribes before dropping the reference so the previous group's property stops
        /// updating the picker.
        /// </summary>
        protected override void ClearAllFacades()
        {
            if (_colorFacade != null)
                _colorFacade.ProgrammerValueChanged -= colorFacade_ProgrammerValueChanged;
            _colorFacade = null;
            _matrixFacade = null;
        }

        /// <summary>
        /// Rebuilds the panel for the session's selected group; does nothing when not connected.
        /// </summary>
        private void refreshSelectedGroup()
        {
            if (!ConnectionManager.getInstance().Connected)
                return;
            updating = true;
            ISessionFacade session = ConnectionManager.getInstance().GuiSession;
            IDeviceGroupFacade selectedDeviceGroup = session.SelectedDeviceGroup;
            ClearAllFacades();

            if (selectedDeviceGroup != null)
            {
                //HSV Wheel
                _colorFacade = selectedDeviceGroup.GUIProperties.FirstOrDefault(c => c.PropertyType == EPropertyType.COLOR);
                // Stays true unless the color property offers enumerated colors, in which case the
                // Colors tab is kept.
                bool removeColorTab = true;

                if (_colorFacade != null)
                {
                    _colorFacade.ProgrammerValueChanged += colorFacade_ProgrammerValueChanged;
                    // Called once directly so the picker shows the property's current value before
                    // any change event arrives.
                    colorFacade_ProgrammerValueChanged(_colorFacade, _colorFacade.ProgrammerValue);

                    List<EnumColor> colors = new List<EnumColor>();
                    // Gathers enumerated colors from the COLOR sub-properties, skipping ones
                    // already collected from earlier sub-properties.
                    foreach (IDevicePropertyFacade colorProp in _colorFacade.GUISubProperties.Where(c => c.PropertyType == EPropertyType.COLOR))
                    {
                        IEnumerable<IEnumObject> enumColors = colorProp.EnumValues;
                        if (enumColors.NotEmpty())
                            colors.AddRange(enumColors.OfType<EnumColor>().Where(c => !colors.Contains(c)));
                    }
                    if (colors.Count > 0)
                    {
                        if (!tabControlColors.TabPages.Contains(tabPageColors))
                        {
                            // Puts Colors right after HSV: tabs [HSV, Default Colors] give Count
                            // 2, pos 1, and the result [HSV, Colors, Default Colors]; with no tabs
                            // pos is 0.
                            int pos = Math.Min(tabControlColors.TabPages.Count, 1);
                            tabControlColors.TabPages.Insert(pos, tabPageColors);
                        }
                        ecc.LoadColors(colors);
                        removeColorTab = false;
                    }
                }
                _matrixFacade = selectedDeviceGroup.GUIProperties.FirstOrDefault(c => c.PropertyType == EPropertyType.MATRIX);
                if (_matrixFacade != null)
                {
                    // The upper bound is cast to Matrix and its size becomes the fill size used in
                    // ColorChanged and ColorPressed.
                    Matrix bounds = (Matrix)_matrixFacade.UpperBound;
                    _rows = bounds.Rows;
                    _columns = bounds.Columns;
                }
                if (removeColorTab && tabControlColors.TabPages.Contains(tabPageColors))
                    tabControlColors.TabPages.Remove(tabPageColors);
                // Only reached with a selected group; with no group the tab control keeps its
                // previous enabled state.
                tabControlColors.Enabled = _colorFacade != null || _matrixFacade != null;
            }

            // The picker and default swatches work for either property; the enumerated swatches
            // need the color property.
            cp.Enabled = eccDefault.Enabled = _colorFacade != null || _matrixFacade != null;
            ecc.Enabled = _colorFacade != null;

            if (_colorFacade != null || _matrixFacade != null)
                refreshDefaultColorTab();

            updating = false;
        }

        /// <summary>
        /// Keeps the picker square and centered: a 285 by 211 page gives a 211 by 211 picker at Top
        /// 0 and Left 37.
        /// </summary>
        private void tabPageHsv_SizeChanged(object sender, EventArgs e)
        {
            if (cp != null)
            {
                cp.Width = cp.Height = Math.Min(tabPageHsv.Width, tabPageHsv.Height);
                cp.Top = (tabPageHsv.Height - cp.Height) / 2;
                cp.Left = (tabPageHsv.Width - cp.Width) / 2;
            }
        }

        /// <summary>
        /// Loads the Default Colors tab from the item list named in the UI settings.
        /// </summary>
        private void refreshDefaultColorTab()
        {
            if (!ConnectionManager.getInstance().Connected)
                return;
            ISessionFacade session = ConnectionManager.getInstance().GuiSession;
            if (session == null)
                return;

            bool saveDefault = true;
            // An empty or blank setting falls back to the "ColorpickerDefault" list, and
            // saveDefault false marks that the name did not come from the setting.
            string sDefaultItemList = SettingsManager.getInstance().getSetting<String>(ESettingsType.UI, SettingsManager.COLORPICKER_COLORLIST_NAME_SETTING, false);
            if (string.IsNullOrWhiteSpace(sDefaultItemList))
            {
                sDefaultItemList = "ColorpickerDefault";
                saveDefault = false;
            }

            ICommand colorPickerListCommand = session.getLookupCommand("/ItemList/Name/" + sDefaultItemList);
            // The as cast yields null when the lookup returns no item list, which is handled like
            // a list of another type.
            IGUIItemList itemList = colorPickerListCommand.execute() as IGUIItemList;
            bool removeColorTab = true;

            if (itemList != null && itemList.ItemType == typeof(EnumColor))
            {
                List<EnumColor> colors = itemList.Items.OfType<EnumColor>().ToList();
                if (colors.Count > 0)
                {
                    // Added at the end, so it follows HSV and, when present, Colors.
                    if (!tabControlColors.TabPages.Contains(tabPageDefaultColors))
                        tabControlColors.TabPages.Add(tabPageDefaultColors);
                    eccDefault.LoadColors(colors);

                    removeColorTab = false;
                }
            } else if (saveDefault) {
                // A configured name that gives no color list is cleared and the method runs again,
                // so the retry uses the fallback name.
                SettingsManager.getInstance().setSetting(ESettingsType.UI, SettingsManager.COLORPICKER_COLORLIST_NAME_SETTING, string.Empty); // remove setting, if not exist
                refreshDefaultColorTab();
                return;
            }

            if (removeColorTab && tabControlColors.TabPages.Contains(tabPageDefaultColors))
                tabControlColors.TabPages.Remove(tabPageDefaultColors);
        }


        //Selected DeviceGroup has changed
        private void onSelectedDeviceGroupChanged(object sender, EventArgs e)
        {
            // Ignored until the handle exists; OnCreateControl does the first refresh. BeginInvoke
            // queues the refresh on the UI thread when the event comes from another thread.
            if (Created)
            {
                if (InvokeRequired)
                    BeginInvoke((MethodInvoker)refreshSelectedGroup);
                else
                    refreshSelectedGroup();
            }
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            refreshSelectedGroup();
        }

        /// <summary>
        /// Re-reads the color property so the picker matches the new programmer scene.
        /// </summary>
        protected override void OnProgrammerSceneChanged()
        {
            if (_colorFacade != null)
            {
                colorFacade_ProgrammerValueChanged(_colorFacade, _colorFacade.ProgrammerValue);
            }
        }

        /// <summary>
        /// Invoke runs the handler on the UI thread and waits for it.
        /// </summary>
        private void colorFacade_ProgrammerValueChanged(object sender, object newValue)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<object, object>(colorFacade_ProgrammerValueChanged), sender, newValue);
                return;
            }

            Color currentColor;
            // Tries a plain Color first, then a LumosColor; a value that converts to neither
            // leaves the picker unchanged.
            if (!FannedValueConverter.ConvertTo(newValue, out currentColor))
            {
                LumosColor realColor;
                if (!FannedValueConverter.ConvertTo(newValue, out realColor))
                    return;
                currentColor = realColor.ColorValue;
            }
            UpdateColorPickerWithoutColorChangeEventFired(currentColor);
        }

        private void UpdateColorPickerWithoutColorChangeEventFired(Color c)
        {
            // Removing ColorChanged around the assignment keeps a programmatic update from being
            // written back to the properties.
            lock (cp)
            {
                cp.SelectedColorChanged -= ColorChanged; // Temporarily removing any color change event handler and re-add it after updating the colorpicker
                cp.CurrentColor = c;
                cp.SelectedColorChanged += ColorChanged;
            }
        }

        /// <summary>
        /// Disposes the designer container, then the base panel.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout; all three tabs are added here and the constructor removes Colors and
        /// Default Colors until a group supplies colors.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ColorPanel));
            tabControlColors = new LumosTabControl();
            tabPageHsv = new LumosTabPage();
            tabPageColors = new LumosTabPage();
            tabPageDefaultColors = new LumosTabPage();
            tabControlColors.SuspendLayout();
            SuspendLayout();
            // 
            // tabControlColors
            // 
            tabControlColors.Controls.Add(tabPageHsv);
            tabControlColors.Controls.Add(tabPageColors);
            tabControlColors.Controls.Add(tabPageDefaultColors);
            tabControlColors.Dock = DockStyle.Fill;
            tabControlColors.Location = new Point(0, 0);
            tabControlColors.Name = "tabControlColors";
            tabControlColors.SelectedIndex = 0;
            tabControlColors.Size = new Size(293, 244);
            tabControlColors.TabIndex = 0;
            // 
            // tabPageHsv
            // 
            tabPageHsv.Location = new Point(4, 29);
            tabPageHsv.Name = "tabPageHsv";
            tabPageHsv.Padding = new Padding(3);
            tabPageHsv.Size = new Size(285, 211);
            tabPageHsv.TabIndex = 0;
            tabPageHsv.Text = "HSV";
            tabPageHsv.UseVisualStyleBackColor = true;
            tabPageHsv.SizeChanged += tabPageHsv_SizeChanged;
            // 
            // tabPageColors
            // 
            tabPageColors.Location = new Point(4, 29);
            tabPageColors.Name = "tabPageColors";
            tabPageColors.Padding = new Padding(3);
            tabPageColors.Size = new Size(285, 211);
            tabPageColors.TabIndex = 1;
            tabPageColors.Text = "Colors";
            tabPageColors.UseVisualStyleBackColor = true;
            // 
            // tabPageDefaultColors
            // 
            tabPageDefaultColors.Location = new Point(4, 29);
            tabPageDefaultColors.Name = "tabPageDefaultColors";
            tabPageDefaultColors.Size = new Size(285, 211);
            tabPageDefaultColors.TabIndex = 2;
            tabPageDefaultColors.Text = "Default Colors";
            tabPageDefaultColors.UseVisualStyleBackColor = true;
            // 
            // ColorPanel
            // 
            AutoScaleDimensions = new SizeF(8F, 17F);
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(293, 244);
            Controls.Add(tabControlColors);
            Font = new Font("Microsoft Sans Serif", 13F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(0)));
            Icon = (Icon)resources.GetObject("$this.Icon");
            Location = new Point(0, 0);
            MainFormMenu = MenuType.Windows;
            MenuIconKey = "color_wheel";
            Name = "ColorPanel";
            TabText = "Color";
            Text = "Color";
            tabControlColors.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
