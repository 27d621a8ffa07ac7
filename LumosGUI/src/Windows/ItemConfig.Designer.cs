namespace Lumos.GUI.Windows
{
    partial class ItemConfig
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (lumosPropertyGrid != null) lumosPropertyGrid.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ItemConfig));
            this.lumosPropertyGrid = new Lumos.GUI.Controls.LumosPropertyGrid();
            this.buttonOK = new LumosControls.Controls.LumosButton();
            this.buttonCancel = new LumosControls.Controls.LumosButton();
            ((System.ComponentModel.ISupportInitialize)(this.lumosPropertyGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // lumosPropertyGrid
            // 
            this.lumosPropertyGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lumosPropertyGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lumosPropertyGrid.CommentsHeight = 35;
            this.lumosPropertyGrid.HandlerFactory = null;
            this.lumosPropertyGrid.LazyLoading = true;
            this.lumosPropertyGrid.Location = new System.Drawing.Point(0, 0);
            this.lumosPropertyGrid.Name = "lumosPropertyGrid";
            this.lumosPropertyGrid.PropertyLabelBackColor = System.Drawing.SystemColors.Window;
            this.lumosPropertyGrid.PropertyValueBackColor = System.Drawing.SystemColors.Window;
            this.lumosPropertyGrid.PropertyVerticalMargin = 10;
            this.lumosPropertyGrid.Size = new System.Drawing.Size(327, 270);
            this.lumosPropertyGrid.TabIndex = 0;
            this.lumosPropertyGrid.Text = "lumosPropertyGrid";
            this.lumosPropertyGrid.ToolTipText = "";
            this.lumosPropertyGrid.ToolTipTitle = "";
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(148, 280);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 1;
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(242, 280);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            // 
            // ItemConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(329, 315);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.lumosPropertyGrid);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MinimumSize = new System.Drawing.Size(246, 193);
            this.Name = "ItemConfig";
            this.ShowInTaskbar = false;
            this.Text = "ItemConfig";
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.ItemConfig_KeyUp);
            ((System.ComponentModel.ISupportInitialize)(this.lumosPropertyGrid)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private Lumos.GUI.Controls.LumosPropertyGrid lumosPropertyGrid;
        private LumosControls.Controls.LumosButton buttonOK;
        private LumosControls.Controls.LumosButton buttonCancel;
    }
}
