namespace Lumos.GUI.Windows.InputLayer.v2
{
	partial class InputLayerForm
	{
		/// <summary>
		/// Builds the window: the input and output trees (each with a filter strip) on the left; on the right the main
		/// strip (banks, connection sets, view, visible columns, table/graph switch), the bank tabs and the content
		/// panel that shows either the connection table or the graph control. The texts come from TranslateForm.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.tscOverall = new System.Windows.Forms.ToolStripContainer();
			this.scM = new System.Windows.Forms.SplitContainer();
			this.scIO = new System.Windows.Forms.SplitContainer();
			this.tscInput = new System.Windows.Forms.ToolStripContainer();
			this.treeViewInput = new RenviTix.MWTreeView();
			this.tsInput = new LumosControls.Controls.ToolStrip.LumosToolStrip();
			this.tsLabelInput = new LumosControls.Controls.ToolStrip.LumosToolStripLabel();
			this.tstbFilterInput = new LumosControls.Controls.ToolStrip.LumosToolStripTextBox();
			this.tsbClearFilterInput = new LumosControls.Controls.ToolStrip.LumosToolStripButton();
			this.tscOutput = new System.Windows.Forms.ToolStripContainer();
			this.treeViewOutput = new RenviTix.MWTreeView();
			this.tsOutput = new LumosControls.Controls.ToolStrip.LumosToolStrip();
			this.tsLabelOutputs = new LumosControls.Controls.ToolStrip.LumosToolStripLabel();
			this.tstbFilterOutput = new LumosControls.Controls.ToolStrip.LumosToolStripTextBox();
			this.tsbClearFilterOutput = new LumosControls.Controls.ToolStrip.LumosToolStripButton();
			this.tscMain = new System.Windows.Forms.ToolStripContainer();
			this.panelContent = new System.Windows.Forms.Panel();
			this.ldgvEditor = new Lumos.GUI.Controls.DataGrid.LumosDataGridView();
			this.columnActive = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.columnName = new Lumos.GUI.Controls.DataGrid.DataGridViewLumosTextBoxColumn();
			this.columnInput = new Lumos.GUI.Controls.DataGrid.DataGridViewLumosTextBoxColumn();
			this.columnNode = new Lumos.GUI.Controls.DataGrid.DataGridViewLumosTextBoxColumn();
			this.columnOutput = new Lumos.GUI.Controls.DataGrid.DataGridViewLumosTextBoxColumn();
			this.connectionContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.tscmiDeleteConnection = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
			this.tscmiMoveConnection = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
			this.tcBanks = new LumosControls.Controls.LumosTabControl();
			this.tabPage1 = new LumosControls.Controls.LumosTabPage();
			this.tabPage2 = new LumosControls.Controls.LumosTabPage();
			this.tsMain = new LumosControls.Controls.ToolStrip.LumosToolStrip();
			this.tssbBank = new LumosControls.Controls.ToolStrip.LumosToolStripDropDownButton();
			this.tsmiAddBank = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
			this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
			this.tsmiDeleteBank = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
			this.tsmiRenameBank = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
			this.cloneBankToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
			this.tsmiEnableDisableBank = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.tssbConnectionset = new LumosControls.Controls.ToolStrip.LumosToolStripDropDownButton();
			this.tsmiAddConnectionset = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
			this.tsbAddEmptyConnectionset = new System.Windows.Forms.ToolStripMenuItem();
			this.cloneToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.tsmiDeleteConnectionset = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
			this.tsmiRenameConnectionset = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
			this.tsmiMoveConnectionset = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
			this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
			this.tsmiEnableDisableConnectionset = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.tsddbListView = new LumosControls.Controls.ToolStrip.LumosToolStripDropDownButton();
			this.normalLumosToolStripMenuItem = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
			this.groupByInputLumosToolStripMenuItem = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
			this.groupByOutputReadonlyLumosToolStripMenuItem = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
			this.flattenReadonlyLumosToolStripMenuItem = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
			this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
			this.tsmiShowTable = new System.Windows.Forms.ToolStripMenuItem();
			this.tsmiShowGraph = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
			this.tssbVisibleColumns = new LumosControls.Controls.ToolStrip.LumosToolStripDropDownButton();
			this.tsmiInputColumnVisible = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
			this.tsmiNodeColumnVisible = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
			this.tsmiOutputColumnVisible = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
			this.tsbSwitchView = new LumosControls.Controls.ToolStrip.LumosToolStripButton();
			this.ltsLoading = new LumosControls.Controls.ToolStrip.LumosToolStrip();
			this.tslLoading = new System.Windows.Forms.ToolStripLabel();
			this.graphContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.addNodeTsmi = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.nodePropertiesTsmi = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
			this.deleteNodeTsmi = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.nodeAutoPositionTsmi = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
			this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
			this.nodeShowTheWholeGraphTsmi = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
			this.SuspendLayout();
			// 
			// input tree with its filter strip
			// 
			this.treeViewInput.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeViewInput.Name = "treeViewInput";
			this.treeViewInput.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeViewInput_MouseDown);
			this.tstbFilterInput.Name = "tstbFilterInput";
			this.tstbFilterInput.TextChanged += new System.EventHandler(this.tstbFilterInput_TextChanged);
			this.tsbClearFilterInput.Name = "tsbClearFilterInput";
			this.tsbClearFilterInput.Click += new System.EventHandler(this.tsbClearFilterInput_Click);
			this.tsInput.Name = "tsInput";
			this.tsInput.Dock = System.Windows.Forms.DockStyle.None;
			this.tsInput.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.tsLabelInput, this.tstbFilterInput, this.tsbClearFilterInput });
			this.tscInput.Name = "tscInput";
			this.tscInput.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tscInput.ContentPanel.Controls.Add(this.treeViewInput);
			this.tscInput.TopToolStripPanel.Controls.Add(this.tsInput);
			// 
			// output tree with its filter strip
			// 
			this.treeViewOutput.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeViewOutput.Name = "treeViewOutput";
			this.treeViewOutput.AllowDrop = true;
			this.treeViewOutput.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeViewOutput_MouseDown);
			this.treeViewOutput.DragOver += new System.Windows.Forms.DragEventHandler(this.treeViewOutput_DragOver);
			this.treeViewOutput.DragDrop += new System.Windows.Forms.DragEventHandler(this.treeViewOutput_DragDrop);
			this.tstbFilterOutput.Name = "tstbFilterOutput";
			this.tstbFilterOutput.TextChanged += new System.EventHandler(this.tstbFilterOutput_TextChanged);
			this.tsbClearFilterOutput.Name = "tsbClearFilterOutput";
			this.tsbClearFilterOutput.Click += new System.EventHandler(this.tsbClearFilterOutput_Click);
			this.tsOutput.Name = "tsOutput";
			this.tsOutput.Dock = System.Windows.Forms.DockStyle.None;
			this.tsOutput.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.tsLabelOutputs, this.tstbFilterOutput, this.tsbClearFilterOutput });
			this.tscOutput.Name = "tscOutput";
			this.tscOutput.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tscOutput.ContentPanel.Controls.Add(this.treeViewOutput);
			this.tscOutput.TopToolStripPanel.Controls.Add(this.tsOutput);
			// 
			// scIO: inputs above, outputs below
			// 
			this.scIO.Name = "scIO";
			this.scIO.Dock = System.Windows.Forms.DockStyle.Fill;
			this.scIO.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this.scIO.Panel1.Controls.Add(this.tscInput);
			this.scIO.Panel2.Controls.Add(this.tscOutput);
			// 
			// ldgvEditor: the connection table
			// 
			this.columnActive.Name = "columnActive";
			this.columnActive.Width = 30;
			this.columnName.Name = "columnName";
			this.columnInput.Name = "columnInput";
			this.columnInput.ReadOnly = true;
			this.columnNode.Name = "columnNode";
			this.columnNode.ReadOnly = true;
			this.columnOutput.Name = "columnOutput";
			this.columnOutput.ReadOnly = true;
			this.ldgvEditor.Name = "ldgvEditor";
			this.ldgvEditor.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ldgvEditor.AllowDrop = true;
			this.ldgvEditor.AllowUserToAddRows = false;
			this.ldgvEditor.RowHeadersVisible = false;
			this.ldgvEditor.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this.ldgvEditor.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { this.columnActive, this.columnName, this.columnInput, this.columnNode, this.columnOutput });
			this.ldgvEditor.ContextMenuStrip = this.connectionContextMenu;
			this.ldgvEditor.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataGridView_CellValueChanged);
			this.ldgvEditor.DoubleClick += new System.EventHandler(this.DataGridView_DoubleClick);
			this.ldgvEditor.DragOver += new System.Windows.Forms.DragEventHandler(this.DataGridView_DragOver);
			this.ldgvEditor.DragDrop += new System.Windows.Forms.DragEventHandler(this.DataGridView_DragDrop);
			this.ldgvEditor.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ldgvEditor_KeyDown);
			this.ldgvEditor.SelectionChanged += new System.EventHandler(this.ldgvEditor_SelectionChanged);
			// 
			// connectionContextMenu
			// 
			this.tscmiDeleteConnection.Name = "tscmiDeleteConnection";
			this.tscmiDeleteConnection.Click += new System.EventHandler(this.tsmiDeleteConnectionset_Click);
			this.tscmiMoveConnection.Name = "tscmiMoveConnection";
			this.connectionContextMenu.Name = "connectionContextMenu";
			this.connectionContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.tscmiDeleteConnection, this.tscmiMoveConnection });
			// 
			// panelContent: the table or the graph control
			// 
			this.panelContent.Name = "panelContent";
			this.panelContent.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelContent.Controls.Add(this.ldgvEditor);
			// 
			// tcBanks: one tab per bank
			// 
			this.tabPage1.Name = "tabPage1";
			this.tabPage2.Name = "tabPage2";
			this.tcBanks.Name = "tcBanks";
			this.tcBanks.Dock = System.Windows.Forms.DockStyle.Top;
			this.tcBanks.Height = 24;
			this.tcBanks.Controls.Add(this.tabPage1);
			this.tcBanks.Controls.Add(this.tabPage2);
			this.tcBanks.SelectedIndexChanged += new System.EventHandler(this.tcBanks_SelectedIndexChanged);
			this.tcBanks.DoubleClick += new System.EventHandler(this.tcBanks_DoubleClick);
			this.tcBanks.TabsReorder += new System.EventHandler(this.tcBanks_TabsReorder);
			// 
			// tsMain: bank menu
			// 
			this.tsmiAddBank.Name = "tsmiAddBank";
			this.tsmiAddBank.Text = "Add";
			this.tsmiAddBank.Click += new System.EventHandler(this.tsmiAddBank_Click);
			this.tsmiDeleteBank.Name = "tsmiDeleteBank";
			this.tsmiDeleteBank.Text = "Delete";
			this.tsmiDeleteBank.Click += new System.EventHandler(this.tsmiDeleteBank_Click);
			this.tsmiRenameBank.Name = "tsmiRenameBank";
			this.tsmiRenameBank.Text = "Rename";
			this.tsmiRenameBank.Click += new System.EventHandler(this.tsmiRenameBank_Click);
			this.cloneBankToolStripMenuItem.Name = "cloneBankToolStripMenuItem";
			this.cloneBankToolStripMenuItem.Text = "Clone";
			this.cloneBankToolStripMenuItem.Click += new System.EventHandler(this.cloneBankToolStripMenuItem_Click);
			this.tsmiEnableDisableBank.Name = "tsmiEnableDisableBank";
			this.tsmiEnableDisableBank.Text = "Active";
			this.tsmiEnableDisableBank.CheckOnClick = true;
			this.tsmiEnableDisableBank.CheckedChanged += new System.EventHandler(this.tsmiEnableDisableBank_CheckedChanged);
			this.tssbBank.Name = "tssbBank";
			this.tssbBank.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.tsmiAddBank, this.toolStripSeparator8, this.tsmiDeleteBank, this.tsmiRenameBank, this.cloneBankToolStripMenuItem, this.toolStripSeparator9, this.tsmiEnableDisableBank });
			// 
			// tsMain: connection set menu
			// 
			this.tsmiAddConnectionset.Name = "tsmiAddConnectionset";
			this.tsmiAddConnectionset.Click += new System.EventHandler(this.tsmiAddConnectionset_Click);
			this.tsbAddEmptyConnectionset.Name = "tsbAddEmptyConnectionset";
			this.tsbAddEmptyConnectionset.Text = "Add empty";
			this.tsbAddEmptyConnectionset.Click += new System.EventHandler(this.tsmiAddEmptyConnectionset_Click);
			this.cloneToolStripMenuItem.Name = "cloneToolStripMenuItem";
			this.cloneToolStripMenuItem.Click += new System.EventHandler(this.cloneToolStripMenuItem_Click);
			this.tsmiDeleteConnectionset.Name = "tsmiDeleteConnectionset";
			this.tsmiDeleteConnectionset.Click += new System.EventHandler(this.tsmiDeleteConnectionset_Click);
			this.tsmiRenameConnectionset.Name = "tsmiRenameConnectionset";
			this.tsmiRenameConnectionset.Click += new System.EventHandler(this.tsmiRenameConnectionset_Click);
			this.tsmiMoveConnectionset.Name = "tsmiMoveConnectionset";
			this.tsmiEnableDisableConnectionset.Name = "tsmiEnableDisableConnectionset";
			this.tsmiEnableDisableConnectionset.CheckOnClick = true;
			this.tsmiEnableDisableConnectionset.CheckedChanged += new System.EventHandler(this.tsmiEnableDisableConnectionset_CheckedChanged);
			this.tssbConnectionset.Name = "tssbConnectionset";
			this.tssbConnectionset.Text = "Connectionset";
			this.tssbConnectionset.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.tsmiAddConnectionset, this.tsbAddEmptyConnectionset, this.cloneToolStripMenuItem, this.tsmiDeleteConnectionset, this.tsmiRenameConnectionset, this.tsmiMoveConnectionset, this.toolStripSeparator10, this.tsmiEnableDisableConnectionset });
			// 
			// tsMain: view menu, visible columns, table/graph switch
			// 
			this.normalLumosToolStripMenuItem.Name = "normalLumosToolStripMenuItem";
			this.groupByInputLumosToolStripMenuItem.Name = "groupByInputLumosToolStripMenuItem";
			this.groupByOutputReadonlyLumosToolStripMenuItem.Name = "groupByOutputReadonlyLumosToolStripMenuItem";
			this.flattenReadonlyLumosToolStripMenuItem.Name = "flattenReadonlyLumosToolStripMenuItem";
			this.tsmiShowTable.Name = "tsmiShowTable";
			this.tsmiShowTable.Click += new System.EventHandler(this.tsbSwitchView_SwitchToTable_Click);
			this.tsmiShowGraph.Name = "tsmiShowGraph";
			this.tsmiShowGraph.Click += new System.EventHandler(this.tsbSwitchView_SwitchToGraph_Click);
			this.tsddbListView.Name = "tsddbListView";
			this.tsddbListView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.normalLumosToolStripMenuItem, this.groupByInputLumosToolStripMenuItem, this.groupByOutputReadonlyLumosToolStripMenuItem, this.flattenReadonlyLumosToolStripMenuItem, this.toolStripSeparator6, this.tsmiShowTable, this.tsmiShowGraph });
			this.tsmiInputColumnVisible.Name = "tsmiInputColumnVisible";
			this.tsmiInputColumnVisible.Text = "Input";
			this.tsmiInputColumnVisible.CheckOnClick = true;
			this.tsmiInputColumnVisible.CheckStateChanged += new System.EventHandler(this.tsmiInputColumnVisible_CheckStateChanged);
			this.tsmiNodeColumnVisible.Name = "tsmiNodeColumnVisible";
			this.tsmiNodeColumnVisible.Text = "Node";
			this.tsmiNodeColumnVisible.CheckOnClick = true;
			this.tsmiNodeColumnVisible.CheckStateChanged += new System.EventHandler(this.tsmiNodeColumnVisible_CheckStateChanged);
			this.tsmiOutputColumnVisible.Name = "tsmiOutputColumnVisible";
			this.tsmiOutputColumnVisible.Text = "Output";
			this.tsmiOutputColumnVisible.CheckOnClick = true;
			this.tsmiOutputColumnVisible.CheckStateChanged += new System.EventHandler(this.tsmiOutputColumnVisible_CheckStateChanged);
			this.tssbVisibleColumns.Name = "tssbVisibleColumns";
			this.tssbVisibleColumns.Text = "Columns";
			this.tssbVisibleColumns.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.tsmiInputColumnVisible, this.tsmiNodeColumnVisible, this.tsmiOutputColumnVisible });
			this.tsbSwitchView.Name = "tsbSwitchView";
			this.tsbSwitchView.Click += new System.EventHandler(this.tsbSwitchView_SwitchToGraph_Click);
			this.tsMain.Name = "tsMain";
			this.tsMain.Dock = System.Windows.Forms.DockStyle.None;
			this.tsMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.tssbBank, this.toolStripSeparator1, this.tssbConnectionset, this.toolStripSeparator2, this.tsddbListView, this.tssbVisibleColumns, this.toolStripSeparator7, this.tsbSwitchView });
			this.tslLoading.Name = "tslLoading";
			this.tslLoading.Text = "Loading...";
			this.ltsLoading.Name = "ltsLoading";
			this.ltsLoading.Dock = System.Windows.Forms.DockStyle.None;
			this.ltsLoading.Visible = false;
			this.ltsLoading.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.tslLoading });
			// 
			// tscMain: strips on top, bank tabs and content below
			// 
			this.tscMain.Name = "tscMain";
			this.tscMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tscMain.ContentPanel.Controls.Add(this.panelContent);
			this.tscMain.ContentPanel.Controls.Add(this.tcBanks);
			this.tscMain.TopToolStripPanel.Controls.Add(this.ltsLoading);
			this.tscMain.TopToolStripPanel.Controls.Add(this.tsMain);
			// 
			// scM: trees left, connections right
			// 
			this.scM.Name = "scM";
			this.scM.Dock = System.Windows.Forms.DockStyle.Fill;
			this.scM.Panel1.Controls.Add(this.scIO);
			this.scM.Panel2.Controls.Add(this.tscMain);
			this.scM.SplitterDistance = 250;
			this.tscOverall.Name = "tscOverall";
			this.tscOverall.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tscOverall.ContentPanel.Controls.Add(this.scM);
			// 
			// graphContextMenu: the graph control's menu
			// 
			this.addNodeTsmi.Name = "addNodeTsmi";
			this.nodePropertiesTsmi.Name = "nodePropertiesTsmi";
			this.nodePropertiesTsmi.Click += new System.EventHandler(this.nodePropertiesTsmi_Click);
			this.deleteNodeTsmi.Name = "deleteNodeTsmi";
			this.deleteNodeTsmi.Click += new System.EventHandler(this.deleteNodeTsmi_Click);
			this.nodeAutoPositionTsmi.Name = "nodeAutoPositionTsmi";
			this.nodeAutoPositionTsmi.Click += new System.EventHandler(this.nodeAutoPositionTsmi_Click);
			this.nodeShowTheWholeGraphTsmi.Name = "nodeShowTheWholeGraphTsmi";
			this.nodeShowTheWholeGraphTsmi.Click += new System.EventHandler(this.nodeShowTheWholeGraphTsmi_Click);
			this.graphContextMenu.Name = "graphContextMenu";
			this.graphContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.addNodeTsmi, this.toolStripSeparator3, this.nodePropertiesTsmi, this.deleteNodeTsmi, this.toolStripSeparator4, this.nodeAutoPositionTsmi, this.toolStripSeparator5, this.nodeShowTheWholeGraphTsmi });
			this.graphContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.graphContextMenu_Opening);
			// 
			// InputLayerForm
			// 
			this.ClientSize = new System.Drawing.Size(900, 500);
			this.Controls.Add(this.tscOverall);
			this.Name = "InputLayerForm";
			this.ResumeLayout(false);
		}
	}
}
