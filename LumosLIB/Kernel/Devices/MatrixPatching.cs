/*
 * Holds a grid of ints with the given number of rows and columns; every cell starts at zero.
 */
using System;

namespace org.symefen.lumos.Kernel.Devices
{
    /// <summary>Which matrix cell each pixel of a device drives.</summary>
    [Serializable]
    public class MatrixPatching
    {
        public MatrixPatching(int rows, int columns)
        {
            Cells = new int[rows, columns];
        }

        public int[,] Cells { get; private set; }

        public MatrixPatching clone()
        {
            var m = (MatrixPatching)MemberwiseClone();
            // MemberwiseClone copies only the array reference, so the array is cloned as well to
            // give the copy its own cells; a change to one grid then does not show in the other.
            m.Cells = (int[,])Cells.Clone();
            return m;
        }
    }
}
