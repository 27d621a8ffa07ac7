/*
 * A project-explorer tree node stands for one live view, and its child nodes mirror the devices
 * and device groups listed in its LiveViewMetadata. Open, delete, move and copy requests are
 * forwarded to the LiveViewManager singleton, keyed by the node's ID. Dropping device or group
 * nodes adds entries to the metadata, and metadata events add or remove the matching child nodes
 * while the node is in the tree. RefreshDevicesAndGroups reconciles the whole child list against
 * the metadata when the node is constructed, when it enters the tree, and after a drop.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Lumos.GUI.Connection;
using Lumos.GUI.Facade.Devices;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.GuiActions;
using LumosLIB.GUI.Windows.ProjectExplorer;

namespace Lumos.GUI.Windows.LiveView.PE
{
    internal class LiveViewNode : AbstractExplorerNode
    {
        private readonly LiveViewMetadata meta;
        /// <summary>
        /// Serializes RefreshDevicesAndGroups so that two reconciliations cannot interleave their
        /// removal and addition of subnodes.
        /// </summary>
        private readonly object refreshLock = new object();

        public LiveViewNode(LiveViewMetadata meta) : base(KnownIcons.STAGE_VIEW)
        {
            this.meta = meta;

            // Children are built right away, but device and group nodes are only added if a
            // connection exists at this moment.
            RefreshDevicesAndGroups();
        }

        public override string ID { get { return Metadata.LiveViewID; } }

        public override string ContentFQN { get { return null; } }

        public override bool SetNameAllowed { get { return true; } }

        #region Public members
        public LiveViewMetadata Metadata { get { return meta; } }

        public override string DisplayName
        {
            get { return Metadata.Name; }
            set { Metadata.Name = value; }
        }

        public override ENodeOptions NodeOptions { get { return base.NodeOptions | ENodeOptions.AllowsSubItems | ENodeOptions.CacheSubItems; } }

        public override EPropertiesMode PropertiesMode { get { return EPropertiesMode.ModeEntityProperties; } }
        public override LumosLIB.GUI.Facade.IConfigurable PropertiesElement
        {
            get { return Metadata; }
        }

        public override void nodeDoubleClick()
        {
            LiveViewManager.getInstance().ShowLiveView(ID);
        }

        public override bool deleteItem()
        {
            // The manager's result is inverted before it is returned to the explorer.
            return !LiveViewManager.getInstance().DeleteLiveView(ID);
        }

        public override bool move(int pos)
        {
            LiveViewManager.getInstance().MoveLiveView(ID, pos);
            return true;
        }

        public override void copy()
        {
            LiveViewMetadata newState = LiveViewManager.getInstance().CopyLiveView(ID);
        }

        protected override IEnumerable<string> DetailHeadlinesInternal
        {
            get { return null; }
        }

        /// <summary>
        /// A drop is refused only when every dragged group is already in this view and every
        /// dragged device is already in this view. It is also refused when a node that is neither a
        /// device nor a group fails the base check. An empty array leaves both flags true, so it is
        /// refused.
        /// </summary>
        public override bool CanDrop(params IProjectExplorerNode[] nodes)
        {
            bool nodesAreValid = true;
            bool allAreGroups = true;
            bool allAreDevices = true;

            ReadOnlyCollection<LiveViewDeviceMetadata> lstDevices = Metadata.Devices;
            ReadOnlyCollection<LiveViewDeviceGroupMetadata> lstDeviceGroups = Metadata.DeviceGroups;
            // The loop stops at the first node that the base class rejects, because nodesAreValid
            // is part of its condition.
            for (int i = 0; i < nodes.Length && nodesAreValid; i++)
            {
                DeviceGroupNode dgn = nodes[i] as DeviceGroupNode;
                DeviceNode dn = nodes[i] as DeviceNode;

                if (dgn != null)
                    allAreGroups &= lstDeviceGroups.Any(c => c.DeviceGroupID.Equals(dgn.DeviceGroupID));
                else if (dn != null)
                    allAreDevices &= lstDevices.Any(c => c.DeviceID.Equals(dn.DeviceID));
                else
                    nodesAreValid &= base.CanDrop(nodes[i]);
            }

            // Take a drop of one device already in the view and no groups. allAreDevices stays
            // true and allAreGroups stays true by default, so the drop is rejected. If a new
            // device is dropped alongside a group that is already present, allAreDevices becomes
            // false and the drop is accepted.
            nodesAreValid &= !(allAreDevices && allAreGroups);

            return nodesAreValid;
        }

        public override void DropNode(params IProjectExplorerNode[] nodes)
        {
            // CanDrop is checked again because DropNode can be called without the explorer having
            // asked first.
            if (!CanDrop(nodes))
                return;

            foreach (IProjectExplorerNode currendNode in nodes)
            {
                DeviceGroupNode dgn = currendNode as DeviceGroupNode;
                DeviceNode dn = currendNode as DeviceNode;
                // Entries already present are skipped, so a mixed drop only adds the new devices
                // and groups.
                if ((dgn != null) && !Metadata.DeviceGroups.Any(c => c.DeviceGroupID.Equals(dgn.DeviceGroupID)))
                {
                    LiveViewDeviceGroupMetadata meta = new LiveViewDeviceGroupMetadata(dgn.DeviceGroupID);
                    Metadata.AddDeviceGroup(meta);
                    // When the group was dragged out of another live view, its parameters are
                    // copied from that source view's ID to this view.
                    if (dgn.ParentNode is LiveViewNode)
                    {
                        LiveViewManager.getInstance().CopyDeviceOrGroupParameters(dgn.DeviceGroup, dgn.ParentNode.ID, ID);
                    }
                }else if ((dn != null) && !Metadata.Devices.Any(c => c.DeviceID.Equals(dn.DeviceID)))
                {
                    LiveViewDeviceMetadata meta = new LiveViewDeviceMetadata(dn.DeviceID);
                    Metadata.AddDevice(meta);

                    if (dn.ParentNode is LiveViewNode)
                    {
                        LiveViewManager.getInstance().CopyDeviceParameters(dn.Device, dn.ParentNode.ID, ID);
                    }
                }
            }
			// After all entries are added, the children are reconciled in one pass against the
			// updated metadata.
			RefreshDevicesAndGroups();           
        }
        #endregion

        #region Private members
        protected override void OnInTreeChanged()
        {
            base.OnInTreeChanged();

            // Handlers are attached on entering the tree and detached on leaving it. Metadata
            // changes made while outside the tree raise nothing here, so the name and children are
            // refreshed on re-entry.
            AssignEvents(InTree);
            if (InTree)
            {
                OnNodePropertyChanged(this, ENodeChangedProperty.DisplayName, meta.Name);
                RefreshDevicesAndGroups();
            }
        }

        /// <summary>
        /// Every handler is removed first, so repeated calls with true never attach the same
        /// handler twice. Removing a handler that is not attached does nothing.
        /// </summary>
        private void AssignEvents(bool register)
        {
            //1. Remove existing assignments
            meta.NameChanged -= new EventHandler<LiveViewMetadataEventArgs>(OnLiveViewNameChanged);
            meta.DeviceAdded -= new EventHandler<LiveViewMetadataEventArgs>(OnLiveViewDeviceAdded);
            meta.DeviceRemoved -= new EventHandler<LiveViewMetadataEventArgs>(OnLiveViewDeviceRemoved);
            meta.DeviceGroupAdded -= new EventHandler<LiveViewMetadataEventArgs>(OnLiveViewGroupAdded);
            meta.DeviceGroupRemoved -= new EventHandler<LiveViewMetadataEventArgs>(OnLiveViewGroupRemoved);

            if (register)
            {
                meta.NameChanged += new EventHandler<LiveViewMetadataEventArgs>(OnLiveViewNameChanged);
                meta.DeviceAdded += new EventHandler<LiveViewMetadataEventArgs>(OnLiveViewDeviceAdded);
                meta.DeviceRemoved += new EventHandler<LiveViewMetadataEventArgs>(OnLiveViewDeviceRemoved);
                meta.DeviceGroupAdded += new EventHandler<LiveViewMetadataEventArgs>(OnLiveViewGroupAdded);
                meta.DeviceGroupRemoved += new EventHandler<LiveViewMetadataEventArgs>(OnLiveViewGroupRemoved);
            }
        }

        private void OnLiveViewNameChanged(object sender, LiveViewMetadataEventArgs args)
        {
            OnNodePropertyChanged(this, ENodeChangedProperty.DisplayName, meta.Name);
        }

        private void OnLiveViewDeviceAdded(object sender, LiveViewMetadataEventArgs e)
        {
            // e.Data must be a LiveViewDeviceMetadata, otherwise the cast throws
            // InvalidCastException.
            string deviceID = ((LiveViewDeviceMetadata)e.Data).DeviceID;
            // The child ID combines the device ID with this view's ID. The same device shown in
            // two live views therefore gets different node IDs here.
            string cid=Lumos.GUI.Windows.DeviceNode.CreateID(deviceID,this.ID);
            if (!SubNodes.Any(c => c.ID.Equals(cid)))
            {
                ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                IDeviceFacade device = session.GetDeviceByID(deviceID);
                // A device that the session cannot resolve gets no node, but the invalidate
                // request below is still sent.
                if (device != null)
                    AddSubNode(new DeviceNode(device, ID));
            }
            OnNodePropertyChanged(this, ENodeChangedProperty.NodeInvalidateRequest, string.Empty);
        }

        private void OnLiveViewDeviceRemoved(object sender, LiveViewMetadataEventArgs e)
        {
            string deviceID = ((LiveViewDeviceMetadata)e.Data).DeviceID;
            string cid = Lumos.GUI.Windows.DeviceNode.CreateID(deviceID, this.ID);
            // Removal is a no-op when no child has the computed ID, for example a device that was
            // never resolved.
            IProjectExplorerNode foundNode = SubNodes.FirstOrDefault(c => c.ID.Equals(cid));
            if (foundNode != null)
                RemoveSubNode(foundNode, true);

            OnNodePropertyChanged(this, ENodeChangedProperty.NodeInvalidateRequest, string.Empty);
        }

        private void OnLiveViewGroupAdded(object sender, LiveViewMetadataEventArgs e)
        {
            // e.Data must be a LiveViewDeviceGroupMetadata, otherwise the cast throws.
            string deviceGroupID = ((LiveViewDeviceGroupMetadata)e.Data).DeviceGroupID;
            string cid = Lumos.GUI.Windows.DeviceGroupNode.CreateID(deviceGroupID, this.ID);
            if (!SubNodes.Any(c => c.ID.Equals(cid)))
            {
                ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                IDeviceGroupFacade deviceGroup = session.GetDeviceGroupByID(deviceGroupID);
                if (deviceGroup != null)
                    AddSubNode(new DeviceGroupNode(deviceGroup,ID));
            }
            OnNodePropertyChanged(this, ENodeChangedProperty.NodeInvalidateRequest, string.Empty);
        }

        private void OnLiveViewGroupRemoved(object sender, LiveViewMetadataEventArgs e)
        {
            string deviceGroupID = ((LiveViewDeviceGroupMetadata)e.Data).DeviceGroupID;
            string cid = Lumos.GUI.Windows.DeviceGroupNode.CreateID(deviceGroupID, this.ID);
            IProjectExplorerNode foundNode = SubNodes.FirstOrDefault(c => c.ID.Equals(cid));
            if (foundNode != null)
                RemoveSubNode(foundNode, true);

            OnNodePropertyChanged(this, ENodeChangedProperty.NodeInvalidateRequest, string.Empty);
        }

        /// <summary>
        /// First, every child whose ID matches neither a device ID nor a group ID computed from the
        /// metadata is removed. Then, if connected, a node is added for each metadata entry that
        /// has no child yet. Example: the metadata lists devices A and B, and the children are A
        /// and a stale C. C is removed, and B is added if the session resolves it.
        /// </summary>
        private void RefreshDevicesAndGroups()
        {
            lock (refreshLock)
            {
                List<CidIdPair<string, string>> allDevices = Metadata.Devices.Select(c => new CidIdPair<string, string>(Windows.DeviceNode.CreateID(c.DeviceID, this.ID), c.DeviceID)).ToList();
                List<CidIdPair<string, string>> allGroups = Metadata.DeviceGroups.Select(c => new CidIdPair<string, string>(Windows.DeviceGroupNode.CreateID(c.DeviceGroupID, this.ID), c.DeviceGroupID)).ToList();
                // The loop runs backwards so that removing a child does not shift the indices of
                // children not yet visited.
                for (int i = SubNodes.Count - 1; i >= 0; i--)
                {
                    IProjectExplorerNode foundNode = SubNodes[i];
                    if (!allDevices.Select(c => c.CID).Contains(foundNode.ID) && !allGroups.Select(c => c.CID).Contains(foundNode.ID))
                        RemoveSubNode(foundNode, true);
                }

                // When disconnected, stale children are still removed but nothing is added, so the
                // view can show fewer nodes than its metadata lists.
                if (ConnectionManager.getInstance().Connected)
                {
                    ISessionFacade session = ConnectionManager.getInstance().GuiSession;

                    // The filter reads the current SubNodes for each entry. An ID listed twice in
                    // the metadata is therefore added only once, because the first addition
                    // already matches.
                    foreach (string id in allDevices.Where(c => !SubNodes.Select(d => d.ID).Contains(c.CID)).Select(c => c.ID))
                    {
                        IDeviceFacade device = session.GetDeviceByID(id);
                        if (device != null)
                            AddSubNode(new DeviceNode(device, this.ID));
                    }
                    // Groups are handled like devices, after all devices, so device nodes are
                    // added before group nodes.
                    foreach (string id in allGroups.Where(c => !SubNodes.Select(d => d.ID).Contains(c.CID)).Select(c => c.ID))
                    {
                        IDeviceGroupFacade deviceGroup = session.GetDeviceGroupByID(id);
                        if (deviceGroup != null)
                            AddSubNode(new DeviceGroupNode(deviceGroup,this.ID));
                    }
                }
            }
        }
        #endregion
    }
}
