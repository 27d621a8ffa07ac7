/*
 * Grid validator that rejects fanned-value containers reporting isValid as false and accepts every
 * other value, null included. Only IFannedValueContainer values are inspected. The modify flag is
 * ignored, and the validator holds no state.
 */
using System.Diagnostics.CodeAnalysis;
using LumosLIB.Kernel.Log;
using LumosLIB.Kernel.Scene.Fanning;
using VisualHint.SmartPropertyGrid;

namespace Lumos.GUI.Controls.PropertyGrid.Validator
{
    public class LumosValidatorFannedValue : PropertyValidatorBase
    {
        #region constructor
        public LumosValidatorFannedValue()
        {
        }
		#endregion

		#region methods
        public override bool Check(object value, bool modify)
        {
            var result = true;
            if (value is IFannedValueContainer)
            {
                var temp = (IFannedValueContainer)value;
                result = temp.isValid;
            }
            return result;
        }
		#endregion
    }
}
