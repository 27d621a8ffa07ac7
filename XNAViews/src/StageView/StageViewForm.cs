/*
 * Hosts a StageView that fills the window, repaints it on a fixed timer, and keeps a 16x16 panel
 * pinned to the bottom-right corner on resize.
 */
namespace org.symefen.lumos.XNAViews.StageView {
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Drawing;

    public class StageViewForm : Form {
        private StageView stageView;
        private Panel panel1;
        private readonly Timer redrawTimer = new Timer();
        private IContainer components = null;

        public StageViewForm() {
            InitializeComponent();

            // A 70 ms interval gives about 14 repaints per second; each tick only invalidates the
            // view.
            this.redrawTimer.Interval = 70;
            this.redrawTimer.Tick += this.redrawTimer_Tick;
            this.redrawTimer.Enabled = true;
        }

        private void redrawTimer_Tick(object sender, EventArgs e) {
            this.stageView.Invalidate();
        }

        private void hScrollBar1_Scroll(object sender, ScrollEventArgs e) {
        }

        private void vScrollBar1_Scroll(object sender, ScrollEventArgs e) {
        }

        private void MainForm_Resize(object sender, EventArgs e) {
            // The panel's size is subtracted from the view's, so it sits flush in the corner:
            // 792x573 gives 776,557.
            this.panel1.Location = new Point(this.stageView.Width - this.panel1.Width, this.stageView.Height - this.panel1.Height);
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                // The timer is not added to components, so it is stopped and disposed here.
                this.redrawTimer.Stop();
                this.redrawTimer.Dispose();
            }
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new Container();
            this.stageView = new StageView();
            this.panel1 = new Panel();
            this.SuspendLayout();
            // 
            // stageView
            // 
            this.stageView.Dock = DockStyle.Fill;
            this.stageView.Location = new Point(0, 0);
            this.stageView.Name = "spriteFontControl1";
            this.stageView.Size = new Size(792, 573);
            this.stageView.TabIndex = 0;
            this.stageView.Text = "spriteFontControl1";
            // 
            // panel1
            // 
            this.panel1.Location = new Point(776, 557);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(16, 16);
            this.panel1.TabIndex = 3;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.None;
            this.Resize += new EventHandler(this.MainForm_Resize);
            this.ClientSize = new Size(792, 573);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.stageView);
            this.Name = "MainForm";
            this.Text = StageView.GetTitle();
            this.ResumeLayout(false);
        }
    }
}
