namespace Lumos.GUI.Windows.EffectOszillograph
{
    partial class EffectOszillographView
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EffectOszillographView));
            this.EffectOszillographToolStrip = new LumosControls.Controls.ToolStrip.LumosToolStrip();
            this.tslbVisualize = new LumosControls.Controls.ToolStrip.LumosToolStripLabel();
            this.tsddVisualize = new LumosControls.Controls.ToolStrip.LumosToolStripDropDownButton();
            this.tscbEffect = new LumosControls.Controls.ToolStrip.LumosToolStripComboBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.effectOszillograph1 = new LumosControls.Controls.EffectOszillograph();
            this.EffectOszillographToolStrip.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // EffectOszillographToolStrip
            // 
            this.EffectOszillographToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tslbVisualize,
            this.tsddVisualize,
            this.tscbEffect});
            this.EffectOszillographToolStrip.Location = new System.Drawing.Point(0, 0);
            this.EffectOszillographToolStrip.Name = "EffectOszillographToolStrip";
            this.EffectOszillographToolStrip.Size = new System.Drawing.Size(284, 25);
            this.EffectOszillographToolStrip.Stretch = true;
            this.EffectOszillographToolStrip.TabIndex = 3;
            this.EffectOszillographToolStrip.Text = "toolStrip1";
            // 
            // tslbVisualize
            // 
            this.tslbVisualize.Name = "tslbVisualize";
            this.tslbVisualize.Size = new System.Drawing.Size(55, 22);
            this.tslbVisualize.Text = "Visualize:";
            // 
            // tsddVisualize
            // 
            this.tsddVisualize.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsddVisualize.Name = "tsddVisualize";
            this.tsddVisualize.Size = new System.Drawing.Size(77, 22);
            this.tsddVisualize.Text = "Attachable";
            // 
            // tscbEffect
            // 
            this.tscbEffect.Name = "tscbEffect";
            this.tscbEffect.Size = new System.Drawing.Size(121, 25);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.EffectOszillographToolStrip, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.effectOszillograph1, 0, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(284, 261);
            this.tableLayoutPanel1.TabIndex = 4;
            // 
            // effectOszillograph1
            // 
            this.effectOszillograph1.Background = LumosControls.Controls.EffectOszillograph.BackgroundStyle.White;
            this.effectOszillograph1.DimmerColorOn = System.Drawing.Color.White;
            this.effectOszillograph1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.effectOszillograph1.Location = new System.Drawing.Point(3, 28);
            this.effectOszillograph1.Name = "effectOszillograph1";
            this.effectOszillograph1.Size = new System.Drawing.Size(278, 230);
            this.effectOszillograph1.TabIndex = 0;
            // 
            // EffectOszillographView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(0, 0);
            this.MainFormMenu = LumosLIB.GUI.Windows.MenuType.Windows;
            this.MenuIconKey = "window_oscillograph";
            this.Name = "EffectOszillographView";
            this.TabText = "Effect Visualizer";
            this.Text = "Effect Visualizer";
            this.EffectOszillographToolStrip.ResumeLayout(false);
            this.EffectOszillographToolStrip.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }

        private LumosControls.Controls.EffectOszillograph effectOszillograph1;
        private LumosControls.Controls.ToolStrip.LumosToolStrip EffectOszillographToolStrip;
        private LumosControls.Controls.ToolStrip.LumosToolStripLabel tslbVisualize;
        private LumosControls.Controls.ToolStrip.LumosToolStripDropDownButton tsddVisualize;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private LumosControls.Controls.ToolStrip.LumosToolStripComboBox tscbEffect;
    }
}
