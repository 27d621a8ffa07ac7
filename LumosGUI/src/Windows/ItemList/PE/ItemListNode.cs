/*
 * Represents one kernel item list as a project explorer node. The icon is chosen from the list's
 * item type at construction, and the ID and name come straight from the list. Copy, delete and
 * double-click act on the list through kernel commands or an editor dialog.
 */
using System;
using System.Windows.Forms;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using LumosLIB.GUI.Windows.ProjectExplorer;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.HAL.Lists;
using org.symefen.lumos.Kernel.PropertyType;

namespace Lumos.GUI.Windows.ItemList.PE
{
	internal class ItemListNode : AbstractExplorerNode
	{
		private readonly IGUIItemList list;

		public ItemListNode(IGUIItemList list)
			: base(ListTypeToImageKey(list.ItemType))
		{
			this.list = list;
		}

		/// <summary>
		/// Maps colour, gobo and position item types to their icons. Any other type gives null.
		/// </summary>
		private static string ListTypeToImageKey(Type type)
		{
			if (type == typeof (EnumColor))
				return KnownIcons.COLOR;

			if (type == typeof (Gobo))
				return KnownIcons.GOBO;

			if (type == typeof (EnumPosition))
				return KnownIcons.POSITION;

			return null;
		}

		public IGUIItemList ItemList
		{
			get { return list; }
		}

		public override string ID
		{
			get { return list.ID; }
		}

		public override string ContentFQN
		{
			get { return null; }
		}

		public override bool SetNameAllowed
		{
			// Default lists cannot be renamed, and the DisplayName setter silently ignores new
			// names for them.
			get { return !list.IsDefault; }
		}

		public override string DisplayName
		{
			get { return list.Name; }
			set
			{
				if (SetNameAllowed)
				{
					list.Name = value;
					// The name-change notification is raised only when the rename was actually
					// applied.
					OnNodePropertyChanged(this, ENodeChangedProperty.Name, value);
				}
			}
		}

		public override ENodeOptions NodeOptions
		{
			get { return base.NodeOptions | ENodeOptions.Copy; }
		}

		public override void copy()
		{
			try
			{
				var facade = ConnectionManager.getInstance().GuiSession;
				var cmd = facade.getCommandInstance("Kernel", "copyItemList");
				var ret = (string) cmd.execute(ItemList.ID);
			}
			catch (NotConnectedException ex)
			{
			}
		}

		public override void nodeDoubleClick()
		{
			// The editor runs modally. Once it closes, a Content change is raised so views that
			// show the list's details can refresh.
			using (var dlg = new ItemListView(list))
				dlg.ShowDialog(WindowManager.getInstance().MainFormWindow);
			OnNodePropertyChanged(this, ENodeChangedProperty.Content, string.Empty);
		}

		public override bool deleteItem()
		{
			var facade = ConnectionManager.getInstance().GuiSession;
			var cmd = facade.getCommandInstance("Kernel", "deleteItemList");
			return (bool?) cmd.execute(ID) != true;
		}

		private string getEditListName()
		{
			return T._("Edit {0}", T._(this.ItemList.ListType));
		}
	}
}
