namespace Lumos.GUI.DeviceAssistant.Properties
{
    partial class StepShutter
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
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelDesc = new System.Windows.Forms.Label();
            this.labelClosed = new System.Windows.Forms.Label();
            this.labelOpen = new System.Windows.Forms.Label();
            this.nudClosed = new System.Windows.Forms.NumericUpDown();
            this.nudOpen = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.nudClosed)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudOpen)).BeginInit();
            this.SuspendLayout();
            // 
            // labelDesc
            // 
            this.labelDesc.Location = new System.Drawing.Point(50, 80);
            this.labelDesc.Name = "labelDesc";
            this.labelDesc.Size = new System.Drawing.Size(369, 33);
            this.labelDesc.TabIndex = 8;
            this.labelDesc.Text = "Provide Values when Shutter is Open and Closed.\r\n Make sure that the Range is not interrrupted by other functions like Strobe,...";
            // 
            // labelClosed
            // 
            this.labelClosed.AutoSize = true;
            this.labelClosed.Location = new System.Drawing.Point(49, 137);
            this.labelClosed.Name = "labelClosed";
            this.labelClosed.Size = new System.Drawing.Size(42, 13);
            this.labelClosed.TabIndex = 15;
            this.labelClosed.Text = "Closed:";
            // 
            // labelOpen
            // 
            this.labelOpen.AutoSize = true;
            this.labelOpen.Location = new System.Drawing.Point(50, 163);
            this.labelOpen.Name = "labelOpen";
            this.labelOpen.Size = new System.Drawing.Size(36, 13);
            this.labelOpen.TabIndex = 13;
            this.labelOpen.Text = "Open:";
            // 
            // nudClosed
            // 
            this.nudClosed.Location = new System.Drawing.Point(131, 135);
            this.nudClosed.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.nudClosed.Name = "nudClosed";
            this.nudClosed.Size = new System.Drawing.Size(120, 20);
            this.nudClosed.TabIndex = 16;
            // 
            // nudOpen
            // 
            this.nudOpen.Location = new System.Drawing.Point(131, 161);
            this.nudOpen.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.nudOpen.Name = "nudOpen";
            this.nudOpen.Size = new System.Drawing.Size(120, 20);
            this.nudOpen.TabIndex = 17;
            this.nudOpen.Value = new decimal(new int[] {
            255,
            0,
            0,
            0});
            // 
            // StepShutter
            // 
            this.Controls.Add(this.nudOpen);
            this.Controls.Add(this.nudClosed);
            this.Controls.Add(this.labelClosed);
            this.Controls.Add(this.labelOpen);
            this.Controls.Add(this.labelDesc);
            this.Name = "StepShutter";
            this.Controls.SetChildIndex(this.labelDesc, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            this.Controls.SetChildIndex(this.labelOpen, 0);
            this.Controls.SetChildIndex(this.labelClosed, 0);
            this.Controls.SetChildIndex(this.nudClosed, 0);
            this.Controls.SetChildIndex(this.nudOpen, 0);
            ((System.ComponentModel.ISupportInitialize)(this.nudClosed)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudOpen)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Label labelDesc;
        private System.Windows.Forms.Label labelClosed;
        private System.Windows.Forms.Label labelOpen;
        private System.Windows.Forms.NumericUpDown nudClosed;
        private System.Windows.Forms.NumericUpDown nudOpen;
    }
}
