/*
 * A numeric cell with no additions; its value and both delegates go straight to NummericWrapper.
 */
using System;

namespace org.symefen.lumos.XNAViews.ListView.Mode.DataGrid {
    public class IrisWrapper : NummericWrapper {
        public IrisWrapper(object value, Func<object, string> drawStringDelegate, Func<object, object[]> drawValueDelegate)
            : base(value, drawStringDelegate, drawValueDelegate) {
        }
    }
}
