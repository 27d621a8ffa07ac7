using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace org.symefen.lumos.XNAViews.InputView
{
    public class InputViewForm : Form
    {
        private InputViewControl spriteFontControl1;
        private Panel panel1;

        private IContainer components = null;

        public InputViewForm()
        {
            InitializeComponent();

            spriteFontControl1.EdgeAdding += SpriteFontControl1_EdgeAdded;
            spriteFontControl1.EdgeDeleting += SpriteFontControl1_EdgeDeleted;
        }

        private void SpriteFontControl1_EdgeDeleted(object sender, EdgeEventArgs e)
        {
            spriteFontControl1.ConnectionSet.RemoveEdge(e.Edge, true);
        }
        private void SpriteFontControl1_EdgeAdded(object sender, EdgeEventArgs e)
        {
            if (!e.Edge.A.Equals(e.Edge.B))
            {
                spriteFontControl1.ConnectionSet.AddEdge(e.Edge, true);
            }
        }

        private void MainForm_Resize(object sender, EventArgs e)
        {
            panel1.Location =
                    new Point(
                        spriteFontControl1.Width - panel1.Width,
                        spriteFontControl1.Height - panel1.Height);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.spriteFontControl1 = new org.symefen.lumos.XNAViews.InputView.InputViewControl(false);
            this.panel1 = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // spriteFontControl1
            // 
            this.spriteFontControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spriteFontControl1.Location = new System.Drawing.Point(0, 0);
            this.spriteFontControl1.Name = "spriteFontControl1";
            this.spriteFontControl1.Size = new System.Drawing.Size(792, 573);
            this.spriteFontControl1.TabIndex = 0;
            this.spriteFontControl1.Text = "spriteFontControl1";
            // 
            // panel1
            // 
            this.panel1.Location = new System.Drawing.Point(776, 557);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(16, 16);
            this.panel1.TabIndex = 3;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(792, 573);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.spriteFontControl1);
            this.Name = "MainForm";
            this.Text = "InputView";
            this.Resize += new System.EventHandler(this.MainForm_Resize);
            this.ResumeLayout(false);

        }
    }
}
