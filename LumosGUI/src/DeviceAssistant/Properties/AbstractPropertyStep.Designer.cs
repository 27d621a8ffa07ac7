namespace Lumos.GUI.DeviceAssistant.Properties
{
    partial class AbstractPropertyStep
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
            this.labelDMX = new System.Windows.Forms.Label();
            this.nudChannel = new System.Windows.Forms.NumericUpDown();
            this.labelSetValue = new System.Windows.Forms.Label();
            this.labelValue = new System.Windows.Forms.Label();
            this.trackBarValue = new System.Windows.Forms.TrackBar();
            this.cb16Bit = new System.Windows.Forms.CheckBox();
            this.nudChannel16 = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.nudChannel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudChannel16)).BeginInit();
            this.SuspendLayout();
            // 
            // labelDMX
            // 
            this.labelDMX.AutoSize = true;
            this.labelDMX.Location = new System.Drawing.Point(49, 11);
            this.labelDMX.Name = "labelDMX";
            this.labelDMX.Size = new System.Drawing.Size(76, 13);
            this.labelDMX.TabIndex = 1;
            this.labelDMX.Text = "DMX Channel:";
            // 
            // nudChannel
            // 
            this.nudChannel.Location = new System.Drawing.Point(131, 9);
            this.nudChannel.Maximum = new decimal(new int[] {
            512,
            0,
            0,
            0});
            this.nudChannel.Name = "nudChannel";
            this.nudChannel.Size = new System.Drawing.Size(47, 20);
            this.nudChannel.TabIndex = 2;
            // 
            // labelSetValue
            // 
            this.labelSetValue.AutoSize = true;
            this.labelSetValue.Location = new System.Drawing.Point(49, 46);
            this.labelSetValue.Name = "labelSetValue";
            this.labelSetValue.Size = new System.Drawing.Size(56, 13);
            this.labelSetValue.TabIndex = 3;
            this.labelSetValue.Text = "Set Value:";
            // 
            // labelValue
            // 
            this.labelValue.AutoSize = true;
            this.labelValue.Location = new System.Drawing.Point(290, 46);
            this.labelValue.Name = "labelValue";
            this.labelValue.Size = new System.Drawing.Size(13, 13);
            this.labelValue.TabIndex = 4;
            this.labelValue.Text = "0";
            // 
            // trackBarValue
            // 
            this.trackBarValue.Location = new System.Drawing.Point(131, 33);
            this.trackBarValue.Maximum = 255;
            this.trackBarValue.Name = "trackBarValue";
            this.trackBarValue.Size = new System.Drawing.Size(120, 45);
            this.trackBarValue.TabIndex = 5;
            this.trackBarValue.TickFrequency = 30;
            this.trackBarValue.Scroll += new System.EventHandler(this.trackBarValue_Scroll);
            // 
            // cb16Bit
            // 
            this.cb16Bit.AutoSize = true;
            this.cb16Bit.Location = new System.Drawing.Point(184, 10);
            this.cb16Bit.Name = "cb16Bit";
            this.cb16Bit.Size = new System.Drawing.Size(101, 17);
            this.cb16Bit.TabIndex = 6;
            this.cb16Bit.Text = "16 Bit Channel?";
            this.cb16Bit.UseVisualStyleBackColor = true;
            this.cb16Bit.CheckedChanged += new System.EventHandler(this.cb16Bit_CheckedChanged);
            // 
            // nudChannel16
            // 
            this.nudChannel16.Location = new System.Drawing.Point(291, 9);
            this.nudChannel16.Maximum = new decimal(new int[] {
            512,
            0,
            0,
            0});
            this.nudChannel16.Name = "nudChannel16";
            this.nudChannel16.Size = new System.Drawing.Size(47, 20);
            this.nudChannel16.TabIndex = 7;
            this.nudChannel16.Visible = false;
            // 
            // AbstractPropertyStep
            // 
            this.Controls.Add(this.nudChannel16);
            this.Controls.Add(this.labelDMX);
            this.Controls.Add(this.labelValue);
            this.Controls.Add(this.cb16Bit);
            this.Controls.Add(this.trackBarValue);
            this.Controls.Add(this.labelSetValue);
            this.Controls.Add(this.nudChannel);
            this.Name = "AbstractPropertyStep";
            this.Controls.SetChildIndex(this.nudChannel, 0);
            this.Controls.SetChildIndex(this.labelSetValue, 0);
            this.Controls.SetChildIndex(this.trackBarValue, 0);
            this.Controls.SetChildIndex(this.cb16Bit, 0);
            this.Controls.SetChildIndex(this.labelValue, 0);
            this.Controls.SetChildIndex(this.labelDMX, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            this.Controls.SetChildIndex(this.nudChannel16, 0);
            ((System.ComponentModel.ISupportInitialize)(this.nudChannel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudChannel16)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Label labelDMX;
        private System.Windows.Forms.NumericUpDown nudChannel;
        private System.Windows.Forms.Label labelSetValue;
        private System.Windows.Forms.Label labelValue;
        private System.Windows.Forms.TrackBar trackBarValue;
        private System.Windows.Forms.CheckBox cb16Bit;
        private System.Windows.Forms.NumericUpDown nudChannel16;
    }
}
