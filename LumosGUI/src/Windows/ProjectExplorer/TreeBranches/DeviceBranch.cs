/*
 * Keeps the Devices branch of the project explorer in step with the session's devices and supplies
 * its help text, detail columns, sorting and actions. On project load it adds one node per session
 * device. Between connectionEstablished and connectionClosing it listens to the session's
 * DeviceChanged event, adding a node on CREATED and removing one on REMOVED. The actions let the
 * user open the add-device dialog (then patching), create a group or subdevices from selected
 * top-level devices, and show properties for devices selected in a live view. Sorting by ID orders
 * device nodes by device number.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.Actions;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade;
using Lumos.GUI.Facade.Devices;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.GuiActions;
using Lumos.GUI.Windows;
using Lumos.GUI.Windows.LiveView;
using LumosLIB.GUI.Windows.ProjectExplorer;
using LumosLIB.Tools;
using I18n = LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Devices;
using static org.symefen.lumos.Kernel.Messaging.Message.AbstractChangedMessage;

namespace Lumos.GUI.Windows.ProjectExplorer.TreeBranches
{
	class DeviceBranch : AbstractExplorerBranch
	{
		public DeviceBranch() : base("Devices", I18n.T._("Devices")) {
			// Only SortByID gets its own ordering here, in SortNodesInternalS.
			this.AllowedNodeSorting = ENodeSorting.ALPHA | ENodeSorting.SortByID;
		}
		public override string ImageKey {
			get { return KnownIcons.DEVICES_PE + "_16"; }
		}
		public override EDisplayMode ShowSubNodesMode {
			get { return EDisplayMode.DisplayAlwaysOpened; }
		}

		public override void connectionEstablished()
		{
			base.connectionEstablished();
			// If getting the session throws NotConnectedException, the branch simply stays
			// unsubscribed and the error does not reach the caller.
			try {
				ISessionFacade session = ConnectionManager.getInstance().GuiSession;
				session.DeviceChanged += this.onDeviceChanged;
			} catch (NotConnectedException) { }
		}

		public override void connectionClosing()
		{
			base.connectionClosing();
			try {
				ISessionFacade session = ConnectionManager.getInstance().GuiSession;
				// The null check lets closing run even when no session was ever set.
				if (session != null) session.DeviceChanged -= this.onDeviceChanged;
			} catch (NotConnectedException) { }
		}

		public override void loadProjectFromKernel()
		{
			ISessionFacade session = ConnectionManager.getInstance().GuiSession;
			// Adds nodes only; later creations and removals arrive through onDeviceChanged.
			foreach (IDeviceFacade device in session.Devices) {
				AddSubNode(new DeviceNode(device));
			}
		}
		public override IEnumerable<TextBlock> Description {
			get {
				yield return new TextBlock() {
					Text = I18n.T._("The \"{0}\" branch contains all devices in your project."
							, this.DisplayName),
					AppendSpace = true
				};

				// The sentence is cut at its "{0}" placeholder and an "Add Device" link block is
				// yielded between the pieces. For example, two pieces give text, link, text. A
				// translation without "{0}" yields one text block and no link.
				string linkstr = I18n.T._("You can add new devices with the {0} dialog. Also you can Drag & Drop the devices to device groups and live views. Open preferences with a double click.");
				bool isFirst = true;
				foreach (var block in linkstr.Split(new string[] { "{0}" }, StringSplitOptions.None))
				{
					if (!isFirst) {
						yield return new TextBlock() { Text = I18n.T._("Add Device"), IsLink = true };
					}
					yield return new TextBlock() { Text = block };

					isFirst = false;
				}
			}
		}
		public override void linkClicked(string link)
		{
			// This must be the same translated text as the link block in Description, or a click
			// falls through to the base class.
			if (link.Equals(I18n.T._("Add Device"))) {
				// The action is found by an alias ending with "ActDeviceManager" inside the
				// explorer toolstrip container.
				GuiActionManager.getInstance().InvokeAliasClick("ActDeviceManager", ProjectExplorerView.PE_TOOLSTRIP_CONTAINER_ID, ESearchMode.ENDS_WITH);
			} else base.linkClicked(link);
		}

		protected override IEnumerable<string> DetailHeadlinesInternal {
			get { return DeviceDetailHeadlines; }
		}

		protected override IEnumerable<string> GetDetailInfoInternal(IProjectExplorerNode node)
		{
			// Device nodes get values in the same order as DeviceDetailHeadlines.
			if (node is DeviceNode) return DeviceNodeDetails((DeviceNode)node);
			else return base.GetDetailInfoInternal(node);
		}

		private void onDeviceChanged(object sender, DeviceChangedEventArgs e)
		{
			// Change types other than CREATED and REMOVED are ignored.
			switch (e.Type)
			{
				case EChangeType.CREATED:
					ISessionFacade session = ConnectionManager.getInstance().GuiSession;
					IDeviceFacade device = session.GetDeviceByID(e.ID);
					this.AddSubNode(new DeviceNode(device));
					break;
				case EChangeType.REMOVED:
					// Removal goes by ID, so the node is found at any depth under this branch.
					this.RemoveRecursive(e.ID);
					break;
			}
		}

		public override bool CanDrop(params IProjectExplorerNode[] nodes)
		{
			// Only drops made up of DeviceNode items are accepted.
			return this.CanDrop<DeviceNode>(nodes);
		}


		public override ReadOnlyCollection<ActionItemMetadata> MenuItems {
			get {
				// The list is rebuilt on every read: live-view actions first, then selection
				// actions, then the toolbar entry.
				List<ActionItemMetadata> res = new List<ActionItemMetadata>();

				res.AddRange(this.GetLVContextActions());
				res.AddRange(this.GetContextActions());

				res.Add(new ActionItemMetadata("ActDeviceManager", this.ID,
														I18n.T._("Add Device"),
														KnownIcons.DEVICES_PE + "_add_16",
														EActionItemDisplayType.TOOL_STRIP,
														0,
														"0_DeviceBranch",
														null,
														this.ShowDeviceManager_Click));
				return res.AsReadOnly();
			}
		}

		private IEnumerable<ActionItemMetadata> GetContextActions()
		{
			List<ActionItemMetadata> res = new List<ActionItemMetadata>();
			// Passing true adds the rule that, in the explorer list view context menu, more than
			// one item must be selected.
			res.Add(new ActionItemMetadata("ActCreateGroupFromSelection", this.ID,
													I18n.T._("Create Group from Selection"),
													KnownIcons.DEVICE_GROUPS_PE + "_add_16",
													EActionItemDisplayType.CONTEXT_MENU | EActionItemDisplayType.MENU_STRIP,
													-2,
													"DeviceNode",
													null,
													this.CreateFromSelection_Click)
			{
				CheckDisplayFunction = (o, s, t) => CheckAtLeast1DeviceSelected(o, s, t, true)
			});
			res.Add(new ActionItemMetadata("ActCreateSubDevices", this.ID,
													I18n.T._("Create Subdevice"),
													KnownIcons.DEVICES_PE + "_add_16",
													EActionItemDisplayType.CONTEXT_MENU | EActionItemDisplayType.MENU_STRIP,
													-1,
													"DeviceNode",
													null,
													this.CreateSubDevices_Invoke)
			{
				CheckDisplayFunction = (o, s, t) => CheckAtLeast1DeviceSelected(o, s, t, false)
			});
			return res;
		}

		private IEnumerable<ActionItemMetadata> GetLVContextActions()
		{
			List<ActionItemMetadata> res = new List<ActionItemMetadata>();
			// Its action ID is what ShowDeviceManager_Click checks to pass new devices to the live
			// view as a context add.
			res.Add(new ActionItemMetadata("ActDeviceManagerInLVContext", this.ID,
													I18n.T._("Add Device"),
													KnownIcons.DEVICES_PE + "_add_16",
													EActionItemDisplayType.MENU_STRIP,
													0,
													"0_DeviceBranch",
													null,
													this.ShowDeviceManager_Click)
			{
				CheckDisplayFunction = this.CheckShowDeviceManager
			});
			foreach(var r in res) r.AddDefaultContainers(LiveViewManager.LIVEVIEW_CONTEXT_CONTAINER_ID);

			List<ActionItemMetadata> props = new List<ActionItemMetadata>();
			// The sort key is built by string concatenation, giving "2147483647_Properties".
			props.Add(new ActionItemMetadata("ActShowProperties", this.ID,
			  I18n.T._("Properties"),
			  KnownIcons.PROPERTIES,
			  EActionItemDisplayType.MENU_STRIP,
			  0,
			  int.MaxValue + "_Properties",
			  null,
			  this.ShowProperties_Click)
			{
				CheckDisplayFunction = this.CheckShowProperties
			});
			foreach (var r in props) r.AddDefaultContainers(LiveViewManager.ICON_CONTEXT_CONTAINER_ID);

			return res.Concat(props);
		}


		private void CreateFromSelection_Click(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down)
		{
			// This fires on release of the left button, whereas ShowDeviceManager_Click and
			// ShowProperties_Click fire on press.
			if (!down && buttons == EMouseButtons.Left)
			{
				// Senders other than an object/explorer-view pair are ignored.
				var senderPair = sender as Pair<object, ProjectExplorerView>;
				if (senderPair != null)
				{
					var sel = senderPair.Right.GetSelection<DeviceNode>();
					if (sel.NotEmpty())
					{
						string[] selDeviceIDs = sel.Select(c => c.DeviceID).ToArray();
						IDeviceGroupFacade created = LiveViewManager.getInstance().CreateNewGroupFromDevices(selDeviceIDs, null);
						if (created != null)
						{
							// When a group was created, the explorer selects its node.
							senderPair.Right.SingleSelectNodeTree(created.ID, true);
						}
					}
				}
			}
		}

		private void CreateSubDevices_Invoke(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down)
		{
			if (!down && buttons == EMouseButtons.Left)
			{
				var senderPair = sender as Pair<object, ProjectExplorerView>;
				if (senderPair != null)
				{
					var sel = senderPair.Right.GetSelection<DeviceNode>(true);
					if (sel.NotEmpty())
					{
						using (NewDevice2 diag = new NewDevice2(sel.Select(c => c.Device)))
						{
							DialogResult res = diag.ShowDialog(WindowManager.getInstance().MainFormWindow);
							// Yes from the device dialog is taken as the request to open the
							// patching dialog next.
							if (res == DialogResult.Yes)
							{
								using (DevicePatching dp = new DevicePatching())
								{
									dp.ShowDialog(WindowManager.getInstance().MainFormWindow);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Checks that the selection, apart from a leading DeviceBranch or DirectoryNode, consists
		/// only of top-level devices. A leading branch of another kind fails at once. Trace:
		/// [DeviceBranch, d1, d2] gives wanted 2; two non-sub devices make it true. [d1] alone
		/// gives wanted 1 and true. With checkParentIsNoDevice in the list view context menu, Count
		/// 1 is not above 1, so it becomes false.
		/// </summary>
		private bool CheckAtLeast1DeviceSelected(object context, string containerID, EActionContainerType type, bool checkParentIsNoDevice = false)
		{
			List<IProjectExplorerItem> selection = context as List<IProjectExplorerItem>;
			if (selection != null && selection.Count > 0)
			{
				int wantedDevices = selection.Count;
				if (selection[0] is IProjectExplorerBranch)
				{
					if (selection[0] is DeviceBranch)
					{
						wantedDevices -= 1;
					}
					else return false;
				}
				else if (selection[0] is DirectoryNode)
				{
					wantedDevices -= 1;
				}
				// Subdevices are not counted, so any subdevice in the selection makes the counts
				// differ and the check fail.
				int numDevices = selection.OfType<DeviceNode>().Count(c => !c.Device.IsSubDevice);
				bool res = wantedDevices > 0 && numDevices == wantedDevices;

				if (res && checkParentIsNoDevice)
				{
					if (containerID == ProjectExplorerView.PE_LISTVIEW_CONTEXT_CONTAINER_ID) res &= selection.Count > 1;
				}

				return res;
			}
			else return false;
		}

		private void ShowDeviceManager_Click(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down)
		{
			if (!ConnectionManager.getInstance().Connected) return;

			if (down && buttons == EMouseButtons.Left)
			{
				// The flag becomes true only for the live-view context entry, not for the toolbar
				// one.
				bool lvContext = meta != null && meta.ActionID == "ActDeviceManagerInLVContext";

				using (NewDevice2 diag = new NewDevice2())
				{
					DialogResult res = diag.ShowDialog(WindowManager.getInstance().MainFormWindow);

					// Created devices and groups are handed to the live view whatever the dialog
					// returned.
					LiveViewManager.getInstance().AddDevicesAndGroupsToSelectedLiveview(diag.CreatedDevicesAndGroups, lvContext);

					if (res == DialogResult.Yes)
					{
						using (DevicePatching dp = new DevicePatching())
						{
							dp.ShowDialog(WindowManager.getInstance().MainFormWindow);
						}
					}
				}
			}
		}

		private bool CheckShowDeviceManager(object context, string containerID, EActionContainerType type)
		{
			// The live-view add action is shown only in the live view context menu, and only when
			// that context is a LiveStageView.
			if (LiveViewManager.LIVEVIEW_CONTEXT_CONTAINER_ID.Equals(containerID) &&
					type == EActionContainerType.CONTEXT_MENU)
			{
				if (context is LiveStageView) return true;
			}
			return false;
		}

		private void ShowProperties_Click(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down)
		{
			if (down && buttons == EMouseButtons.Left)
			{
				var senderPair = sender as Pair<object, ProjectExplorerView>;
				if (senderPair == null) return;
				var item = senderPair.Left as System.Windows.Forms.ToolStripItem;
				if (item.Owner != null && item.Owner.Tag is LiveStageView)
				{
					var lv = (LiveStageView)item.Owner.Tag;
					// Each device selected in the live view is mapped to its explorer node by ID.
					// IDs without a node are dropped, and an empty result shows nothing.
					var nodes = lv.SelectedDevices.Select(c => this.FindRecursive(c.DeviceID)).NotNull().ToList();
					if (nodes.Count > 0)
						ProjectExplorerView.ShowProperties(nodes);
				}
			}
		}

		private bool CheckShowProperties(object context, string containerID, EActionContainerType type)
		{
			if (context is LiveStageView)
			{
				var ctx = (LiveStageView)context;
				// Mixed selections that include device groups do not get this action.
				return ctx.SelectedDevices.NotEmpty() && ctx.SelectedDeviceGroups.Empty();
			}

			return false;
		}

		/// <summary>
		/// Sets nodes to null when not connected or for any mode other than SortByID. Otherwise,
		/// only DeviceNodes whose PropertiesElement is a device facade are kept, ordered by device
		/// number. Numbers 5, 2, 9 give 2, 5, 9 ascending and 9, 5, 2 descending. Other nodes are
		/// left out of the result.
		/// </summary>
		public static void SortNodesInternalS(ref List<IProjectExplorerNode> nodes, ENodeSorting sortMode, ESortOrder sortOrder)
		{
			if (sortMode == ENodeSorting.SortByID)
			{
				if (!ConnectionManager.getInstance().Connected)
				{
					nodes = null;
					return;
				}
				var devices = new List<CompareContainer<uint, IProjectExplorerNode>>();
				nodes.OfType<DeviceNode>().ForEach(n =>
				{
					var dev = n.PropertiesElement as IDeviceFacade;
					if (dev != null)
					{
						devices.Add(Pair.CreateCC(dev.Number, (IProjectExplorerNode)n));
					}
				});
				// Descending order is made by negating the ascending comparison.
				devices.Sort((u, v) =>
								 {
									 int ret = u.Left.CompareTo(v.Left);
									 if (sortOrder == ESortOrder.Descending) return -ret;
									 return ret;
								 });
				nodes = devices.Select(d => d.Right).ToList();
			}
			else nodes = null;
		}

		public override void SortNodesInternal(ref List<IProjectExplorerNode> nodes, ENodeSorting sortMode, ESortOrder sortOrder)
		{
			SortNodesInternalS(ref nodes, sortMode, sortOrder);
		}

		/// <summary>
		/// The subdevice headlines come first, followed by the subdevice count, matching the order
		/// of DeviceNodeDetails.
		/// </summary>
		public static IEnumerable<string> DeviceDetailHeadlines
		{
			get
			{
				foreach (var line in SubDeviceDetailHeadlines)
					yield return line;

				yield return I18n.T._("Sub Device count");
			}
		}
		public static string[] SubDeviceDetailHeadlines
		{
			get
			{
				return new string[] {
				 I18n.T._("Device Number"),
				 I18n.T._("DMX Address"),
				 I18n.T._("DMX Address count")
							};
			}
		}
		public static IEnumerable<string> DeviceNodeDetails(DeviceNode n)
		{
			// Adds the number of GUI subdevices as the last column after the subdevice columns.
			return SubDeviceNodeDetails(n).Append(n.Device.GUISubDevices.Count.ToString());
		}
		public static string[] SubDeviceNodeDetails(DeviceNode n)
		{
			// The columns stay empty when the device reports no address or no address count.
			string dmxAddress = "";
			string dmxAddressCount = "";

			var a = n.Device.GetDmxAddress();
			// The address is shown in the "U" format, with the "A" format in parentheses after it.
			if (a != null) dmxAddress = a.Value.ToString("U") + " (" + a.Value.ToString("A") + ")";

			var c = n.Device.GetDmxAddressCount();
			if (c != null) dmxAddressCount = c.ToString();

			return new string[] {
				n.Device.Number.ToString(),
				dmxAddress,
				dmxAddressCount
			};
		}
	}
}
