namespace Lumos.GUI.DeviceAssistant.Properties
{
    partial class StepDimmer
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
            this.label0 = new System.Windows.Forms.Label();
            this.label100 = new System.Windows.Forms.Label();
            this.nud0 = new System.Windows.Forms.NumericUpDown();
            this.nud100 = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.nud0)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud100)).BeginInit();
            this.SuspendLayout();
            // 
            // Description
            // 
            this.Description.Text = "Enter Data for Dimmer";
            // 
            // labelDesc
            // 
            this.labelDesc.Location = new System.Drawing.Point(50, 80);
            this.labelDesc.Name = "labelDesc";
            this.labelDesc.Size = new System.Drawing.Size(367, 33);
            this.labelDesc.TabIndex = 8;
            this.labelDesc.Text = "Provide Values when Dimmer is 0% and 100%.\r\n Make sure that the Range is not inter" +
                "rrupted by other functions like Strobe,...";
            // 
            // label0
            // 
            this.label0.AutoSize = true;
            this.label0.Location = new System.Drawing.Point(49, 137);
            this.label0.Name = "label0";
            this.label0.Size = new System.Drawing.Size(24, 13);
            this.label0.TabIndex = 9;
            this.label0.Text = "0%:";
            // 
            // label100
            // 
            this.label100.AutoSize = true;
            this.label100.Location = new System.Drawing.Point(49, 163);
            this.label100.Name = "label100";
            this.label100.Size = new System.Drawing.Size(36, 13);
            this.label100.TabIndex = 11;
            this.label100.Text = "100%:";
            // 
            // nud0
            // 
            this.nud0.Location = new System.Drawing.Point(131, 135);
            this.nud0.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.nud0.Name = "nud0";
            this.nud0.Size = new System.Drawing.Size(120, 20);
            this.nud0.TabIndex = 12;
            // 
            // nud100
            // 
            this.nud100.Location = new System.Drawing.Point(131, 161);
            this.nud100.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.nud100.Name = "nud100";
            this.nud100.Size = new System.Drawing.Size(120, 20);
            this.nud100.TabIndex = 13;
            this.nud100.Value = new decimal(new int[] {
            255,
            0,
            0,
            0});
            // 
            // StepDimmer
            // 
            this.Controls.Add(this.nud100);
            this.Controls.Add(this.nud0);
            this.Controls.Add(this.label100);
            this.Controls.Add(this.labelDesc);
            this.Controls.Add(this.label0);
            this.Name = "StepDimmer";
            this.StepDescription = "Enter Data for Dimmer";
            this.StepTitle = "Dimmer";
            this.Controls.SetChildIndex(this.label0, 0);
            this.Controls.SetChildIndex(this.labelDesc, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            this.Controls.SetChildIndex(this.label100, 0);
            this.Controls.SetChildIndex(this.nud0, 0);
            this.Controls.SetChildIndex(this.nud100, 0);
            ((System.ComponentModel.ISupportInitialize)(this.nud0)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud100)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Label labelDesc;
        private System.Windows.Forms.Label label0;
        private System.Windows.Forms.Label label100;
        private System.Windows.Forms.NumericUpDown nud0;
        private System.Windows.Forms.NumericUpDown nud100;
    }
}
