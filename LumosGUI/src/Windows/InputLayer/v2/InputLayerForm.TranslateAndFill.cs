/*
 * Translates the input-assignment window's captions and repopulates it while a connection exists.
 * When connected, FillWithContent_Bank starts building the source and sink trees, refreshes the
 * bank tabs, fills each tree as its result arrives, then rebuilds the node "Add" menu and
 * re-enables the editor and toolbar. A _fillRun flag, set before the first await and cleared in
 * finally, drops fill requests that arrive while one is running. RefreshContextMenu reads the
 * available nodes on a worker thread and rebuilds the menu items back on the UI thread.
 */
using log4net;
using LumosControls;
using LumosControls.Controls;
using LumosControls.Controls.ToolStrip;
using LumosLIB.Tools;
using I18n = LumosLIB.Tools.I18n;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.Controls.DataGrid;
using Lumos.GUI.Input.v2;
using org.symefen.lumos.Kernel.Messaging.Listener;
using org.symefen.lumos.Kernel.Input.v2;
using org.symefen.lumos.XNAViews.InputView;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Lumos.GUI.Windows.InputLayer.v2
{
    public partial class InputLayerForm : ToolWindow, IMessageListener
    {
        #region Code

        /// <summary>
        /// Becomes true only when every assignment in TranslateForm completes; an exception partway
        /// leaves it false, with the earlier captions already replaced.
        /// </summary>
        private bool IsInitTranslated { get; set; }

        /// <summary>
        /// Several keys below use Bank or other names that differ from the field they set, so the
        /// lookup depends on the key string, not on the field name.
        /// </summary>
        private void TranslateForm()
        {
            try
            {
                this.tsbClearFilterInput.Text = I18n.T._p("InputLayerForm.tsbClearFilterInput.Text", "X");
                this.tsLabelInput.Text = I18n.T._p("InputLayerForm.tsLabelInput.Text", "Inputs:");
                this.Text = I18n.T._p("InputLayerForm.Text", "Input Assignment");
                this.tsLabelOutputs.Text = I18n.T._p("InputLayerForm.tsLabelOutputs.Text", "Outputs:");
                this.tsbClearFilterOutput.Text = I18n.T._p("InputLayerForm.tsbClearFilterOutput.Text", "X");
                this.columnActive.HeaderText = I18n.T._p("InputLayerForm.columnActive.HeaderText", "Ac");
                this.columnName.HeaderText = I18n.T._p("InputLayerForm.columnName.HeaderText", "Name");
                this.columnInput.HeaderText = I18n.T._p("InputLayerForm.columnInput.HeaderText", "Input");
                this.columnOutput.HeaderText = I18n.T._p("InputLayerForm.columnOutput.HeaderText", "Output");
                this.tscmiDeleteConnection.Text = I18n.T._p("InputLayerForm.tscmiDeleteConnection.Text", "Delete");
                this.tscmiMoveConnection.Text = I18n.T._p("InputLayerForm.tscmiMoveConnection.Text", "Move");
                this.tssbBank.Text = I18n.T._p("InputLayerForm.tssbBank.Text", "Bank");
                this.tsmiAddConnectionset.Text = I18n.T._p("InputLayerForm.tsmiAddBank.Text", "Add");
                this.tsmiDeleteConnectionset.Text = I18n.T._p("InputLayerForm.tsmiDeleteBank.Text", "Delete");
                this.tsmiRenameConnectionset.Text = I18n.T._p("InputLayerForm.renameLumosToolStripMenuItem.Text", "Rename");
                this.tsmiEnableDisableConnectionset.Text = I18n.T._p("InputLayerForm.tsmiEnableDisableBank.Text", "Active");
                this.tsmiMoveConnectionset.Text = I18n.T._p("InputLayerForm.tsmiMoveConnectionset.Text", "Move Connectionset");
                this.tsddbListView.Text = I18n.T._p("InputLayerForm.tsddbListView.Text", "View");
                this.normalLumosToolStripMenuItem.Text = I18n.T._p("InputLayerForm.normalLumosToolStripMenuItem.Text", "Normal");
                this.groupByInputLumosToolStripMenuItem.Text = I18n.T._p("InputLayerForm.groupByInputLumosToolStripMenuItem.Text", "Group by Input (Readonly)");
                this.groupByOutputReadonlyLumosToolStripMenuItem.Text = I18n.T._p("InputLayerForm.groupByOutputReadonlyLumosToolStripMenuItem.Text", "Group by Output (Readonly)");
                this.flattenReadonlyLumosToolStripMenuItem.Text = I18n.T._p("InputLayerForm.flattenReadonlyLumosToolStripMenuItem.Text", "Flatten (Readonly)");
                this.addNodeTsmi.Text = I18n.T._p("InputLayerForm.addNodeTsmi.Text", "Add");
                this.deleteNodeTsmi.Text = I18n.T._p("InputLayerForm.deleteNodeTsmi.Text", "Delete");
                this.nodePropertiesTsmi.Text = I18n.T._p("InputLayerForm.nodePropertiesTsmi.Text", "Properties");
                this.nodeAutoPositionTsmi.Text = I18n.T._p("InputLayerForm.nodeAutoPositionTsmi.Text", "AutoPosition");
                this.nodeShowTheWholeGraphTsmi.Text = I18n.T._p("InputLayerForm.nodeShowTheWholeGraphTsmi.Text", "ShowTheWholeGraph");
                this.TabText = I18n.T._p("InputLayerForm.TabText", "Input Assignment");
                this.tsmiShowGraph.Text = I18n.T._p("InputLayerForm.tsmiShowGraph.Text", "Show Graph");
                this.tsmiShowGraph.ToolTipText = I18n.T._p("InputLayerForm.tsmiShowGraph.ToolTipText", "Show Graph");
                this.cloneToolStripMenuItem.Text = I18n.T._p("InputLayerForm.cloneToolStripMenuItem.Text", "Clone");
                this.tsbSwitchView.Text = I18n.T._p("InputLayerForm.tsbSwitchView.Text", "Show Graph");
                this.tsbSwitchView.ToolTipText = I18n.T._p("InputLayerForm.tsbSwitchView.ToolTipText", "Show Graph");
                this.tssbBank.ToolTipText = I18n.T._p("InputLayerForm.tssbBank.ToolTipText", "Bank");
                this.tsddbListView.ToolTipText = I18n.T._p("InputLayerForm.tsddbListView.ToolTipText", "View");
                this.tsmiShowTable.Text = I18n.T._p("InputLayerForm.tsmiShowTable.Text", "Show Table");
                this.tsmiShowTable.ToolTipText = I18n.T._p("InputLayerForm.tsmiShowTable.ToolTipText", "Show Table");

                this.IsInitTranslated = true;
            }
            catch (Exception err)
            {
                // The exception is logged and swallowed, so the form stays usable with whatever
                // captions were set before the failure.
                log.Warn("Unable to Translate Form: {0}", err, err.Message);
            }
        }








        private enum EIconColor
        {
            Blue,
            Green,
            Red,
        }
        #endregion


        #region Events



        #region User

        private async void FillWithContent_Bank()
        {
            // The awaits below hand control back to the message loop, so this method can be
            // entered again mid-fill; such a call is dropped, not queued.
            if (_fillRun)
                return;

            if (this.InvokeRequired)
            {
                // On a worker thread, FillEverything is dispatched to the UI thread and awaited
                // instead; _fillRun is never set on this path.
                await ControlTools.BeginInvoke(this, FillEverything);
            }
            else
            {
                try
                {
                    // Set before the first await so that any re-entrant call during the awaits
                    // sees it.
                    this._fillRun = true;

                    // When not connected nothing is filled, but the finally block still clears the
                    // flag and hides the loading indicator.
                    if (ConnectionManager.getInstance().Connected)
                    {
                        this.ltsLoading.Visible = true;

                        // Both are started before either is awaited, so their work can overlap
                        // with each other and with the tab refresh below.
                        var fromSourcesAsync = this.CreateTreeViewFromSources();
                        var fromSinksAsync = this.CreateTreeViewFromSinks();

                        this.RefreshTabsFromBanks();

                        treeViewInput.Enabled = true;
                        treeViewOutput.Enabled = true;

                        var fromSources = await fromSourcesAsync;
                        var fromSourcesl = fromSources.ToListIfRequired();
                        this.FillTreeWithContent(this.treeViewInput, fromSourcesl);

                        // Sinks are awaited only after the input tree is filled, so the input tree
                        // is populated first even if sinks finish earlier.
                        var fromSinks = await fromSinksAsync;
                        var fromSinksl = fromSinks.ToListIfRequired();
                        this.FillTreeWithContent(this.treeViewOutput, fromSinksl);

                        // refresh context menu
                        this.RefreshContextMenu();

                        // Reached only if every step above succeeded; on an exception these
                        // controls keep their previous state.
                        this.ldgvEditor.Enabled = true;
                        this.tsMain.Enabled = true;

                        this.RegisterMessages(this.Visible);
                    }
                }
                finally
                {
                    // Clearing the flag in finally matters: if an exception left it set, every
                    // later fill would return at the guard.
                    this._fillRun = false;
                    this.ltsLoading.Visible = false;
                }
            }
        }

        /// <summary>
        /// Being async void, callers cannot await it, and it returns at the first await, so
        /// FillWithContent_Bank continues before the menu is rebuilt.
        /// </summary>
        private async void RefreshContextMenu()
        {
            if (this.InvokeRequired)
            {
                // The rebuild is queued to the UI thread and this call returns at once.
                this.BeginInvoke(new Action(RefreshContextMenu));
                return;
            }

            // The await resumes on the UI thread's synchronization context, so the DropDownItems
            // edits below run on the UI thread.
            var available = await Task.Run(() => InputManager.getInstance().AvailableNodes);
            // A deferred query, enumerated again by both NotEmpty and the foreach below.
            var noCategory = available.Where(c => c.Category == null);

            // Grouping is by category name, so categories sharing a name merge into one submenu,
            // sorted alphabetically by that name.
            var categories = available.Where(c => c.Category != null).GroupBy(c => c.Category.Name).OrderBy(c => c.Key);

            // Records whether any category submenu was added; e.g. two categories plus one
            // uncategorized node give two submenus, a separator, one item, while zero categories
            // give no separator.
            bool tri = false;
            // Cleared first so repeated refreshes replace the items instead of appending
            // duplicates.
            this.addNodeTsmi.DropDownItems.Clear();
            foreach (var category in categories)
            {
                var tstCat = new LumosToolStripMenuItem(I18n.T.@_(category.Key));
                RefreshNodeContextMenu(tstCat, category, 0);

                this.addNodeTsmi.DropDownItems.Add(tstCat);
                tri = true;

            }

            if (tri && noCategory.NotEmpty()) this.addNodeTsmi.DropDownItems.Add(new ToolStripSeparator());

            foreach (var node in noCategory.OrderBy(c => c.Name))
            {
                var tst = new LumosToolStripMenuItem(I18n.T.@_(node.Name));
                // The node object rides on Tag for the shared AddNode_ContextMenuItemClick handler
                // attached below.
                tst.Tag = node;

                this.addNodeTsmi.DropDownItems.Add(tst);
                tst.Click += this.AddNode_ContextMenuItemClick;
            }
        }
        #endregion
        #endregion
    }
}
