/*
 * Grid editing text box for NumericFannedValue cells: typed text is parsed by the converter,
 * checked by the validator and kept in FannedValue, which is what the grid reads as the formatted
 * value. The mouse wheel steps the stored value and writes it back through UpdateEditText, while
 * text edits re-parse it in handleTextChanged. Text that fails to parse leaves the last good
 * FannedValue in place, and Validating refuses to let focus leave while the text cannot be
 * converted.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using LumosLIB.Kernel.Scene.Fanning;

using Lumos.GUI.Controls.PropertyGrid;
using Lumos.GUI.Controls.PropertyGrid.Validator;
using Lumos.GUI.Controls.PropertyGrid.Converter;

using NativeLumosTools = LumosLIB.Tools.LumosTools;
using org.symefen.lumos.Kernel.Time;

namespace Lumos.GUI.Controls.DataGrid
{
    class DataGridFannedValueUpDown : DataGridAdvancedTextBox
    {
        private static readonly TimeConverter TC = new TimeConverter();

        readonly FannedValueConverter converter = new FannedValueConverter() { ExpectedType = typeof(NumericFannedValue) };
        /// <summary>
        /// Parsed and stepped values are checked against the bounds 0 and Double.MaxValue before
        /// being stored.
        /// </summary>
        readonly LumosValidatorMinMax validator= new LumosValidatorMinMax(0d, Double.MaxValue);

        public DataGridFannedValueUpDown()
        {
            TextChanged += handleTextChanged;
            Validating += handleValidating;
            MouseWheel += handleMouseWheel;
        }

        /// <summary>
        /// When true, empty text clears the value instead of being passed to the converter.
        /// </summary>
        public bool AllowNull { get; set; }

        public bool IsTimeValue
        {
            get { return converter.IsTimeConverter; }
            set { converter.IsTimeConverter = value; }
        }

        public override object EditingControlFormattedValue
        {
            get
            {
                return FannedValue;
            }

            set
            {
                // Order matters: the base setter changes Text, SetFannedValue then stores the
                // value, and UpdateEditText rewrites Text from that stored value.
                base.EditingControlFormattedValue = value;
                SetFannedValue(value);
                UpdateEditText();
            }
        }

        #region input validation & direct source updates

        /// <summary>
        /// Returns false and keeps the previous FannedValue when text cannot be converted or fails
        /// the validator; a NumericFannedValue input is stored as is and null clears the value.
        /// </summary>
        private bool SetFannedValue(object input)
        {
            if (input is NumericFannedValue)
                FannedValue = (NumericFannedValue)input;
            else if (input != null)
            {
                if (AllowNull && string.IsNullOrEmpty(input.ToString()))
                    FannedValue = null;
                else
                {
                    try
                    {
                        NumericFannedValue ev = converter.ConvertFrom(null, null, input.ToString()) as NumericFannedValue;
                        if (validator.Check(ev, true))
                            FannedValue = ev;
                        else
                            return false;
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
            else FannedValue = null;
            return true;
        }

        /// <summary>
        /// Direct access to the parsed value
        /// </summary>
        private NumericFannedValue FannedValue { get; set; }

        #endregion

        #region events

        private void handleTextChanged(Object sender, EventArgs e)
        {
            // Skips re-parsing when Text already matches the stored value's string form, as after
            // UpdateEditText; only a successful parse marks the cell dirty.
            if (EditingControlFormattedValue == null || !NativeLumosTools.EqualsIgnoreText(Text, EditingControlFormattedValue.ToString(), " "))
            {
                if (SetFannedValue(Text))
                {
                    EditingControlValueChanged = true;
                    EditingControlDataGridView.NotifyCurrentCellDirty(true);
                }
            }
        }

        private void handleValidating(Object sender, CancelEventArgs e)
        {
            try
            {
                var v = converter.ConvertFrom(Text);
                // A null conversion result is accepted; a non-fanned result or an exception
                // cancels leaving the control.
                e.Cancel = (v != null && !(v is NumericFannedValue));
            }
            catch
            {
                e.Cancel = true;
            }
        }

        private void handleMouseWheel(object sender, MouseEventArgs e)
        {
            // Integer division turns one wheel notch (120) into 1 and -240 into -2; a partial
            // delta below 120 gives 0.
            if (FannedValue != null)
                handleValueChangedEvent(e.Delta / 120);
        }

        /// <summary>
        /// Alt divides the step by 10 and Shift multiplies it by 10, so pressing both leaves it
        /// unchanged; one notch with Shift becomes 10 before scaling by the factor computed from
        /// the value's entries.
        /// </summary>
        private void handleValueChangedEvent(double delta)
        {
            if ((ModifierKeys & Keys.Alt) == Keys.Alt) // fine control
                delta /= 10;
            if ((ModifierKeys & Keys.Shift) == Keys.Shift) // coarse control
                delta *= 10;

            if (FannedValue != null)
            {
                var minValues = FannedValue.Values.Select(c => (long)c);
                long factor = TC.CalculateMinimumTimeFactor(minValues, 1000);
                delta *= factor;

                NumericFannedValue newValue;
                // Control shifts the fanned value, otherwise delta is added; a result rejected by
                // the validator is discarded without touching the text.
                if ((ModifierKeys & Keys.Control) == Keys.Control)
                    newValue = FannedValue.shift(delta);
                else
                    newValue = FannedValue.add(delta);
                if (validator.Check(newValue, true))
                {
                    FannedValue = newValue;
                    UpdateEditText();
                    EditingControlValueChanged = true;
                    EditingControlDataGridView.NotifyCurrentCellDirty(true);
                }
            }
        }

        #endregion

        protected void UpdateEditText()
        {
            if (EditingControlFormattedValue == null)
                Text = String.Empty;
            else
            {
                var fv = EditingControlFormattedValue as NumericFannedValue;
                // Time values are shown in the "time-flat" format; anything else uses its own
                // ToString.
                if (IsTimeValue && fv != null)
                    Text = fv.ToString("time-flat");
                else
                    Text = EditingControlFormattedValue.ToString();
            }
        }

    }
}
