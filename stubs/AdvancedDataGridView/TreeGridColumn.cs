// Stand-in for the AdvancedDataGridView library: only the tree column that the programmer view creates.
using System.Drawing;
using System.Windows.Forms;

namespace AdvancedDataGridView
{
	/// <summary>
	/// The text column that holds a tree grid's node names; DefaultNodeImage is drawn beside a
	/// node that has no image of its own.
	/// </summary>
	public class TreeGridColumn : DataGridViewTextBoxColumn
	{
		public Image DefaultNodeImage { get; set; }
	}
}
