// Stand-in for the RenviTix MWTreeView library: a TreeView in which several nodes can be selected
// (Ctrl+click adds or removes a node, a plain click selects one). Only the members the GUI calls.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RenviTix
{
	public enum TreeViewMultiSelect
	{
		NoMulti,
		Multi
	}

	public class MWRubberbandGradientBlend
	{
	}

	public class MWRubberbandGradientColorBlend
	{
	}

	public class MWCancelEventArgs : CancelEventArgs
	{
		public MWCancelEventArgs(TreeNode node)
		{
			Node = node;
		}

		public TreeNode Node { get; private set; }
	}

	public class MWPropertyEventArgs : EventArgs
	{
	}

	public class MWHatchStyleEventArgs : EventArgs
	{
	}

	public class MWRubberbandClearEventArgs : EventArgs
	{
	}

	public class MWRubberbandPaintEventArgs : EventArgs
	{
	}

	/// <summary>A selected node, as SelNodes holds it.</summary>
	public class MWTreeNodeWrapper
	{
		public MWTreeNodeWrapper(TreeNode node)
		{
			Node = node;
			ImageIndex = node.ImageIndex;
			SelectedImageIndex = node.SelectedImageIndex;
		}

		public TreeNode Node { get; private set; }
		public int ImageIndex { get; set; }
		public int SelectedImageIndex { get; set; }
	}

	public class MWTreeView : TreeView
	{
		private TreeNode _selNode;
		private Hashtable _selNodes = new Hashtable();

		public event MWCancelEventHandler BeforeSelNodesAdd;
		public event MWPropertyEventHandler AfterSelNodeChanged;
		public event EventHandler AfterSelNodesChanged;

		public TreeViewMultiSelect MultiSelect { get; set; } = TreeViewMultiSelect.Multi;
		public Color HoveredTreeNodeBackColor { get; set; }
		public MWRubberbandGradientBlend[] RubberbandGradientBlend { get; set; }
		public MWRubberbandGradientColorBlend[] RubberbandGradientColorBlend { get; set; }
		public Hashtable CheckedNodes { get; set; } = new Hashtable();

		/// <summary>The selected nodes: key is the TreeNode, value its MWTreeNodeWrapper.</summary>
		public Hashtable SelNodes
		{
			get { return _selNodes; }
			set { _selNodes = value ?? new Hashtable(); }
		}

		/// <summary>The node selected last; setting it selects that node alone.</summary>
		public TreeNode SelNode
		{
			get { return _selNode; }
			set
			{
				ClearSelNodes();
				if (value != null)
					SelectNode(value, true);
			}
		}

		public bool SelectNode(TreeNode node, bool changeSelNode)
		{
			if (node == null)
				return false;
			if (!_selNodes.ContainsKey(node))
			{
				var args = new MWCancelEventArgs(node);
				if (BeforeSelNodesAdd != null)
					BeforeSelNodesAdd(this, args);
				if (args.Cancel)
					return false;
				if (MultiSelect == TreeViewMultiSelect.NoMulti)
					ClearSelNodes();
				_selNodes[node] = new MWTreeNodeWrapper(node);
				Highlight(node, true);
				if (AfterSelNodesChanged != null)
					AfterSelNodesChanged(this, EventArgs.Empty);
			}
			if (changeSelNode)
				SetSelNode(node);
			return true;
		}

		public void DeselectNode(TreeNode node, bool changeSelNode)
		{
			if (node == null || !_selNodes.ContainsKey(node))
				return;
			_selNodes.Remove(node);
			Highlight(node, false);
			if (AfterSelNodesChanged != null)
				AfterSelNodesChanged(this, EventArgs.Empty);
			if (changeSelNode && _selNode == node)
				SetSelNode(_selNodes.Keys.Cast<TreeNode>().FirstOrDefault());
		}

		public void ClearSelNodes()
		{
			foreach (TreeNode node in _selNodes.Keys.Cast<TreeNode>().ToList())
				Highlight(node, false);
			bool changed = _selNodes.Count > 0;
			_selNodes.Clear();
			if (changed && AfterSelNodesChanged != null)
				AfterSelNodesChanged(this, EventArgs.Empty);
			SetSelNode(null);
		}

		/// <summary>Selects the node and every node below it.</summary>
		public void SelectBranch(TreeNode node, bool forceSelection, bool scrollToNode, bool selfInvoke)
		{
			if (node == null)
				return;
			SelectNode(node, true);
			foreach (TreeNode child in node.Nodes)
				SelectBranch(child, forceSelection, false, selfInvoke);
			if (scrollToNode)
				node.EnsureVisible();
		}

		public void RemoveAllNodes()
		{
			ClearSelNodes();
			Nodes.Clear();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			var node = GetNodeAt(e.Location);
			if (node != null && e.Button == MouseButtons.Left && (node.Bounds.Contains(e.Location)))
			{
				if ((ModifierKeys & Keys.Control) == Keys.Control && MultiSelect != TreeViewMultiSelect.NoMulti)
				{
					if (_selNodes.ContainsKey(node))
						DeselectNode(node, true);
					else
						SelectNode(node, true);
				}
				else
				{
					ClearSelNodes();
					SelectNode(node, true);
				}
			}
			base.OnMouseDown(e);
		}

		private void SetSelNode(TreeNode node)
		{
			if (_selNode == node)
				return;
			_selNode = node;
			if (node != null)
				SelectedNode = node;
			if (AfterSelNodeChanged != null)
				AfterSelNodeChanged(this, new MWPropertyEventArgs());
		}

		private void Highlight(TreeNode node, bool selected)
		{
			node.BackColor = selected ? SystemColors.Highlight : Color.Empty;
			node.ForeColor = selected ? SystemColors.HighlightText : Color.Empty;
		}
	}
}
