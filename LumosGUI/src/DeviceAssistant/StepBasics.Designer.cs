namespace Lumos.GUI.DeviceAssistant
{
    partial class StepBasics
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
            this.clbProperties = new System.Windows.Forms.CheckedListBox();
            this.labelProperties = new System.Windows.Forms.Label();
            this.labelDeviceName = new System.Windows.Forms.Label();
            this.labelVendor = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxAuthor = new System.Windows.Forms.TextBox();
            this.textBoxVendor = new System.Windows.Forms.TextBox();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // Description
            // 
            this.Description.Text = "Please enter Basic data and choose the Properties your Device has got";
            // 
            // clbProperties
            // 
            this.clbProperties.CheckOnClick = true;
            this.clbProperties.Items.AddRange(new object[] {
            "Shutter",
            "Dimmer",
            "Position",
            "Color"});
            this.clbProperties.Location = new System.Drawing.Point(53, 109);
            this.clbProperties.Name = "clbProperties";
            this.clbProperties.Size = new System.Drawing.Size(321, 124);
            this.clbProperties.TabIndex = 1;
            // 
            // labelProperties
            // 
            this.labelProperties.AutoSize = true;
            this.labelProperties.Location = new System.Drawing.Point(50, 93);
            this.labelProperties.Name = "labelProperties";
            this.labelProperties.Size = new System.Drawing.Size(57, 13);
            this.labelProperties.TabIndex = 2;
            this.labelProperties.Text = "Properties:";
            // 
            // labelDeviceName
            // 
            this.labelDeviceName.AutoSize = true;
            this.labelDeviceName.Location = new System.Drawing.Point(50, 8);
            this.labelDeviceName.Name = "labelDeviceName";
            this.labelDeviceName.Size = new System.Drawing.Size(75, 13);
            this.labelDeviceName.TabIndex = 3;
            this.labelDeviceName.Text = "Device Name:";
            // 
            // labelVendor
            // 
            this.labelVendor.AutoSize = true;
            this.labelVendor.Location = new System.Drawing.Point(50, 34);
            this.labelVendor.Name = "labelVendor";
            this.labelVendor.Size = new System.Drawing.Size(44, 13);
            this.labelVendor.TabIndex = 4;
            this.labelVendor.Text = "Vendor:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(50, 60);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(41, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Author:";
            // 
            // textBoxAuthor
            // 
            this.textBoxAuthor.Location = new System.Drawing.Point(135, 57);
            this.textBoxAuthor.Name = "textBoxAuthor";
            this.textBoxAuthor.Size = new System.Drawing.Size(239, 20);
            this.textBoxAuthor.TabIndex = 6;
            // 
            // textBoxVendor
            // 
            this.textBoxVendor.Location = new System.Drawing.Point(135, 31);
            this.textBoxVendor.Name = "textBoxVendor";
            this.textBoxVendor.Size = new System.Drawing.Size(239, 20);
            this.textBoxVendor.TabIndex = 7;
            // 
            // textBoxName
            // 
            this.textBoxName.Location = new System.Drawing.Point(135, 5);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new System.Drawing.Size(239, 20);
            this.textBoxName.TabIndex = 8;
            // 
            // StepBasics
            // 
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.textBoxVendor);
            this.Controls.Add(this.labelVendor);
            this.Controls.Add(this.textBoxAuthor);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.labelDeviceName);
            this.Controls.Add(this.clbProperties);
            this.Controls.Add(this.labelProperties);
            this.Name = "StepBasics";
            this.NextStep = "FinishStep";
            this.PreviousStep = "StepConnect";
            this.StepDescription = "Please enter Basic data and choose the Properties your Device has got";
            this.StepTitle = "Device Basic Data";
            this.ShowStep += new TSWizards.ShowStepEventHandler(this.StepChooseProperties_ShowStep);
            this.ResetStep += new System.EventHandler(this.StepChooseProperties_ResetStep);
            this.Controls.SetChildIndex(this.labelProperties, 0);
            this.Controls.SetChildIndex(this.clbProperties, 0);
            this.Controls.SetChildIndex(this.labelDeviceName, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.textBoxAuthor, 0);
            this.Controls.SetChildIndex(this.labelVendor, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            this.Controls.SetChildIndex(this.textBoxVendor, 0);
            this.Controls.SetChildIndex(this.textBoxName, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.CheckedListBox clbProperties;
        private System.Windows.Forms.Label labelProperties;
        private System.Windows.Forms.Label labelDeviceName;
        private System.Windows.Forms.Label labelVendor;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textBoxAuthor;
        private System.Windows.Forms.TextBox textBoxVendor;
        private System.Windows.Forms.TextBox textBoxName;
    }
}
