/*
 * Column of scene progress cells that is always read-only and always uses a
 * DataGridViewSceneProgressCell template.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Lumos.GUI.Controls.DataGrid
{
    public class DataGridViewSceneProgressColumn : DataGridViewColumn
    {
        public override Boolean ReadOnly
        {
            get
            {
                // Reading the property forces the base flag to true: the finally block sets it
                // after true has been chosen as the result, so the getter never returns false.
                if (!base.ReadOnly)
                {
                    try
                    {
                        return true;
                    }
                    finally
                    {
                        base.ReadOnly = true;
                    }
                }
                return base.ReadOnly;
            }
            set
            {
                // The assigned value is ignored; setting only ever turns read-only on.
                if (!base.ReadOnly)
                    base.ReadOnly = true;
            }
        }

        private DataGridViewCell cellTemplate = new DataGridViewSceneProgressCell();

        public override DataGridViewCell CellTemplate
        {
            get
            {
                return base.CellTemplate = cellTemplate;
            }

            set
            {
                // The assigned template is ignored; the stored progress cell is always used.
                base.CellTemplate = cellTemplate;
            }
        }

        public DataGridViewSceneProgressColumn() : base()
        {
            CellTemplate = cellTemplate;
            ReadOnly = true;
        }

        public override string ToString()
        {
            return base.ToString().Replace("DataGridViewColumn", "DataGridViewSceneProgressColumn");
        }
    }
}
