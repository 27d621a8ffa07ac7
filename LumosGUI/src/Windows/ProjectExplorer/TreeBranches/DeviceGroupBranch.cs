/*
 * Shows the project's device groups as tiles in the project explorer and keeps them in step with
 * the GUI session. loadProjectFromKernel fills the branch from the session's group list. After
 * that, onDeviceGroupChanged adds, removes or refreshes nodes as the session reports changes; it
 * is subscribed when a connection is established and unsubscribed when it is closing. The branch
 * also provides a create-group tool strip action and a Properties action for live view context
 * menus. It also decides which dropped nodes it accepts and sorts groups by number together with
 * any device nodes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.Devices;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade;
using Lumos.GUI.Facade.Devices;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.GuiActions;
using Lumos.GUI.Windows.LiveView;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using LumosLIB.GUI.Windows.ProjectExplorer;
using org.symefen.lumos.Kernel.Messaging.Message;

namespace Lumos.GUI.Windows.ProjectExplorer.TreeBranches
{
  /// <summary>
  /// Device group branch node.
  /// </summary>
  internal class DeviceGroupBranch : AbstractExplorerBranch
  {
    /// <summary>
    /// Initializes a new instance of the DeviceGroupBranch class.
    /// </summary>
    public DeviceGroupBranch()
      : base("Device Groups", LumosLIB.Tools.I18n.T._("Device Groups"))
    {
      // Only ID, type and availability sorting are offered. SortNodesInternal handles only
      // SortByID itself.
      AllowedNodeSorting = ENodeSorting.SortByID | ENodeSorting.Type | ENodeSorting.NS_Availablility;
    }

    public override string ImageKey
    {
      get
      {
        return KnownIcons.DEVICE_GROUPS_PE + "_16";
      }
    }

    public override EDisplayMode ShowSubNodesMode
    {
      get
      {
        return EDisplayMode.DM_Tiles;
      }
    }

    /// <summary>
    /// Always true, so every node added to this branch opens straight into label editing.
    /// </summary>
    public override bool getEditLableOnAdd(IProjectExplorerNode node)
    {
      return true;
    }

    public override IEnumerable<TextBlock> Description
    {
      get
      {
        yield return new TextBlock()
        {
          Text = T._("The \"{0}\" branch contains all device groups in your project. You can add new device groups and Drag & Drop devices to those groups.", DisplayName)
        };
      }
    }

    protected override IEnumerable<string> GetDetailInfoInternal(IProjectExplorerNode node)
    {
      if (node is DeviceGroupNode)
      {
        var nd = (DeviceGroupNode)node;
        // Returns three values in the order of DetailHeadlinesInternal: device count, group number
        // and group master. The master text is translated under the "DeviceGroupBranch" context.
        // Other node types fall back to the base details.
        return new string[] { nd.DeviceGroup.GUIDevices.Count.ToString(), nd.DeviceGroup.Number.ToString(), T._p("DeviceGroupBranch", nd.DeviceGroup.GroupMaster.ToString()) };
      }
      return base.GetDetailInfoInternal(node);
    }

    protected override IEnumerable<string> DetailHeadlinesInternal
    {
      get
      {
        // The order of these headlines must match the values built in GetDetailInfoInternal.
        yield return T._("Number of devices");
        yield return T._("Group Number");
        yield return T._("Group Master");
      }
    }

    public override void connectionEstablished()
    {
      base.connectionEstablished();

      try
      {
        var s = ConnectionManager.getInstance().GuiSession;
        // If there is no connection, the exception is swallowed and the branch gets no live change
        // updates.
        s.DeviceGroupChanged += onDeviceGroupChanged;
      }
      catch (NotConnectedException)
      {
      }
    }

    public override void connectionClosing()
    {
      base.connectionClosing();

      try
      {
        var s = ConnectionManager.getInstance().GuiSession;
        // Both the null check and the catch let unsubscribing pass quietly while the program shuts
        // down.
        if (s != null)
          s.DeviceGroupChanged -= onDeviceGroupChanged;
      }
      catch (NotConnectedException)
      {
        //Closing program
      }
    }

    public override void loadProjectFromKernel()
    {
      // Unlike the connection handlers, this has no NotConnectedException handling.
      var session = ConnectionManager.getInstance().GuiSession;
      foreach (var group in session.DeviceGroups)
        AddSubNode(new DeviceGroupNode(group));
    }

    #region Events

    private void onDeviceGroupChanged(object sender, DeviceGroupChangedEventArgs e)
    {
      switch (e.Type)
      {
        case AbstractChangedMessage.EChangeType.ADDED:
          {
            var session = ConnectionManager.getInstance().GuiSession;
            // The group is fetched again by the event's ID so the new node wraps the session's own
            // group object.
            var group = session.GetDeviceGroupByID(e.ID);
            var node = new DeviceGroupNode(group);
            AddSubNode(node);
          }
          break;

        case AbstractChangedMessage.EChangeType.REMOVED:
          // Removes the node with that ID wherever it sits below this branch.
          RemoveRecursive(e.ID);
          break;

        case AbstractChangedMessage.EChangeType.MODIFIED:
          var dgn = FindNode(e.ID) as DeviceGroupNode;
          // A change only refreshes the device list of an existing group node. If no
          // DeviceGroupNode has that ID, nothing happens.
          dgn?.RefreshDevices();
          break;
      }
    }
    #endregion

    /// <summary>
    /// Gets all menu items for this node.
    /// </summary>
    /// <value>The menu items.</value>
    public override ReadOnlyCollection<ActionItemMetadata> MenuItems
    {
      get
      {
        List<ActionItemMetadata> menu = new List<ActionItemMetadata>();

        #region new device group
        // Uses the branch's own ID as container, so the create action shows in this branch's tool
        // strip.
        string containerID =  ID;

        ActionItemMetadata createGroup = new ActionItemMetadata("ActCreateDeviceGroup", containerID, T._("Create Device Group"),
          KnownIcons.DEVICE_GROUPS_PE + "_add_16", EActionItemDisplayType.TOOL_STRIP, 0, "0_DeviceGroupBranch", null, CreateDeviceGroup_Click);

        menu.Add(createGroup);
        #endregion

        menu.AddRange(this.GetLVContextActions());

        return menu.AsReadOnly();
      }
    }

    /// <summary>
    /// Get the supported actions used for LV context menus for devices.
    /// </summary>
    /// <returns></returns>
    private IEnumerable<ActionItemMetadata> GetLVContextActions()
    {
      // Properties is shown only when CheckShowProperties approves. It is also registered for the
      // live view icon context container.
      var menu = new List<ActionItemMetadata>()
      {
        new ActionItemMetadata("ActShowProperties", this.ID, T._("Properties"), KnownIcons.PROPERTIES,
          EActionItemDisplayType.TOOL_STRIP, 0, int.MaxValue.ToString() + "_Properties", null, ShowProperties_Click)
        {
          CheckDisplayFunction = CheckShowProperties,
        },
      };

      foreach (var md in menu)
        md.AddDefaultContainers(new string[] { LiveViewManager.ICON_CONTEXT_CONTAINER_ID });

      return menu;
    }

    /// <summary>
    /// Handles the Click event of the CreateDeviceGroup control.
    /// </summary>
    private void CreateDeviceGroup_Click()
    {
      try
      {
        var session = ConnectionManager.getInstance().GuiSession;
        ICommand cmd = session.getCommandInstance("Kernel", "createDeviceGroup");
        // No node is added here; the branch gains nodes through the ADDED case of
        // onDeviceGroupChanged.
        var newDeviceGroupID = (string)cmd.execute();
      }
      catch (NotConnectedException)
      {
        //Nothing to do here
      }
    }

    #region Drag & Drop

    public override bool CanDrop(params IProjectExplorerNode[] nodes)
    {
      // First tries the base check for DeviceGroupNode. If that fails, each dropped node must be a
      // group whose sub-nodes pass the DeviceNode check, or a directory whose contents pass this
      // whole method recursively. Any other node type rejects the drop, and the loop stops at the
      // first failure.
      bool can = base.CanDrop<DeviceGroupNode>(nodes);

      if (!can)
      {
        bool canGroup = true;
        for (int i = 0; i < nodes.Length && canGroup; i++)
        {
          var node = nodes[i];
          if (node is DeviceGroupNode)
            canGroup &= base.CanDrop<DeviceNode>(node.SubNodes.ToArray());
          else if (node is DirectoryNode)
            canGroup &= CanDrop(node.SubNodes.ToArray());
          else
            canGroup = false;
        }
        can |= canGroup;
      }

      return can;
    }

    #endregion

    private void ShowProperties_Click(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down)
    {
      // Reacts only when the left mouse button is released.
      if(down == false && buttons == EMouseButtons.Left)
      {
        // Works only if the sender is a pair whose left item is a tool strip item owned by a strip
        // tagged with a LiveStageView. Otherwise it does nothing.
        var pair = sender as Pair<object, ProjectExplorerView>;
        if (pair == null)
          return;

        var button = pair.Left as ToolStripItem;
        if (button != null && button.Owner != null && button.Owner.Tag is LiveStageView)
        {
          var cLV = (LiveStageView)button.Owner.Tag;
          // Maps the selected groups to explorer nodes by ID. Groups with no node are dropped, and
          // the properties window opens only if at least one node remains.
          var ls = cLV.SelectedDeviceGroups.Select(d => FindRecursive(d.DeviceGroupID)).NotNull().ToList();
          if (ls.Count > 0)
            ProjectExplorerView.ShowProperties(ls);           
        }
       
      }
    }

    private bool CheckShowProperties(object context, string containerID, EActionContainerType type)
    {
      if(context is LiveStageView)
      {
        var liveView = (LiveStageView)context;
        // Shown only when groups, and no devices, are selected in the live view.
        return liveView.SelectedDevices.Empty() && liveView.SelectedDeviceGroups.NotEmpty();
      }

      return false;
    }

    #region Sorting

    public override void SortNodesInternal(ref List<IProjectExplorerNode> nodes, ENodeSorting sortMode, ESortOrder sortOrder)
    {
      if (sortMode == ENodeSorting.SortByID)
      {
        // When disconnected, and for any sort mode other than SortByID, nodes is set to null and
        // no order is produced.
        if (!ConnectionManager.getInstance().Connected)
        {
          nodes = null;
          return;
        }

        // generate list of all nodes
        List<CompareContainer<uint, IProjectExplorerNode>> groups = new List<CompareContainer<uint, IProjectExplorerNode>>();
        nodes.OfType<DeviceGroupNode>().ForEach(n =>
        {
          IDeviceGroupFacade device = n.DeviceGroup;
          // Group nodes without a DeviceGroup are left out of the result.
          if (device != null)
          {
            groups.Add(Pair.CreateCC(device.Number, (IProjectExplorerNode)n));
          }
        });

        // sort group numbers
        groups.Sort((u, v) =>
        {
          int comp = u.Left.CompareTo(v.Left);
          // Descending negates the comparison. For example, numbers 3, 1, 2 become 1, 2, 3
          // ascending and 3, 2, 1 descending.
          return sortOrder == ESortOrder.Descending ? -comp : comp;
        });

        // sort devices that are not in a group
        var devices = nodes.OfType<DeviceNode>().Cast<IProjectExplorerNode>().ToList();
        // Device nodes that are not in a group are sorted with the device branch's static sort.
        DeviceBranch.SortNodesInternalS(ref devices, sortMode, sortOrder);

        // bring it all back together in nodes
        nodes.Clear();
        // Ascending puts groups before devices, and descending puts devices first. For groups 1
        // and 2 and a device d, that gives [G1, G2, d] ascending and [d, G2, G1] descending. Nodes
        // that are neither group nor device nodes are not put back.
        if (sortOrder == ESortOrder.Descending)
        {
          nodes = devices;
          nodes.AddRange(groups.Select(d => d.Right));
        }
        else
        {
          nodes = groups.Select(d => d.Right).ToList();
          nodes.AddRange(devices);
        }
      }
      else
      {
        nodes = null;
      }
    }

    #endregion

  }
}
