/*
 * Edits the colour of a device property in a drop-down ColorControl and paints a colour swatch
 * next to the value in the grid. EditValue builds colour wheels from the property's
 * sub-properties, shows the drop-down and returns the final choice as a ColorFannedValue. While
 * the drop-down is open, each change is stored in timerBackup, and a 50 ms UI timer writes the
 * latest stored value into the grid property. Rapid changes therefore reach the property at most
 * once per tick. A lock on this guards that hand-off between the change handler, the timer and the
 * closing code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using LumosControls.FanningControls;
using LumosLIB.Kernel.Log;
using LumosLIB.Kernel.Scene.Fanning;
using LumosLIB.Tools;
using System.Linq;
using org.symefen.lumos.Kernel.PropertyType;
using LumosLIB.GUI.Windows.PropertyGrid;
using Lumos.GUI.Facade.DeviceProperties;
using Lumos.GUI.Themes;

namespace Lumos.GUI.Controls.PropertyGrid.UIEditor
{
    /// <summary>
    /// Der UIEditor für das Farbauswahlfeld. Hier werden für die Anzeige notwendigen Daten vorbereitet und eine ColorControl angezeigt. <br/>
    /// Sobald eine neue Farbe gewählt wurde, wird sie zurück gemeldet in ein ColorFannedValue zurück gemeldet.
    /// 
    /// </summary>
    public class ColorControlEditor : AbstractUIEditor<IDevicePropertyFacade>
    {
        #region properties

        private static readonly ILumosLog log = LumosLogger.getInstance(typeof(ColorControlEditor));

        /// <summary>
        /// Runs from construction until Dispose; a tick does nothing while no value is pending or
        /// no editor is set.
        /// </summary>
        private readonly System.Windows.Forms.Timer timer;
        /// <summary>
        /// Latest changed value not yet written to the property; null means nothing is pending.
        /// </summary>
        private ColorFannedValue timerBackup;
        #endregion

        #region constructor
        public ColorControlEditor()
        {
            timer = new System.Windows.Forms.Timer();
            timer.Tick += new EventHandler(timer_Tick);
            timer.Interval = 50;
            timer.Enabled = true;
        }
        #endregion

        #region methods
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override bool GetPaintValueSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override void PaintValue(PaintValueEventArgs e)
        {
            if (e.Value is ColorFannedValue)
            {
                ColorFannedValue cfv = e.Value as ColorFannedValue;
                ColorTools.DrawColorFannedValue(cfv, e.Graphics, e.Bounds);
            }
            else if (e.Value is EnumColor)
            {
                // An EnumColor is converted explicitly to a System.Drawing.Color and drawn as a
                // single-colour swatch.
                System.Drawing.Color c = (System.Drawing.Color)(EnumColor)e.Value;
                ColorTools.DrawColorValues(new[] { c }, null, e.Graphics, e.Bounds, null);
            }
            else if (e.Value != null)
            {
                // Other non-null types are only logged and nothing is painted; a null value paints
                // nothing.
                log.Debug("Strange Color Value: " + e.Value.GetType());
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService edSvc = null;
            Initialize(context);

            // Each sub-property that has enum values becomes one wheel, holding those values as
            // EnumColor with its ProgrammerValue selected. With no target or no device group the
            // list stays empty.
            var wheels = new List<ColorControl.WheelValues>();
            if (Target != null && Target.DeviceGroup != null)
            {
                foreach (var macro in Target.GUISubProperties)
                {
                    var enums = macro.EnumValues;
                    if (enums.NotEmpty())
                    {
                        var l = enums.Cast<EnumColor>().ToList();
                        wheels.Add(new ColorControl.WheelValues(l, (EnumColor)macro.ProgrammerValue));
                    }
                }
            }

            if (provider != null)
            {
                edSvc = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            }

            if (edSvc != null)
            {
                var colorControl = new ColorControl(value as ColorFannedValue, value as EnumColor, edSvc, wheels);
                ThemeManager.SetThemeInAllControlsTools(colorControl, Theme);
                colorControl.ValuesChanged += ColorControl_ColorChanged;
                // DropDownControl blocks until the drop-down closes, so the lines after it run
                // once editing is over.
                edSvc.DropDownControl(colorControl);
                ColorFannedValue result = ColorFannedValue.FromOperatorAndValues(colorControl.Operator, colorControl.Values);
                colorControl.ValuesChanged -= ColorControl_ColorChanged;
                colorControl.Dispose();
                lock (this)
                {
                    // Clears any pending value, so the timer writes nothing more after the final
                    // result is returned.
                    timerBackup = null;
                }
                // With the editor cleared, both the change handler and the timer stop writing to
                // the property.
                DropEditor();
                value = result;
            }
            return value;
        }

        /// <summary>
        /// Wird aufgerufen, wenn eine Farbe geändert wird.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void ColorControl_ColorChanged(object sender, EventArgs args)
        {
            var origin = sender as ColorControl;
            // Changes are recorded only while an editor is set, which lasts from Initialize with a
            // grid context until DropEditor.
            if (Editor != null && origin != null)
            {
                ColorFannedValue newValue = ColorFannedValue.FromOperatorAndValues(origin.Operator, origin.Values);
                lock (this)
                {
                    timerBackup = newValue;
                }
            }
        }

        void timer_Tick(object sender, EventArgs e)
        {
            // The unlocked test is a quick exit. The value is then taken and cleared under the
            // lock, and the null check below covers a clear made in between.
            if (timerBackup == null || Editor == null) return;
            ColorFannedValue val = null;
            lock (this)
            {
                val = timerBackup;   
                timerBackup = null;
            }
            if (val != null)
            {
                // Writes through the in-place editor's property enumerator, so the grid updates
                // while the drop-down is still open.
                Editor.OwnerPropertyEnumerator.Property.Value.SetValue(val);
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly")]
        public override void Dispose()
        {
            // The base call removes the theme subscription, and disposing the timer stops further
            // ticks.
            base.Dispose();
            timer.Dispose();
        }
        #endregion
    }
}
