/*
 * Builds the wizard's opening page, which shows a welcome description and title and names
 * "StepSearchDB" as the step that follows.
 */
using System.ComponentModel;
namespace Lumos.GUI.DeviceAssistant
{
    public class Step1 : TSWizards.BaseExteriorStep
    {
        private IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region [   Component Designer generated code   ]

        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.Description.Size = new System.Drawing.Size(308, 119);
            this.Description.Text = "Welcome to the DMXControl 3 DDF Wizard. This Wizard helps you to find or create" +
                                    " a DDF for your device. At the End you are able to upload the DDF to share it " +
                                    "with others.";

            this.Name = "Step1";
            this.NextStep = "StepSearchDB";
            this.StepDescription = "Welcome to the DMXControl 3 DDF Wizard. This Wizard helps you to find or" +
                                   " create a DDF for your device. At the End you are able to upload the DDF" +
                                   " to share it with others.";
            this.StepTitle = "DDF Wizard";
            this.ResumeLayout(false);
        }
        #endregion

        public Step1()
        {
            // Sets the texts and the next-step link, which the page needs before it is shown.
            InitializeComponent();
        }
    }
}
