/*
 * Builds a three-cell grid row for one color, showing its number code, a color swatch and its
 * name, and keeps the same values in read-only fields.
 */
using System.Drawing;
using System.Windows.Forms;
using Lumos.GUI.Controls.DataGrid;
using Lumos.GUI.src.Controls.DataGrid;

namespace Lumos.GUI.Controls.ColorPickDialog2 {
    ///<summary>A row representing a color for the ColorPickDialog.</summary>
    class ColorRow : DataGridViewRow
    {
        ///<summary>The number code representing the color.</summary>
        public readonly string Number;
        ///<summary>The actual color.</summary>
        public readonly Color Color;
        ///<summary>The name of the color.</summary>
        public readonly string Name;

        private readonly DataGridViewLumosTextBoxCell numberCell = new DataGridViewLumosTextBoxCell();
        private readonly DataGridViewColorCell        colorCell  = new DataGridViewColorCell();
        private readonly DataGridViewLumosTextBoxCell nameCell   = new DataGridViewLumosTextBoxCell();
        /// <summary>
        /// Each value is stored twice, in a public field and in its cell, so callers can read
        /// Number, Color and Name without indexing into Cells.
        /// </summary>
        public ColorRow(string number, Color color, string name) {
            Number = number;
            Color = color;
            Name = name;
            numberCell.Value = number;
            colorCell.Color = color;
            nameCell.Value = name;
            // The order of adding fixes each cell's index: number at 0, color at 1, name at 2.
            Cells.Add(numberCell);
            Cells.Add(colorCell);
            Cells.Add(nameCell);
        }
    }
}
