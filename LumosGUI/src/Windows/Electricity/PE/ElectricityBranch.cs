/*
 * Shows the kernel's power sources as child nodes of a project-explorer branch and keeps those
 * nodes in step with the kernel. Project load, refresh, connection established and connection
 * closing each re-read the list through a lookup command on the shared GUI session and reconcile
 * it with the existing nodes. The branch also supplies detail columns for amps, watts and summed
 * device wattage, and a menu action that creates a power source through a kernel command. It also
 * sets drag-and-drop rules that detach dropped power sources from their parents.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using org.symefen.lumos.Kernel.Electricity;
using Lumos.GUI.Facade.GUISession;
using LumosLIB.GUI.Windows.ProjectExplorer;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.DMX;
using org.symefen.lumos.Kernel.Messaging.Listener;
using org.symefen.lumos.Kernel.Messaging.Message;

namespace Lumos.GUI.Windows.Electricity.PE
{
    class ElectricityBranch : AbstractExplorerBranch, IMessageListener
    {
        public ElectricityBranch() : base("Electricity", T._("Electricity"))
        {
            AllowedNodeSorting = ENodeSorting.ALPHA;
        }

        public override string ImageKey
        {
            get
            {
                return KnownIcons.ELECTRICITY + "_16";
            }
        }

        public override EDisplayMode ShowSubNodesMode
        {
            get { return EDisplayMode.ALWAYS; }
        }

        public override void loadProjectFromKernel()
        {
            RefreshPowerSourceList();
        }

        public override void refresh()
        {
            base.refresh();
            RefreshPowerSourceList();
        }

        public override IEnumerable<TextBlock> Description
        {
            get
            {
                yield return new TextBlock
                {
                    Text = T._("The \"{0}\" branch contains all power sources in your project.", DisplayName), AppendSpace = true
                };
                bool first = true;
                // The translated sentence is split on the literal "{0}", and a link block is
                // yielded between each pair of pieces, so one placeholder gives text, link, text;
                // a translation without the placeholder yields plain text and no link.
                foreach (var lc in T._("Created power sources can be monitored in the {0} window.").Split(new[] {"{0}"}, StringSplitOptions.None))
                {
                    if (!first)
                        yield return new TextBlock {Text = T._("Electricity"), IsLink = true};
                    first = false;
                    yield return new TextBlock {Text = lc};
                }
            }
        }

        public override void linkClicked(string link)
        {
            // This matches the same translated text that Description yields as the link, so clicks
            // on that link open the electricity window and any other link goes to the base
            // handling.
            if (link.Equals(T._("Electricity")))
                Actions.GuiActionManager.getInstance().InvokeAliasClick(typeof(ElectricityForm).ToString(), MainForm.MAIN_MENU_CONTAINER_ID, Actions.ESearchMode.ENDS_WITH);
            else
                base.linkClicked(link);
        }

        protected override IEnumerable<string> DetailHeadlinesInternal
        {
            get
            {
                // The order of these headlines must match the order of the array built in
                // GetDetailInfo.
                yield return T._("Amps");
                yield return T._("Watts");
                yield return T._("Connected Watts");
            }
        }

        protected override IEnumerable<string> GetDetailInfoInternal(IProjectExplorerNode node)
        {
            var psn = node as PowerSourceNode;
            if (psn != null)
            {
                return GetDetailInfo(psn);
            }
            return base.GetDetailInfoInternal(node);
        }

        public IEnumerable<string> AllDevices
        {
            get
            {
                // A device fed from several power sources is listed once because of Distinct.
                return SubNodes.OfType<PowerSourceNode>().SelectMany(c => AllDevicesInPowerSource(c.PS)).Distinct();
            }
        }

        public static IEnumerable<string> GetDetailInfo(PowerSourceNode psn)
        {
            var sesFac = ConnectionManager.getInstance().GuiSession;
            // This sums static plus dimmer wattage over every consumer found by
            // AllDevicesInPowerSource. IDs the session cannot resolve are dropped by NotNull, and
            // a missing or non-double parameter counts as 0. For example, a device with 100 static
            // watts and no dimmer wattage adds 100.
            var dblW = AllDevicesInPowerSource(psn.PS)
                .Select(c => sesFac.GetDeviceByID(c))
                .NotNull()
                .Sum(c => ((c.getParameter(ElectricalParameter.PARA_STATIC_WATTAGE) as double?) ?? 0d) +
                          ((c.getParameter(ElectricalParameter.PARA_DIMMER_WATTAGE) as double?) ?? 0d)
                );
            // Only the connected-watts value goes through FormatDouble2, while amps and watts use
            // their default ToString.
            return new[] {psn.PS.PossibleAmps.ToString(), psn.PS.PossibleWatts.ToString(), dblW.FormatDouble2()};
        }

        public static IEnumerable<string> AllDevicesInPowerSource(PowerSource ps)
        {
            // This collects consumer IDs from the sub-source tree that Traverse yields for ps and
            // removes duplicates.
            return ps.Traverse(c => c.SubSources).SelectMany(c => c.Consumers).Distinct();
        }

        public override void connectionEstablished()
        {
            base.connectionEstablished();
            RefreshPowerSourceList();
        }

        public override void connectionClosing()
        {
            base.connectionClosing();
            // If the connection is no longer reported as connected, the refresh gets an empty list
            // and removes every power source node.
            RefreshPowerSourceList();
        }

        public override ReadOnlyCollection<GuiActions.ActionItemMetadata> MenuItems
        {
            get
            {
                List<GuiActions.ActionItemMetadata> result = new List<GuiActions.ActionItemMetadata>();
                result.Add(
                    new GuiActions.ActionItemMetadata(
                        "ActCreatePowerSource",
                        ID,
                        T._("Add Power Source"),
                        KnownIcons.POWER_SOURCE + "_add_16",
                        GuiActions.EActionItemDisplayType.ALL,
                        0,
                        "0_PowerSource",
                        null,
                        CreatePowerSource_Click,
                        null,
                        null
                    )
                );
                return result.AsReadOnly();
            }
        }

        private void RefreshPowerSourceList()
        {
            // psl stays null when disconnected, when the lookup throws NotConnectedException, or
            // when the result is not an IEnumerable<PowerSource>. NullToEmpty then gives an empty
            // list, so all power source nodes are removed.
            IEnumerable<PowerSource> psl = null;
            if (ConnectionManager.getInstance().Connected)
            {
                try
                {
                    ISessionFacade gus = ConnectionManager.getInstance().GuiSession;
                    var psa = gus.getLookupCommand("/Electricity/PowerSources");
                    psl = psa.execute() as IEnumerable<PowerSource>;
                }
                catch (Exceptions.NotConnectedException)
                { }
            }
            var psal = psl.NullToEmpty().ToList();
            // The loop runs backwards because RemoveSubNode shrinks SubNodes inside it; a forward
            // loop would skip the node after each removed one.
            for (int idx = SubNodes.Count - 1; idx >= 0; --idx)
            {
                PowerSourceNode psn = SubNodes[idx] as PowerSourceNode;
                if (psn == null)
                    continue;
                // Nodes are matched by ID. Each matched kernel source is removed from psal, so
                // after the loop psal holds only sources with no node, and the loop at the end
                // adds nodes for them.
                PowerSource ps = psal.FirstOrDefault(c => c.ID == psn.ID);
                if (ps == null)
                {
                    RemoveSubNode(psn, true);
                } else if (!psn.PS.EqualsDeep(ps))
                {
                    // The node is updated only when the deep comparison finds a difference, which
                    // leaves unchanged nodes alone.
                    psn.Update(ps);
                    psal.Remove(ps);
                } else
                {
                    psal.Remove(ps);
                }
            }
            foreach (PowerSource ps in psal)
            {
                PowerSourceNode psn = new PowerSourceNode(ps);
                AddSubNode(psn);
            }
        }

        /// <summary>
        /// Messages received through this listener are ignored.
        /// </summary>
        void IMessageListener.onMessage(IMessage message)
        {
        }

        public override void nodeDoubleClick()
        {
            // Only an already open ElectricityForm is shown; if none exists, the double click does
            // nothing.
            var electricityForm = WindowManager.getInstance().GuiWindows.OfType<ElectricityForm>().FirstOrDefault();
            if (electricityForm != null)
            {
                WindowManager.getInstance().ShowWindow(electricityForm);
            }
        }

        private void CreatePowerSource_Click()
        {
            PowerSource ps = new PowerSource(Guid.NewGuid().ToString());
            // NextName derives a name based on "New Power Source" from the display names of all
            // power source nodes, nested ones included.
            ps.Name = LumosTools.NextName(SubNodes.OfType<PowerSourceNode>().Traverse(c => c.SubNodes.OfType<PowerSourceNode>()).Select(c => c.DisplayName), T._("New Power Source"));
            // A new source defaults to 16 amps and is marked as displayed.
            ps.PossibleAmps = 16;
            ps.Displayed = true;
            try
            {
                ISessionFacade gus = ConnectionManager.getInstance().GuiSession;
                var psAdd = gus.getCommandInstance("Kernel",
                    "AddOrUpdatePowerSource");
                // The list is refreshed only when the kernel command returns true, and a
                // NotConnectedException is swallowed without feedback.
                bool ret = (bool) psAdd.execute(ps);
                if (ret)
                    RefreshPowerSourceList();
            }
            catch (Exceptions.NotConnectedException)
            {
            }
        }

        public override bool CanDrop(params IProjectExplorerNode[] nodes)
        {
            // The drop is first tried as plain power source nodes. If that fails, each node is
            // checked: a power source node passes if base accepts its children as power source or
            // device nodes, a directory is checked recursively by its contents, and any other node
            // rejects the whole drop. The loop stops at the first rejection.
            bool canDrop = base.CanDrop<PowerSourceNode>(nodes);
            if (!canDrop)
            {
                bool dropIt = true;
                for (int i = 0; i < nodes.Length && dropIt; ++i)
                {
                    var n = nodes[i];
                    if (n is PowerSourceNode)
                        dropIt &= base.CanDrop(new[] {typeof(PowerSourceNode), typeof(DeviceNode)},
                            ((PowerSourceNode) n).SubNodes.ToArray());
                    else if (n is DirectoryNode)
                        dropIt &= CanDrop(((DirectoryNode) n).SubNodes.ToArray());
                    else
                        dropIt = false;
                }
                canDrop |= dropIt;
            }
            return canDrop;
        }

        public override void DropNode(params IProjectExplorerNode[] nodes)
        {
            if (!CanDrop(nodes))
                return;
            // Only power source nodes are handed to the base drop, and directory nodes in the
            // selection are not forwarded.
            base.DropNode(nodes.OfType<PowerSourceNode>().ToArray());
            ISessionFacade gus = ConnectionManager.getInstance().GuiSession;
            var psAdd = gus.getCommandInstance("Kernel",
                "AddOrUpdatePowerSource");
            foreach (PowerSource ps in nodes.OfType<PowerSourceNode>().Select(d => d.PS))
            {
                // A source with a parent is removed from that parent, and then both the parent and
                // the source are sent through AddOrUpdatePowerSource so the kernel stores the
                // parent without the child. Top-level sources are skipped, and the command results
                // are not checked.
                if (ps.Parent != null)
                {
                    PowerSource parent = ps.Parent;
                    parent.RemoveSubSource(ps);
                    psAdd.execute(parent);
                    psAdd.execute(ps);
                }
            }
        }
    }
}
