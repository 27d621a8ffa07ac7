/*
 * Builds a wizard dialog on the TSWizards base class, whose pages are registered by name when the
 * base raises LoadSteps and which opens at the page named Step1. The wizard keeps a start address,
 * 1 by default. SetDMXValue turns an offset from that address into an absolute channel and sends
 * it through the connection manager's GUI session, doing nothing while disconnected.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TSWizards;

namespace Lumos.GUI.DeviceAssistant
{
    public class DeviceAssistant : BaseWizard
    {
        private System.ComponentModel.IContainer components;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // panelStep
            // 
            this.panelStep.BackColor = System.Drawing.SystemColors.Control;
            this.panelStep.Location = new System.Drawing.Point(0, 66);
            this.panelStep.Size = new System.Drawing.Size(488, 249);
            // 
            // DeviceAssistant
            // 
            this.AllowClose = TSWizards.AllowClose.Ask;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(488, 355);
            this.FirstStepName = "Step1";
            this.Name = "DeviceAssistant";
            this.Text = "DeviceAssistant";
            this.LoadSteps += new System.EventHandler(this.DeviceAssistant_LoadSteps);
            this.ResumeLayout(false);

        }
        #endregion
        public DeviceAssistant()
        {
            InitializeComponent();


            this.StartAddress = 1;
        }

        public int StartAddress { get; set; }



        /// <summary>
        /// Adds rel to StartAddress with no range check, so StartAddress 1 and rel 3 give channel
        /// 4. The form's Text is passed as the third execute argument.
        /// </summary>
        public void SetDMXValue(int rel, int val)
        {
            if (Connection.ConnectionManager.getInstance().Connected)
            {
                org.symefen.lumos.Kernel.GUISession.IGUISession session = Connection.ConnectionManager.getInstance().GuiSession;
                org.symefen.lumos.Kernel.Command.ICommand cmd = session.getCommandInstance("Kernel", "setDMXChannel");
                int abs = this.StartAddress + rel;
                cmd.execute(new int[]{abs}, val, this.Text);
            }
        }

        private void DeviceAssistant_LoadSteps(object sender, EventArgs e)
        {
            // The key "Step1" must match the FirstStepName set in InitializeComponent.
            AddStep("Step1", new Step1());
            AddStep("StepSearchDB", new StepSearchDB());
            AddStep("StepConnect", new StepConnect());
            AddStep("StepBasics", new StepBasics());
            
            AddStep("FinishStep", new FinishStep());
        }


    }
}
