/*
 * A numeric cell whose value bounds use an aspect ratio of 2 instead of the inherited one.
 */
using System;

namespace org.symefen.lumos.XNAViews.ListView.Mode.DataGrid {
    public class FocusWrapper : NummericWrapper {
        public FocusWrapper(object value, Func<object, string> drawStringDelegate, Func<object, object[]> drawValueDelegate)
            : base(value, drawStringDelegate, drawValueDelegate) {
            ValueBoundsAspectRatio = 2f;
        }
    }
}
