/*
 * Mirrors the kernel's presets as a project-explorer branch, filing each preset under one
 * directory per distinct device-property display name in its scene entries, or under an "(Empty)"
 * directory when it has none. Presets are read once from the GUI session by loadProjectFromKernel.
 * After that they are kept current through the session's PresetChanged event, attached on connect
 * and detached on closing, and through each preset's PresetEntrysChanged event.
 * SyncPresetInCorrectFolder is the one placement routine: it adds missing nodes, drops nodes left
 * in directories that no longer match, and prunes empty directories. A preset can therefore appear
 * as several nodes.
 */
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Resource;
using System;
using System.Collections.Generic;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade.Scene.Preset;
using Lumos.GUI.Windows.Presets;
using LumosLIB.GUI.Windows.ProjectExplorer;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using Lumos.GUI.Actions;
using org.symefen.lumos.Kernel.DeviceProperties;
using System.Linq;

namespace Lumos.GUI.Windows.ProjectExplorer.TreeBranches
{
    /// <summary>
    /// Contains all presets in the project.
    /// </summary>
    internal class PresetBranch : AbstractExplorerBranch
    {
        #region constructors

        public PresetBranch()
            : base("Presets", T._("Presets"))
        {
            AllowedNodeSorting = ENodeSorting.ALPHA;
        }

        #endregion constructors

        #region abstract explorer item overrides

        public override bool CanAddDir
        {
            get { return false; }
        }

        public override IEnumerable<TextBlock> Description
        {
            get
            {
                // The translated text is split at every "{0}", and a "Preset" link block goes
                // before each piece except the first. For example, "A {0} B {0} C" yields "A ",
                // link, " B ", link, " C". A translation without "{0}" gives no link.
                yield return new TextBlock { Text = T._("The \"{0}\" branch shows all presets in the project.", DisplayName), AppendSpace = true };
                var text = T._("You can create new presets by using {0} window. Use Drag & Drop in {0} to use presets, this is just project overview.");
                var texts = text.Split(new[] { "{0}" }, StringSplitOptions.None);
                var isHeadline = true;
                foreach (var text2 in texts)
                {
                    if (!isHeadline)
                        yield return new TextBlock { Text = T._("Preset"), IsLink = true };
                    yield return new TextBlock { Text = text2 };
                    isHeadline = false;
                }
            }
        }

        public override void linkClicked(string link)
        {
            // Compared with the translated "Preset", because that is the link text Description
            // emits. It opens the main-menu action whose alias ends with the PresetsView type
            // name.
            if (link.Equals(T._("Preset")))
                GUI.Actions.GuiActionManager.getInstance().InvokeAliasClick(typeof(PresetsView).ToString(), MainForm.MAIN_MENU_CONTAINER_ID, ESearchMode.ENDS_WITH);
            else base.linkClicked(link);
        }

        protected override IEnumerable<string> DetailHeadlinesInternal
        {
            get
            {
                yield return T._("Devices");
                yield return T._("Properties");
            }
        }

        protected override IEnumerable<string> GetDetailInfoInternal(IProjectExplorerNode node)
        {
            var presetNode = node as PresetNode;
            if (presetNode == null) return base.GetDetailInfoInternal(node);

            // Materialised once so both projections below read the same snapshot. The two strings
            // follow the DetailHeadlinesInternal order, Devices then Properties. Entries (G1,
            // Dimmer) and (G1, Pan) give "G1" and "Dimmer, Pan".
            var groupNameGroupPropertyNames = presetNode.Preset.GUISceneEntrys.Select(c => new { GroupName = c.GUIDeviceGroup.Name, PropertyName = c.GUIDeviceProperty.DisplayName }).ToList();
            return new[]
            {
                groupNameGroupPropertyNames.Select(c => c.GroupName).Distinct().Implode(", "),
                groupNameGroupPropertyNames.Select(c => c.PropertyName).Distinct().Implode(", ")
            };
        }

        #endregion abstract explorer item overrides

        #region AbstractExplorerBranch

        public override void loadProjectFromKernel()
        {
            var session = ConnectionManager.getInstance().GuiSession;

            foreach (var presetFacade in session.Presets)
            {
                SyncPresetInCorrectFolder(presetFacade);
            }
        }

        public override void connectionEstablished()
        {
            try
            {
                var session = ConnectionManager.getInstance().GuiSession;
                // If not connected, the exception is swallowed so the base call still runs.
                session.PresetChanged += GuiSession_PresetChanged;
            }
            catch (NotConnectedException)
            {
                /* ignore */
            }
            base.connectionEstablished();
        }

        public override void connectionClosing()
        {
            try
            {
                var session = ConnectionManager.getInstance().GuiSession;
                if (session != null)
                    session.PresetChanged -= GuiSession_PresetChanged;
            }
            catch (NotConnectedException)
            {
                /* ignore */
            }
            base.connectionClosing();
        }

        public override void saveToManagedTree(ManagedTreeItem item)
        {
        }

        public override void loadFromManagedTree(ManagedTreeItem item, Dictionary<string, int> sorting)
        {
        }

