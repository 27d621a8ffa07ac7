/*
 * Keeps the project explorer branch of item lists in step with the kernel. connectionEstablished
 * registers it for "ItemListChanged" messages from "ItemListManager", and connectionClosing
 * deregisters it. In between, onMessage adds a node for a changed list or removes the node of a
 * destroyed list. loadProjectFromKernel fills the branch with the lists the kernel returns for
 * "/ItemList". The single menu action lets the user pick a list type and asks the kernel to create
 * it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using log4net;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.GuiActions;
using LumosLIB.GUI.Windows.ProjectExplorer;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.HAL.Lists;
using org.symefen.lumos.Kernel.Messaging.Listener;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.PropertyType;

namespace Lumos.GUI.Windows.ItemList.PE
{
	internal class ItemListBranch : AbstractExplorerBranch, IMessageListener
	{
		public ItemListBranch() : base("Item Lists", T._("Item Lists"))
		{
			AllowedNodeSorting = ENodeSorting.Custom;
		}

		public override string ImageKey
		{
			get { return KnownIcons.ITEMLIST + "_16"; }
		}

		public override IEnumerable<TextBlock> Description
		{
			get
			{
				yield return new TextBlock
				{
					Text =
						T._(
							"The \"{0}\" branch contains all item lists. An item list e.g. is a colorlist or a gobolist. You can use those Lists in several places in DMXControl. A gobolist can be configured in properties of a device. Same with colorlist. You can use the lists in some effects as parameters, too.",
							DisplayName)
				};
			}
		}

		#region IMessageListener

		void IMessageListener.onMessage(IMessage message)
		{
			// Messages of any other type are ignored.
			var msg = message as ItemListChangedMessage;
			if (msg != null)
			{
				try
				{
					// A NotConnectedException during the lookup or the tree update is swallowed,
					// so the message is dropped without changing the tree.
					var facade = ConnectionManager.getInstance().GuiSession;

					switch (msg.Type)
					{
						case ItemListChangedMessage.EChangeType.LIST_CHANGED:
							// The lookup path is "/ItemList/" plus the list ID, e.g. ID "7" gives
							// "/ItemList/7". The result is cast to IGUIItemList and wrapped in a
							// new node.
							var cmd = facade.getLookupCommand("/ItemList/" + msg.ItemListID);
							var list = (IGUIItemList) cmd.execute();
							AddSubNode(new ItemListNode(list));
							break;
						case ItemListChangedMessage.EChangeType.LIST_DESTROYED:
							// If no node carries that ID, nothing is removed.
							var node = FindNode(msg.ItemListID);
							if (node != null)
								RemoveSubNode(node);
							break;
					}
				}
				catch (NotConnectedException ex)
				{
				}
			}
		}

		#endregion IMessageListener

		public override void connectionClosing()
		{
			base.connectionClosing();
			ConnectionManager.getInstance().deregisterMessageListener(this, "ItemListManager", "ItemListChanged");
		}

		public override void connectionEstablished()
		{
			base.connectionEstablished();
			ConnectionManager.getInstance().registerMessageListener(this, "ItemListManager", "ItemListChanged");
		}

		public override void loadProjectFromKernel()
		{
			// Does nothing when not connected.
			if (ConnectionManager.getInstance().Connected)
			{
				var facade = ConnectionManager.getInstance().GuiSession;
				var lookup = facade.getLookupCommand("/ItemList");
				var lists = (ReadOnlyCollection<IGUIItemList>) lookup.execute();
				foreach (var item in lists)
					AddSubNode(new ItemListNode(item));
			}
		}

		protected override IEnumerable<string> GetDetailInfoInternal(IProjectExplorerNode node)
		{
			var listNode = node as ItemListNode;
			if (listNode != null)
			{
				// The two values line up with the two headlines in DetailHeadlinesInternal: first
				// the camel-cased, translated list type, then the item count. Nodes of other types
				// fall back to the base implementation.
				return new[]
				{
					T._(LumosTools.ToCamelcase(listNode.ItemList.ListType)),
					listNode.ItemList.ItemsCount.ToString()
				};
			}
			return base.GetDetailInfoInternal(node);
		}

		protected override IEnumerable<string> DetailHeadlinesInternal
		{
			get { return new[] {T._("Type"), T._("Number of items")}; }
		}

		public override bool getEditLableOnAdd(IProjectExplorerNode node)
		{
			return true;
		}

		public override ReadOnlyCollection<ActionItemMetadata> MenuItems
		{
			get
			{
				return new List<ActionItemMetadata>
				{
					new ActionItemMetadata("ActCreateItemList", ID,
						T._("Create Item List"), KnownIcons.ITEMLIST + "_add_16",
						EActionItemDisplayType.ALL, 0, "0_ItemListBranch", null,
						ItemList_AddItemList, null, null)
				}.AsReadOnly();
			}
		}

		public override bool CanDrop(params IProjectExplorerNode[] nodes)
		{
			// Only ItemListNode instances are accepted, via the generic base check.
			return CanDrop<ItemListNode>(nodes);
		}

		#region Delegates

		private void ItemList_AddItemList()
		{
			// Steps: fetch the available list types, let the user choose one in a modal dialog,
			// then run the kernel's "createItemList" command with the chosen metadata. Nothing is
			// created if the dialog is cancelled, the type list is null, or the selection is not
			// ItemListMetadata.
			if (ConnectionManager.getInstance().Connected)
			{
				try
				{
					var facade = ConnectionManager.getInstance().GuiSession;
					var lookup = facade.getLookupCommand("/ItemListManager/AvailableItemLists");
					var types = (ReadOnlyCollection<ItemListMetadata>) lookup.execute();
					if (types != null)
					{
						using (var dlg = new ItemSelectForm(T._("New Item List"), types))
						{
							if (dlg.ShowDialog(WindowManager.getInstance().MainFormWindow) != DialogResult.OK)
								return;

							var metadata = dlg.SelectedItem as ItemListMetadata;
							if (metadata != null)
							{
								var createCmd = facade.getCommandInstance("Kernel", "createItemList");
								var id = (string) createCmd.execute(metadata);
							}
						}
					}
				}
				catch (NotConnectedException ex)
				{
				}
			}
		}

		#endregion
	}
}
