namespace Lumos.GUI.Windows.Affinity
{
    partial class AffinityView
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.SplitContainer splitContainer;
        private org.symefen.lumos.XNAViews.ListView.ListView listViewReference;
        private org.symefen.lumos.XNAViews.ListView.ListView listViewAffinity;
        private System.Windows.Forms.ImageList imageListGobos;
        private System.Windows.Forms.ToolStripContainer toolStripContainer;
        private LumosControls.Controls.ToolStrip.LumosToolStrip toolStrip1;
        private LumosControls.Controls.ToolStrip.LumosToolStripButton tsbDown;
        private LumosControls.Controls.ToolStrip.LumosToolStripButton tsbUp;
        private LumosControls.Controls.ToolStrip.LumosToolStripButton tsbReset;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AffinityView));
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.listViewReference = new org.symefen.lumos.XNAViews.ListView.ListView();
            this.imageListGobos = new System.Windows.Forms.ImageList(this.components);
            this.listViewAffinity = new org.symefen.lumos.XNAViews.ListView.ListView();
            this.toolStripContainer = new System.Windows.Forms.ToolStripContainer();
            this.toolStrip1 = new LumosControls.Controls.ToolStrip.LumosToolStrip();
            this.tsbDown = new LumosControls.Controls.ToolStrip.LumosToolStripButton();
            this.tsbUp = new LumosControls.Controls.ToolStrip.LumosToolStripButton();
            this.tsbReset = new LumosControls.Controls.ToolStrip.LumosToolStripButton();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.toolStripContainer.ContentPanel.SuspendLayout();
            this.toolStripContainer.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.Location = new System.Drawing.Point(0, 0);
            this.splitContainer.Name = "splitContainer";
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.listViewReference);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.listViewAffinity);
            this.splitContainer.Size = new System.Drawing.Size(365, 324);
            this.splitContainer.SplitterDistance = 185;
            this.splitContainer.TabIndex = 0;
            // 
            // listViewReference
            // 
            this.listViewReference.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewReference.Location = new System.Drawing.Point(0, 0);
            this.listViewReference.Name = "listViewReference";
            this.listViewReference.Size = new System.Drawing.Size(185, 324);
            this.listViewReference.TabIndex = 0;
            this.listViewReference.DrawMode = new org.symefen.lumos.XNAViews.ListView.Mode.IconMode();
            // 
            // imageListGobos
            // 
            this.imageListGobos.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageListGobos.ImageSize = new System.Drawing.Size(32, 32);
            this.imageListGobos.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // listViewAffinity
            // 
            this.listViewAffinity.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewAffinity.Location = new System.Drawing.Point(0, 0);
            this.listViewAffinity.Name = "listViewAffinity";
            this.listViewAffinity.Size = new System.Drawing.Size(176, 324);
            this.listViewAffinity.TabIndex = 0;
            this.listViewAffinity.DrawMode = new org.symefen.lumos.XNAViews.ListView.Mode.IconMode();
            // 
            // toolStripContainer
            // 
            // 
            // toolStripContainer.ContentPanel
            // 
            this.toolStripContainer.ContentPanel.Controls.Add(this.splitContainer);
            this.toolStripContainer.ContentPanel.Size = new System.Drawing.Size(365, 324);
            this.toolStripContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer.Name = "toolStripContainer";
            this.toolStripContainer.Size = new System.Drawing.Size(365, 349);
            this.toolStripContainer.TabIndex = 1;
            this.toolStripContainer.Text = "toolStripContainer1";
            // 
            // toolStripContainer.TopToolStripPanel
            // 
            this.toolStripContainer.TopToolStripPanel.Controls.Add(this.toolStrip1);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbDown,
            this.tsbUp,
            this.tsbReset});
            this.toolStrip1.Location = new System.Drawing.Point(3, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(167, 25);
            this.toolStrip1.TabIndex = 0;
            // 
            // tsbDown
            // 
            this.tsbDown.Enabled = false;
            this.tsbDown.Image = global::Lumos.GUI.Properties.ResourceImages16.arrow_down_blue;
            this.tsbDown.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbDown.Name = "tsbDown";
            this.tsbDown.Size = new System.Drawing.Size(58, 22);
            this.tsbDown.Text = "Down";
            this.tsbDown.Click += new System.EventHandler(this.tsbDown_Click);
            // 
            // tsbUp
            // 
            this.tsbUp.Enabled = false;
            this.tsbUp.Image = global::Lumos.GUI.Properties.ResourceImages16.arrow_up_blue;
            this.tsbUp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbUp.Name = "tsbUp";
            this.tsbUp.Size = new System.Drawing.Size(42, 22);
            this.tsbUp.Text = "Up";
            this.tsbUp.Click += new System.EventHandler(this.tsbUp_Click);
            // 
            // tsbReset
            // 
            this.tsbReset.Enabled = false;
            this.tsbReset.Image = global::Lumos.GUI.Properties.ResourceImages16.delete;
            this.tsbReset.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbReset.Name = "tsbReset";
            this.tsbReset.Size = new System.Drawing.Size(55, 22);
            this.tsbReset.Text = "Reset";
            this.tsbReset.Click += new System.EventHandler(this.tsbReset_Click);
            // 
            // AffinityView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(365, 349);
            this.Controls.Add(this.toolStripContainer);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "AffinityView";
            this.Text = "Affinity";
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.AffinityView_KeyUp);
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            this.toolStripContainer.ContentPanel.ResumeLayout(false);
            this.toolStripContainer.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer.TopToolStripPanel.PerformLayout();
            this.toolStripContainer.ResumeLayout(false);
            this.toolStripContainer.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
