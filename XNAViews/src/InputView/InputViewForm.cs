/*
 * Hosts an InputViewControl that fills the window and applies its edge requests to the control's
 * ConnectionSet. Added edges go in only when their two ends differ; deleted edges are always
 * removed. A 16x16 panel is kept pinned to the bottom-right corner whenever the form resizes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace org.symefen.lumos.XNAViews.InputView
{
    public class InputViewForm : Form
    {
        private InputViewControl inputViewControl;
        private Panel panel1;

        private IContainer components = null;

        public InputViewForm()
        {
            InitializeComponent();

            inputViewControl.EdgeAdding += InputViewControl_EdgeAdding;
            inputViewControl.EdgeDeleting += InputViewControl_EdgeDeleting;
        }

        private void InputViewControl_EdgeDeleting(object sender, EdgeEventArgs e)
        {
            inputViewControl.ConnectionSet.RemoveEdge(e.Edge, true);
        }
        private void InputViewControl_EdgeAdding(object sender, EdgeEventArgs e)
        {
            // An edge whose two ends are equal, a self-loop, is ignored instead of added.
            if (!e.Edge.A.Equals(e.Edge.B))
            {
                inputViewControl.ConnectionSet.AddEdge(e.Edge, true);
            }
        }

        private void MainForm_Resize(object sender, EventArgs e)
        {
            // Pins the panel to the bottom-right corner. At the initial 792x573 size this gives
            // (776, 557), which matches the designer value.
            panel1.Location =
                    new Point(
                        inputViewControl.Width - panel1.Width,
                        inputViewControl.Height - panel1.Height);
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
            this.inputViewControl = new org.symefen.lumos.XNAViews.InputView.InputViewControl(false);
            this.panel1 = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // inputViewControl
            // 
            this.inputViewControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.inputViewControl.Location = new System.Drawing.Point(0, 0);
            this.inputViewControl.Name = "spriteFontControl1";
            this.inputViewControl.Size = new System.Drawing.Size(792, 573);
            this.inputViewControl.TabIndex = 0;
            this.inputViewControl.Text = "spriteFontControl1";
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
            this.Controls.Add(this.inputViewControl);
            this.Name = "MainForm";
            this.Text = "InputView";
            this.Resize += new System.EventHandler(this.MainForm_Resize);
            this.ResumeLayout(false);

        }
    }
}