        #endregion

        #region private

        private void GuiSession_PresetChanged(object sender, PresetChangedEventArgs args)
        {
            // Only ADDED and REMOVED are handled; any other change type is ignored.
            switch (args.Type)
            {
            case AbstractChangedMessage.EChangeType.ADDED:
                var session = ConnectionManager.getInstance().GuiSession;
                var preset = session.GetPresetByID(args.ID);
                SyncPresetInCorrectFolder(preset);
                break;
            case AbstractChangedMessage.EChangeType.REMOVED:
                RemovePresetNodeInCorrectFolder(args.ID);
                break;
            }
        }

        private bool SyncPresetInCorrectFolder(IPresetFacade facade)
        {
            // Detaching before attaching keeps repeated syncs of the same preset from stacking
            // duplicate handlers.
            facade.PresetEntrysChanged -= OnPresetEntrysChanged;
            facade.PresetEntrysChanged += OnPresetEntrysChanged;

            // get or create the right directory
            var groupNames = facade.GUISceneEntrys.Select(c => c.GUIDeviceProperty.DisplayName).Distinct().DefaultIfEmpty("(" + T._("Empty") + ")").ToList();
            // Working list: each directory this preset still belongs to is removed from it below.
            // Whatever remains afterwards holds nodes of this preset that must go.
            var directoryNodes = SubNodes.OfType<DirectoryNode>().ToList();

            // The next counter is one past the highest Counter this preset already has, or 0 if it
            // has none. Existing counters 0 and 1 make the next new nodes 2, then 3.
            var rangeParameter = FindPresetNodes(facade.ID).Select(c => c.Counter + 1).DefaultIfEmpty(0).Max();
            var changes = false;

            foreach (var groupName in groupNames)
            {
                // Directories are matched by display name only, and the first match wins.
                var dir = directoryNodes.FirstOrDefault(c => c.DisplayName == groupName);
                if (dir == null)
                {
                    dir = new DirectoryNode(Guid.NewGuid().ToString(), groupName);
                    AddSubNode(dir);
                }
                else
                {
                    // The preset already sits in this directory, so no second node is created.
                    directoryNodes.Remove(dir);
                    // already exists?
                    if (LumosTools.NotEmpty(FindPresetNodes(dir, facade.ID)))
                        continue;
                }
                
                var presetNode = new PresetNode(facade, rangeParameter++);
                // Reached only for a new directory, or for a matched directory lacking this
                // preset.
                AddRecursive(dir.ID, presetNode);
                changes = true;
            }

            // remove old presets
            foreach (var node in directoryNodes.SelectMany(dir => FindPresetNodes(dir, facade.ID)).ToList())
            {
                // Each of these nodes lies in a directory whose property the preset no longer
                // uses.
                RemoveRecursive(node.ID);
            }

            RemoveEmptyDirectorys();
            // True only when a node was added; a sync that only removed nodes returns false.
            return changes;
        }

        private bool RemovePresetNodeInCorrectFolder(string presetId)
        {
            // remove old presets
            var removedPresets = FindPresetNodes(presetId).ToList();
            removedPresets.ForEach(n =>
            {
                RemoveRecursive(n.ID);
                // Each removed node's preset loses this handler, so later entry changes do not
                // recreate its nodes.
                n.Preset.PresetEntrysChanged -= OnPresetEntrysChanged;
            });

            RemoveEmptyDirectorys();
            return removedPresets.Count > 0;
        }

        private void RemoveEmptyDirectorys()
        {
            // Loops because removing an empty directory can leave its parent empty. The loop stops
            // on the first pass that finds none.
            while (true)
            {
                var emptyDirectorys = SubNodes.Traverse(c => c.SubNodes).OfType<DirectoryNode>().Where(c => c.SubNodes.Count == 0).ToList();
                if (emptyDirectorys.Count == 0) return;
                emptyDirectorys.ForEach(d => RemoveRecursive(d.ID));
            }
        }

        private void OnPresetEntrysChanged(object sender, EventArgs args)
        {
            // Senders that are not preset facades are ignored.
            var preset = sender as IPresetFacade;
            if (preset != null)
            {
                SyncPresetInCorrectFolder(preset);
                // After re-filing, every node of the preset is told to refresh its details, since
                // its device and property columns may have changed.
                FindPresetNodes(preset.ID).ForEach(c => c.TriggerNodeDetailsChanged());
            }
        }

        private IEnumerable<PresetNode> FindPresetNodes(string presetId)
        {
            return FindPresetNodes(this, presetId);
        }

        private static IEnumerable<PresetNode> FindPresetNodes(IProjectExplorerItem rootNode, string presetId)
        {
            if (rootNode == null) throw new ArgumentNullException("rootNode");
            // Searches the whole subtree below rootNode and matches nodes by preset ID, across all
            // directories.
            return rootNode.SubNodes.Traverse(c => c.SubNodes).OfType<PresetNode>().Where(c => c.Preset.ID == presetId);
        }
        #endregion private
    }
}
