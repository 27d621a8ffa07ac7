/*
 * Grid validator that accepts any non-null value and rejects null; the modify flag is ignored.
 */
using VisualHint.SmartPropertyGrid;

namespace Lumos.GUI.Controls.PropertyGrid.Validator
{
    public class LumosNotNullValidator : PropertyValidatorBase
    {
        public override bool Check(object value, bool modify)
        {
            return value != null;
        }
    }
}
