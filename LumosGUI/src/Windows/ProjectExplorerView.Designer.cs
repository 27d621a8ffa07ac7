using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.Settings;
using LumosControls.Controls;
using LumosLIB.GUI.Facade;
using LumosLIB.GUI.Windows.ProjectExplorer;
using RenviTix;
using RichTextBoxLinks;

namespace Lumos.GUI.Windows
{
    /// <summary>
    /// The designer part of the Project Explorer: the controls (tool strips on top, the tree on the
    /// left, the list and the help box on the right), the container IDs and the handlers of the
    /// toolbar buttons.
    /// </summary>
    public partial class ProjectExplorerView
    {
        public const string PE_TOOLSTRIP_CONTAINER_ID = "{8B4D6F1E-3C2A-4E57-9D10-6A1F0C2B7E01}";
        public const string PE_EDIT_TOOLSTRIP_CONTAINER_ID = "{8B4D6F1E-3C2A-4E57-9D10-6A1F0C2B7E02}";
        public const string PE_TREE_CONTEXT_CONTAINER_ID = "{8B4D6F1E-3C2A-4E57-9D10-6A1F0C2B7E03}";
        public const string PE_LISTVIEW_CONTEXT_CONTAINER_ID = "{8B4D6F1E-3C2A-4E57-9D10-6A1F0C2B7E04}";

        static ProjectExplorerView()
        {
            // A node asks for its properties (AbstractExplorerNode.showProperties); they are shown here.
            AbstractExplorerNode.ShowPropertiesRequested += n => ShowProperties(new[] { n });
        }

