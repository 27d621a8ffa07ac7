using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LumosLIB.GUI.Facade;
using LumosLIB.GUI.Windows.ProjectExplorer;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Resource;
using org.symefen.lumos.Kernel.Settings;

namespace Lumos.GUI.Settings.PE
{
    /// <summary>
    /// Settings Branch for holding all project specific settings
    /// </summary>
    public class SettingsBranch : AbstractExplorerBranch, IProjectExplorerSettingsBranch
    {
        /// <summary>
        /// The node sorting set here applies to every node added later.
        /// </summary>
        public SettingsBranch() : base("Settings", T._("Project Settings"))
        {
            SortModeOnNodeAdd = ENodeSorting.Name;
        }

        public override string ImageKey { get { return "folder_gear_16"; } }

        public override System.Collections.Generic.IEnumerable<TextBlock> Description
        {
            get
            {
                yield return new TextBlock
                {
                    Text = T._("The \"{0}\" branch contains all the project specific settings. You can modify settings by double clicking an icon.",DisplayName)
                };
            }
        }
        
        /// <summary>
        /// The branch holds no state of its own to load, save or close; these overrides stay empty
        /// on purpose.
        /// </summary>
        public override void loadProjectFromKernel()
        {

        }


        public override void connectionClosing()
        {

        }

        public override void closeProject()
        {

        }

        public override bool CanDrop(params IProjectExplorerNode[] nodes)
        {
            return false;
        }
     
        public override void DropNode(params IProjectExplorerNode[] nodes)
        {
        }

        /// <summary>
        /// Nothing is persisted in the managed tree, so the node order is rebuilt by name sorting.
        /// </summary>
        public override void saveToManagedTree(ManagedTreeItem item)
        {

        }

        public override void loadFromManagedTree(ManagedTreeItem item, Dictionary<string, int> sorting)
        {
        }

        /// <summary>
        /// Automatic Branches don't allow adding folders..
        /// </summary>
        public sealed override bool CanAddDir
        {
            get { return false; }
        }

        protected override bool AddSubNode(int index, IProjectExplorerNode node)
        {
            // Rejects any other node type with ArgumentException before insertion, so GetSubNodes'
            // type filter never drops anything.
            if (!(node is IProjectExplorerSettingsNode))
                throw new ArgumentException("Only IProjectExplorerSettingsNode Types can be added to SettingsBranch");
            return base.AddSubNode(index, node);
        }

        public override System.Collections.Generic.IList<IProjectExplorerNode> SubNodes
        {
            // The explorer view sees only nodes with PEMaster display, filtered as in GetSubNodes,
            // and cannot change the returned list.
            get { return GetSubNodes(EDisplayCategory.PEMaster).Cast<IProjectExplorerNode>().ToList().AsReadOnly(); }
        }

        /// <summary>
        /// Returns all subnodes, including those with no settings
        /// </summary>
        public IList<IProjectExplorerNode> SubNodesAll
        {
            get { return base.SubNodes; }
        }

        /// <summary>
        /// Returns all Settings Nodes that are visible for the specific category. (Ensures not to show nodes with no available settings)
        /// Nodes without a PropertiesElement are always returned, the others only when they have settings for the category
        /// </summary>
        /// <param name="category">Display Category. Must not be a flaged enum!</param>
        /// <returns>List of Nodes to be shown in Project Explorer</returns>
        public ReadOnlyCollection<IProjectExplorerSettingsNode> GetSubNodes(EDisplayCategory category)
        {
            var flags = (int) category;
            // x & (x-1) is zero only for zero or a single set bit: 4 & 3 = 0 passes, 6 & 5 = 4
            // throws. Zero passes here but matches no node below.
            if ((flags & flags - 1) != 0)
                throw new ArgumentException("No Flaged Enum allowed here: " + category);
            var allNodes = base.SubNodes.OfType<IProjectExplorerSettingsNode>().Where(c => (c.DisplayWhere & category) != 0).ToList();
            var noConfigurables = new List<IProjectExplorerSettingsNode>(allNodes.Count);
            // Walks backwards so RemoveAt does not shift indexes still to be visited; the Reverse
            // afterwards restores the original order.
            for (var i = allNodes.Count - 1; i >= 0; i--)
            {
                var node = allNodes[i];
                if (node.PropertiesElement == null)
                {
                    noConfigurables.Add(node);
                    allNodes.RemoveAt(i);
                }
            }
            noConfigurables.Reverse();
            var type = MapToSettingsType(category);
            // For categories without a mapped type, only nodes without a PropertiesElement are
            // returned.
            if (type != null)
            {
                // A node with settings is kept only if it has a configurable for the mapped type
                // with at least one parameter; these follow the nodes without settings.
                var mapped = allNodes.Select(n => new {n, elem = n.GetPropertiesElement(type.Value)}).Where(a => a.elem != null && a.elem.ConfigParameters.NotEmpty()).Select(a => a.n);
                noConfigurables.AddRange(mapped);
            }
            return noConfigurables.AsReadOnly();
        }

        /// <summary>
        /// Maps EDisplayCategory to their config ESettingsType for loading Configurables from Settings
        /// </summary>
        /// <param name="cat">Category</param>
        /// <returns>Mapped ESettingsType type or null if no mapping is available for the EDisplayCategory</returns>
        public static ESettingsType? MapToSettingsType(EDisplayCategory cat)
        {
            var flags = (int) cat;
            if ((flags & flags - 1) != 0)
                throw new ArgumentException("No Flaged Enum allowed here: " + cat);
            switch (cat)
            {
                // Both simulation and live display modes edit the simulation settings; only
                // PEMaster maps to the live settings.
                case EDisplayCategory.SimulationMode:
                case EDisplayCategory.LiveMode:
                    return ESettingsType.Simulation;
                case EDisplayCategory.PEMaster:
                    return ESettingsType.Live;
            }
            return null; //Display no configurables
        }
    }
}
