/*
 * Reads a cell's first draw value as a float, as the base of the numeric cell wrappers.
 */
using System;
using LumosLIB.Tools;

namespace org.symefen.lumos.XNAViews.ListView.Mode.DataGrid {
    public class NummericWrapper : CellValueWrapper {
        public float Numeric {
            get {
                // A null or empty list gives 0; otherwise the first item must be a boxed float,
                // since unboxing does not convert other numeric types.
                if (LumosTools.Empty(LumosTools.NullToEmpty(DrawValues))) return 0f;
                return (float)DrawValues[0];
            }
        }
        public NummericWrapper(object value, Func<object, string> drawStringDelegate, Func<object, object[]> drawValueDelegate)
            : base(value, drawStringDelegate, drawValueDelegate) {
        }
    }
}