        /// <summary>
        /// Shows the properties of the nodes in one dialog: the properties elements of all of them.
        /// </summary>
        public static void ShowProperties(IEnumerable<IProjectExplorerNode> nodes)
        {
            List<IConfigurable> configurables = nodes.Where(n => n != null).Select(n => n.PropertiesElement).Where(c => c != null).ToList();
            if (configurables.Count == 0)
                return;
            using (ItemConfig config = new ItemConfig(configurables, true))
                config.ShowDialog();
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            toolStripContainer1 = new ToolStripContainer();
            splitContainer1 = new SplitContainer();
            splitContainer2 = new SplitContainer();
            projectTree = new MWTreeView();
            listView = new LumosListView();
            richTextBoxHelp = new RichTextBoxEx();
            timerNodeAdded = new Timer(components);
            timerRefreshSelectionListView = new Timer(components);
            timerRefreshSelectionTreeView = new Timer(components);

            toolStripContainer1.SuspendLayout();
            splitContainer1.SuspendLayout();
            splitContainer2.SuspendLayout();
            SuspendLayout();

            projectTree.Dock = DockStyle.Fill;
            projectTree.AllowDrop = true;
            projectTree.HideSelection = false;
            projectTree.LabelEdit = true;
            projectTree.MultiSelect = TreeViewMultiSelect.Multi;
            projectTree.AfterCollapse += projectTree_AfterCollapse;
            projectTree.AfterExpand += projectTree_AfterExpand;
            projectTree.DragEnter += projectTree_DragEnter;
            projectTree.DragOver += projectTree_DragOver;
            projectTree.DragDrop += projectTree_DragDrop;
            projectTree.ItemDrag += projectTree_ItemDrag;
            projectTree.NodeMouseDoubleClick += projectTree_NodeMouseDoubleClick;
            projectTree.MouseDoubleClick += projectTree_MouseDoubleClick;
            projectTree.BeforeLabelEdit += projectTree_BeforeLabelEdit;
            projectTree.AfterLabelEdit += projectTree_AfterLabelEdit;
            // An edit that was cancelled (Esc) or refused arrives here with CancelEdit set.
            projectTree.AfterLabelEdit += (s, e) => { if (e.CancelEdit) projectTree_CancelLableEdit(s, e); };
            projectTree.BeforeSelNodesAdd += projectTree_BeforeSelNodesAdd;
            projectTree.AfterSelNodeChanged += projectTree_AfterSelNodeChanged;
            projectTree.AfterSelNodesChanged += projectTree_AfterSelNodesChanged;
            projectTree.MouseDown += projectTree_MouseDown;
            projectTree.KeyUp += projectTree_KeyUp;

            listView.Dock = DockStyle.Fill;
            listView.AllowDrop = true;
            listView.HideSelection = false;
            listView.LabelEdit = true;
            listView.View = View.Details;
            listView.DragEnter += listView_DragEnter;
            listView.DragOver += listView_DragOver;
            listView.DragDrop += listView_DragDrop;
            listView.ItemDrag += listView_ItemDrag;
            listView.BeforeLabelEdit += listView_BeforeLabelEdit;
            listView.AfterLabelEdit += listView_AfterLabelEdit;
            listView.ItemSelectionChanged += listView_ItemSelectionChanged;
            listView.ColumnClick += listView_ColumnClick;
            listView.DoubleClick += listView_DoubleClick;

            richTextBoxHelp.Dock = DockStyle.Fill;
            richTextBoxHelp.ReadOnly = true;
            richTextBoxHelp.BorderStyle = BorderStyle.None;
            richTextBoxHelp.LinkClicked += richTextBoxHelp_LinkClicked;

            splitContainer2.Dock = DockStyle.Fill;
            splitContainer2.Orientation = Orientation.Horizontal;
            splitContainer2.Panel1.Controls.Add(listView);
            splitContainer2.Panel2.Controls.Add(richTextBoxHelp);
            splitContainer2.Size = new System.Drawing.Size(300, 400);
            splitContainer2.SplitterDistance = 300;

            splitContainer1.Dock = DockStyle.Fill;
            splitContainer1.Panel1.Controls.Add(projectTree);
            splitContainer1.Panel2.Controls.Add(splitContainer2);
            splitContainer1.Size = new System.Drawing.Size(500, 400);
            splitContainer1.SplitterDistance = 200;

            toolStripContainer1.Dock = DockStyle.Fill;
            toolStripContainer1.ContentPanel.Controls.Add(splitContainer1);

            timerNodeAdded.Interval = 300;
            timerNodeAdded.Tick += timerNodeAdded_Tick;
            timerRefreshSelectionListView.Interval = 100;
            timerRefreshSelectionListView.Tick += timerRefreshSelectionListView_Tick;
            timerRefreshSelectionTreeView.Interval = 100;
            timerRefreshSelectionTreeView.Tick += timerRefreshSelectionTreeView_Tick;

            ClientSize = new System.Drawing.Size(500, 425);
            Controls.Add(toolStripContainer1);
            Name = "ProjectExplorerView";
            VisibleChanged += ProjectExplorerView_VisibleChanged;

            splitContainer2.ResumeLayout(false);
            splitContainer1.ResumeLayout(false);
            toolStripContainer1.ResumeLayout(false);
            toolStripContainer1.PerformLayout();
            ResumeLayout(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeControl();
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void OnContainerVisibleChanged()
        {
            EventHandler<Lumos.GUI.GuiActions.VisibleChangedEventArgs> handler = ContainerVisibleChanged;
            if (handler == null)
                return;
            Lumos.GUI.GuiActions.IActionContainerProvider provider = this;
            foreach (Lumos.GUI.GuiActions.ActionContainerMetadata a in provider.ActionContainers)
                handler(this, new Lumos.GUI.GuiActions.VisibleChangedEventArgs(a.ContainerID, provider.getVisible(a.ContainerID)));
        }

        #region Help box

        private void ProjectExplorerView_GUISettingChanged(object sender, org.symefen.lumos.Kernel.Settings.SettingChangedEventArgs args)
        {
            if (args.SettingsPath == PROJECT_EXPLORER_SHOW_HELP_TEXTBOX)
                SetListViewHelpToolbox();
        }

        /// <summary>Shows or hides the help box below the list, as the GUI setting says.</summary>
        private void SetListViewHelpToolbox()
        {
            bool visible = true;
            try
            {
                visible = SettingsManager.getInstance().getGuiSetting<bool>(PROJECT_EXPLORER_SHOW_HELP_TEXTBOX, true);
            }
            catch (Exception ex)
            {
                log.Debug("Help toolbox setting not readable: {0}", ex.Message);
            }
            splitContainer2.Panel2Collapsed = !visible;
        }

        /// <summary>The item whose description the help box shows.</summary>
        private IProjectExplorerItem _helpItem;

        /// <summary>
        /// Refreshes the buttons for the selected tree node and writes its description (or that of
        /// its branch) into the help box, links as links.
        /// </summary>
        private void RefreshPEContextAndTextBox()
        {
            CheckButtonStateTree();

            IProjectExplorerItem item = projectTree.SelNode == null ? null : projectTree.SelNode.Tag as IProjectExplorerItem;
            if (item != null && !item.Description.Any() && item.ParentBranch != null)
                item = item.ParentBranch;
            if (item == _helpItem)
                return;
            _helpItem = item;
            richTextBoxHelp.Clear();
            if (item == null)
                return;
            foreach (TextBlock block in item.Description)
            {
                if (block.IsLink)
                    richTextBoxHelp.InsertLink(block.Text);
                else
                    richTextBoxHelp.AppendText(block.Text ?? string.Empty);
                if (block.AppendSpace)
                    richTextBoxHelp.AppendText(" ");
            }
        }

        private void richTextBoxHelp_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            IProjectExplorerBranch branch = _helpItem as IProjectExplorerBranch ?? (_helpItem == null ? null : _helpItem.ParentBranch);
            if (branch != null)
                branch.linkClicked(e.LinkText);
        }

        #endregion

        #region Timers

        private void timerRefreshSelectionTreeView_Tick(object sender, EventArgs e)
        {
            timerRefreshSelectionTreeView.Enabled = false;
            RefreshListView(false);
            CheckButtonStateTree();
            CheckButtonStateListView();
        }

        private void timerRefreshSelectionListView_Tick(object sender, EventArgs e)
        {
            timerRefreshSelectionListView.Enabled = false;
            CheckButtonStateListView();
        }

        #endregion

        #region Toolbar handlers

        private void refreshButton_Click()
        {
            foreach (IProjectExplorerBranch branch in PEManager.getInstance().ExplorerBranches)
                branch.refresh();
            ReLoadProjectExplorer();
            RefreshTreeNode(projectTree.SelNode);
            RefreshListView(true);
            CheckButtonStateTree();
            CheckButtonStateListView();
        }

        private void propertiesButton_Click()
        {
            List<IProjectExplorerItem> items = listView.Focused && listView.SelectedItems.Count > 0
                ? getSelectedItems<IProjectExplorerItem>()
                : getSelectedNodes<IProjectExplorerItem>();
            if (items.Count == 1)
            {
                IProjectExplorerItem item = items[0];
                // A node shows its properties itself (some have their own dialog).
                if (item is AbstractExplorerNode)
                    ((AbstractExplorerNode)item).showProperties();
                else if (item.PropertiesElement != null)
                    using (ItemConfig config = new ItemConfig(item.PropertiesElement))
                        config.ShowDialog();
            }
            else if (items.Count > 1)
                ShowProperties(items.OfType<IProjectExplorerNode>());
        }

        private void sortByNameAsc_Click()
        {
            sort(ENodeSorting.Name, true);
        }

        private void sortByNameDesc_Click()
        {
            sort(ENodeSorting.Name, false);
        }

        private void sortByNumberAsc_Click()
        {
            sort(ENodeSorting.Numeric, true);
        }

        private void sortByNumberDesc_Click()
        {
            sort(ENodeSorting.Numeric, false);
        }

        private void sortByShuffle_Click()
        {
            sort(ENodeSorting.Shuffle, true);
        }

        private static readonly Random shuffleRandom = new Random();

        /// <summary>
        /// Sorts the sub nodes of the item selected in the tree (its branch decides the order;
        /// Shuffle puts them in random order) and moves every node to its new place.
        /// </summary>
        private void sort(ENodeSorting mode, bool ascending)
        {
            IProjectExplorerItem item = projectTree.SelNode == null ? null : projectTree.SelNode.Tag as IProjectExplorerItem;
            if (item == null)
                return;
            IProjectExplorerBranch branch = item.ParentBranch ?? item as IProjectExplorerBranch;
            if (branch == null || (branch.AllowedNodeSorting & mode) != mode)
                return;

            List<IProjectExplorerNode> nodes = item.SubNodes.ToList();
            if (mode == ENodeSorting.Shuffle)
                nodes = nodes.OrderBy(c => c is DirectoryNode ? 0 : 1).ThenBy(c => shuffleRandom.Next()).ToList();
            else
                branch.SortNodesInternal(ref nodes, mode, ascending ? ESortOrder.Ascending : ESortOrder.Descending);
            // A branch that doesn't sort in this mode gives null: then by name, directories first.
            if (nodes == null)
                nodes = item.SubNodes.OrderBy(c => c is DirectoryNode ? 0 : 1)
                    .ThenBy(c => ascending ? c.DisplayName : null).ThenByDescending(c => ascending ? null : c.DisplayName).ToList();

            for (int i = 0; i < nodes.Count; i++)
                if (nodes[i].Index != i && nodes[i].move(i))
                    moveNode(i, nodes[i]);

            RefreshTreeNode(projectTree.SelNode);
            RefreshListView(true);
        }

        private void downButton_Click()
        {
            if (projectTree.Focused)
            {
                var sel = projectTree.SelNodes.Values.Cast<MWTreeNodeWrapper>().Select(c => c.Node);
                // Moving down needs every selected node to have a parent and not be last already.
                bool execCmd =
                    sel.All(c => c.Tag is IProjectExplorerNode && c.Parent != null && c.Index < c.Parent.Nodes.Count - 1)
                    &&
                    sel.Select(c => (IProjectExplorerNode)c.Tag).All(c => (c.NodeOptions & ENodeOptions.Move) == ENodeOptions.Move);

                if (execCmd)
                {
                    // Descending index order: each node moves into a slot freed by the one below.
                    foreach (var node in sel.OrderByDescending(c => c.Index).ToList())
                    {
                        int index = node.Index + 1;
                        IProjectExplorerNode container = (IProjectExplorerNode)node.Tag;
                        if (container.move(index))
                            moveNode(index, container);
                    }
                }
            }
            else if (listView.Focused)
            {
                var sel = listView.SelectedItems.Cast<ListViewItem>();
                bool execCmd =
                    sel.All(c => c.Tag is IProjectExplorerNode && c.Index < listView.Items.Count - 1)
                    &&
                    sel.Select(c => (IProjectExplorerNode)c.Tag).All(c => (c.NodeOptions & ENodeOptions.Move) == ENodeOptions.Move);

                if (execCmd)
                {
                    foreach (var node in sel.OrderByDescending(c => c.Index).ToList())
                    {
                        int index = node.Index + 1;
                        IProjectExplorerNode container = (IProjectExplorerNode)node.Tag;
                        if (container.move(index))
                            moveNode(index, container);
                    }
                }
            }
        }

        #endregion
    }
}
