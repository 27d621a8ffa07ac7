namespace Lumos.GUI.Windows.DMXInterface
{
    partial class DMXInterfaceForm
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
            System.Windows.Forms.DataGridViewCellStyle columnOutaddressCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle columnInaddressCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DMXInterfaceForm));
            this.interfacegrid = new Lumos.GUI.Controls.DataGrid.LumosDataGridView();
            this.columnEnabled = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.columnVendor = new Lumos.GUI.Controls.DataGrid.DataGridViewLumosTextBoxColumn();
            this.columnModel = new Lumos.GUI.Controls.DataGrid.DataGridViewLumosTextBoxColumn();
            this.columnSerial = new Lumos.GUI.Controls.DataGrid.DataGridViewLumosTextBoxColumn();
            this.columnPort = new Lumos.GUI.Controls.DataGrid.DataGridViewLumosTextBoxColumn();
            this.columnOutaddress = new Lumos.GUI.Controls.DataGrid.DataGridViewLumosTextBoxColumn();
            this.columnOutEnabled = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.columnInaddress = new Lumos.GUI.Controls.DataGrid.DataGridViewLumosTextBoxColumn();
            this.columnInEnabled = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.toolStrip1 = new LumosControls.Controls.ToolStrip.LumosToolStrip();
            this.tsbAdd = new LumosControls.Controls.ToolStrip.LumosToolStripButton();
            this.tsbRefresh = new LumosControls.Controls.ToolStrip.LumosToolStripButton();
            this.tsbAdvanced = new LumosControls.Controls.ToolStrip.LumosToolStripButton();
            this.tsbDelete = new LumosControls.Controls.ToolStrip.LumosToolStripButton();
            this.columnComment = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.interfacegrid)).BeginInit();
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // interfacegrid
            // 
            this.interfacegrid.AllowUserToAddRows = false;
            this.interfacegrid.AllowUserToDeleteRows = false;
            this.interfacegrid.AllowUserToResizeRows = false;
            this.interfacegrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.interfacegrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.interfacegrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnEnabled,
            this.columnVendor,
            this.columnModel,
            this.columnSerial,
            this.columnPort,
            this.columnOutaddress,
            this.columnOutEnabled,
            this.columnInaddress,
            this.columnInEnabled,
            this.columnComment});
            this.interfacegrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.interfacegrid.Location = new System.Drawing.Point(0, 0);
            this.interfacegrid.Margin = new System.Windows.Forms.Padding(2);
            this.interfacegrid.MultiSelect = false;
            this.interfacegrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.interfacegrid.Name = "interfacegrid";
            this.interfacegrid.RowHeadersVisible = false;
            this.interfacegrid.RowHeadersWidth = 15;
            this.interfacegrid.Size = new System.Drawing.Size(635, 348);
            this.interfacegrid.TabIndex = 5;
            this.interfacegrid.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.interfacegrid_CellValidating);
            this.interfacegrid.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.interfacegrid_CellValueChanged);
            // 
            // columnEnabled
            // 
            this.columnEnabled.FillWeight = 102.6509F;
            this.columnEnabled.HeaderText = "Interface Enabled";
            this.columnEnabled.Name = "columnEnabled";
            // 
            // columnVendor
            // 
            this.columnVendor.FillWeight = 102.6509F;
            this.columnVendor.HeaderText = "Vendor";
            this.columnVendor.Name = "columnVendor";
            this.columnVendor.ReadOnly = true;
            // 
            // columnModel
            // 
            this.columnModel.FillWeight = 102.6509F;
            this.columnModel.HeaderText = "Model";
            this.columnModel.Name = "columnModel";
            this.columnModel.ReadOnly = true;
            // 
            // columnSerial
            // 
            this.columnSerial.FillWeight = 102.6509F;
            this.columnSerial.HeaderText = "Serial Number";
            this.columnSerial.Name = "columnSerial";
            this.columnSerial.ReadOnly = true;
            // 
            // columnPort
            // 
            this.columnPort.FillWeight = 102.6509F;
            this.columnPort.HeaderText = "Port";
            this.columnPort.Name = "columnPort";
            this.columnPort.ReadOnly = true;
            // 
            // columnOutaddress
            // 
            columnOutaddressCellStyle.Format = "N0";
            columnOutaddressCellStyle.NullValue = null;
            this.columnOutaddress.DefaultCellStyle = columnOutaddressCellStyle;
            this.columnOutaddress.FillWeight = 102.6509F;
            this.columnOutaddress.HeaderText = "DMX-Out Address";
            this.columnOutaddress.MaxInputLength = 5;
            this.columnOutaddress.Name = "columnOutaddress";
            // 
            // columnOutEnabled
            // 
            this.columnOutEnabled.FillWeight = 102.6509F;
            this.columnOutEnabled.HeaderText = "DMX-Out Enabled";
            this.columnOutEnabled.Name = "columnOutEnabled";
            // 
            // columnInaddress
            // 
            columnInaddressCellStyle.Format = "N0";
            columnInaddressCellStyle.NullValue = null;
            this.columnInaddress.DefaultCellStyle = columnInaddressCellStyle;
            this.columnInaddress.FillWeight = 102.6509F;
            this.columnInaddress.HeaderText = "DMX-In Address";
            this.columnInaddress.MaxInputLength = 5;
            this.columnInaddress.Name = "columnInaddress";
            // 
            // columnInEnabled
            // 
            this.columnInEnabled.FillWeight = 102.6509F;
            this.columnInEnabled.HeaderText = "DMX-In Enabled";
            this.columnInEnabled.Name = "columnInEnabled";
            // 
            // toolStripContainer1
            // 
            // 
            // toolStripContainer1.BottomToolStripPanel
            // 
            this.toolStripContainer1.BottomToolStripPanelVisible = false;
            // 
            // toolStripContainer1.ContentPanel
            // 
            this.toolStripContainer1.ContentPanel.Controls.Add(this.interfacegrid);
            this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(635, 348);
            this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer1.LeftToolStripPanelVisible = false;
            this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.RightToolStripPanelVisible = false;
            this.toolStripContainer1.Size = new System.Drawing.Size(635, 373);
            this.toolStripContainer1.TabIndex = 11;
            this.toolStripContainer1.Text = "toolStripContainer1";
            // 
            // toolStripContainer1.TopToolStripPanel
            // 
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStrip1);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbAdd,
            this.tsbRefresh,
            this.tsbAdvanced,
            this.tsbDelete});
            this.toolStrip1.Location = new System.Drawing.Point(3, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(480, 25);
            this.toolStrip1.TabIndex = 0;
            // 
            // tsbAdd
            // 
            this.tsbAdd.Image = global::Lumos.GUI.Properties.ResourceImages16.add;
            this.tsbAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbAdd.Name = "tsbAdd";
            this.tsbAdd.Size = new System.Drawing.Size(98, 22);
            this.tsbAdd.Text = "Add Interface";
            this.tsbAdd.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.tsbAdd.Click += new System.EventHandler(this.tsbAdd_Click);
            // 
            // tsbRefresh
            // 
            this.tsbRefresh.Image = global::Lumos.GUI.Properties.ResourceImages16.refresh;
            this.tsbRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbRefresh.Name = "tsbRefresh";
            this.tsbRefresh.Size = new System.Drawing.Size(87, 22);
            this.tsbRefresh.Text = "Refresh";
            this.tsbRefresh.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.tsbRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // tsbAdvanced
            // 
            this.tsbAdvanced.Image = global::Lumos.GUI.Properties.ResourceImages16.preferences;
            this.tsbAdvanced.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbAdvanced.Name = "tsbAdvanced";
            this.tsbAdvanced.Size = new System.Drawing.Size(174, 22);
            this.tsbAdvanced.Text = "Advanced Interface Settings";
            this.tsbAdvanced.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.tsbAdvanced.Click += new System.EventHandler(this.btnadvanced_Click_1);
            // 
            // tsbDelete
            // 
            this.tsbDelete.Image = global::Lumos.GUI.Properties.ResourceImages16.delete;
            this.tsbDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbDelete.Name = "tsbDelete";
            this.tsbDelete.Size = new System.Drawing.Size(109, 22);
            this.tsbDelete.Text = "Delete Interface";
            this.tsbDelete.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.tsbDelete.Click += new System.EventHandler(this.btndelete_Click);
            // 
            // columnComment
            // 
            this.columnComment.HeaderText = "Comment";
            this.columnComment.Name = "columnComment";
            // 
            // DMXInterfaceForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(635, 373);
            this.Controls.Add(this.toolStripContainer1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(0, 0);
            this.MainFormMenu = LumosLIB.GUI.Windows.MenuType.Settings;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MenuIconKey = "pci_card";
            this.Name = "DMXInterfaceForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.TabText = "DMX Interfaces";
            this.Text = "DMX Interfaces";
            ((System.ComponentModel.ISupportInitialize)(this.interfacegrid)).EndInit();
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.PerformLayout();
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private Lumos.GUI.Controls.DataGrid.LumosDataGridView interfacegrid;
        private System.Windows.Forms.DataGridViewCheckBoxColumn columnEnabled;
        private Lumos.GUI.Controls.DataGrid.DataGridViewLumosTextBoxColumn columnVendor;
        private Lumos.GUI.Controls.DataGrid.DataGridViewLumosTextBoxColumn columnModel;
        private Lumos.GUI.Controls.DataGrid.DataGridViewLumosTextBoxColumn columnSerial;
        private Lumos.GUI.Controls.DataGrid.DataGridViewLumosTextBoxColumn columnPort;
        private Lumos.GUI.Controls.DataGrid.DataGridViewLumosTextBoxColumn columnOutaddress;
        private System.Windows.Forms.DataGridViewCheckBoxColumn columnOutEnabled;
        private Lumos.GUI.Controls.DataGrid.DataGridViewLumosTextBoxColumn columnInaddress;
        private System.Windows.Forms.DataGridViewCheckBoxColumn columnInEnabled;
        private System.Windows.Forms.ToolStripContainer toolStripContainer1;
        private LumosControls.Controls.ToolStrip.LumosToolStrip toolStrip1;
        private LumosControls.Controls.ToolStrip.LumosToolStripButton tsbAdd;
        private LumosControls.Controls.ToolStrip.LumosToolStripButton tsbRefresh;
        private LumosControls.Controls.ToolStrip.LumosToolStripButton tsbAdvanced;
        private LumosControls.Controls.ToolStrip.LumosToolStripButton tsbDelete;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnComment;
    }
}
