/*
 * Shows a device group as a project explorer node whose child DeviceNodes mirror the group's
 * device list. RefreshDevices rebuilds the children when the node is built, after a drop, and
 * whenever the group raises DeviceListChanged. The group's events are subscribed only while the
 * node is in the tree. Copy, delete, drop and reorder are sent to the kernel as named session
 * commands, and a NotConnectedException makes each of them do nothing. Under a DeviceGroupBranch
 * the node can be copied, deleted and dropped onto; under a LiveViewNode, deleting only removes
 * the group from that view's metadata.
 */
using System.Collections.Generic;
using System.Linq;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade.Devices;
using Lumos.GUI.Windows.LiveView.PE;
using Lumos.GUI.Windows.ProjectExplorer;
using Lumos.GUI.Windows.ProjectExplorer.TreeBranches;
using LumosLIB.GUI.Facade;
using LumosLIB.GUI.Windows.ProjectExplorer;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Devices;

namespace Lumos.GUI.Windows
{
    internal class DeviceGroupNode : AbstractGuiExplorerNode
    {
        private readonly IDeviceGroupFacade deviceGroup;
        /// <summary>
        /// When not null, this prefixes the node ID so the same group can appear under another
        /// parent with a distinct ID; when null, the node ID is the group ID alone.
        /// </summary>
        private readonly string otherParentId;

        public DeviceGroupNode(IDeviceGroupFacade deviceGroup)
            : this(deviceGroup, null)
        {

        }

        public DeviceGroupNode(IDeviceGroupFacade deviceGroup, string opid) :
            base(KnownIcons.DEVICE_GROUP)
        {
            this.deviceGroup = deviceGroup;
            otherParentId = opid;
            // RefreshDevices builds child IDs from ID, so both fields must be assigned before this
            // call.
            RefreshDevices();
        }

        public override string ID
        {
            get
            {
                if (otherParentId != null)
                    return CreateID(DeviceGroupID, otherParentId);
                return DeviceGroupID;
            }
        }

        public IDeviceGroupFacade DeviceGroup
        {
            get { return deviceGroup; }
        }

        public string DeviceGroupID
        {
            get { return deviceGroup.ID; }
        }

        public override string ContentFQN
        {
            get { return deviceGroup.FQN; }
        }

        public override ENodeOptions NodeOptions
        {
            get
            {
                if (ParentBranch is DeviceGroupBranch)
                    return base.NodeOptions | ENodeOptions.Copy;
                // Outside a DeviceGroupBranch the node offers no options at all, not even the base
                // ones.
                return 0;
            }
        }

        public override EPropertiesMode PropertiesMode
        {
            get { return EPropertiesMode.Single; }
        }

        public override IConfigurable PropertiesElement
        {
            get { return deviceGroup; }
        }

        public override EDeleteMode DeleteMode
        {
            // Under the group branch, deleting removes the group from the kernel; anywhere else it
            // only detaches the group from its parent.
            get { return ParentBranch is DeviceGroupBranch ? EDeleteMode.edDeleteable : EDeleteMode.edRemoveable; }
        }

        public override bool SetNameAllowed
        {
            get { return true; }
        }

        public override string DisplayName
        {
            get { return deviceGroup.Name; }
            set
            {
                if (SetNameAllowed)
                {
                    deviceGroup.Name = value;
                }
            }
        }

        private readonly object refreshDevicesLock = new object();

        public override void copy()
        {
            try
            {
                var session = ConnectionManager.getInstance().GuiSession;
                var cmd = session.getCommandInstance("Kernel", "copyDeviceGroup");
                // The kernel returns the new group's ID, or null when nothing was created, in
                // which case no rename happens.
                string newId = (string) cmd.execute(deviceGroup.ID);
                if (newId != null)
                {
                    var newGroup = session.GetDeviceGroupByID(newId);
                    // The name is built from "Copy of" plus the source name, with every existing
                    // group name passed in so NextName can pick the next name.
                    newGroup.Name = LumosTools.NextName(session.DeviceGroups.Select(g => g.Name),
                        T._("Copy of {0}", deviceGroup.Name));
                }
            }
            catch (NotConnectedException)
            {
            }
        }

        public override bool deleteItem()
        {
            if (ParentBranch is DeviceGroupBranch)
            {
                try
                {
                    var session = ConnectionManager.getInstance().GuiSession;
                    var cmd = session.getCommandInstance("Kernel", "deleteDeviceGroup");
                    bool? result = (bool?) cmd.execute(deviceGroup.ID);
                    return result != true;
                }
                catch (NotConnectedException)
                {
                    
                }
            }
            else if (ParentNode is LiveViewNode node)
            {
                // In a live view the group stays in the kernel and is only removed from that
                // view's metadata, so the method falls through to return false.
                node.Metadata.RemoveDeviceGroup(deviceGroup.ID);
            }

            return false;
        }

        public override bool CanDrop(params IProjectExplorerNode[] nodes)
        {
            if (nodes == null) return false;
            // Drops are only accepted under the group branch, and the loop stops at the first node
            // that is rejected.
            bool ret = ParentBranch is DeviceGroupBranch;
            for (int i = 0; i < nodes.Length && ret; i++)
            {
                var node = nodes[i];
                if (node is DeviceNode dn)
                {
                    // A device node is rejected if it is a sub-device or is already a member of
                    // this group.
                    ret &= !dn.Device.IsSubDevice 
                        && !deviceGroup.GUIDevices.Any(c => c.ID.Equals(dn.DeviceID));
                }
                else
                    ret &= base.CanDrop(node);
            }
            return ret;
        }

