/*
 * Keeps the input-layer window's bank tabs and its two element trees in step with the kernel, and
 * turns drags between the trees into connection sets. Bank facade events are answered by queuing
 * UI work onto the form's thread with BeginInvoke. Source and sink trees are built on a worker
 * task from registered elements and class providers, each element nested under its chain of
 * category nodes, with same-named branches merged. The finished nodes are swapped into a TreeView
 * while expanded paths are kept. Dropping an input element on an output element runs a kernel
 * command that links them in the selected bank.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using LumosControls.Controls;
using LumosLIB.Kernel;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.Controls;
using Lumos.GUI.Controls.DataGrid;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade.Input;
using Lumos.GUI.Input.v2;
using WeifenLuo.WinFormsUI.Docking;
using log4net;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.Input.v2;
using org.symefen.lumos.Kernel.Input.v2.Bank;
using org.symefen.lumos.Kernel.Messaging.Listener;
using MessageBox = System.Windows.Forms.MessageBox;
using TreeView = System.Windows.Forms.TreeView;

namespace Lumos.GUI.Windows.InputLayer.v2
{
  public partial class InputLayerForm : ToolWindow, IMessageListener
  {
    #region eventhandler from facade
    void bank_NameChanged(object sender, EventArgs e)
    {
      var bank = sender as IBankFacade;
      if (bank == null)
        return;
      //store strong ref to event
      Action UIUpdateAction =
        () =>
        {
          // Finds the tab still showing this bank. If it is gone, the bank is passed to
          // AssignEvents with false and no menu is touched.
          var ind = tcBanks.TabPages.Cast<BankTabPage>().IndexOf((p) => p.BankFacade.ID == bank.ID);
          if (ind == -1)
          {
            AssignEvents(bank, false);
            return;
          }
          // When no "move to" entry carries this bank's ID, the whole menu is rebuilt. Otherwise
          // the matching entries are renamed in place.
          List<ToolStripMenuItem> moveToItems = GetMoveToItemByID(bank.ID).ToList();
          if (moveToItems.Count == 0)
            RefreshMoveToMenu();
          else
            moveToItems.ForEach((c) => c.Text = bank.Name);
        };
      // BeginInvoke queues the update onto the form's UI thread and returns without waiting for
      // it.
      BeginInvoke(UIUpdateAction);
    }


    void bank_ActiveChanged(object sender, EventArgs e)
    {
      var bank = sender as IBankFacade;
      if (bank == null)
        return;
      //store strong ref to event
      Action UIUpdateAction =
        () =>
        {
          var selectedTab = tcBanks.SelectedTab as BankTabPage;
          // Only the selected tab's bank drives the toggle. With no selected tab, the
          // null-conditional yields null, which never equals an ID, so nothing changes.
          if (selectedTab?.BankFacade.ID != bank.ID)
            return;
          if (bank.Active)
            tsmiEnableDisableBank.Text = T._("Active");
          else
            tsmiEnableDisableBank.Text = T._("Inactive");
          // Checked is set only when it differs, because changing it raises
          // tsmiEnableDisableBank_CheckedChanged, which writes Active back to the bank.
          var firstTime = bank.Active;
          //handle the event without a loop
          if (tsmiEnableDisableBank.Checked != firstTime)
            tsmiEnableDisableBank.Checked = firstTime;
        };
      BeginInvoke(UIUpdateAction);
    }

    void bank_GraphsChanged(object sender, EventArgs e)
    {
      var bank = sender as IBankFacade;
      if (bank == null)
        return;
      //store strong ref to event
      Action UIUpdateAction =
        () =>
        {
          var ind = tcBanks.TabPages.Cast<BankTabPage>().IndexOf((p) => p.BankFacade.ID == bank.ID);
          if (ind == -1)
          {
            AssignEvents(bank, false);
            return;
          }
          // Only the visible tab is rebuilt; other banks' tabs are left as they are.
          if (tcBanks.SelectedIndex == ind)
          {
            RefreshTabForBank((BankTabPage)tcBanks.TabPages[ind]);
            if (ldgvEditor.RowCount > 0)
            {
              // After the refresh, the name cell of the last row is focused and put into edit
              // mode, so a newly added row can be named at once.
              ldgvEditor.CurrentCell = ldgvEditor["columnName", ldgvEditor.Rows.GetLastRow(DataGridViewElementStates.None)];
              ldgvEditor.BeginEdit(true);
            }
          }
        };
      BeginInvoke(UIUpdateAction);
    }
    #endregion

    #region create treeviews
    private async Task<IEnumerable<TreeNode>> CreateTreeViewFromSources(List<string> searchparts = null)
    {
      // With no kernel connection there is nothing to list, so an empty sequence is returned
      // without starting a task.
      if (!ConnectionManager.getInstance().Connected)
        return Enumerable.Empty<TreeNode>();
      var resTask = Task.Run(() =>
      {

        IEnumerable<IInputElement> sources = InputManager.getInstance().RegisteredSources.Cast<IInputElement>(); //get them from lumos
        // Elements from registered class providers are appended after the directly registered
        // sources.
        List<IInputElement> classSources = InputManager.getInstance().RegisteredInputClassProviders.SelectMany((c) => c.FlatSourceElements).ToList(); //get them from classes

        var nodes = new List<TreeNode>();

        foreach (IInputElement source in sources.Concat(classSources))
        {
          if (searchparts.NotEmpty())
          {
            var path = new HashSet<string>();
            // The set holds the lowercased display name plus every category name along the chain.
            // The element is kept if any one of these contains any one search part. For example,
            // the parts "dmx" and "red" keep an element whose category is "DMX Out", even if
            // nothing contains "red".
            path.Add(source.DisplayName.ToLowerInvariant());
            ParameterCategory cat = source.Category;
            while (cat != null)
            {
              path.Add(cat.Name.ToLowerInvariant());
              cat = cat.SubCategory;
            }
            if (path.All((name) => !searchparts.Any(name.Contains)))
            {
              continue;
            }
          }
          var sourceTreeNode = CreateTreeNodeFromElement(source);
          // Root category nodes with the same text are merged, so elements sharing a top category
          // end up under one root.
          var node = nodes.FirstOrDefault((m) => Equals(m.Text, sourceTreeNode.Text));
          if (node == null)
            nodes.Add(sourceTreeNode);
          else
            MergeTrees(node, sourceTreeNode);
        }
        return nodes;
      });
      return await resTask;
    }

    private async Task<IEnumerable<TreeNode>> CreateTreeViewFromSinks(List<string> searchparts = null)
    {
      if (!ConnectionManager.getInstance().Connected)
        return Enumerable.Empty<TreeNode>();
      var resTask = Task.Run(() =>
      {

        IEnumerable<IInputElement> sinks = InputManager.getInstance().RegisteredSinks.Cast<IInputElement>(); //get them from lumos
        // Builds the sinks the same way as CreateTreeViewFromSources. Unlike the sources, the root
        // nodes are sorted by text afterwards.
        List<IInputElement> classSinks = InputManager.getInstance().RegisteredInputClassProviders.SelectMany((c) => c.FlatSinkElements).ToList(); //get them from classes

        var nodes = new List<TreeNode>();

        foreach (IInputElement sink in sinks.Concat(classSinks))
        {
          if (searchparts.NotEmpty())
          {
            var path = new HashSet<string>();
            path.Add(sink.DisplayName.ToLowerInvariant());
            ParameterCategory cat = sink.Category;
            while (cat != null)
            {
              path.Add(cat.Name.ToLowerInvariant());
              cat = cat.SubCategory;
            }
            if (path.All((name) => !searchparts.Any(name.Contains)))
            {
              continue;
            }
          }
          var sinkTreeNode = CreateTreeNodeFromElement(sink);
          var node = nodes.FirstOrDefault((m) => Equals(m.Text, sinkTreeNode.Text));
          if (node == null)
            nodes.Add(sinkTreeNode);
          else
            MergeTrees(node, sinkTreeNode);
        }
        // Only the top level is sorted here; deeper levels keep the order MergeTrees inserted them
        // in.
        nodes.Sort((a,b) => CompareTools.Compare(a,b, (c) => c.Text));
        return nodes;
      });
      return await resTask;
    }

    private TreeNode CreateTreeNodeFromElement(IInputElement f)
    {
      // The element itself becomes the leaf, and its tag holds the element for drag and drop.
      var node = new TreeNode(f.DisplayName);
      node.ImageIndex = node.SelectedImageIndex = _imageList.loadImage(getImageFromElement(f));
      node.Tag = f;
      TreeNode catNode = CreateTreeNodeFromCategory(f.Category);
      // CreateTreeNodeFromCategory builds a single chain of nodes, so the last node from Traverse
      // is taken as the innermost category. The returned node is the category root, not the
      // element.
      TreeNode last = catNode.Traverse((c) => c.Nodes.Cast<TreeNode>()).Last();
      last.Nodes.Add(node);
      return catNode;
    }

    private string getImageFromElement(IInputElement f, EIconColor eColor = EIconColor.Blue)
    {
      // Builds an image key from the IO type, "In" or "out", the colour, and the theme. The theme
      // reads "dark" when the form's red channel is below 128, so a BackColor.R of 45 gives "dark"
      // and 200 gives "light". Elements without IO information use the fixed channel symbols.
      if (f is IIOInformation)
        return String.Format("{0}_{1}_{2}_{3}_16",
          ((IIOInformation)f).AutoGraphIOType.ToString().ToLowerInvariant(),
          (f is IInputSource ? "In" : "out"),
          eColor.ToString().ToLowerInvariant(),
          (BackColor.R < 128 ? "dark" : "light"));
      else
        return (f is IInputSource ? INPUT_CHANNEL_SYMBOL : OUTPUT_CHANNEL_SYMBOL);
    }

    private TreeNode CreateTreeNodeFromCategory(ParameterCategory category)
    {
      //create a tree structure for each element based on the categories
      var node = new TreeNode(category.Name);
      try
      {
        // A failure while loading the image or recursing is logged, and the node built so far is
        // still returned.
        node.ImageIndex = node.SelectedImageIndex = _imageList.loadImage(INPUT_FOLDER_SYMBOL);
        node.Tag = category;
        if (category.SubCategory != null)
          node.Nodes.Add(CreateTreeNodeFromCategory(category.SubCategory));
      }
      catch (Exception e)
      {
        log.Error(string.Empty, e);
      }
      return node;
    }
    #endregion
    #region cloning TreeNodes
    /// <summary>
    ///   merge toMerge into master && add it as composed
    /// </summary>
    /// <param name="master"></param>
    /// <param name="toMerge"></param>
    /// <returns> returns true if master is part of toMerge </returns>
    private bool MergeTrees(TreeNode master, TreeNode toMerge)
    {
      try
      {
        // Stays true only when toMerge has no children, meaning toMerge is a leaf.
        var masterIsPart = true;
        foreach (TreeNode sourceChild in toMerge.Nodes)
        {
          masterIsPart = false;
          var make = master.Nodes.Cast<TreeNode>().FirstOrDefault((m) => Equals(m.Text, sourceChild.Text));
          if (make == null)
          {
            //master didnt have this node, insert it
            int i;
            // Finds the first existing child whose text compares greater than or equal to the new
            // one, so the children stay in text order. For example, with children A and C, a new B
            // stops at index 1 and lands between them.
            for (i = 0; i < master.Nodes.Count; ++i)
            {
              if (CompareTools.Compare(master.Nodes[i], sourceChild, (c) => c.Text) >= 0)
                break;
            }
            master.Nodes.Insert(i, sourceChild);
          }
          else
          {
            // A true result means the child is a leaf that matched a node with the same text. If
            // that leaf is an element, it is inserted right after the match, so two same-named
            // elements both stay visible.
            if (MergeTrees(make, sourceChild))
              if (sourceChild.Tag is IInputElement)
              {
                 int insertPos = master.Nodes.IndexOf(make);
                 master.Nodes.Insert(insertPos+1, sourceChild);
              }
          }
        }
        return masterIsPart;
      }
      catch (Exception e)
      {
        // Errors are logged and reported as false, so a failed merge never counts as a leaf match.
        log.Error(string.Empty, e);
      }
      return false;
    }
    #endregion

    #region read from tree
    void FillTreeWithContent(TreeView destination, IEnumerable<TreeNode> content)
    {

      destination.SuspendLayout();
      try
      {
        // Expanded nodes are remembered by FullPath before the tree is cleared, then re-expanded
        // wherever the new content has the same path.
        var expanded = destination.Nodes.Cast<TreeNode>().Traverse((c) => c.Nodes.Cast<TreeNode>()).Where((c) => c.IsExpanded).Select((c) => c.FullPath).ToHashSet();
        destination.Nodes.Clear();
        destination.Nodes.AddRange(content.ToArray());

        if (expanded.Count > 0)
          destination.Nodes.Cast<TreeNode>().Traverse((c) => c.Nodes.Cast<TreeNode>()).Where((c) => expanded.Contains(c.FullPath)).ForEach((c) => c.Expand(), enforceFirst: false);
      }
      catch (Exception e)
      {
        log.Error(string.Empty, e);
      }
      // ResumeLayout sits after the catch, so layout resumes even when filling fails.
      destination.ResumeLayout();
    }
    #endregion

    #region event handling
    #region destination drag&drop
    void treeViewOutput_DragOver(object sender, DragEventArgs e)
    {
      TreeNode hoverNode = treeViewOutput.GetNodeAt(treeViewOutput.PointToClient(new Point(e.X, e.Y)));
      // Only drags that carry the IInputSource format are judged here. Without that format, or
      // with no node under the cursor, the effect is left as it was and only scrolling happens.
      if (hoverNode != null &&
          e.Data.GetDataPresent(typeof(IInputSource).ToString()))
      {
        var nodeInputElement = hoverNode.Tag as IInputElement;

        var inputSource = e.Data.GetData(typeof(IInputSource).ToString()) as IInputElement;
        if (inputSource != null)
        {
          treeViewOutput.SelectedNode = hoverNode;
          // Hovering a collapsed node hands it to expandTimerOutput.
          if (!hoverNode.IsExpanded)
            expandTimerOutput.Node2Expand = hoverNode;
          // A Link effect is offered only when the hovered node is an element. Category nodes get
          // None.
          var isSinkTarget = nodeInputElement != null;
          if (isSinkTarget)
          {
            e.Effect = DragDropEffects.Link;
            DragScroll(sender, e);
            return;
          }
        }
        e.Effect = DragDropEffects.None;
      }

      DragScroll(sender, e);
    }

    void treeViewOutput_DragDrop(object sender, DragEventArgs e)
    {
      TreeNode parentNode = treeViewOutput.GetNodeAt(treeViewOutput.PointToClient(new Point(e.X, e.Y)));
      var source = e.Data.GetData(typeof(IInputSource).ToString()) as IInputElement;
      // The null checks happen in CreateConnectionSet, so a drop on empty space or a category does
      // nothing.
      CreateConnectionSet(parentNode, source);
    }
    private void CreateConnectionSet(TreeNode outputNode, IInputElement source)
    {
      if (!ConnectionManager.getInstance().Connected)
        return;
      try
      {
        var bank = tcBanks.SelectedTab as BankTabPage;
        var sink = outputNode?.Tag as IInputElement;
        if (sink != null && source != null && bank != null)
        {
          var active = true;
          // Runs the kernel command with the source ID, sink ID, and selected bank ID; a new
          // connection set always starts active. A lost connection during the call is swallowed.
          ICommand create = ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "CreateConnectionSet");
          var res = (bool)create.execute(source.ID, sink.ID, bank.BankFacade.ID, active);
        }
      }
      catch (NotConnectedException) { }
    }
    #endregion
    #region controlbehaviour
    private void treeViewInput_MouseDown(object sender, MouseEventArgs e)
    {
      // The selection is cleared first, so a click on empty space or a category leaves nothing
      // selected.
      treeViewInput.SelectedNode = null;
      var node = treeViewInput.HitTest(e.Location).Node;

      // Only element nodes start a drag. DoDragDrop does not return until the drag ends.
      if (node != null && e.Button == MouseButtons.Left && node.Tag is IInputElement)
      {
        treeViewInput.SelectNode(node, true);
        var data = new DataObject(typeof(IInputSource).ToString(), node.Tag);
        treeViewInput.DoDragDrop(data, DragDropEffects.Copy | DragDropEffects.Link);
      }
    }

    private void treeViewOutput_MouseDown(object sender, MouseEventArgs e)
    {
      treeViewOutput.SelectedNode = null;
      var node = treeViewOutput.HitTest(e.Location).Node;

      if (node != null && e.Button == MouseButtons.Left && node.Tag is IInputElement)
      {
        treeViewOutput.SelectNode(node, true);
        // The output tree offers its elements under the IInputSink format, not the IInputSource
        // format.
        var data = new DataObject(typeof(IInputSink).ToString(), node.Tag);
        treeViewOutput.DoDragDrop(data, DragDropEffects.Copy | DragDropEffects.Link);
      }
    }

    /// <summary>
    ///   Scroll the treeview when needed.
    /// </summary>
    /// <param name="sender"> </param>
    /// <param name="e"> </param>
    static void DragScroll(object sender, DragEventArgs e)
    {
      var tv = sender as TreeView;
      if (tv == null)
        return;
      // The cursor within 20 pixels of the bottom or top edge scrolls one step in that direction
      // on each DragOver.
      Point cp = tv.PointToClient(new Point(e.X, e.Y));
      if (cp.Y + 20 > tv.Height)
      {
        //scroll down
        SendMessage(tv.Handle, 0x115, 1, 0);
      }
      else if (cp.Y < 20)
      {
        //scroll up
        SendMessage(tv.Handle, 0x115, 0, 0);
      }
    }
    #endregion
    #region search filters
    private void tsbClearFilterInput_Click(object sender, EventArgs e)
    {
      tstbFilterInput.Clear();
    }

    private void tsbClearFilterOutput_Click(object sender, EventArgs e)
    {
      tstbFilterOutput.Clear();
    }

    private async void tstbFilterInput_TextChanged(object sender, EventArgs e)
    {
      // Runs on every keystroke, and each change starts a fresh rebuild of the tree.
      await DoTextSearch(tstbFilterInput.Text, treeViewInput, false);
    }

    private async void tstbFilterOutput_TextChanged(object sender, EventArgs e)
    {
      await DoTextSearch(tstbFilterOutput.Text, treeViewOutput, true);
    }

    private async Task DoTextSearch(string searchText, TreeView destination, bool sinks)
    {
      // Empty or whitespace-only text restores the full, unfiltered tree.
      if (string.IsNullOrWhiteSpace(searchText))
      {
        Task<IEnumerable<TreeNode>> content = sinks ? CreateTreeViewFromSinks() : CreateTreeViewFromSources();
        FillTreeWithContent(destination, (await content).ToListIfRequired());
      }
      else
      {
        // Splits on spaces and lowercases each part, so "  Fader  Red " gives "fader" and "red".
        List<string> searchparts = searchText.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select((c) => c.Trim().ToLowerInvariant()).ToList();
        var filterContent = (sinks ? await CreateTreeViewFromSinks(searchparts) : await CreateTreeViewFromSources(searchparts)).ToListIfRequired();
        FillTreeWithContent(destination, filterContent);
        // Everything is expanded when the filtered trees hold few nodes (LessThen(15) over all
        // flattened nodes) or only one root remains.
        if (filterContent.Traverse((n) => n.Nodes.Cast<TreeNode>()).LessThen(15) || destination.Nodes.Count == 1)
          filterContent.ForEach((e) => e.ExpandAll());
      }
    }
    #endregion

    private void tsmiEnableDisableBank_CheckedChanged(object sender, EventArgs e)
    {
      var ck = tsmiEnableDisableBank.Checked;
      var tab = tcBanks.SelectedTab as BankTabPage;
      if (tab != null)
      {
        // Setting Active on the facade is what later raises bank_ActiveChanged for this bank.
        tab.BankFacade.Active = ck;
      }
    }

    private void tcBanks_SelectedIndexChanged(object sender, EventArgs e)
    {
      // SelectedIndex is -1 when no tab is selected, and then nothing is switched.
      if (tcBanks.SelectedIndex >= 0)
      {
        SwitchToTableControl();
        CheckButtonState();
      }
    }

    private void tsbSwitchView_SwitchToGraph_Click(object sender, EventArgs e)
    {
      // Switches the bank area to the graph control.
      SwitchToGraphControl();
    }

    private void tsbSwitchView_SwitchToTable_Click(object sender, EventArgs e)
    {
      // Switches the bank area back to the table control, the same view a tab change selects.
      SwitchToTableControl();
    }
    #endregion
  }
}
