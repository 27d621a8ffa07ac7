using System.Windows.Forms;

namespace Lumos.GUI.Controls.DataGrid
{
    /// <summary>
    /// A column that holds a fanned DMX value.
    /// </summary>
    public class FannedValueColumn : DataGridViewColumn
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FannedValueColumn"/> class.
        /// </summary>
        public FannedValueColumn()
            : base(new FannedValueCell() { AllowNull = true })
        {
        }
    }
}
