/*
 * Text box column whose cell template is always a DataGridViewLumosTextBoxCell; the template
 * setter ignores its value and the getter reassigns the stored template before returning it.
 */
using System;
using System.Windows.Forms;

namespace Lumos.GUI.Controls.DataGrid
{
    public class DataGridViewLumosTextBoxColumn : DataGridViewTextBoxColumn
    {
        private DataGridViewCell cellTemplate = new DataGridViewLumosTextBoxCell();
        public override DataGridViewCell CellTemplate
        {
            get
            {
                return base.CellTemplate = cellTemplate;
            }
            set
            {
                base.CellTemplate = cellTemplate;
            }
        }

        public DataGridViewLumosTextBoxColumn() : base()
        {
            CellTemplate = cellTemplate;
        }

        public override string ToString()
        {
            // Reports the column's own type name in place of the base name.
            return base.ToString().Replace("DataGridViewTextBoxColumn", "DataGridViewLumosTextBoxColumn");
        }
    }
}
