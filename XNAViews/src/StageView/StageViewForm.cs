namespace org.symefen.lumos.XNAViews.StageView {
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Drawing;

    public class StageViewForm : Form {
        private StageView spriteFontControl1;
        private Panel panel1;
        private readonly Timer timer1 = new Timer();
        private IContainer components = null;

        public StageViewForm() {
            InitializeComponent();

            this.timer1.Interval = 70;
            this.timer1.Tick += this.timer1_Tick;
            this.timer1.Enabled = true;
        }

        private void timer1_Tick(object sender, EventArgs e) {
            this.spriteFontControl1.Invalidate();
        }

        private void hScrollBar1_Scroll(object sender, ScrollEventArgs e) {
        }

        private void vScrollBar1_Scroll(object sender, ScrollEventArgs e) {
        }

        private void MainForm_Resize(object sender, EventArgs e) {
            this.panel1.Location = new Point(this.spriteFontControl1.Width - this.panel1.Width, this.spriteFontControl1.Height - this.panel1.Height);
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                this.timer1.Stop();
                this.timer1.Dispose();
            }
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new Container();
            this.spriteFontControl1 = new StageView();
            this.panel1 = new Panel();
            this.SuspendLayout();
            // 
            // spriteFontControl1
            // 
            this.spriteFontControl1.Dock = DockStyle.Fill;
            this.spriteFontControl1.Location = new Point(0, 0);
            this.spriteFontControl1.Name = "spriteFontControl1";
            this.spriteFontControl1.Size = new Size(792, 573);
            this.spriteFontControl1.TabIndex = 0;
            this.spriteFontControl1.Text = "spriteFontControl1";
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
            this.Controls.Add(this.spriteFontControl1);
            this.Name = "MainForm";
            this.Text = StageView.GetTitle();
            this.ResumeLayout(false);
        }
    }
}
