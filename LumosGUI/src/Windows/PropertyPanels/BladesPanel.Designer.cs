namespace Lumos.GUI.Windows.PropertyPanels
{
    partial class BladesPanel
    {
        #region Private Methoden

        /// <summary>
        /// Die nicht mehr benötigten Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BladesPanel));
            this.bladesControl = new LumosControls.FanningControls.BladesControl();
            this.SuspendLayout();
            this.panel = new System.Windows.Forms.Panel();
            // 
            // panel
            // 
            this.panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel.Name = "panel";
            this.panel.Enabled = false;
            // 
            // bladesControl
            // 
            this.bladesControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.bladesControl.Location = new System.Drawing.Point(0, 0);
            this.bladesControl.Name = "bladesControl";
            this.bladesControl.Size = new System.Drawing.Size(293, 244);
            this.bladesControl.TabIndex = 0;
            this.bladesControl.Enabled = false;
            this.panel.Controls.Add(bladesControl);
            // 
            // BladesPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(293, 244);
            this.Controls.Add(this.panel);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(0, 0);
            this.MainFormMenu = LumosLIB.GUI.Windows.MenuType.Windows;
            this.MenuIconKey = "ShutterBlade";
            this.Name = "BladesPanel";
            this.TabText = "Blades";
            this.Text = "Blades";
            this.ResumeLayout(false);

        }

        #endregion
        #endregion

        #region Vom Designer verwaltete Felder

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel panel;

        #endregion
    }
}