        public override void DropNode(params IProjectExplorerNode[] nodes)
        {
            if (!CanDrop(nodes)) return;
            // Only device nodes yield IDs, so other accepted nodes add nothing to the kernel
            // command.
            string[] ids = nodes.OfType<DeviceNode>()
                .Where(c => !deviceGroup.GUIDevices.Any(d => d.ID.Equals(c.DeviceID)))
                .Select(c => c.DeviceID).ToArray();
            if (ids.Length != 0)
            {
                try
                {
                    var session = ConnectionManager.getInstance().GuiSession;
                    var cmd = session.getCommandInstance("Kernel", "addDeviceToDeviceGroup");
                    cmd.execute(deviceGroup.ID, ids);
                    // The children are rebuilt right away rather than waiting for the group's
                    // DeviceListChanged event.
                    RefreshDevices();
                }
                catch (NotConnectedException)
                {
                }
            }
        }

        public void RefreshDevices()
        {
            // The lock serialises refreshes coming from the constructor, from drops and from event
            // handlers.
            lock (refreshDevicesLock)
            {
                var list = deviceGroup.GUIDevices;
                // These are the expected child IDs, in the group's device order, and they carry
                // this node's ID so the children are unique per parent.
                var idl = list.Select(c => DeviceNode.CreateID(c.ID, ID)).ToList();
                // Children that are no longer in the group are removed, iterating backwards so
                // that removals don't shift the indices still to be visited.
                for (int i = SubNodes.Count - 1; i >= 0; i--)
                {
                    var o = SubNodes[i];
                    if (!idl.Contains(o.ID))
                        RemoveSubNode(o, true);
                }

                // Each remaining child is moved to its position in the expected order. Example:
                // children [B, A] and devices [A, B, C]: at i=0, B is found at j=1 and moved
                // there, giving [A, B]; at i=1, B already matches.
                for (int i = 0; i < SubNodes.Count; i++)
                {
                    var n = SubNodes[i];
                    for (int j = i; j < idl.Count; j++)
                    {
                        if (n.ID.Equals(idl[j]))
                        {
                            if (i != j)
                                MoveSubNode(j, n);
                            break;
                        }
                    }
                }

                // Devices past the current child count are appended as new nodes. In the example,
                // C at index 2 is added.
                for (int i = SubNodes.Count; i < idl.Count; i++)
                {
                    var d = list[i];
                    AddSubNode(new DeviceNode(d, ID));
                }
            }
        }

        protected override void OnInTreeChanged()
        {
            base.OnInTreeChanged();
            // Events are attached only while the node is in the tree and detached when it leaves.
            AssignEvents(InTree);
        }

        private void AssignEvents(bool register)
        {
            // Removing the handlers first keeps them from being attached twice when the node
            // re-enters the tree.
            deviceGroup.NameChanged -= OnGroupNameChanged;
            deviceGroup.DeviceListChanged -= OnDeviceListChanged;
            deviceGroup.ParameterChanged -= OnGroupParameterChanged;
            if (register)
            {
                deviceGroup.NameChanged += OnGroupNameChanged;
                deviceGroup.DeviceListChanged += OnDeviceListChanged;
                deviceGroup.ParameterChanged += OnGroupParameterChanged;
            }
        }

        private void OnGroupParameterChanged(object sender, string parametername, object newvalue)
        {
            // Of all group parameters, only the master and number changes are reported, as a value
            // change of this node.
            if (parametername.EqualsIgnoreCase(GroupParameter.PARA_GROUP_MASTER) || parametername.EqualsIgnoreCase(GroupParameter.PARA_GROUP_NUMBER))
                OnNodePropertyChanged(this, ENodeChangedProperty.eNCP_VALUE);
        }

        private void OnGroupNameChanged(object sender, string newName)
        {
            OnNodePropertyChanged(this, ENodeChangedProperty.Name, newName);
        }

        private void OnDeviceListChanged(object sender, IEnumerable<IDeviceFacade> list)
        {
            OnNodePropertyChanged(this, ENodeChangedProperty.eNCP_VALUE);
            // Listeners are told of the change before the child nodes are rebuilt.
            RefreshDevices();
        }

        public static string CreateID(string groupId, string otherParentId)
        {
            return otherParentId + "#" + groupId;
        }

        protected override void OnSubNodesSorted()
        {
            base.OnSubNodesSorted();

            // Device IDs in their new display order are sent to the kernel so the group's stored
            // order matches the tree.
            string[] sids = SubNodes.OfType<DeviceNode>()
                .OrderBy(c => c.Index).Select(c => c.DeviceID).ToArray();
            try
            {
                var session = ConnectionManager.getInstance().GuiSession;
                var cmd = session.getCommandInstance("Kernel", "moveDevicesInDeviceGroup");
                cmd.execute(deviceGroup.ID, sids);
            }
            catch (NotConnectedException)
            {
            }
        }
    }
}
