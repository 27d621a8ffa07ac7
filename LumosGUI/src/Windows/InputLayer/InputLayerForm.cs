/*
 * Shows two trees and lets the user link input channels to input listeners through
 * InputLayerManager. The left tree holds input layers and their channel hierarchy, and the right
 * tree holds listeners with their currently linked channels as child nodes. A link is made by
 * dragging a channel onto a listener or with the Link button, and removed with the Delete key or
 * button; each success refreshes only the affected listener node. Kernel change messages arrive
 * through ConnectionManager while the form is shown and patch the trees; every tree-touching
 * method re-queues itself on the UI thread with BeginInvoke. Optional text filters prune either
 * tree in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LumosControls.Controls;
using LumosLIB.Kernel.Log;
using LumosLIB.Tools;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.Input;
using Lumos.GUI.Properties;
using Lumos.GUI.Resource;
using org.symefen.lumos.Kernel.Input;
using org.symefen.lumos.Kernel.Messaging.Listener;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Resource;

namespace Lumos.GUI.Windows.InputLayer
{
   
   
   public partial class InputLayerForm : LumosForm, IMessageListener
   {
      /// <summary>
      /// Resource image keys; loadImage turns them into indices in the image list shared by both
      /// trees.
      /// </summary>
      private const String INPUT_LISTENER_SYMBOL = @"arrow_left_blue_16";
      private const String INPUT_CHANNEL_SYMBOL  = @"arrow_right_blue_16";
      private const String INPUT_FOLDER_SYMBOL   = @"folder_open_16";

      private static readonly ILumosLog log = LumosLogger.getInstance(typeof (InputLayerForm));

      /// <summary>
      /// Keys asked for by loadImage before the image list had a handle; InputLayerForm_Shown loads
      /// them and empties the list.
      /// </summary>
      private readonly List<String>  bufferedImageKeys = new List<String>();
      /// <summary>
      /// During a drag over the output tree, a collapsed listener node under the cursor is handed
      /// to this timer as Node2Expand.
      /// </summary>
      private readonly ExpandTimer   expandTimerOutput = new ExpandTimer();

      public InputLayerForm() {
         InitializeComponent();
         // base.OnShown raises Shown, so buffered images are loaded before the override below
         // registers for messages.
         Shown += InputLayerForm_Shown;
         expandTimerOutput.ReferencedTree = treeViewOutput;
         expandTimerOutput.Interval = 1500;
      }

      protected override void OnShown(EventArgs e) {
         base.OnShown(e);
         // Three registrations for the same sender; onMessage tells them apart by message class
         // rather than by name.
         ConnectionManager.getInstance().registerMessageListener(this, "KernelInputLayerManager", "LayerChanged");
         ConnectionManager.getInstance().registerMessageListener(this, "KernelInputLayerManager", "LinkChanged");
         ConnectionManager.getInstance().registerMessageListener(this, "KernelInputLayerManager", "ListenerChanged");
      }

      protected override void OnClosed(EventArgs e) {
         base.OnClosed(e);
         // Mirrors the registrations in OnShown with identical keys, so no messages reach the form
         // after it closes.
         ConnectionManager.getInstance().deregisterMessageListener(this, "KernelInputLayerManager", "LayerChanged");
         ConnectionManager.getInstance().deregisterMessageListener(this, "KernelInputLayerManager", "LinkChanged");
         ConnectionManager.getInstance().deregisterMessageListener(this, "KernelInputLayerManager", "ListenerChanged");
      }

      private void DisposeInputLayerForm() {
         // Called from Dispose in the designer part whatever the disposing flag is.
         expandTimerOutput.Dispose();
      }

      #region UI EVENT HANDLING
      /// <summary>
      /// Each time the form becomes visible both trees are rebuilt from scratch, so expansion state
      /// and selection are lost.
      /// </summary>
      protected override void OnVisibleChanged(EventArgs e) {
         base.OnVisibleChanged(e);
         if (Visible) {
            RefreshView();
         }
      }

      private void RefreshView() {
         ClearView();
         if (Visible) {
            FillView();
         }
      }
      #endregion

      private void FillView() {
         RefreshInputList();
         RefreshOutputList();
      }

      private void ClearView() {
         ClearInputList();
         ClearOutputList();
      }

      // Input
      private void RefreshInputList() {
         #region ABORT

         // When disconnected the method returns before clearing, so a filter toggle leaves the old
         // nodes; RefreshView has already cleared them.
         if (!ConnectionManager.getInstance().Connected) {
            return;
         }


         // The re-queued call checks the connection again on the UI thread.
         if (InvokeRequired) {
            BeginInvoke(new Action(RefreshInputList));
            return;
         }

         #endregion

         // Rebuilds from the manager's full layer list; new layers arriving by message are
         // appended instead.
         var layer = InputLayerManager.getInstance().InputLayers;
         SuspendLayout();
         ClearInputList();
         for (int i = 0; i < layer.Count; i++) {
            InputLayerMetadata n = layer[i];
            AddInputNode(n);
         }
         ResumeLayout();
      }

      private void AddInputNode(InputLayerMetadata lm) {
         #region ABORT

         if (InvokeRequired) {
            BeginInvoke(new Action<InputLayerMetadata>(AddInputNode), lm);
            return;
         }

         #endregion

         TreeNode root = new TreeNode(lm.Name);
         // The root's Tag holds the layer metadata, which RemoveInputNode matches by ID.
         root.ImageIndex = root.SelectedImageIndex = loadImage(INPUT_FOLDER_SYMBOL);
         root.Tag = lm;

         foreach (InputChannelMetadata cm in lm.Channels) {
            AddInputChannelNode(cm, root);
         }
         // With the funnel checked, FilterTreeNode prunes the finished subtree in place and the
         // root is added only if it or a descendant matches; unchecked, the whole tree is added.
         if (!tsbFilterInput.Checked || FilterTreeNode(root, tstbFilterInput.Text)) {
            treeViewInput.Nodes.Add(root);
         }
      }

      /// <summary>
      /// Recurses through non-channel entries; both channels and channel folders get an
      /// InputChannelMetadata tag, so either can start a drag, and canLinkInputToListener decides
      /// whether it links.
      /// </summary>
      private void AddInputChannelNode(InputChannelMetadata cm, TreeNode n) {
         TreeNode node = new TreeNode(cm.Name);
         if (cm.IsInputChannel) {
            node.ImageIndex = node.SelectedImageIndex = loadImage(INPUT_CHANNEL_SYMBOL);
         }
         else {
            node.ImageIndex = node.SelectedImageIndex = loadImage(INPUT_FOLDER_SYMBOL);
            foreach (InputChannelMetadata c in cm.Childs) {
               AddInputChannelNode(c, node);
            }
         }
         node.Tag = cm;
         n.Nodes.Add(node);
      }

      private void RemoveInputNode(InputID id) {
         #region ABORT

         if (InvokeRequired) {
            BeginInvoke(new Action<InputID>(RemoveInputNode), id);
            return;
         }

         #endregion

         // Only top-level nodes are searched; SingleOrDefault throws if two roots carry the same
         // ID.
         TreeNode root =
            treeViewInput.Nodes.Cast<TreeNode>().SingleOrDefault(
               c => c.Tag is InputLayerMetadata && ((InputLayerMetadata)c.Tag).ID.Equals(id));
         if (root != null) {
            treeViewInput.Nodes.Remove(root);
         }
      }

      private void ClearInputList() {
         #region ABORT

         if (InvokeRequired) {
            BeginInvoke(new Action(ClearInputList));
            return;
         }

         #endregion

         treeViewInput.Nodes.Clear();
      }

      // Output
      private void RefreshOutputList() {
         #region ABORT

         if (!ConnectionManager.getInstance().Connected) {
            return;
         }


         if (InvokeRequired) {
            BeginInvoke(new Action(RefreshOutputList));
            return;
         }

         #endregion

         // Both collections are read once and passed down so every node is built from the same
         // snapshot.
         var listeners = InputLayerManager.getInstance().InputListeners;
         var linked = InputLayerManager.getInstance().LinkedChannels;

         SuspendLayout();
         ClearOutputList();
         foreach (InputListenerMetadata n in listeners) {
            AddListenerNode(n, linked);
         }
         ResumeLayout();
      }

      private void AddListenerNode(InputListenerMetadata om,
                                   Dictionary<InputListenerMetadata,
                                      ReadOnlyCollection<InputChannelMetadata>> listeners) {

         if (InvokeRequired) {
            BeginInvoke(new Action<InputListenerMetadata, Dictionary<InputListenerMetadata, ReadOnlyCollection<InputChannelMetadata>>>(AddListenerNode), om, listeners);
            return;
         }

         TreeNode root = new TreeNode(om.Name) {Tag = om};
         // CanListen picks the icon: listeners that accept links get the listener symbol, others
         // the folder symbol.
         root.ImageIndex = root.SelectedImageIndex = loadImage(om.CanListen ? INPUT_LISTENER_SYMBOL : INPUT_FOLDER_SYMBOL);
         AddNodes(om, root, listeners);

         // Linked channels for this listener are looked up by the metadata object as a dictionary
         // key.
         if (listeners.ContainsKey(om)) {
            RefreshListenerNodes(root, listeners[om]);
         }

         if (!tsbFilterOutput.Checked || FilterTreeNode(root, tstbFilterOutput.Text)) {
            treeViewOutput.Nodes.Add(root);
         }
      }

      /// <summary>
      /// Recursively adds child listeners; within each node, child listeners come first and linked
      /// channel nodes are appended after them by RefreshListenerNodes.
      /// </summary>
      private void AddNodes(InputListenerMetadata meta, TreeNode parent,
                            Dictionary<InputListenerMetadata, ReadOnlyCollection<InputChannelMetadata>> listeners) {

         if (InvokeRequired) {
            BeginInvoke(new Action<InputListenerMetadata, TreeNode, Dictionary<InputListenerMetadata, ReadOnlyCollection<InputChannelMetadata>>>(AddNodes), meta, parent, listeners);
            return;
         }

         foreach (InputListenerMetadata om in meta.Children) {
            TreeNode node = new TreeNode(om.Name) {Tag = om};
            node.ImageIndex = node.SelectedImageIndex = loadImage(om.CanListen ? INPUT_LISTENER_SYMBOL : INPUT_FOLDER_SYMBOL);
            AddNodes(om, node, listeners);
            parent.Nodes.Add(node);
            if (listeners.ContainsKey(om)) {
               RefreshListenerNodes(node, listeners[om]);
            }
         }
      }

      private void RemoveListenerNode(InputID inputListenerID) {
         #region ABORT

         if (InvokeRequired) {
            BeginInvoke(new Action<InputID>(RemoveListenerNode), inputListenerID);
            return;
         }

         #endregion

         // Only top-level nodes are searched, comparing ID.ListenerID with the given ID; the first
         // match is removed.
         TreeNode root =
            treeViewOutput.Nodes.Cast<TreeNode>().Where(
               c => c.Tag is InputListenerMetadata).FirstOrDefault(
               c => ((InputListenerMetadata) c.Tag).ID.ListenerID.Equals(inputListenerID));

         if (root != null) {
            treeViewOutput.Nodes.Remove(root);
         }
      }

      private void RefreshListenerNodes(TreeNode n) {
         #region ABORT

         if (InvokeRequired) {
            BeginInvoke(new Action<TreeNode>(RefreshListenerNodes), n);
            return;
         }

         #endregion

         // Asks the manager for the current links of this one listener; nodes of other kinds are
         // left unchanged.
         if (n.Tag is InputListenerMetadata) {
            InputListenerMetadata om = (InputListenerMetadata)n.Tag;
            ReadOnlyCollection<InputChannelMetadata> listener = InputLayerManager.getInstance().linkedChannels(om);
            RefreshListenerNodes(n, listener);
         }
      }

      private void RefreshListenerNodes(TreeNode n, ReadOnlyCollection<InputChannelMetadata> listeners) {
         #region ABORT

         if (InvokeRequired) {
            BeginInvoke(new Action<TreeNode,ReadOnlyCollection<InputChannelMetadata>>(RefreshListenerNodes), n, listeners);
            return;
         }

         #endregion

         // Walks backwards so RemoveAt does not shift unvisited indices. Only channel nodes go;
         // e.g. children [SubListener, ChA, ChB] become [SubListener] and then get the current
         // links appended.
         for (int i = n.Nodes.Count - 1; i >= 0; i--) {
            if (n.Nodes[i].Tag is InputChannelMetadata) {
               n.Nodes.RemoveAt(i);
            }
         }

         foreach (InputChannelMetadata cm in listeners) {
            TreeNode node = new TreeNode(cm.Name);
            node.Tag = cm;
            node.ImageIndex = node.SelectedImageIndex = loadImage(INPUT_CHANNEL_SYMBOL);
            n.Nodes.Add(node);
         }
      }

      protected void ClearOutputList() {
         #region ABORT

         if (InvokeRequired) {
            BeginInvoke(new Action(ClearOutputList));
            return;
         }

         #endregion

         treeViewOutput.Nodes.Clear();
      }

      // Link
      private void treeViewOutput_DragOver(object sender, DragEventArgs e) {
         // e.X and e.Y are screen coordinates and must be converted to the tree's client space
         // before hit testing.
         var targetNode = treeViewOutput.GetNodeAt(treeViewOutput.PointToClient(new Point(e.X, e.Y)));
         // When the cursor is not over a listener node the effect is left untouched here and only
         // scrolling runs.
         if (targetNode != null && targetNode.Tag is InputListenerMetadata) {

            if (e.Data.GetDataPresent(typeof(InputChannelMetadata).ToString())) {
               InputListenerMetadata im = targetNode.Tag as InputListenerMetadata;
               InputChannelMetadata cm = e.Data.GetData(typeof(InputChannelMetadata).ToString()) as InputChannelMetadata;

               if (cm != null && im != null) {
                  // Selecting the target keeps the highlight under the cursor, which also fires
                  // AfterSelect and recomputes the buttons.
                  treeViewOutput.SelectedNode = targetNode;
                  if (!targetNode.IsExpanded) {
                     expandTimerOutput.Node2Expand = targetNode;
                  }
                  // Link is offered only if the listener can listen and the manager accepts the
                  // pair; any other case falls through to None.
                  bool canLink = im.CanListen && InputLayerManager.getInstance().canLinkInputToListener(im, cm);
                  if (canLink) {
                     e.Effect = DragDropEffects.Link;
                     return;
                  }
               }
            }
            e.Effect = DragDropEffects.None;
         }
         // Runs on every path except the early return after the Link effect is set.
         DragScroll(sender, e);
      }

      /// <summary>
      /// Used by DragScroll to post WM_VSCROLL to the tree's window handle.
      /// </summary>
      [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SendMessage")]
      private static extern int SendMessage(IntPtr hWnd, uint wMsg, int wParam, int lParam);

      // OutputTreeViewDragDrop
      private void treeViewOutput_DragDrop(object sender, DragEventArgs e) {
         // The drop does not repeat the DragOver checks; DoLink ignores a null node or payload and
         // the manager's result decides.
         var targetNode = treeViewOutput.GetNodeAt(treeViewOutput.PointToClient(new Point(e.X, e.Y)));
         InputChannelMetadata cm = e.Data.GetData(typeof(InputChannelMetadata).ToString()) as InputChannelMetadata;
         DoLink(targetNode, cm);
      }

      /// <summary>
      /// Shared by drop and the Link button. On success only this listener's channel children are
      /// rebuilt from the manager, then the button states are recomputed.
      /// </summary>
      private void DoLink(TreeNode outputNode, InputChannelMetadata cm) {
         if (outputNode != null) {
            if (outputNode.Tag is InputListenerMetadata && cm != null) {
               bool linked = InputLayerManager.getInstance().linkInputToListener((InputListenerMetadata)outputNode.Tag, cm);
               if (linked) {
                  SuspendLayout();
                  RefreshListenerNodes(outputNode);
                  checkLinkButtonState();
                  ResumeLayout();
               }
            }
         }
      }

      /// <summary>
      /// Selection is cleared first, so a press on anything but a channel-tagged node leaves no
      /// input selection. The payload key is the type name, matching GetDataPresent in DragOver,
      /// and DoDragDrop returns only when the drag ends.
      /// </summary>
      private void treeViewInput_MouseDown(object sender, MouseEventArgs e) {
         treeViewInput.SelectedNode = null;
         TreeNode targetNode = treeViewInput.HitTest(e.Location).Node;
         if (targetNode != null && e.Button == MouseButtons.Left && targetNode.Tag is InputChannelMetadata) {
            treeViewInput.SelectedNode = targetNode;
            DataObject data = new DataObject(typeof (InputChannelMetadata).ToString(), targetNode.Tag);
            treeViewInput.DoDragDrop(data, DragDropEffects.Link | DragDropEffects.Copy);
         }
      }

      /// <summary>
      /// By now the image list has a handle, so each buffered key is loaded into it.
      /// </summary>
      private void InputLayerForm_Shown(object sender, EventArgs e) {
         foreach (String imageKey in bufferedImageKeys) {
            loadImage(imageKey);
         }
         bufferedImageKeys.Clear();
      }

      /// <summary>
      /// Loads the image once per key from ResourceManager and returns its image list index; a
      /// missing resource logs a warning, and IndexOfKey then returns -1.
      /// </summary>
      private int loadImage(String imageKey) {
         if (imageList.HandleCreated) {
            if (!imageList.Images.ContainsKey(imageKey)) {
               if (ResourceManager.getInstance().existsResource(EResourceDataType.IMAGE, imageKey)) {
                  // The resource stream is disposed right after the bitmap is added.
                  using (Stream stream = ResourceManager.getInstance().loadResource(EResourceDataType.IMAGE, imageKey).ToMS()) {
                     Image bitmap = Image.FromStream(stream);
                     imageList.Images.Add(imageKey, bitmap);
                  }
               }
               else {
                  log.Warn("Image File not Found in ProjectExplorer: {0}", imageKey);
               }
            }
            return imageList.Images.IndexOfKey(imageKey);
         }
         if (!bufferedImageKeys.Contains(imageKey)) {
            bufferedImageKeys.Add(imageKey);
         }
         // Before the handle exists this returns the key's position in the buffer, e.g. 0 for the
         // first buffered key, not an image list index.
         return bufferedImageKeys.IndexOf(imageKey);
      }

      /// <summary>
      /// Delete only acts when the selected node is a channel under a listener; DeleteLink checks
      /// that.
      /// </summary>
      private void treeViewOutput_KeyUp(object sender, KeyEventArgs e) {
         if (e.KeyCode == Keys.Delete) {
            DeleteLink(treeViewOutput.SelectedNode);
         }
      }

      /// <summary>
      /// Unlinking needs the parent listener, so a channel node without a listener parent is
      /// ignored.
      /// </summary>
      private void DeleteLink(TreeNode linkNode) {
         if (linkNode != null && linkNode.Tag is InputChannelMetadata) {
            TreeNode outputNode = linkNode.Parent;
            if (outputNode != null && outputNode.Tag is InputListenerMetadata) {
               InputChannelMetadata cm = (InputChannelMetadata)linkNode.Tag;
               InputListenerMetadata im = (InputListenerMetadata)outputNode.Tag;

               bool unlinked = InputLayerManager.getInstance().removeInputFromListener(im, cm);
               if (unlinked) {
                  SuspendLayout();
                  RefreshListenerNodes(outputNode);
                  checkLinkButtonState();
                  ResumeLayout();
               }
            }
         }
      }

      /// <summary>
      /// Post-order prune that mutates the tree: children that neither match nor contain a match
      /// are removed, and matching is a case-insensitive substring test. With filter "dim", folder
      /// "Stage" with children "Dimmer 1" and "Pan" loses "Pan", keeps "Dimmer 1" and is expanded.
      /// </summary>
      private bool FilterTreeNode(TreeNode n, String filter) {
         bool visible = false;

         // Children are pruned before the node's own text is tested, so a matching node whose
         // children all fail is kept with no children.
         for (int i = n.Nodes.Count - 1; i >= 0; i--) {
            TreeNode child = n.Nodes[i];
            if (FilterTreeNode(child, filter)) {
               visible = true;
            }
            else {
               n.Nodes.RemoveAt(i);
            }
         }

         // With an empty filter every recursive call returns true, so nothing was removed above.
         if (String.IsNullOrEmpty(filter)) {
            return true; // show all
         }
         if (visible) {
            n.Expand();
            return true;
         }
         if (n.Text.ToLowerInvariant().Contains(filter.ToLowerInvariant())) {
            return true;
         }
         return false;
      }

      /// <summary>
      /// Toggling a funnel always rebuilds that tree; text edits below rebuild only while the
      /// funnel is checked.
      /// </summary>
      private void tsbFilterInput_CheckStateChanged(object sender, EventArgs e) {
         RefreshInputList();
      }

      private void tsbFilterOutput_CheckStateChanged(object sender, EventArgs e) {
         RefreshOutputList();
      }

      private void tstbFilterOutput_TextChanged(object sender, EventArgs e) {
         if (tsbFilterOutput.Checked) {
            RefreshOutputList();
         }
      }

      private void tstbFilterInput_TextChanged(object sender, EventArgs e) {
         if (tsbFilterInput.Checked) {
            RefreshInputList();
         }
      }

      /// <summary>
      /// Both selection events feed the same check because Link depends on the selections in both
      /// trees.
      /// </summary>
      private void treeViewInput_AfterSelect(object sender, TreeViewEventArgs e) {
         checkLinkButtonState();
      }

      private void treeViewOutput_AfterSelect(object sender, TreeViewEventArgs e) {
         checkLinkButtonState();
      }

      /// <summary>
      /// Link needs a channel selected in the input tree and a listener in the output tree that can
      /// listen and that the manager accepts; Delete needs a channel node selected in the output
      /// tree.
      /// </summary>
      private void checkLinkButtonState() {
         bool enableLink = false;
         bool enableDelete = false;

         if (treeViewInput.SelectedNode != null && treeViewOutput.SelectedNode != null) {
            InputListenerMetadata im = treeViewOutput.SelectedNode.Tag as InputListenerMetadata;
            InputChannelMetadata cm = treeViewInput.SelectedNode.Tag as InputChannelMetadata;
            if (cm != null && im != null) {
               enableLink = im.CanListen && InputLayerManager.getInstance().canLinkInputToListener(im, cm);
            }
         }
         if (treeViewOutput.SelectedNode != null && treeViewOutput.SelectedNode.Tag is InputChannelMetadata) {
            enableDelete = true;
         }

         tsbMark.Enabled = enableLink;
         tsbDelete.Enabled = enableDelete;
      }

      /// <summary>
      /// DoLink repeats the tag checks, so a click with a non-channel input selection does nothing.
      /// </summary>
      private void tsbMark_Click(object sender, EventArgs e) {
         if (treeViewInput.SelectedNode != null && treeViewOutput.SelectedNode != null) {
            InputChannelMetadata cm = treeViewInput.SelectedNode.Tag as InputChannelMetadata;
            DoLink(treeViewOutput.SelectedNode, cm);
         }
      }

      private void tsbDelete_Click(object sender, EventArgs e) {
         DeleteLink(treeViewOutput.SelectedNode);
      }

      /// <summary>
      /// May run on a non-UI thread; manager lookups happen here and the node methods marshal
      /// themselves. One message can match at most one of the three casts below.
      /// </summary>
      void IMessageListener.onMessage(IMessage message) {
         #region INPUT LAYER CHANGE

         InputLayerChangedMessage ilcm = message as InputLayerChangedMessage;
         if (ilcm != null) {
            switch (ilcm.Type) {
               case InputLayerChangedMessage.EChangeType.ADDED:
                  // The new layer is fetched by ID and appended to the end of the input tree; a
                  // null lookup adds nothing.
                  InputLayerMetadata ilm = InputLayerManager.getInstance().getInputLayerByID(ilcm.ID);
                  if (ilm != null) {
                     AddInputNode(ilm);
                  }
                  break;

               case InputLayerChangedMessage.EChangeType.REMOVED:
                  RemoveInputNode(ilcm.ID);
                  break;
               default:
                  break;
            }
         }

         #endregion

         #region INPUT LISTENER CHANGE

         InputListenerChangedMessage ilcm2 = message as InputListenerChangedMessage;
         if (ilcm2 != null) {
            switch (ilcm2.Type) {
               case InputListenerChangedMessage.EChangeType.ADDED:
                  // The added ID can yield several root listeners, each built with the same
                  // linked-channel snapshot.
                  IEnumerable<InputListenerMetadata> ilm2 =
                     InputLayerManager.getInstance().getRootInputListenersByID(ilcm2.ID);

                  Dictionary<InputListenerMetadata, ReadOnlyCollection<InputChannelMetadata>> lc =
                     InputLayerManager.getInstance().LinkedChannels;

                  if (ilm2.NotEmpty())
                    ilm2.ForEach(c => AddListenerNode(c, lc));
                  break;

               case InputListenerChangedMessage.EChangeType.REMOVED:
                  RemoveListenerNode(ilcm2.ID);
                  break;
               default:
                  break;
            }
         }

         #endregion

         #region INPUT LINK CHANGED

         InputLinkChangedMessage lcm = message as InputLinkChangedMessage;
         if (lcm != null) {
            if (lcm.Type == InputLinkChangedMessage.EChangeType.ADDED ||
                lcm.Type == InputLinkChangedMessage.EChangeType.REMOVED) {
               // Both link added and link removed refresh the one listener node, which may be
               // nested anywhere in the output tree; other change types are ignored.
               RefreshOutputListenerNode(lcm.Listener);
            }
         }

         #endregion
      }

      /// <summary>
      /// Marshals first because the search and refresh touch the tree.
      /// </summary>
      private void RefreshOutputListenerNode(InputListenerMetadataID id) {
         if (InvokeRequired) {
            BeginInvoke(new Action<InputListenerMetadataID>(RefreshOutputListenerNode), id);
            return;
         }
         TreeNode n = FindOutputTreeNode(id);
         if (n != null) {
            RefreshListenerNodes(n);
         }
      }

      /// <summary>
      /// Depth-first, pre-order search; the first node with an equal ID wins, and null is returned
      /// when the node is absent, for example after the filter removed it.
      /// </summary>
      private TreeNode FindOutputTreeNode(InputListenerMetadataID id) {
         foreach (TreeNode n in treeViewOutput.Nodes) {
            if (n.Tag is InputListenerMetadata && id.Equals(((InputListenerMetadata)n.Tag).ID)) {
               return n;
            }
            TreeNode res = FindOutputTreeNode(id, n);
            if (res != null)
               return res;
         }
         return null;
      }

      private TreeNode FindOutputTreeNode(InputListenerMetadataID id, TreeNode root) {
         foreach (TreeNode n in root.Nodes) {
            if (n.Tag is InputListenerMetadata && id.Equals(((InputListenerMetadata)n.Tag).ID)) {
               return n;
            }
            TreeNode res = FindOutputTreeNode(id, n);
            if (res != null)
               return res;
         }
         return null;
      }

      /// <summary>
      /// Scrolls the tree one line per DragOver event while the cursor is within 20 pixels of its
      /// top or bottom edge.
      /// </summary>
      private static void DragScroll(object sender, DragEventArgs e) {
         TreeView tv = sender as TreeView;
         if (tv == null)
            return;
         Point p = tv.PointToClient(new Point(e.X, e.Y));

         const int WM_VSCROLL = 0x0115;

         const int SB_LINEUP = 0;
         const int SB_LINEDOWN = 1;



         // Example with a tree 241 pixels high: y = 230 gives 250 > 241 and scrolls down, while y
         // = 10 scrolls up.
         if (p.Y + 20 > tv.Height) {
            SendMessage(tv.Handle, WM_VSCROLL, SB_LINEDOWN, 0);
         }
         else if (p.Y < 20) {
            SendMessage(tv.Handle, WM_VSCROLL, SB_LINEUP, 0);
         }
      }
   }
}
