/*
 * Grid validator that checks a value against optional lower and upper bounds lb and hb. Null
 * passes only when allowNullValue is set. A fanned-value container must be valid, must match the
 * bounds' type and must report being in range. Any other value is converted to double and compared
 * with both ends inclusive. With allowZero, a zero value, or a fanned value in a zero-to-zero
 * range, passes even outside the bounds.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using LumosLIB.Kernel.Log;
using LumosLIB.Kernel.Scene.Fanning;
using VisualHint.SmartPropertyGrid;

namespace Lumos.GUI.Controls.PropertyGrid.Validator
{
    public class LumosValidatorMinMax : PropertyValidatorBase
    {
        #region properties
        readonly object lb;
        readonly object hb;
        readonly bool allowNullValue;
        readonly bool allowZero;
        #endregion

        #region constructors
        public LumosValidatorMinMax(object lb, object hb)
            : this(lb, hb, false, false)
        {
        }

        /// <summary>
        /// Both shorter constructors leave allowNullValue false.
        /// </summary>
        public LumosValidatorMinMax(object lb, object hb, bool allowZero)
            : this(lb, hb, false, allowZero)
        {
        }

        public LumosValidatorMinMax(object lb, object hb, bool allowNullValue, bool allowZero)
        {
            // At least one bound is required; a null bound means no limit on that side.
            if (lb == null && hb == null)
                throw new ArgumentNullException("lb or hb", "at least lb or hb must be set");

            if (lb != null && hb != null && lb.GetType() != hb.GetType())
                throw new ArgumentException("lb and hb must be of the same Type!");

            this.allowNullValue = allowNullValue;
            this.allowZero = allowZero;
            this.hb = hb;
            this.lb = lb;
        }
		#endregion

		#region methods
		public override bool Check(object value, bool modify)
        {
            bool result;
            if (value == null)
                result = allowNullValue;
            else if (value is IFannedValueContainer)
            {
                var temp = (IFannedValueContainer)value;
                result = temp.isValid;
                // A bound's runtime type must equal the container's fanning value type; for
                // example, int bounds reject a container whose values are double.
                result &= lb == null || temp.FanningValuesType == lb.GetType();
                result &= hb == null || temp.FanningValuesType == hb.GetType();

                if (result)
                {
                    try
                    {
                        // A null answer from isInRange counts as in range.
                        result = temp.isInRange(lb, hb) ?? true;
                        if (!result && allowZero)
                        {
                            // Retries with a zero-to-zero range given as doubles.
                            result = temp.isInRange(0d, 0d) ?? true;
                        }
                    }
                    catch
                    {
                        // Any exception from the range checks counts as invalid.
                        result = false;
                    }
                }
            }
            else
            {
                try
                {
                    var nr = Convert.ToDouble(value);
                    // Example: with lb 1 and hb 10, a value of 0 fails unless allowZero is set,
                    // and 10 passes because both ends are inclusive.
                    if (nr == 0 && allowZero)
                        result = true;
                    else
                    {
                        result = (hb == null || nr <= Convert.ToDouble(hb)) && (lb == null || nr >= Convert.ToDouble(lb));
                    }
                }
                catch
                {
                    // Values that cannot be converted to double, such as a non-numeric string,
                    // fail.
                    result = false;
                }
            }
            return result;
        }
		#endregion
    }
}
