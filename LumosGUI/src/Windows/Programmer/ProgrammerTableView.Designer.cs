namespace Lumos.GUI.Windows.Programmer
{
	partial class ProgrammerTableView
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgrammerTableView));
            this.progDataGrid = new AdvancedDataGridView.TreeGridView();
            this.columnDeviceGroups = new AdvancedDataGridView.TreeGridColumn();
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.toolStripValue = new System.Windows.Forms.ToolStrip();
            this.labelValue = new System.Windows.Forms.ToolStripLabel();
            this.valueTextBox = new System.Windows.Forms.ToolStripTextBox();
            this.progToolStrip = new System.Windows.Forms.ToolStrip();
            this.labelProgrammer = new System.Windows.Forms.ToolStripLabel();
            this.sessionComboBox = new System.Windows.Forms.ToolStripComboBox();
            this.cbViewMode = new System.Windows.Forms.ToolStripComboBox();
            this.tsbSetFilter = new System.Windows.Forms.ToolStripButton();
            this.tsbClearFilter = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.labelSnapshot = new System.Windows.Forms.ToolStripLabel();
            this.tsbWriteSnapshot = new System.Windows.Forms.ToolStripButton();
            this.cbSnapshots = new System.Windows.Forms.ToolStripComboBox();
            this.tsbClearSnapshot = new System.Windows.Forms.ToolStripButton();
            this.tsbDeleteSelection = new System.Windows.Forms.ToolStripButton();
            ((System.ComponentModel.ISupportInitialize)(this.progDataGrid)).BeginInit();
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            this.toolStripValue.SuspendLayout();
            this.progToolStrip.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // progDataGrid
            // 
            this.progDataGrid.AllowUserToAddRows = false;
            this.progDataGrid.AllowUserToDeleteRows = false;
            this.progDataGrid.AllowUserToResizeRows = false;
            this.progDataGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.progDataGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.progDataGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnDeviceGroups});
            this.progDataGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.progDataGrid.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.progDataGrid.ImageList = null;
            this.progDataGrid.Location = new System.Drawing.Point(0, 0);
            this.progDataGrid.Name = "progDataGrid";
            this.progDataGrid.RowHeadersVisible = false;
            this.progDataGrid.Size = new System.Drawing.Size(767, 201);
            this.progDataGrid.TabIndex = 0;
            this.progDataGrid.KeyUp += new System.Windows.Forms.KeyEventHandler(this.progDataGrid_KeyUp);
            this.progDataGrid.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.progDataGrid_KeyPress);
            // 
            // columnDeviceGroups
            // 
            this.columnDeviceGroups.DefaultNodeImage = null;
            this.columnDeviceGroups.HeaderText = "Name";
            this.columnDeviceGroups.Name = "columnDeviceGroups";
            this.columnDeviceGroups.ReadOnly = true;
            this.columnDeviceGroups.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // toolStripContainer1
            // 
            // 
            // toolStripContainer1.ContentPanel
            // 
            this.toolStripContainer1.ContentPanel.Controls.Add(this.progDataGrid);
            this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(767, 201);
            this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.Size = new System.Drawing.Size(767, 273);
            this.toolStripContainer1.TabIndex = 3;
            this.toolStripContainer1.Text = "toolStripContainer1";
            // 
            // toolStripContainer1.TopToolStripPanel
            // 
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStripValue);
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.progToolStrip);
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStrip1);
            // 
            // toolStripValue
            // 
            this.toolStripValue.AllowMerge = false;
            this.toolStripValue.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStripValue.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.labelValue,
            this.valueTextBox});
            this.toolStripValue.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.toolStripValue.Location = new System.Drawing.Point(3, 0);
            this.toolStripValue.MinimumSize = new System.Drawing.Size(180, 36);
            this.toolStripValue.Name = "toolStripValue";
            this.toolStripValue.Size = new System.Drawing.Size(180, 36);
            this.toolStripValue.TabIndex = 1;
            this.toolStripValue.Text = "Fade";
            this.toolStripValue.Visible = false;
            // 
            // labelValue
            // 
            this.labelValue.Enabled = false;
            this.labelValue.Name = "labelValue";
            this.labelValue.Size = new System.Drawing.Size(35, 33);
            this.labelValue.Text = "Fade:";
            // 
            // valueTextBox
            // 
            this.valueTextBox.Enabled = false;
            this.valueTextBox.Name = "valueTextBox";
            this.valueTextBox.Size = new System.Drawing.Size(100, 36);
            this.valueTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.valueTextBox_KeyDown);
            // 
            // progToolStrip
            // 
            this.progToolStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.progToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.labelProgrammer,
            this.tsbDeleteSelection,
            this.sessionComboBox,
            this.cbViewMode,
            this.tsbSetFilter,
            this.tsbClearFilter});
            this.progToolStrip.Location = new System.Drawing.Point(3, 0);
            this.progToolStrip.Name = "progToolStrip";
            this.progToolStrip.Size = new System.Drawing.Size(564, 36);
            this.progToolStrip.TabIndex = 0;
            // 
            // labelProgrammer
            // 
            this.labelProgrammer.Name = "labelProgrammer";
            this.labelProgrammer.Size = new System.Drawing.Size(69, 33);
            this.labelProgrammer.Text = "Programmer:";
            // 
            // sessionComboBox
            // 
            this.sessionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.sessionComboBox.Name = "sessionComboBox";
            this.sessionComboBox.Size = new System.Drawing.Size(121, 36);
            this.sessionComboBox.SelectedIndexChanged += new System.EventHandler(this.sessionComboBox_SelectedValueChanged);
            // 
            // cbViewMode
            // 
            this.cbViewMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbViewMode.Items.AddRange(new object[] {
            "Value",
            "Delay",
            "Fade"});
            this.cbViewMode.Name = "cbViewMode";
            this.cbViewMode.Size = new System.Drawing.Size(122, 36);
            this.cbViewMode.Visible = false;
            this.cbViewMode.SelectedIndexChanged += new System.EventHandler(this.cbViewMode_SelectedIndexChanged);
            // 
            // tsbSetFilter
            // 
            this.tsbSetFilter.Image = global::Lumos.GUI.Properties.ResourceImages16.funnel;
            this.tsbSetFilter.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSetFilter.Name = "tsbSetFilter";
            this.tsbSetFilter.Size = new System.Drawing.Size(54, 33);
            this.tsbSetFilter.Text = "Set Filter";
            this.tsbSetFilter.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.tsbSetFilter.Click += new System.EventHandler(this.tsbFilter_Click);
            // 
            // tsbClearFilter
            // 
            this.tsbClearFilter.Image = global::Lumos.GUI.Properties.ResourceImages16.delete;
            this.tsbClearFilter.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbClearFilter.Name = "tsbClearFilter";
            this.tsbClearFilter.Size = new System.Drawing.Size(63, 33);
            this.tsbClearFilter.Text = "Clear Filter";
            this.tsbClearFilter.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.tsbClearFilter.Visible = false;
            this.tsbClearFilter.Click += new System.EventHandler(this.tsbClearFilter_Click);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.labelSnapshot,
            this.tsbWriteSnapshot,
            this.cbSnapshots,
            this.tsbClearSnapshot});
            this.toolStrip1.Location = new System.Drawing.Point(3, 36);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(365, 36);
            this.toolStrip1.TabIndex = 2;
            // 
            // labelSnapshot
            // 
            this.labelSnapshot.Name = "labelSnapshot";
            this.labelSnapshot.Size = new System.Drawing.Size(56, 33);
            this.labelSnapshot.Text = "Snapshot:";
            // 
            // tsbWriteSnapshot
            // 
            this.tsbWriteSnapshot.Image = global::Lumos.GUI.Properties.ResourceImages16.history_add;
            this.tsbWriteSnapshot.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbWriteSnapshot.Name = "tsbWriteSnapshot";
            this.tsbWriteSnapshot.Size = new System.Drawing.Size(85, 33);
            this.tsbWriteSnapshot.Text = "Write Snapshot";
            this.tsbWriteSnapshot.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.tsbWriteSnapshot.Click += new System.EventHandler(this.tsbWriteSnapshot_Click);
            // 
            // cbSnapshots
            // 
            this.cbSnapshots.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSnapshots.Items.AddRange(new object[] {
            "Load Snapshots"});
            this.cbSnapshots.Name = "cbSnapshots";
            this.cbSnapshots.Size = new System.Drawing.Size(121, 36);
            this.cbSnapshots.SelectedIndexChanged += new System.EventHandler(this.cbSnapshots_SelectedIndexChanged);
            // 
            // tsbClearSnapshot
            // 
            this.tsbClearSnapshot.Image = global::Lumos.GUI.Properties.ResourceImages16.history_delete;
            this.tsbClearSnapshot.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbClearSnapshot.Name = "tsbClearSnapshot";
            this.tsbClearSnapshot.Size = new System.Drawing.Size(89, 33);
            this.tsbClearSnapshot.Text = "Clear Snapshots";
            this.tsbClearSnapshot.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.tsbClearSnapshot.Click += new System.EventHandler(this.tsbClearSnapshots_Click);
            // 
            // tsbDeleteSelection
            // 
            this.tsbDeleteSelection.Image = ((System.Drawing.Image)(resources.GetObject("tsbDeleteSelection.Image")));
            this.tsbDeleteSelection.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbDeleteSelection.Name = "tsbDeleteSelection";
            this.tsbDeleteSelection.Size = new System.Drawing.Size(88, 33);
            this.tsbDeleteSelection.Text = "Delete Selection";
            this.tsbDeleteSelection.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.tsbDeleteSelection.Click += new System.EventHandler(this.tsbDeleteSelection_Click);
            // 
            // ProgrammerTableView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(767, 273);
            this.Controls.Add(this.toolStripContainer1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(0, 0);
            this.MainFormMenu = LumosLIB.GUI.Windows.MenuType.Windows;
            this.MenuIconKey = "form_blue_16";
            this.Name = "ProgrammerTableView";
            this.TabText = "Programmer";
            this.Text = "Programmer";
            this.VisibleChanged += new System.EventHandler(this.ProgrammerTableView_VisibleChanged);
            ((System.ComponentModel.ISupportInitialize)(this.progDataGrid)).EndInit();
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.PerformLayout();
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.toolStripValue.ResumeLayout(false);
            this.toolStripValue.PerformLayout();
            this.progToolStrip.ResumeLayout(false);
            this.progToolStrip.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
		}

		#endregion

		private AdvancedDataGridView.TreeGridView progDataGrid;
		private System.Windows.Forms.ToolStripContainer toolStripContainer1;
		private System.Windows.Forms.ToolStrip progToolStrip;
        private System.Windows.Forms.ToolStripComboBox cbViewMode;
        private System.Windows.Forms.ToolStripComboBox sessionComboBox;
		private System.Windows.Forms.ToolStrip toolStripValue;
		private System.Windows.Forms.ToolStripTextBox valueTextBox;
		private System.Windows.Forms.ToolStripLabel labelValue;
        private AdvancedDataGridView.TreeGridColumn columnDeviceGroups;
        private System.Windows.Forms.ToolStripButton tsbSetFilter;
        private System.Windows.Forms.ToolStripButton tsbClearFilter;
        private System.Windows.Forms.ToolStripLabel labelProgrammer;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripLabel labelSnapshot;
        private System.Windows.Forms.ToolStripButton tsbWriteSnapshot;
        private System.Windows.Forms.ToolStripComboBox cbSnapshots;
        private System.Windows.Forms.ToolStripButton tsbClearSnapshot;
        private System.Windows.Forms.ToolStripButton tsbDeleteSelection;
	}
}
