/*
 * Wraps a device facade as a project-explorer node whose ID, drop flag, delete mode, delete action
 * and context menu all depend on the parent it sits under: the device branch, a device group, a
 * live view or a power source. Changes that must reach the device go through kernel commands
 * fetched from the connection manager's GUI session; live-view and power-source removals are
 * handled locally by the parent node. Child nodes for sub-devices are built in the constructor and
 * kept in step through the device's sub-device events. Device events are only subscribed while the
 * node is in the tree.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade;
using Lumos.GUI.Facade.Devices;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.GuiActions;
using Lumos.GUI.Windows.LiveView.PE;
using Lumos.GUI.Windows.ProjectExplorer;
using Lumos.GUI.Windows.ProjectExplorer.TreeBranches;
using LumosLIB.GUI.Facade;
using LumosLIB.GUI.Windows.ProjectExplorer;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;

using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.Messaging.Message;
using Lumos.GUI.Windows.Electricity.PE;

namespace Lumos.GUI.Windows
{
    internal class DeviceNode : AbstractGuiExplorerNode
    {
        public const string DEVICE_ACTION_GROUP = "DeviceNode";

        #region Member

        /// <summary>
        /// The wrapped device; every ID, name, property and kernel command of this node refers to
        /// it.
        /// </summary>
        readonly IDeviceFacade device;
        /// <summary>
        /// Null when the node's ID is just the device ID; otherwise it is prefixed onto the device
        /// ID so the same device can appear under several parents with distinct IDs.
        /// </summary>
        readonly string otherParentId;

        #endregion Member

        public DeviceNode(IDeviceFacade device)
            : this(device, null)
        { }

        /// <summary>
        /// otherParentId must be assigned before AddSubDevices runs, because the sub-nodes are
        /// built from this node's composed ID.
        /// </summary>
        public DeviceNode(IDeviceFacade device, string opid) : base(KnownIcons.DEVICE)
        {
            this.device = device;
            otherParentId = opid;

            var i1 = device.Name;
            var i2 = device.ID;

            AddSubDevices();
        }

        #region AbstractFolderNode

        /// <summary>
        /// With otherParentId "G1" and device ID "D5" this yields "G1#D5"; without one it is just
        /// "D5".
        /// </summary>
        public override string ID
        {
            get
            {
                if (otherParentId != null)
                    return CreateID(DeviceID, otherParentId);

                return DeviceID;
            }
        }

        public IDeviceFacade Device
        {
            get { return device; }
        }

        public string DeviceID
        {
            get { return device.ID; }
        }

        public override string ContentFQN
        {
            get { return device.FQN; }
        }

        public override bool SetNameAllowed
        {
            get { return true; }
        }

        public override string DisplayName
        {
            get { return device.Name; }
            set
            {
                if (SetNameAllowed)
                {
                    device.Name = value;
                }
            }
        }

        /// <summary>
        /// Adds CAN_DROP to the base options only when the node sits directly under a device branch
        /// or device group branch.
        /// </summary>
        public override ENodeOptions NodeOptions
        {
            get
            {
                ENodeOptions ret = base.NodeOptions;
                if (ParentBranch is DeviceBranch || ParentBranch is DeviceGroupBranch)
                {
                    ret |= ENodeOptions.CAN_DROP;
                }

                return ret;

            }
        }

        public override EPropertiesMode PropertiesMode
        {
            get
            {
                return EPropertiesMode.LIVE_CONFIG_COLLECTION;
            }
        }

        public override IConfigurable PropertiesElement
        {
            get
            {
                return device;
            }
        }

        /// <summary>
        /// Only under a device group does this ask the kernel to move the device to position pos
        /// within that group, then return false. When the parent is not a group, or no connection
        /// exists, it returns true without doing anything.
        /// </summary>
        public override bool move(int pos)
        {
            if (ParentNode is DeviceGroupNode)
            {
                try
                {
                    ISessionFacade s = ConnectionManager.getInstance().GuiSession;
                    ICommand com = s.getCommandInstance("Kernel", "moveDeviceInDeviceGroup");
                    com.execute(((DeviceGroupNode)ParentNode).ID, device.ID, pos);

                    return false;
                }
                catch (NotConnectedException)
                { }
            }
            return true;
        }

        /// <summary>
        /// The checks run in order: under the device branch deletion needs no confirmation; a
        /// device inside a group that is shown outside the device group branch needs a delete
        /// method; everywhere else deletion is simply allowed.
        /// </summary>
        public override EDeleteMode DeleteMode
        {
            get
            {
                if (ParentBranch is DeviceBranch) return EDeleteMode.NO_ASK;
                if (ParentNode is DeviceGroupNode && !(ParentBranch is DeviceGroupBranch)) return EDeleteMode.NEED_DELETE_METHOD;
                else return EDeleteMode.ALLOWED;
            }
        }

        /// <summary>
        /// Picks the removal by parent: the device branch deletes the device in the kernel, a group
        /// in the group branch removes only its membership, a live view drops it from its metadata,
        /// and a power source drops it as a consumer. Any other parent, or a lost connection, ends
        /// in false.
        /// </summary>
        public override bool deleteItem()
        {
            if (ParentBranch is DeviceBranch)
            {
                try
                {
                    ISessionFacade s = ConnectionManager.getInstance().GuiSession;
                    ICommand com = s.getCommandInstance("Kernel", "deleteDevice");
                    // The result is read as a nullable bool, so a null reply counts as not true:
                    // false comes back only when the kernel reports true.
                    return (bool?)com.execute(device.ID) != true;
                }
                catch (NotConnectedException)
                { }
            }
            else if (ParentNode is DeviceGroupNode && ParentBranch is DeviceGroupBranch)
            {
                try
                {
                    ISessionFacade s = ConnectionManager.getInstance().GuiSession;
                    ICommand com = s.getCommandInstance("Kernel", "deleteDeviceFromDeviceGroup");
                    string pid = ((DeviceGroupNode)ParentNode).ID;
                    // The group command takes an array of device IDs; here it holds just this one.
                    return (bool?)com.execute(pid, new string[] { device.ID }) != true;
                }
                catch (NotConnectedException)
                { }
            }
            else if (ParentNode is LiveViewNode)
            {
                var p = (LiveViewNode)ParentNode;
                p.Metadata.RemoveDevice(device.ID);
            }
            else if (ParentNode is PowerSourceNode)
            {
                var p = (PowerSourceNode)ParentNode;
                p.DeleteConsumer(device.ID);
            }

            return false;
        }

        #endregion AbstractFolderNode

        #region Implementation ActNode


        /// <summary>
        /// Builds the menu on every read; nodes outside the device branch get an empty list.
        /// </summary>
        public override ReadOnlyCollection<ActionItemMetadata> MenuItems
        {
            get
            {
                var ac = new List<ActionItemMetadata>();
                if (ParentBranch is DeviceBranch)
                {
                    ac.Add(new ActionItemMetadata("ActReplaceDevice", ID, T._("Replace Device"), "replace2_16",
                        EActionItemDisplayType.CONTEXT_MENU, 1, DEVICE_ACTION_GROUP, null, ReplaceDevice_Click) { CheckDisplayFunction = CheckReplacePatchingVisible });

                    // Patching is offered only when the device is a DMX device; its visibility
                    // follows the same rule as Replace Device.
                    ac.Add(new ActionItemMetadata("ActPatching", ID, T._("Patching and CSV Export"), "target3_16",
                                                    EActionItemDisplayType.CONTEXT_MENU, 0, DEVICE_ACTION_GROUP, null, PatchDevices_Click)
                    {
                        CheckEnabledFunction = (o, s, t) => device.IsDMXDevice(),
                        CheckDisplayFunction = CheckReplacePatchingVisible
                    });
                }
                return ac.AsReadOnly();
            }
        }

        /// <summary>
        /// Hidden for sub-devices and shown for devices without sub-devices. For a device with
        /// sub-devices the selection passed as context decides: in the list view, when a branch is
        /// the first entry, the count must be 2 (that branch plus this device). Otherwise exactly 1
        /// item must be selected. So selecting this device together with another device hides both
        /// actions.
        /// </summary>
        private bool CheckReplacePatchingVisible(object context, string containerId, EActionContainerType type)
        {
            if (device.IsSubDevice)
                return false;

            var list = device.GUISubDevices;
            if (LumosTools.Empty(list))
                return true;

            List<IProjectExplorerItem> ret = context as List<IProjectExplorerItem>;
            if (LumosTools.Empty(ret))
                return false;

            if (containerId == ProjectExplorerView.PE_LISTVIEW_CONTEXT_CONTAINER_ID)
            {
                if (ret.ElementAtOrDefault(0) is IProjectExplorerBranch)
                    return ret.Count == 2;
            }

            return ret.Count == 1;
        }

        #endregion Implementation ActNode

        #region events

        /// <summary>
        /// Ties event subscription to tree membership, so a node removed from the tree stops
        /// reacting to device changes.
        /// </summary>
        protected override void OnInTreeChanged()
        {
            base.OnInTreeChanged();
            AssignEvents(InTree);
        }

        /// <summary>
        /// Handlers are always detached first, so repeated calls with true never attach them twice;
        /// false only detaches.
        /// </summary>
        private void AssignEvents(bool register)
        {
            device.NameChanged -= OnDeviceNameChanged;
            device.ParameterChanged -= Device_ParameterChanged;
            device.SubDeviceChanged -= Device_SubDeviceChanged;
            if (register)
            {
                device.NameChanged += OnDeviceNameChanged;
                device.ParameterChanged += Device_ParameterChanged;
                device.SubDeviceChanged += Device_SubDeviceChanged;
            }
        }

        /// <summary>
        /// Only changes to DMX address count, DMX start addresses or device number refresh the
        /// node's details; all other parameters are ignored.
        /// </summary>
        void Device_ParameterChanged(object sender, string parametername, object newvalue)
        {
            if (DeviceParameter.PARA_DMX_ADDRESS_COUNT.Equals(parametername) ||
                DeviceParameter.PARA_DMX_START_ADDRESSES.Equals(parametername) ||
                DeviceParameter.PARA_DEVICE_NUMBER.Equals(parametername)
                )
            {
                OnNodePropertyChanged(this, ENodeChangedProperty.DETAILS, string.Empty);
            }
        }

        void OnDeviceNameChanged(object sender, String newName)
        {
            OnNodePropertyChanged(this, ENodeChangedProperty.Name, newName);
        }

        #endregion

        #region IDeviceFacade >=> DeviceNode
        /// <summary>
        /// Joins the two IDs with '#', parent part first; a null otherParentId gives "#" followed
        /// by the device ID.
        /// </summary>
        public static string CreateID(string deviceId, string otherParentId)
        {
            return otherParentId + '#' + deviceId;
        }

        #endregion

        #region ActionHandlers

        /// <summary>
        /// Does nothing when disconnected. If the device has a DMX address, the dialog is first
        /// scrolled to its lowest address.
        /// </summary>
        private void PatchDevices_Click()
        {
            if (ConnectionManager.getInstance().Connected)
            {
                var dmx = Device.GetDmxAddress();
                using (var dp = new DevicePatching())
                {
                    if (dmx.HasValue)
                        dp.EnsureVisible(dmx.Value.Adresses.Min(), Device.ID);
                    dp.ShowDialog(WindowManager.getInstance().MainFormWindow);
                }
            }
        }

        /// <summary>
        /// The kernel replace command runs only when the dialog ends with OK and a replacement was
        /// chosen. A success message appears only when the command returns true; otherwise nothing
        /// is shown.
        /// </summary>
        private void ReplaceDevice_Click()
        {
            if (ConnectionManager.getInstance().Connected)
            {
                using (var dr = new Windows.ProjectExplorer.DeviceReplace.DeviceReplacement(Device))
                {
                    var res = dr.ShowDialog(WindowManager.getInstance().MainFormWindow);
                    if (res == System.Windows.Forms.DialogResult.OK)
                    {
                        var dev = dr.Replacement;
                        if (dev != null)
                        {
                            var com = ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "replaceDevice");
                            var rt = (bool)com.execute(Device.ID, dev.ID);
                            if (rt)
                                System.Windows.Forms.MessageBox.Show(WindowManager.getInstance().MainFormWindow,
                                       T._("Successfully replaced Device [{0}] with [{1}]", DisplayName, dev.Name),
                                       T._("Success"),
                                       System.Windows.Forms.MessageBoxButtons.OK,
                                       System.Windows.Forms.MessageBoxIcon.Information);
                        }
                    }
                }
            }
        }

        #endregion ActionHandlers

        #region SUB DEVICES

        /// <summary>
        /// Each sub-device node receives this node's ID as its parent part, so its ID becomes
        /// "thisID#subID".
        /// </summary>
        private void AddSubDevices()
        {
            foreach (var d in device.GUISubDevices)
                AddSubNode(new SubDeviceNode(d, ID));
        }

        /// <summary>
        /// ADDED looks the new sub-device up by ID and appends a node; all change types other than
        /// ADDED and REMOVED are ignored.
        /// </summary>
        private void Device_SubDeviceChanged(object sender, SubDeviceChangedEventArgs args)
        {
            switch (args.Type)
            {
                case AbstractChangedMessage.EChangeType.ADDED:
                    AddSubNode(new SubDeviceNode(device.GetSubDeviceByID(args.ID), ID));
                    break;
                case AbstractChangedMessage.EChangeType.REMOVED:
                    // Removal uses the ID the sub-node was built with, combining this node's ID
                    // with the sub-fixture ID.
                    RemoveRecursive(CreateID(args.ID, ID));
                    break;
            }
        }

        #endregion SUB DEVICES

        #region Details

        protected override IEnumerable<string> DetailHeadlinesInternal
        {
            get { return DeviceBranch.SubDeviceDetailHeadlines; }
        }

        /// <summary>
        /// Device nodes use the device branch's sub-device detail columns; any other node falls
        /// back to the base details.
        /// </summary>
        protected override IEnumerable<string> GetDetailInfoInternal(IProjectExplorerNode node)
        {
            if (node is DeviceNode)
                return DeviceBranch.SubDeviceNodeDetails((DeviceNode)node);

            return base.GetDetailInfoInternal(node);
        }

        #endregion Details

        #region Overrides

        public override string ToString()
        {
            return "DeviceNode: " + device.Name;
        }

        #endregion
    }
}
