using System.Collections.Generic;
using System.Windows.Forms;

namespace org.symefen.lumos.XNAViews.CustomCursor
{
	/// <summary>
	/// The cursors the views show while an item is dragged, by name.
	/// </summary>
	public class CustomCursorManager
	{
		private static readonly CustomCursorManager instance = new CustomCursorManager();

		private CustomCursorManager()
		{
			Cursors = new List<KeyValuePair<string, Cursor>>
			{
				new KeyValuePair<string, Cursor>("MoveHorizontal", System.Windows.Forms.Cursors.SizeWE),
				new KeyValuePair<string, Cursor>("Move", System.Windows.Forms.Cursors.SizeAll)
			};
		}

		public static CustomCursorManager getInstance()
		{
			return instance;
		}

		public List<KeyValuePair<string, Cursor>> Cursors { get; private set; }
	}
}
