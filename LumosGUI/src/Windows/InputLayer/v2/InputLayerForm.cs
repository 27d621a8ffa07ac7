/*
 * Drives the input assignment window, a table and graph editor with input and output trees. The
 * constructor builds the controls, translates them, shares one image list between both trees,
 * hooks the graph control and the InputManager events, and registers three GUI settings that
 * control column visibility. Loading a project, gaining a connection, the first Shown and later
 * visibility changes all lead to FillEverything, but only while the window is visible. Closing a
 * project or the connection leads to ClearEverything, which empties and disables the controls and
 * removes the message listeners. The _shown flag makes sure the first fill comes from OnShown, and
 * DisposeInputLayerForm releases the owned objects and InputManager handlers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using log4net;
using Lumos.GUI.Connection;
using Lumos.GUI.Controls;
using Lumos.GUI.Controls.DataGrid;
using LumosControls;
using LumosControls.Controls;
using LumosControls.Controls.ToolStrip;
using LumosLIB.GUI.Windows;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Messaging.Listener;
using org.symefen.lumos.Kernel.Settings;
using LumosLIB.Kernel;
using Lumos.GUI.BaseWindow;
using org.symefen.lumos.Kernel.Input.v2;
using Lumos.GUI.Themes;
using Lumos.GUI.Resource;
using Lumos.GUI.Input.v2;
using org.symefen.lumos.XNAViews.InputView;
using Microsoft.Xna.Framework;
using org.symefen.lumos.Kernel;
using Lumos.GUI.Settings;
using System.Xml.Linq;
using RenviTix;

namespace Lumos.GUI.Windows.InputLayer.v2
{
	public partial class InputLayerForm : ToolWindow, IMessageListener
	{
		private const string OUTPUT_CHANNEL_SYMBOL = "arrow_left_blue_16";
		private const string INPUT_CHANNEL_SYMBOL = "arrow_right_blue_16";
		private const string INPUT_FOLDER_SYMBOL = "folder_open_16";
		/// <summary>
		/// These keys are the settings paths registered in the constructor and also the case labels
		/// that SetColumnVisible compares with incoming setting paths, so changing one changes
		/// which stored setting a column follows.
		/// </summary>
		private const string INPUT_LAYER_FORM_INPUT_COLUMN = "INPUT_LAYER_FORM.INPUT_COLUMN";
		private const string INPUT_LAYER_FORM_NODE_COLUMN = "INPUT_LAYER_FORM.NODE_COLUMN";
		private const string INPUT_LAYER_FORM_OUTPUT_COLUMN = "INPUT_LAYER_FORM.OUTPUT_COLUMN";

		/// <summary>
		/// The ImageList for the Symbols in the two TreeView Input and Output.
		/// </summary>
		private readonly LazyImageList _imageList;

		/// <summary>
		/// The control handling all graph involed visualization and user interaction.
		/// </summary>
		private readonly InputViewControl _graphControl;

		/// <summary>
		/// The position of the mouse cursor in screen coordinates when opening the node context menu. 
		/// </summary>
		private System.Drawing.Point _ctxMenuOpenPoint;

		/// <summary>
		/// True if this window had at least once the opportunity to do its initial FillEverything(); 
		/// It happens on Shown and on the first time VisibleChanged gets true.
		/// </summary>
		private bool _shown;

		/// <summary>
		/// Keeps the last filter list for GraphProcessed, so it could be set with every RegisterMessages().
		/// </summary>
		private string _lastGraphMessageFilter;

		/// <summary>
		/// The Task for SourceCategory refreshes.
		/// </summary>
		private Task _inputSourceRefreshTask;

		/// <summary>
		/// The Task for SinkCategory refreshes.
		/// </summary>
		private Task _inputSinkRefreshTask;

		private SplitContainer scIO;
		private MWTreeView treeViewInput;
		private MWTreeView treeViewOutput;
		private SplitContainer scM;
		private ToolStripContainer tscInput;
		private ToolStripContainer tscOutput;
		private LumosToolStripButton tsbClearFilterInput;
		private LumosToolStripTextBox tstbFilterInput;
		private LumosToolStripButton tsbClearFilterOutput;
		private LumosToolStripTextBox tstbFilterOutput;
		private ToolStripContainer tscOverall;
		private ToolStripContainer tscMain;
		private LumosToolStripLabel tsLabelInput;
		private LumosToolStripLabel tsLabelOutputs;
		private LumosTabControl tcBanks;
		private LumosTabPage tabPage1;
		private LumosDataGridView ldgvEditor;
		private LumosToolStripDropDownButton tssbConnectionset;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripSeparator toolStripSeparator2;
		private LumosToolStripDropDownButton tsddbListView;
		private LumosToolStripMenuItem normalLumosToolStripMenuItem;
		private LumosToolStripMenuItem groupByInputLumosToolStripMenuItem;
		private LumosToolStripMenuItem groupByOutputReadonlyLumosToolStripMenuItem;
		private LumosToolStripMenuItem flattenReadonlyLumosToolStripMenuItem;
		private LumosToolStripMenuItem tsmiAddConnectionset;
		private LumosToolStripMenuItem tsmiDeleteConnectionset;
		private LumosToolStripMenuItem tsmiRenameConnectionset;
		private LumosToolStripMenuItem tsmiEnableDisableConnectionset;
		private Panel panelContent;
		private LumosTabPage tabPage2;
		private ContextMenuStrip graphContextMenu;
		private LumosToolStripMenuItem addNodeTsmi;
		private ToolStripSeparator toolStripSeparator3;
		private LumosToolStripMenuItem nodePropertiesTsmi;
		private LumosToolStripMenuItem deleteNodeTsmi;
		private ToolStripSeparator toolStripSeparator4;
		private LumosToolStripMenuItem nodeAutoPositionTsmi;
		private ToolStripSeparator toolStripSeparator5;
		private LumosToolStripMenuItem tsmiMoveConnectionset;
		private ContextMenuStrip connectionContextMenu;
		private LumosToolStripMenuItem tscmiDeleteConnection;
		private LumosToolStripMenuItem tscmiMoveConnection;
		private LumosToolStripMenuItem nodeShowTheWholeGraphTsmi;
		private ToolStripMenuItem cloneToolStripMenuItem;
		private LumosToolStripButton tsbSwitchView;
		private ToolStripMenuItem tsmiShowGraph;
		private ToolStripSeparator toolStripSeparator6;
		private ToolStripSeparator toolStripSeparator7;
		private ToolStripMenuItem tsmiShowTable;
		private LumosToolStrip tsInput;
		private LumosToolStrip tsOutput;
		private LumosToolStrip tsMain;
		private DataGridViewCheckBoxColumn columnActive;
		private DataGridViewLumosTextBoxColumn columnName;
		private DataGridViewLumosTextBoxColumn columnInput;
		private DataGridViewLumosTextBoxColumn columnNode;
		private DataGridViewLumosTextBoxColumn columnOutput;
		private LumosToolStrip ltsLoading;
		private ToolStripLabel tslLoading;
		private LumosToolStripDropDownButton tssbBank;
		private LumosToolStripMenuItem tsmiAddBank;
		private ToolStripSeparator toolStripSeparator8;
		private LumosToolStripMenuItem tsmiDeleteBank;
		private LumosToolStripMenuItem tsmiRenameBank;
		private LumosToolStripMenuItem tsmiEnableDisableBank;
		private ToolStripSeparator toolStripSeparator10;
		private ToolStripSeparator toolStripSeparator9;
		private ToolStripMenuItem tsbAddEmptyConnectionset;
		private LumosToolStripDropDownButton tssbVisibleColumns;
		private LumosToolStripMenuItem tsmiInputColumnVisible;
		private LumosToolStripMenuItem tsmiNodeColumnVisible;
		private LumosToolStripMenuItem tsmiOutputColumnVisible;
		private ToolStripMenuItem cloneBankToolStripMenuItem;

		[DllImport("user32.dll", EntryPoint = "SendMessage")]
		private static extern int SendMessage(IntPtr hWnd, uint wMsg, int wParam, int lParam);

		public override EMenuGroups MenuGroup
		{
			get { return EMenuGroups.Programming; }
		}

		/// <summary>
		/// The constructor binds this timer to the output tree, and DisposeInputLayerForm disposes
		/// it.
		/// </summary>
		private readonly ExpandTimer expandTimerOutput = new LumosControls.Controls.ExpandTimer();

		/// <summary>
		/// Read and written only on the UI-thread path of FillWithContent_Bank, where it stops a
		/// second fill from starting while one is still awaiting its tree loads.
		/// </summary>
		private bool _fillRun = false;

		private readonly System.Windows.Forms.Timer toolShowTipTimer = new System.Windows.Forms.Timer();
		private readonly System.Windows.Forms.Timer toolReshowTipTimer = new System.Windows.Forms.Timer();

		/// <summary>
		/// These hold the port or node the mouse entered while the reshow delay was running; the
		/// reshow tick shows one of them and then clears it.
		/// </summary>
		private org.symefen.lumos.XNAViews.InputView.Port portMouseEnterDuringReshowDelay = null;
		private org.symefen.lumos.XNAViews.InputView.Node nodeMouseEnterDuringReshowDelay = null;
		private org.symefen.lumos.XNAViews.InputView.Port actualVisibleToolTipPort = null;
		private org.symefen.lumos.XNAViews.InputView.Node actualVisibleToolTipNode = null;

		/// <summary>
		/// Dispose releases this container only when disposing is true and the container is not
		/// null.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public InputLayerForm()
		{
			InitializeComponent();
			// TranslateForm writes to the designer controls, so it must follow
			// InitializeComponent; any exception there is caught inside TranslateForm and leaves
			// IsInitTranslated false.
			TranslateForm();

			// clear all tab pages
			tcBanks.Controls.Clear();

			MainFormMenu = MenuType.Windows;

			#region ControlEvents
			// The form and the graph control share this key handler, so keys reach it whichever of
			// them has focus.
			KeyDown += _graphControl_KeyDown;
			#endregion

			ThemeManager.getInstance().ThemeChanged += InputLayerForm_ThemeChanged;

			// The main toolbar stays disabled until a fill finds a connection and enables it
			// again.
			tsMain.Enabled = false;

			#region Initialization of _imageList
			// One image list serves both trees, so an icon loaded for one tree is available to the
			// other at the same index.
			_imageList = new LazyImageList(ResourceManager.getInstance());
			_imageList.ImageList.ColorDepth = ColorDepth.Depth32Bit;
			_imageList.ImageList.ImageSize = new System.Drawing.Size(16, 16);
			_imageList.ImageList.TransparentColor = System.Drawing.Color.Transparent;
			_imageList.ParentControl = this;
			treeViewOutput.ImageList = _imageList.ImageList;
			treeViewInput.ImageList = _imageList.ImageList;
			#endregion

			#region OutputTreeview Expand Stuff
			expandTimerOutput.ReferencedTree = treeViewOutput;
			// 1.5 seconds converts to an Interval of 1500 milliseconds.
			expandTimerOutput.Interval = (int)TimeSpan.FromSeconds(1.5).TotalMilliseconds;
			#endregion

			#region InputView
			#region Initialization of _graphControl
			_graphControl = new InputViewControl(false);
			_graphControl.Dock = DockStyle.Fill;
			_graphControl.ContextMenuStrip = graphContextMenu;
			// Windows Forms raises the DragOver and DragDrop events hooked below only on controls
			// that have AllowDrop set.
			_graphControl.AllowDrop = true;
			#endregion

			#region ControlEvents
			_graphControl.KeyDown += _graphControl_KeyDown;
			_graphControl.EdgeAdding += _graphControl_EdgeAdding;
			_graphControl.EdgeDeleting += _graphControl_EdgeDeleting;
			_graphControl.DoubleClick += _graphControl_DoubleClick;
			_graphControl.NodeHover += _graphControl_NodeHover;
			_graphControl.NodeLeave += _graphControl_NodeLeave;
			_graphControl.PortHover += _graphControl_PortHover;
			_graphControl.PortLeave += _graphControl_PortLeave;
			_graphControl.DragOver += _graphControl_DragOver;
			_graphControl.DragDrop += _graphControl_DragDrop;
			#endregion
			#endregion

			// The chained assignment gives both delete items the same Delete shortcut text.
			// ShortcutKeyDisplayString only changes the displayed text and does not bind the key.
			tsmiDeleteConnectionset.ShortcutKeyDisplayString = tscmiDeleteConnection.ShortcutKeyDisplayString = ControlTools.GetShortcutKeyString(Keys.Delete);

			// These four subscriptions on the InputManager singleton are removed again in
			// DisposeInputLayerForm.
			InputManager.getInstance().SourceCategoryChanged += InputLayerForm_SourceCategoryChanged;
			InputManager.getInstance().SinkCategoryChanged += InputLayerForm_SinkCategoryChanged;
			InputManager.getInstance().SourceDisplayNameChanged += InputLayerForm_SourceDisplayNameChanged;
			InputManager.getInstance().SinkDisplayNameChanged += InputLayerForm_SinkDisplayNameChanged;

			// The node column starts hidden, and the stored setting applied further down can show
			// it again.
			columnNode.Visible = false;

			// Text is already the translated window title set by TranslateForm, so the settings
			// group label uses the translated title.
			SettingsManager.getInstance().registerGuiSetting(new SettingsMetadata(ESettingsRegisterType.APPLICATION, "Settings:GUI", new[] { Text + T._(" Visible Columns") }, T._("Input"), INPUT_LAYER_FORM_INPUT_COLUMN), true);
			SettingsManager.getInstance().registerGuiSetting(new SettingsMetadata(ESettingsRegisterType.APPLICATION, "Settings:GUI", new[] { Text + T._(" Visible Columns") }, T._("Node"), INPUT_LAYER_FORM_NODE_COLUMN), false);
			SettingsManager.getInstance().registerGuiSetting(new SettingsMetadata(ESettingsRegisterType.APPLICATION, "Settings:GUI", new[] { Text + T._(" Visible Columns") }, T._("Output"), INPUT_LAYER_FORM_OUTPUT_COLUMN), true);
			// This event fires for every GUI setting. SetColumnVisible ignores paths that are not
			// one of the three column keys.
			SettingsManager.getInstance().GUISettingChanged += InputLayerForm_GUISettingChanged;

			// Each stored value is applied once here, and after that the GUISettingChanged handler
			// keeps the columns in step.
			var vis = SettingsManager.getInstance().getGuiSetting<bool>(INPUT_LAYER_FORM_INPUT_COLUMN, true);
			SetColumnVisible(INPUT_LAYER_FORM_INPUT_COLUMN, vis);

			vis = SettingsManager.getInstance().getGuiSetting<bool>(INPUT_LAYER_FORM_NODE_COLUMN, true);
			SetColumnVisible(INPUT_LAYER_FORM_NODE_COLUMN, vis);

			vis = SettingsManager.getInstance().getGuiSetting<bool>(INPUT_LAYER_FORM_OUTPUT_COLUMN, true);
			SetColumnVisible(INPUT_LAYER_FORM_OUTPUT_COLUMN, vis);
		}

		#endregion

		/// <summary>
		/// The refresh waits 500 ms on a pool thread and then uses Invoke to run on the UI thread.
		/// Each root node is passed to setNodeImageTheme, which changes only the images of its
		/// descendants.
		/// </summary>
		private void InputLayerForm_ThemeChanged(object sender, AbstractGUITheme theme)
		{
			Task.Delay(500).ContinueWith(t => this.Invoke(new Action(() =>
			{
				foreach (TreeNode child in treeViewInput.Nodes)
				{
					setNodeImageTheme(child);
				}
				foreach (TreeNode child in treeViewOutput.Nodes)
				{
					setNodeImageTheme(child);
				}
			})));
		}
		/// <summary>
		/// Recurses through every descendant. A node whose Tag is an IInputElement gets the blue
		/// icon for that element from the shared image list, and other nodes keep their image but
		/// their children are still visited.
		/// </summary>
		public void setNodeImageTheme(TreeNode parentNode)
		{
			foreach (TreeNode child in parentNode.Nodes)
			{
				if (child.Tag is IInputElement el)
				{
					child.ImageIndex = child.SelectedImageIndex = _imageList.loadImage(getImageFromElement(el, EIconColor.Blue));
				}
				setNodeImageTheme(child);
			}
		}

		/// <summary>
		/// Reacts to changes in the GUI-Setting.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void InputLayerForm_GUISettingChanged(object sender, SettingChangedEventArgs args)
		{
			// The "as bool?" cast turns any value that is not a bool into null, which
			// SetColumnVisible treats as "no change".
			SetColumnVisible(args.SettingsPath, args.NewValue as bool?);
		}

		/// <summary>
		/// Sets the column visible by the settings name.
		/// </summary>
		/// <param name="column"></param>
		/// <param name="value"></param>
		private void SetColumnVisible(string column, bool? value)
		{
			// A null value leaves the column and its menu check mark as they are.
			if (!value.HasValue) return;

			// An unmatched path falls through every case and changes nothing.
			switch (column)
			{
				case INPUT_LAYER_FORM_INPUT_COLUMN:
					columnInput.Visible = value.Value;
					// The menu check mark is made to match the column, so a change made through
					// settings also shows in the visible-columns menu.
					if (tsmiInputColumnVisible.Checked != columnInput.Visible) tsmiInputColumnVisible.Checked = columnInput.Visible;
					break;
				case INPUT_LAYER_FORM_NODE_COLUMN:
					columnNode.Visible = value.Value;
					if (tsmiNodeColumnVisible.Checked != columnNode.Visible) tsmiNodeColumnVisible.Checked = columnNode.Visible;
					break;
				case INPUT_LAYER_FORM_OUTPUT_COLUMN:
					columnOutput.Visible = value.Value;
					if (tsmiOutputColumnVisible.Checked != columnOutput.Visible) tsmiOutputColumnVisible.Checked = columnOutput.Visible;
					break;
			}
		}

		/// <summary>
		/// Disposes the allocated disposable objects.
		/// </summary>
		private void DisposeInputLayerForm()
		{
			// The null-conditional calls let this run even if construction failed before these
			// fields were assigned. The unsubscriptions stop the InputManager singleton from
			// keeping references to this form's handlers.
			expandTimerOutput?.Dispose();
			_imageList?.Dispose();
			_graphControl?.Dispose();
			InputManager.getInstance().SourceCategoryChanged -= InputLayerForm_SourceCategoryChanged;
			InputManager.getInstance().SinkCategoryChanged -= InputLayerForm_SinkCategoryChanged;
			InputManager.getInstance().SourceDisplayNameChanged -= InputLayerForm_SourceDisplayNameChanged;
			InputManager.getInstance().SinkDisplayNameChanged -= InputLayerForm_SinkDisplayNameChanged;
		}

		/// <summary>
		/// A project was loaded from XML stream.
		/// FillEverything is called if <see cref="Control.Visible"/> is true.
		/// </summary>
		public override void loadProject()
		{
			base.loadProject();
			// A hidden window skips the fill, and OnVisibleChangedHook fills it once it becomes
			// visible.
			if (Visible) FillEverything();
		}

		/// <summary>
		/// The project was closed, all data is therefore cleared.
		/// </summary>
		public override void closeProject()
		{
			base.closeProject();
			// The base class runs first, and then every page, row and tree of this window is
			// cleared and disabled.
			ClearEverything();
		}

		/// <summary>
		/// The connection quality has cleared all the loaded data, this window has to clear its own data.
		/// </summary>
		public override void connectionClosing()
		{
			base.connectionClosing();
			ClearEverything();
		}

		/// <summary>
		/// Calls FillEverything if <see cref="Control.Visible"/> is true.
		/// </summary>
		public override void connectionEstablished()
		{
			base.connectionEstablished();
			if (Visible) FillEverything();
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);

			// Reading Handle creates the window handle if it does not exist yet. The fill path
			// that follows checks InvokeRequired and may post through BeginInvoke, and both rely
			// on the handle.
			var enforceHandle = Handle;
			FillEverything();
			// The flag is set only after the first fill, so a visibility change that happens
			// before Shown does not start a fill of its own.
			_shown = true;
		}

		/// <summary>
		/// Fills the banks (pages/tabs) and input / output trees with data. 
		/// </summary>
		private void FillEverything()
		{
			// FillWithContent_Bank is async void, so this returns before the trees have finished
			// loading and any exception it throws is not returned to the caller.
			FillWithContent_Bank();
		}

		/// <summary>
		/// Clears all pages (tabs), the table and the trees. 
		/// Also the whole form is deactivated to show that it is not doing anything.
		/// </summary>
		private void ClearEverything()
		{
			// Calls from other threads are posted to the UI thread and return without waiting.
			if (InvokeRequired)
			{
				ControlTools.BeginInvoke(this, new Action(ClearEverything));
				return;
			}

			#region Controls to graphical representation
			SwitchToTableControl();
			#endregion

			ldgvEditor.Rows.Clear();
			ldgvEditor.Enabled = false;

			// Removing every tab page also removes the bank tabs, and RefreshTabsFromBanks
			// rebuilds them on the next fill.
			tcBanks.TabPages.Clear();

			treeViewInput.CollapseAll();
			treeViewInput.Enabled = false;

			treeViewOutput.CollapseAll();
			treeViewOutput.Enabled = false;

			tsMain.Enabled = false;

			// Deregistration runs whether or not a connection is still present.
			RegisterMessages(false);
		}

		/// <summary>
		/// Only used if the window is not shown at program startup.
		/// </summary>
		protected override void OnVisibleChangedHook()
		{
			base.OnVisibleChangedHook();
			// Showing the window registers the listeners, which happens only when connected, and
			// hiding it removes them.
			RegisterMessages(Visible);
			// Before the first Shown, _shown is false and OnShown does the initial fill instead.
			if (Visible && _shown) FillEverything();
		}

		/// <summary>
		/// Registers and deregisters message listeners for the general graph and the element selection provider.
		/// </summary>
		/// <param name="register"></param>
		private void RegisterMessages(bool register)
		{
			if (register)
			{
				// Without a connection nothing is registered; the next fill calls this method
				// again once a connection exists.
				if (ConnectionManager.getInstance().Connected)
				{
					ConnectionManager.getInstance().registerMessageListener(this, "KernelInputManager", "GraphProcessed");
					ConnectionManager.getInstance().registerMessageListener(this, "KernelInputManager", "InputSourceChanged");
					ConnectionManager.getInstance().registerMessageListener(this, "KernelInputManager", "InputSinkChanged");
					ConnectionManager.getInstance().registerMessageListener(this, "KernelInputManager", "InputClassProviderChanged");
					// The graph filter stored in _lastGraphMessageFilter is applied again every
					// time the listeners are registered, so it is not lost when the window is
					// hidden and shown.
					SetMessageFilterForGraph(_lastGraphMessageFilter);
				}
			}
			else
			{
				// All four topics are deregistered without checking the connection state.
				ConnectionManager.getInstance().deregisterMessageListener(this, "KernelInputManager", "GraphProcessed");
				ConnectionManager.getInstance().deregisterMessageListener(this, "KernelInputManager", "InputSourceChanged");
				ConnectionManager.getInstance().deregisterMessageListener(this, "KernelInputManager", "InputSinkChanged");
				ConnectionManager.getInstance().deregisterMessageListener(this, "KernelInputManager", "InputClassProviderChanged");
			}
		}

		/// <summary>
		/// Constructs the context menu, taking classes into account.
		/// </summary>
		private void RefreshNodeContextMenu(LumosToolStripMenuItem parent, IEnumerable<NodeMetadata> nodes, int deep)
		{
			// For each node, this takes the category at position deep + 1 of its hierarchy, or
			// null when the hierarchy is shorter. ToList keeps this from being evaluated again by
			// the two queries below. For example, with a three-element hierarchy and deep 0, the
			// node goes into the group named after element 1. The recursion at deep 1 groups it by
			// element 2, and at deep 2 it finds no element 3 and lists the node as a leaf.
			var categories = nodes.Select(n => new { Node = n, Category = n.Category.GetHierarchy().ElementAtOrDefault(deep + 1) }).ToList();
			var sNodes = from c in categories
						 where c.Category == null
						 select c.Node;
			var groups = from c in categories
						 where c.Category != null
						 group c.Node by c.Category.Name into g
						 orderby g.Key
						 select g;
			// Same rule as the top-level menu: a separator is added only when both subgroups and
			// direct nodes exist.
			bool anyGroups = false;
			foreach (var grp in groups)
			{
				LumosToolStripMenuItem group = new LumosToolStripMenuItem(T._(grp.Key));
				// The subgroup is filled before it is added to the parent, and the recursion stops
				// at the levels where every node has run out of hierarchy.
				RefreshNodeContextMenu(group, grp, deep + 1);
				parent.DropDownItems.Add(group);
				anyGroups = true;
			}
			if (anyGroups && sNodes.NotEmpty()) parent.DropDownItems.Add(new ToolStripSeparator());
			foreach (NodeMetadata n in sNodes.OrderBy(c => c.Name))
			{
				LumosToolStripMenuItem item = new LumosToolStripMenuItem(T._(n.Name));
				item.Tag = n;
				parent.DropDownItems.Add(item);
				item.Click += AddNode_ContextMenuItemClick;
			}
		}
	}
}
