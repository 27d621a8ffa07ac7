/*
 * A numeric cell that uses NummericWrapper as is, reading its first draw value as a float.
 */
using System;

namespace org.symefen.lumos.XNAViews.ListView.Mode.DataGrid {
    public class FrostWrapper : NummericWrapper {
        public FrostWrapper(object value, Func<object, string> drawStringDelegate, Func<object, object[]> drawValueDelegate)
            : base(value, drawStringDelegate, drawValueDelegate) {
        }
    }
}
