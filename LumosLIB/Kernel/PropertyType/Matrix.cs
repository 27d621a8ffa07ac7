/*
 * Holds a two-dimensional grid of colours that can only be made through factories: an empty grid,
 * a grid filled with one colour, or a resized copy of another matrix.
 */
using System;
using System.Drawing;

namespace org.symefen.lumos.Kernel.PropertyType
{
    /// <summary>The colours of a pixel matrix, Rows x Columns.</summary>
    [Serializable]
    public class Matrix
    {
        private Matrix(int rows, int columns)
        {
            // Rows and Columns are read back from this array's size; a negative size throws.
            ColorArray = new Color[rows, columns];
        }

        public int Rows { get { return ColorArray.GetLength(0); } }

        public int Columns { get { return ColorArray.GetLength(1); } }

        public Color[,] ColorArray { get; private set; }

        /// <summary>The size, e.g. "2 x 3" (rows x columns).</summary>
        public override string ToString() { return Rows + " x " + Columns; }

        public static Matrix FromBounds(int rows, int columns)
        {
            return new Matrix(rows, columns);
        }

        /// <summary>
        /// Fills every cell with the same colour; the cells of a FromBounds matrix keep the default
        /// Color value.
        /// </summary>
        public static Matrix FromColor(int rows, int columns, Color color)
        {
            var m = new Matrix(rows, columns);
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < columns; c++)
                    m.ColorArray[r, c] = color;
            return m;
        }

        /// <summary>A matrix of the given size holding the overlapping part of <paramref name="source"/>.</summary>
        public static Matrix FromMatrix(int rows, int columns, Matrix source)
        {
            var m = new Matrix(rows, columns);
            if (source == null) return m;
            // Copies only the overlap, e.g. a 3x2 source into a 2x4 target keeps rows 0-1 and
            // columns 0-1, and the other cells stay at the default value.
            for (int r = 0; r < Math.Min(rows, source.Rows); r++)
                for (int c = 0; c < Math.Min(columns, source.Columns); c++)
                    m.ColorArray[r, c] = source.ColorArray[r, c];
            return m;
        }
    }
}
