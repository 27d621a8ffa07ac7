using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LumosControls.Controls;

namespace Lumos.GUI.Windows.TimecodePlayer
{
    partial class TrackTypeSelectionForm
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
            this.cbType = new LumosComboBox_v2();
            this.lbType = new LumosLabel();
            this.btOK = new LumosButton();
            this.SuspendLayout();
            // 
            // cbType
            // 
            ((System.Windows.Forms.Control)(this.cbType)).Location = new System.Drawing.Point(80, 12);
            ((System.Windows.Forms.Control)(this.cbType)).Name = "cbType";
            ((System.Windows.Forms.Control)(this.cbType)).Size = new System.Drawing.Size(192, 21);
            ((System.Windows.Forms.Control)(this.cbType)).TabIndex = 0;
            this.cbType.SelectedValueChanged += new System.EventHandler(this.cbType_SelectedValueChanged);
            // 
            // lbType
            // 
            ((System.Windows.Forms.Control)(this.lbType)).AutoSize = true;
            ((System.Windows.Forms.Control)(this.lbType)).Location = new System.Drawing.Point(12, 15);
            ((System.Windows.Forms.Control)(this.lbType)).Name = "lbType";
            ((System.Windows.Forms.Control)(this.lbType)).Size = new System.Drawing.Size(62, 13);
            ((System.Windows.Forms.Control)(this.lbType)).TabIndex = 1;
            ((System.Windows.Forms.Control)(this.lbType)).Text = "TrackType:";
            // 
            // btOK
            // 
            ((System.Windows.Forms.Control)(this.btOK)).Location = new System.Drawing.Point(12, 39);
            ((System.Windows.Forms.Control)(this.btOK)).Name = "btOK";
            ((System.Windows.Forms.Control)(this.btOK)).Size = new System.Drawing.Size(260, 23);
            ((System.Windows.Forms.Control)(this.btOK)).TabIndex = 2;
            ((System.Windows.Forms.Control)(this.btOK)).Text = "OK";
            this.btOK.Click += new System.EventHandler(this.btOK_Click);
            // 
            // TrackTypeSelectionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(284, 64);
            this.Controls.Add((System.Windows.Forms.Control)(this.btOK));
            this.Controls.Add((System.Windows.Forms.Control)(this.lbType));
            this.Controls.Add((System.Windows.Forms.Control)(this.cbType));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TrackTypeSelectionForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "TrackTypeSelectionForm";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private LumosComboBox_v2 cbType;
        private LumosLabel lbType;
        private LumosButton btOK;
    }
}
