/*
 * Exposes a cell's first draw value as a bool and calls a change hook whenever it differs from the
 * value read last time.
 */
using System;
using LumosLIB.Tools;

namespace org.symefen.lumos.XNAViews.ListView.Mode.DataGrid {
    public class BooleanWrapper : CellValueWrapper {
        protected bool oldBoolean;

        public bool Boolean {
            get {
                // A null or empty draw value list yields false and leaves oldBoolean as it was, so
                // the hook does not fire.
                if (LumosTools.Empty(LumosTools.NullToEmpty(DrawValues))) return false;
                bool result = ((bool)DrawValues[0]);
                if (result != oldBoolean) {
                    OnValueChanging();
                }
                // Storing the result makes the hook fire once per change rather than on every
                // read; with oldBoolean starting false, reads true, true, false fire it on the
                // first true and on the false.
                return oldBoolean = result;
            }
        }

        public BooleanWrapper(object value, Func<object, string> drawStringDelegate, Func<object, object[]> drawValueDelegate)
            : base(value, drawStringDelegate, drawValueDelegate) {
        }

        /// <summary>
        /// Hook for subclasses; it runs inside the getter before oldBoolean is updated.
        /// </summary>
        protected virtual void OnValueChanging() {
        }
    }
}
