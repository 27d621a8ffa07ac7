/*
 * Grid column whose cells are DataGridViewColorCell instances and which always stays read-only.
 * Its nested ColorComparer orders rows by the Color in one column. Both colours are converted to
 * HSV and compared by hue, then saturation, then value, and the sign is flipped for descending
 * order.
 */
using System.Collections;
using System.Windows.Forms;
using LumosLIB.Tools;

namespace Lumos.GUI.src.Controls.DataGrid
{
	public class DataGridViewColorColumn : System.Windows.Forms.DataGridViewTextBoxColumn
	{
		#region IComparer Implementation
		public class ColorComparer : IComparer
		{
			private int sortOrderModifier = 1;
			private int columnIndex = 0;

			/// <summary>
			/// SortOrder.None keeps the default modifier of 1, so it sorts like ascending.
			/// </summary>
			public ColorComparer( SortOrder sortOrder, int columnIndex )
			{
				if( sortOrder == SortOrder.Descending )
				{
					sortOrderModifier = -1;
				}
				else if( sortOrder == SortOrder.Ascending )
				{
					sortOrderModifier = 1;
				}

				this.columnIndex = columnIndex;
			}

			public int Compare( object x, object y )
			{
				// Both arguments must be DataGridViewRow instances, and the cell at columnIndex
				// must hold a Color, or the casts throw.
				DataGridViewRow DataGridViewRow1 = (DataGridViewRow)x;
				DataGridViewRow DataGridViewRow2 = (DataGridViewRow)y;

				HSV hsv1 = HSVConverter.ColortoHSV( (System.Drawing.Color)DataGridViewRow1.Cells[ this.columnIndex ].Value );
				HSV hsv2 = HSVConverter.ColortoHSV( (System.Drawing.Color)DataGridViewRow2.Cells[ this.columnIndex ].Value );
				int CompareResult = 0;

				if( hsv1.H - hsv2.H > 0 )
					CompareResult = 1;
				else if( hsv1.H - hsv2.H < 0 )
					CompareResult = -1;
				// Saturation decides only on equal hues, and value only when hue and saturation
				// are both equal. For example, equal hues with saturations 0.3 and 0.5 give -1, or
				// 1 when descending.
				if( CompareResult == 0 )
				{
					if( hsv1.S - hsv2.S > 0 )
						CompareResult = 1;
					else if( hsv1.S - hsv2.S < 0 )
						CompareResult = -1;
				}
				if( CompareResult == 0 )
				{
					if( hsv1.V - hsv2.V > 0 )
						CompareResult = 1;
					else if( hsv1.V - hsv2.V < 0 )
						CompareResult = -1;
				}

				return CompareResult * sortOrderModifier;
			}
		}
		#endregion
		#region Overrides necessary for DataGridViewColorCell implementation
		/// <summary>
		/// One template instance, used by the constructor and by the CellTemplate override.
		/// </summary>
		private DataGridViewCell cellTemplate = new DataGridViewColorCell();

		public DataGridViewColorColumn()
		{
			this.CellTemplate = this.cellTemplate;
			this.ReadOnly = true; //Color selection should happen outside of the DataGridView. 
		}

		/// <summary>
		/// Always returns true... By default, each DataGridViewColorCell should be ReadOnly.
		/// </summary>
		public override bool ReadOnly {
            get
            {
                // The getter forces base.ReadOnly to true before returning it, and the setter
                // ignores the value passed in, so the column can never be made editable.
                if( !base.ReadOnly )
                    base.ReadOnly = true;
                return base.ReadOnly;
            }
            set
			{
				if( !base.ReadOnly )
					base.ReadOnly = true;
			}
		}

        /// <summary>
        /// Must be overridden so Sorting events subscribe to ColorCell's and not this column's methods;
        /// This makes sorting use Color instead of String for sorting.
        /// </summary>
        public override DataGridViewCell CellTemplate { get => base.CellTemplate = this.cellTemplate;
            // Both the getter and the setter reassign the private colour-cell template, so any
            // template assigned from outside is discarded.
            set
			{
				base.CellTemplate = this.cellTemplate;
			}
		}
		#endregion
	}
}
