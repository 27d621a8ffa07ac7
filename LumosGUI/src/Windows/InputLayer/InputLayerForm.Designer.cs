namespace Lumos.GUI.Windows.InputLayer
{
   partial class InputLayerForm : Lumos.GUI.BaseWindow.LumosForm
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
         DisposeInputLayerForm();
         base.Dispose(disposing);
      }


      #region Windows Form Designer generated code

      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         this.components = new System.ComponentModel.Container();
         this.splitContainer = new System.Windows.Forms.SplitContainer();
         this.treeViewInput = new System.Windows.Forms.TreeView();
         this.imageList = new System.Windows.Forms.ImageList(this.components);
         this.treeViewOutput = new System.Windows.Forms.TreeView();
         this.toolStripContainer = new System.Windows.Forms.ToolStripContainer();
         this.toolStrip1 = new System.Windows.Forms.ToolStrip();
         this.tsbMark = new System.Windows.Forms.ToolStripButton();
         this.tsbDelete = new System.Windows.Forms.ToolStripButton();
         this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
         this.tslFilterInput = new System.Windows.Forms.ToolStripLabel();
         this.tstbFilterInput = new System.Windows.Forms.ToolStripTextBox();
         this.tsbFilterInput = new System.Windows.Forms.ToolStripButton();
         this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
         this.tslOutput = new System.Windows.Forms.ToolStripLabel();
         this.tstbFilterOutput = new System.Windows.Forms.ToolStripTextBox();
         this.tsbFilterOutput = new System.Windows.Forms.ToolStripButton();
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
         this.splitContainer.Panel1.Controls.Add(this.treeViewInput);
         // 
         // splitContainer.Panel2
         // 
         this.splitContainer.Panel2.Controls.Add(this.treeViewOutput);
         this.splitContainer.Size = new System.Drawing.Size(587, 241);
         this.splitContainer.SplitterDistance = 286;
         this.splitContainer.TabIndex = 0;
         // 
         // treeViewInput
         // 
         this.treeViewInput.Dock = System.Windows.Forms.DockStyle.Fill;
         this.treeViewInput.HideSelection = false;
         this.treeViewInput.ImageIndex = 0;
         this.treeViewInput.ImageList = this.imageList;
         this.treeViewInput.Location = new System.Drawing.Point(0, 0);
         this.treeViewInput.Name = "treeViewInput";
         this.treeViewInput.SelectedImageIndex = 0;
         this.treeViewInput.Size = new System.Drawing.Size(286, 241);
         this.treeViewInput.TabIndex = 0;
         this.treeViewInput.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewInput_AfterSelect);
         this.treeViewInput.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeViewInput_MouseDown);
         // 
         // imageList
         // 
         this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
         this.imageList.ImageSize = new System.Drawing.Size(16, 16);
         this.imageList.TransparentColor = System.Drawing.Color.Transparent;
         // 
         // treeViewOutput
         // 
         this.treeViewOutput.AllowDrop = true;
         this.treeViewOutput.Dock = System.Windows.Forms.DockStyle.Fill;
         this.treeViewOutput.HideSelection = false;
         this.treeViewOutput.ImageIndex = 0;
         this.treeViewOutput.ImageList = this.imageList;
         this.treeViewOutput.Location = new System.Drawing.Point(0, 0);
         this.treeViewOutput.Name = "treeViewOutput";
         this.treeViewOutput.SelectedImageIndex = 0;
         this.treeViewOutput.Size = new System.Drawing.Size(297, 241);
         this.treeViewOutput.TabIndex = 0;
         this.treeViewOutput.DragDrop += new System.Windows.Forms.DragEventHandler(this.treeViewOutput_DragDrop);
         this.treeViewOutput.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewOutput_AfterSelect);
         this.treeViewOutput.KeyUp += new System.Windows.Forms.KeyEventHandler(this.treeViewOutput_KeyUp);
         this.treeViewOutput.DragOver += new System.Windows.Forms.DragEventHandler(this.treeViewOutput_DragOver);
         // 
         // toolStripContainer
         // 
         this.toolStripContainer.BottomToolStripPanelVisible = false;
         // 
         // toolStripContainer.ContentPanel
         // 
         this.toolStripContainer.ContentPanel.Controls.Add(this.splitContainer);
         this.toolStripContainer.ContentPanel.Size = new System.Drawing.Size(587, 241);
         this.toolStripContainer.Dock = System.Windows.Forms.DockStyle.Fill;
         this.toolStripContainer.LeftToolStripPanelVisible = false;
         this.toolStripContainer.Location = new System.Drawing.Point(0, 0);
         this.toolStripContainer.Name = "toolStripContainer";
         this.toolStripContainer.RightToolStripPanelVisible = false;
         this.toolStripContainer.Size = new System.Drawing.Size(587, 266);
         this.toolStripContainer.TabIndex = 1;
         this.toolStripContainer.Text = "toolStripContainer1";
         // 
         // toolStripContainer.TopToolStripPanel
         // 
         this.toolStripContainer.TopToolStripPanel.Controls.Add(this.toolStrip1);
         // 
         // toolStrip1
         // 
         this.toolStrip1.Anchor = System.Windows.Forms.AnchorStyles.Left;
         this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
         this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
         this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbMark,
            this.tsbDelete,
            this.toolStripSeparator2,
            this.tslFilterInput,
            this.tstbFilterInput,
            this.tsbFilterInput,
            this.toolStripSeparator1,
            this.tslOutput,
            this.tstbFilterOutput,
            this.tsbFilterOutput});
         this.toolStrip1.Location = new System.Drawing.Point(3, 0);
         this.toolStrip1.Name = "toolStrip1";
         this.toolStrip1.Size = new System.Drawing.Size(523, 25);
         this.toolStrip1.TabIndex = 0;
         // 
         // tsbMark
         // 
         this.tsbMark.Image = global::Lumos.GUI.Properties.ResourceImages16.element_add;
         this.tsbMark.ImageTransparentColor = System.Drawing.Color.Magenta;
         this.tsbMark.Name = "tsbMark";
         this.tsbMark.Size = new System.Drawing.Size(45, 22);
         this.tsbMark.Text = "Link";
         this.tsbMark.Click += new System.EventHandler(this.tsbMark_Click);
         // 
         // tsbDelete
         // 
         this.tsbDelete.Image = global::Lumos.GUI.Properties.ResourceImages16.delete;
         this.tsbDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
         this.tsbDelete.Name = "tsbDelete";
         this.tsbDelete.Size = new System.Drawing.Size(58, 22);
         this.tsbDelete.Text = "Delete";
         this.tsbDelete.Click += new System.EventHandler(this.tsbDelete_Click);
         // 
         // toolStripSeparator2
         // 
         this.toolStripSeparator2.Name = "toolStripSeparator2";
         this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
         // 
         // tslFilterInput
         // 
         this.tslFilterInput.Name = "tslFilterInput";
         this.tslFilterInput.Size = new System.Drawing.Size(58, 22);
         this.tslFilterInput.Text = "Input filter";
         // 
         // tstbFilterInput
         // 
         this.tstbFilterInput.Name = "tstbFilterInput";
         this.tstbFilterInput.Size = new System.Drawing.Size(100, 25);
         this.tstbFilterInput.TextChanged += new System.EventHandler(this.tstbFilterInput_TextChanged);
         // 
         // tsbFilterInput
         // 
         this.tsbFilterInput.CheckOnClick = true;
         this.tsbFilterInput.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
         this.tsbFilterInput.Image = global::Lumos.GUI.Properties.ResourceImages16.funnel;
         this.tsbFilterInput.ImageTransparentColor = System.Drawing.Color.Magenta;
         this.tsbFilterInput.Name = "tsbFilterInput";
         this.tsbFilterInput.Size = new System.Drawing.Size(23, 22);
         this.tsbFilterInput.Text = "Filter Inputs";
         this.tsbFilterInput.CheckStateChanged += new System.EventHandler(this.tsbFilterInput_CheckStateChanged);
         // 
         // toolStripSeparator1
         // 
         this.toolStripSeparator1.Name = "toolStripSeparator1";
         this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
         // 
         // tslOutput
         // 
         this.tslOutput.Name = "tslOutput";
         this.tslOutput.Size = new System.Drawing.Size(66, 22);
         this.tslOutput.Text = "Output filter";
         // 
         // tstbFilterOutput
         // 
         this.tstbFilterOutput.Name = "tstbFilterOutput";
         this.tstbFilterOutput.Size = new System.Drawing.Size(100, 25);
         this.tstbFilterOutput.TextChanged += new System.EventHandler(this.tstbFilterOutput_TextChanged);
         // 
         // tsbFilterOutput
         // 
         this.tsbFilterOutput.CheckOnClick = true;
         this.tsbFilterOutput.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
         this.tsbFilterOutput.Image = global::Lumos.GUI.Properties.ResourceImages16.funnel;
         this.tsbFilterOutput.ImageTransparentColor = System.Drawing.Color.Magenta;
         this.tsbFilterOutput.Name = "tsbFilterOutput";
         this.tsbFilterOutput.Size = new System.Drawing.Size(23, 22);
         this.tsbFilterOutput.Text = "Filter Outputs";
         this.tsbFilterOutput.CheckStateChanged += new System.EventHandler(this.tsbFilterOutput_CheckStateChanged);
         // 
         // InputLayerForm
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.ClientSize = new System.Drawing.Size(587, 266);
         this.Controls.Add(this.toolStripContainer);
         this.Name = "InputLayerForm";
         this.Text = "Input Assignment";
         this.splitContainer.Panel1.ResumeLayout(false);
         this.splitContainer.Panel2.ResumeLayout(false);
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

      #endregion

      private System.Windows.Forms.SplitContainer splitContainer;
      private System.Windows.Forms.TreeView treeViewInput;
      private System.Windows.Forms.TreeView treeViewOutput;
      private System.Windows.Forms.ImageList imageList;
      private System.Windows.Forms.ToolStripContainer toolStripContainer;
      private System.Windows.Forms.ToolStrip toolStrip1;
      private System.Windows.Forms.ToolStripLabel tslFilterInput;
      private System.Windows.Forms.ToolStripTextBox tstbFilterInput;
      private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
      private System.Windows.Forms.ToolStripLabel tslOutput;
      private System.Windows.Forms.ToolStripTextBox tstbFilterOutput;
      private System.Windows.Forms.ToolStripButton tsbFilterInput;
      private System.Windows.Forms.ToolStripButton tsbFilterOutput;
      private System.Windows.Forms.ToolStripButton tsbMark;
      private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
      private System.Windows.Forms.ToolStripButton tsbDelete;
   }
}
