/*
 * Shows a power source as a project-explorer node whose child nodes mirror its sub-sources and
 * consumer devices. The constructor and Update store the PowerSource object and call
 * RefreshSubSources, which matches the existing child nodes against that object. User edits change
 * PS locally, and UpdatePowerSourceInKernel then sends the whole object through the
 * "AddOrUpdatePowerSource" command. The children are synced again only when that command reports
 * success. The two editable settings, allowed amps and VU-meter display, are exposed through
 * IConfigurable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using org.symefen.lumos.Kernel.Electricity;
using Lumos.GUI.Connection;
using LumosLIB.GUI.Windows.ProjectExplorer;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Command;
using LumosLIB.Tools;
using Lumos.GUI.Exceptions;
using LumosLIB.Tools.I18n;
using LumosLIB.GUI.Facade;
using Lumos.GUI.Facade.Devices;
using Lumos.GUI.Facade.GUISession;

namespace Lumos.GUI.Windows.Electricity.PE
{
    class PowerSourceNode : AbstractGuiExplorerNode, IConfigurable
    {
        public PowerSourceNode(PowerSource ps)
            : base(KnownIcons.POWER_SOURCE)
        {
            Update(ps);
        }

        /// <summary>
        /// Replaced as a whole by Update. ID, DisplayName and the configuration getters all read
        /// from it, so they change with it.
        /// </summary>
        public PowerSource PS { get; private set; }

        #region Overrides

        #region AbstractGuiExplorerNode

        public override string ID
        {
            get { return PS.ID; }
        }

        public override bool SetNameAllowed
        {
            get { return true; }
        }

        public override EDisplayMode ShowSubNodesMode
        { 
            get { return EDisplayMode.Forced; } 
        }

        public override EPropertiesMode PropertiesMode
        {
            get { return EPropertiesMode.FromOuter; }
        }

        public override IConfigurable PropertiesElement
        {
            get { return this; }
        }

        public override bool ShowSubNode(IProjectExplorerNode node)
        {
            return node is PowerSourceNode;
        }

        public override string DisplayName
        {
            get
            {
                return PS.Name;
            }
            set
            {
                // The name is changed on the local object first, and the whole source is then
                // pushed to the kernel.
                PS.Name = value;
                UpdatePowerSourceInKernel();
                OnNodePropertyChanged(this, ENodeChangedProperty.DisplayName, value);
            }
        }
        public override string ContentFQN
        {
            get { return "/Electricity/PowerSource/" + ID; }
        }

        public override void nodeDoubleClick()
        {
            showProperties();
        }

        protected override IEnumerable<string> DetailHeadlinesInternal
        {
            get
            {
                // Takes the parent branch's headlines without the first one and adds two wattage
                // columns at the end.
                return ParentBranch.DetailHeadlines.Skip(1).Append(
                    T._(ElectricalParameter.PARA_STATIC_WATTAGE),
                    T._(ElectricalParameter.PARA_DIMMER_WATTAGE));
            }
        }
        protected override IEnumerable<string> GetDetailInfoInternal(IProjectExplorerNode node)
        {
            PowerSourceNode psn = node as PowerSourceNode;
            if (psn != null)
            {
                return ElectricityBranch.GetDetailInfo(psn);
            }
            DeviceNode dn = node as DeviceNode;
            if (dn != null)
            {
                IDeviceFacade device = dn.Device;
                // Consumer rows leave three cells blank and then show the two wattages. A
                // parameter that is missing, or is not a double, is shown as 0.0.
                return Enumerable.Repeat(string.Empty, 3).Append(
                    ((device.getParameter(ElectricalParameter.PARA_STATIC_WATTAGE) as double?) ?? 0.0).FormatDouble2(),
                    ((device.getParameter(ElectricalParameter.PARA_DIMMER_WATTAGE) as double?) ?? 0.0).FormatDouble2());
            }
            return base.GetDetailInfoInternal(node);
        }
        #endregion
        #endregion

        #region NodeSync
        /// <summary>
        /// Works like a diff. Child nodes whose ID is no longer in the kernel object are removed,
        /// changed ones are updated in place, and whatever is left in the working lists gets a new
        /// node. For example, with kernel sub-sources A and B and child nodes A and C, node C is
        /// removed, A is kept or updated, and a node for B is added.
        /// </summary>
        void RefreshSubSources()
        {
            List<PowerSource> subs = PS.SubSources.ToList();
            // The loop runs backwards so that RemoveSubNode does not shift the indices of nodes
            // still to be visited.
            for (int i = SubNodes.Count - 1; i >= 0; --i)
            {
                PowerSourceNode psn = SubNodes[i] as PowerSourceNode;
                if (psn == null) continue;
                // Matching is by ID. A match is taken out of subs in both branches so that it is
                // not added again as a new node.
                var kernelInstance = subs.FirstOrDefault(c => c.ID == psn.ID);
                if (kernelInstance == null)
                    RemoveSubNode(psn);
                else if (!psn.PS.EqualsDeep(kernelInstance))
                {
                    psn.Update(kernelInstance);
                    subs.Remove(kernelInstance);
                }
                else
                {
                    subs.Remove(kernelInstance);
                }
            }
            foreach (var newSource in subs)
            {
                PowerSourceNode psn = new PowerSourceNode(newSource);
                AddSubNode(psn);
            }
            var session = ConnectionManager.getInstance().GuiSession;
            List<IDeviceFacade> consumers =
                PS.Consumers.Select(c => session.GetDeviceByID(c)).NotNull().ToList();
            for (int i = SubNodes.Count - 1; i >= 0; --i)
            {
                DeviceNode device = SubNodes[i] as DeviceNode;
                if (device == null) continue;
                var kernelInstance = consumers.FirstOrDefault(c => c.ID == device.DeviceID);
                if (kernelInstance == null)
                    RemoveSubNode(device);
                else
                    consumers.Remove(kernelInstance);
            }
            foreach (var newcon in consumers)
            {
                // The device node is given this source's ID as its owner.
                DeviceNode devnode = new DeviceNode(newcon, this.ID);
                AddSubNode(devnode);
            }
        }
        #endregion NodeSync

        internal void Update(PowerSource ps)
        {
            PS = ps;
            RefreshSubSources();
        }

        public override bool CanDrop(params IProjectExplorerNode[] nodes)
        {
            // The base check only allows device and power-source nodes. The device rules below can
            // then only narrow that result.
            bool result = base.CanDrop(new Type[] { typeof(DeviceNode), typeof(PowerSourceNode) }, nodes);
            if (result)
            {
                // Holds every device already placed anywhere in the electricity branch. It is used
                // to reject devices that come from outside a power source.
                HashSet<string> devicesInElectricityBranch = ((ElectricityBranch)ParentBranch).AllDevices.ToHashSet();

                foreach (DeviceNode deviceNode in nodes.OfType<DeviceNode>())
                {
                    result &= !deviceNode.Device.IsWrappingDevice;
                    // A device may move from another power source, but not onto the source it
                    // already belongs to. A device from elsewhere is accepted only if no power
                    // source in the branch holds it yet.
                    if (deviceNode.ParentNode is PowerSourceNode)
                    {
                        result &= deviceNode.ParentNode != this;
                    }
                    else
                    {
                        result &= !devicesInElectricityBranch.Contains(deviceNode.DeviceID);
                    }
                    // Stops at the first rejected device, since the result can no longer become
                    // true.
                    if (!result) { break; }
                }
            }
            return result;
        }

        public override void DropNode(params IProjectExplorerNode[] nodes)
        {
            if (!CanDrop(nodes)) return;
            // Only power sources, and devices already under a power source, are passed to the base
            // drop. Devices from elsewhere are only added as consumers below.
            base.DropNode(nodes.OfType<PowerSourceNode>().ToArray());
            base.DropNode(nodes.OfType<DeviceNode>().Where(c => c.ParentNode is PowerSourceNode).ToArray());

            bool save = false;
            // save becomes true if either ForEach call returns true, so the kernel is updated at
            // most once for the whole drop.
            save |= nodes.OfType<PowerSourceNode>().Select(c => c.PS).ForEach(AddSubSourceToPowerSource);
            save |= nodes.OfType<DeviceNode>().Select(c => c.DeviceID).ForEach(AddConsumerToPowerSource);
            if (save) UpdatePowerSourceInKernel();
        }

        public void DeleteConsumer(string id)
        {
            // The kernel is contacted only when RemoveConsumer reports that it removed something.
            if (PS.RemoveConsumer(id))
                UpdatePowerSourceInKernel();
        }

        void UpdatePowerSourceInKernel()
        {
            // Raised before the kernel call, so listeners are notified even when there is no
            // connection.
            OnNodePropertyChanged(this, ENodeChangedProperty.Content);
            try
            {
                ISessionFacade session = ConnectionManager.getInstance().GuiSession;

                ICommand command = session.getCommandInstance("Kernel", "AddOrUpdatePowerSource");
                // Sends the full PowerSource object. The child nodes are rebuilt from it only when
                // the result is true.
                bool suc = (bool)command.execute(PS);
                if (suc)
                    RefreshSubSources();
            }
            catch (NotConnectedException) {}
        }

        public override bool deleteItem()
        {
            try
            {
                ISessionFacade session = ConnectionManager.getInstance().GuiSession;

                ICommand command = session.getCommandInstance("Kernel", "DeletePowerSource");
                // The kernel's result decides whether the node counts as deleted.
                return (bool)command.execute(PS.ID);
            }
            catch (NotConnectedException) {}
            
            // Reports the item as not deleted when the server could not be reached.
            return false;
        }

        string IConfigurable.ConfigName
        {
            get { return DisplayName; }
        }

        System.Collections.Generic.IEnumerable<GenericParameter> IConfigurable.ConfigParameters
        {
            get 
            {
                yield return new GenericParameter("PossibleAmps", typeof(uint), EGenericParameterOptions.UserEditable | EGenericParameterOptions.AllowConfigurationSave)
                {
                    DisplayName = T._("Possible Amps")
                };
                yield return new GenericParameter("DisplayVUMeter", typeof(bool), EGenericParameterOptions.UserEditable | EGenericParameterOptions.AllowConfigurationSave)
                {
                    DisplayName = T._("Display VU Meter")
                };
            }
        }

        object IConfigurable.getConfigParameter(GenericParameter para)
        {
            // Any parameter name other than these two returns null.
            if (para.Name == "PossibleAmps")
                return PS.PossibleAmps;
            if (para.Name == "DisplayVUMeter")
                return PS.Displayed;
            return null;
        }

        void IConfigurable.setConfigParameter(GenericParameter para, object value)
        {
            // value is cast to uint directly, so it must already be a boxed uint. The kernel is
            // updated only when the value actually changes.
            if (para.Name == "PossibleAmps" && PS.PossibleAmps != (uint)value)
            {
                PS.PossibleAmps = (uint)value;
                UpdatePowerSourceInKernel();
            }
            if (para.Name == "DisplayVUMeter" && PS.Displayed != (bool)value)
            {
                PS.Displayed = (bool)value;
                UpdatePowerSourceInKernel();
            }
        }

        bool IConfigurable.testConfigParameter(GenericParameter para, object value)
        {
            // Every value is accepted, so range checks can only happen where the value is set or
            // in the kernel.
            return true;
        }
        private void AddSubSourceToPowerSource(PowerSource c) => PS.AddSubSource(c);
        /// <summary>
        /// Dropped devices are added as consumers with 0 as the second argument.
        /// </summary>
        private void AddConsumerToPowerSource(string c) => PS.AddConsumer(c, 0);
    }
}
