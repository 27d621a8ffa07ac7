/*
 * Shows one DMX input-to-output mapping as a grid row, with two address cells filled from the
 * mapping's In and Out values when the row is built.
 */
using System;
using System.Windows.Forms;
using Lumos.GUI.Controls.DataGrid;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.DMX;

namespace Lumos.GUI.Windows.dmxOutput
{
    class MappingRow : DataGridViewRow
    {
        public readonly DMXIn_2_OutMapping Mapping;

        readonly DataGridViewLumosTextBoxCell dmxInCell = new DataGridViewLumosTextBoxCell();
        readonly DataGridViewLumosTextBoxCell dmxOutCell = new DataGridViewLumosTextBoxCell();

        public MappingRow(DMXIn_2_OutMapping mapping)
        {
            this.Mapping = mapping;
            // The input cell is added first, so it sits in the first column and the output cell in
            // the second.
            Cells.Add(dmxInCell);
            Cells.Add(dmxOutCell);

            dmxInCell.ValueType = typeof(DMXAddress);
            dmxInCell.Value = Mapping.In;

            dmxOutCell.ValueType = typeof(DMXAddress);
            dmxOutCell.Value = Mapping.Out;
        }
    }
}
