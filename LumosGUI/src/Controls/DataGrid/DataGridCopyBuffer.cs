/*
 * Immutable pair of a cell type and a value with value-based equality, so two buffers compare
 * equal when both type and value are equal.
 */
using System;

namespace Lumos.GUI.Controls.DataGrid
{
    public class DataGridCopyBuffer
    {
        public readonly Type CellType;
        public readonly object Value;

        public DataGridCopyBuffer(Type cellType, object value)
        {
            CellType = cellType;
            Value = value;
        }

        public override bool Equals(object obj)
        {
            if (obj is DataGridCopyBuffer)
            {
                var o = (DataGridCopyBuffer)obj;
                return Object.Equals(o.CellType, CellType) && Object.Equals(o.Value, Value);
            }
            return false;
        }

        public override int GetHashCode()
        {
            int h2 = 0;
            if (Value != null)
                h2 = Value.GetHashCode();
            // CellType must be non-null here; a null Value counts as 0, e.g. type hash 10 and
            // value hash 4 give 34.
            return CellType.GetHashCode() * 3 + h2;
        }

        public override string ToString()
        {
            string v = "null";
            if (Value != null)
                v = Value.ToString();
            return "CellType: " + CellType.ToString() + ", Value: " + v;
        }
    }
}
