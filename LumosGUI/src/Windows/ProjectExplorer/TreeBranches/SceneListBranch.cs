/*
 * Shows the kernel's cuelists as a flat list of SceneListNode children. The list is filled from
 * the GUI session on load and kept current by the session's SceneListChanged event, which is
 * attached after base.connectionEstablished and detached after base.connectionClosing. The branch
 * also supplies four detail columns per cuelist and a toolbar action that creates a cuelist. Its
 * properties element is the project's default "Cuelist" configuration.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade.SceneList;
using Lumos.GUI.GuiActions;
using Lumos.GUI.Windows.SceneList;
using LumosLIB.GUI.Facade;
using LumosLIB.GUI.Windows.ProjectExplorer;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.SceneList;
using System;

namespace Lumos.GUI.Windows.ProjectExplorer.TreeBranches
{
    /// <summary>
    /// Contains all cuelists in the project.
    /// </summary>
    internal class SceneListBranch : AbstractExplorerBranch
    {
        #region public

        #endregion public

        #region AbstractExplorerBranch

        public SceneListBranch()
            : base("Cuelists", T._("Cuelists"))
        {
            AllowedNodeSorting = ENodeSorting.ALPHA;
        }

        public override string ImageKey => KnownIcons.SCENELIST + "_16";

        /// <summary>
        /// Returns true for every node, whatever its type.
        /// </summary>
        public override bool getEditLableOnAdd(IProjectExplorerNode node)
        {
            return true;
        }

        public override IEnumerable<TextBlock> Description
        {
            get
            {
                yield return new TextBlock { Text = T._("The \"{0}\" branch contains all cuelists in the project. Cuelists can be connected to executors by Drag & Drop.", DisplayName) };
            }
        }

        protected override IEnumerable<string> DetailHeadlinesInternal
        {
            get
            {
                // The order must match the values returned by GetDetailInfoInternal: count,
                // playmode, priority, mixer mode.
                return new[]
                {
                    T._("Number of Cues"),
                    T._("Playmode"),
                    T._("Priority"),
                    T._("Mixer Mode")
                };
            }
        }

        protected override IEnumerable<string> GetDetailInfoInternal(IProjectExplorerNode node)
        {
            var sceneList = node as SceneListNode;
            if (sceneList == null) return base.GetDetailInfoInternal(node);

            // A missing "MixerMode" parameter yields null from the null-conditional call, so the
            // translated "Unknown" is shown instead.
            var mixerMode = sceneList.Scenelist.getParameter("MixerMode")?.ToString() ?? T._("Unknown");
            return new[]
            {
                sceneList.Scenelist.GUIScenes.Count.ToString(),
                T._(sceneList.Scenelist.PlayMode.ToString().ToCamelcase()),
                sceneList.Scenelist.Priority.ToString(),
                mixerMode
            };
        }

        public override EPropertiesMode PropertiesMode => EPropertiesMode.MENU;

        public override IConfigurable PropertiesElement
        {
            get
            {
                // When no connection exists, the exception is swallowed and null is returned as
                // the properties element.
                try
                {
                    var session = ConnectionManager.getInstance().GuiSession;
                    return session.GetProjectDefaultConfiguration("Cuelist");
                }
                catch (NotConnectedException)
                {
                }
                return null;
            }
        }

        public override void connectionEstablished()
        {
            base.connectionEstablished();
            var session = ConnectionManager.getInstance().GuiSession;
            session.SceneListChanged += OnSceneListChanged;
        }

        public override void connectionClosing()
        {
            base.connectionClosing();
            var session = ConnectionManager.getInstance().GuiSession;
            // The session may be null while closing, so the handler is detached only if one
            // exists.
            if (session != null)
                session.SceneListChanged -= OnSceneListChanged;
        }

        public override void loadProjectFromKernel()
        {
            var session = ConnectionManager.getInstance().GuiSession;
            // One node per facade; nothing here checks for nodes already present.
            foreach (var sceneListFacade in session.SceneLists)
                AddSubNode(new SceneListNode(sceneListFacade));
        }

        private void OnSceneListChanged(object sender, ScenelistChangedEventArgs e)
        {
            // ADDED looks the facade up by the message ID and appends a node. REMOVED removes the
            // node whose ID equals the message ID. Other change types are ignored.
            switch (e.Type)
            {
            case ScenelistChangedMessage.EChangeType.ADDED:
                var session = ConnectionManager.getInstance().GuiSession;
                var sceneListFacade = session.GetSceneListByID(e.ID);
                AddSubNode(new SceneListNode(sceneListFacade));
                break;
            case ScenelistChangedMessage.EChangeType.REMOVED:
                RemoveRecursive(e.ID);
                break;
            }
        }

        public override ReadOnlyCollection<ActionItemMetadata> MenuItems
        {
            get
            {
                var menuItems = new List<ActionItemMetadata>();

                // The list is rebuilt on every read. Its single tool-strip entry runs
                // CreateScenelist_Click.
                menuItems.Add(new ActionItemMetadata("ActCreateScenelist", ID, T._("Create Cuelist"), KnownIcons.SCENELIST + "_add_16", EActionItemDisplayType.TOOL_STRIP, 0, "0_SceneListBranch", null, CreateScenelist_Click));

                return menuItems.AsReadOnly();
            }
        }

        public override bool CanDrop(params IProjectExplorerNode[] nodes)
        {
            // Delegates to the generic check, parameterised to accept SceneListNode drops.
            return CanDrop<SceneListNode>(nodes);
        }

        private void CreateScenelist_Click()
        {
            // Creation is handed to the scene-list window manager; this method adds no node
            // itself.
            SceneListWindowManager.getInstance().CreateScenelist();
        }

        #endregion AbstractExplorerBranch
    }
}
