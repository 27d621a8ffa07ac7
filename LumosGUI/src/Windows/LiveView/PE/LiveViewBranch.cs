/*
 * Presents stage views as a project explorer branch whose child nodes follow LiveViewManager
 * rather than a kernel load. The constructor subscribes to the manager's add and remove events.
 * Each added view becomes a LiveViewNode placed at its OrderIndex, and each removal deletes the
 * node by LiveViewID. The branch's own properties edit the project default configuration named
 * "Stageview", the same one that LiveViewMetadata created from an id alone copies its defaults
 * from. Its menu offers a single create action, and the detail columns show each view's device and
 * device group counts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.GuiActions;
using Lumos.GUI.Windows.ProjectExplorer;
using LumosLIB.GUI.Facade;
using LumosLIB.GUI.Windows.ProjectExplorer;
using LumosLIB.Kernel;
using LumosLIB.Kernel.Log;
using LumosLIB.Tools.I18n;
using Lumos.GUI.Windows;

namespace Lumos.GUI.Windows.LiveView.PE
{
	class LiveViewBranch : AbstractExplorerBranch
	{
		#region Constructor

		/// <summary>
		/// Inits a new instance of the LiveViewBranch-class.
		/// The headertext will be 'Stage View'.
		/// </summary>
		public LiveViewBranch()
			: base(@"Stage View", T._("Stage View"))
		{
			// connect to Manager and register EventHandlers
			LiveViewManager manager = LiveViewManager.getInstance();
			// View nodes are created only in these handlers, since loadProjectFromKernel does
			// nothing.
			manager.LiveViewAdded += new EventHandler<LiveViewEventArgs>(OnLiveViewAdded);
			manager.LiveViewRemoved += new EventHandler<LiveViewEventArgs>(OnLiveViewRemoved);

			AllowedNodeSorting = ENodeSorting.ALPHA 
				| ENodeSorting.Custom;
		}

		#endregion

		public override void loadProjectFromKernel() { }

		#region Overrides of AbstractExplorerBranch

		public override EPropertiesMode PropertiesMode
		{
			get { return EPropertiesMode.mbComplete; }
		}

		public override IConfigurable PropertiesElement
		{
			get
			{
				try
				{
					ISessionFacade facade = ConnectionManager.getInstance().GuiSession;
					// When no session is connected, NotConnectedException is caught and the branch
					// reports no properties element (null).
					return facade.GetProjectDefaultConfiguration(@"Stageview");
				}
				catch (NotConnectedException)
				{
					return null;
				}
			}
		}
		public override EDisplayMode ShowSubNodesMode
		{
			get { return EDisplayMode.sdDetail; }
		}

		public override bool getEditLableOnAdd(IProjectExplorerNode node)
		{
			return true;
		}

		public override IEnumerable<TextBlock> Description
		{
			get
			{
				yield return
					new TextBlock
						{
							Text =
								T._(
									"The \"{0}\" branch contains all stage views in your project. Open a stage view by double clicking on the icon in the tree. Inside stage view you see devices and groups that are displayed when stage view is open. Remove them here to remove them from stage view.",
									DisplayName)
						};
			}
		}

		protected override IEnumerable<string> DetailHeadlinesInternal
		{
			get
			{
				// The column order must match GetDetailInfoInternal: devices first, then device
				// groups.
				return new string[]{T._("Devices"),
									T._("Device Groups")};
			}
		}

		protected override IEnumerable<string> GetDetailInfoInternal(IProjectExplorerNode node)
		{
			if (node is LiveViewNode)
			{
				LiveViewNode dN = (LiveViewNode)node;
				// Each Count builds a fresh read-only copy of the view's dictionary values. For
				// example, 3 devices and 1 group give "3" and "1".
				return new string[]{dN.Metadata.Devices.Count.ToString(),
									dN.Metadata.DeviceGroups.Count.ToString()};
			}
			return base.GetDetailInfoInternal(node);
		}

		#endregion

		public override ReadOnlyCollection<ActionItemMetadata> MenuItems
		{
			get
			{
				List<ActionItemMetadata> result = new List<ActionItemMetadata>();
				result.Add(new ActionItemMetadata("ActAddLiveView", ID,
                    T._("Create Stage View"), KnownIcons.STAGE_VIEW + "_add_16",
					EActionItemDisplayType.MENU, 0, "0_LiveViewBranch", null,
					LiveView_AddLiveView));
				return result.AsReadOnly();
			}
		}

		public override bool CanDrop(params IProjectExplorerNode[] nodes)
		{
			bool result = base.CanDrop<LiveViewNode>(nodes);

			//den k9nnen wir aus mehrere Ebenen entfernen
			if (!result)
			{
				// The drop is still allowed if every node is a LiveViewNode and all of its direct
				// subnodes are childless DeviceNode or DeviceGroupNode entries. Any non-view node,
				// or a device entry with children, makes it false. An empty nodes array leaves the
				// flag true.
				bool allCanBeDeleted = true;
				foreach (IProjectExplorerNode node in nodes)
				{
					allCanBeDeleted &= (node is LiveViewNode);
					foreach (IProjectExplorerNode subNode in node.SubNodes)
					{
						allCanBeDeleted &= subNode.SubNodes.Count == 0;
						allCanBeDeleted &= (subNode is DeviceNode) || (subNode is DeviceGroupNode);
					}
				}
				result |= allCanBeDeleted;
			}

			return result;
		}

		#region Event Handler

		private void LiveView_AddLiveView()
		{
			LiveViewManager.getInstance().CreateLiveView();
		}

		/// <summary>
		/// handles adding new LiveVizualation
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void OnLiveViewAdded(object sender, LiveViewEventArgs args)
		{
			LiveViewNode node = new LiveViewNode(args.LiveView);
			// A view without an OrderIndex is passed to AddSubNode as position -1.
			AddSubNode(args.LiveView.OrderIndex ?? -1, node);
		}

		/// <summary>
		/// handles removal of LiveVizualation
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void OnLiveViewRemoved(object sender, LiveViewEventArgs args)
		{
			// Removal is keyed by LiveViewID, the same value LiveViewMetadata uses for equality
			// and hashing.
			RemoveRecursive(args.LiveView.LiveViewID);
		}

		#endregion
		

	}
}
