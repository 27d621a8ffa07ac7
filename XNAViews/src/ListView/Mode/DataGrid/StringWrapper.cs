/*
 * Shows a cell value as plain text only. It uses ToString for the label, returns no draw values,
 * and lays the label out from the cell's left edge.
 */
using System;

namespace org.symefen.lumos.XNAViews.ListView.Mode.DataGrid
{
    public class StringWrapper : CellValueWrapper
    {
        protected override bool DrawStringOnly
        {
            get
            {
                return true;
            }
        }

        public StringWrapper(object value)
            : base(value, stringDelegate, valueDelegate)
        {

        }

        /// <summary>
        /// Never sees null, because Update handles a null Value without calling the delegates.
        /// </summary>
        private static Func<object, string> stringDelegate =
            o => { return o.ToString(); };

        private static Func<object, object[]> valueDelegate =
            o => { return null; };
    }
}
