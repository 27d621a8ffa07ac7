/*
 * Shows the exit confirmation dialog, with a collapsible group of shutdown options whose open or
 * closed state is saved in the GUI settings under the form name plus "_showOptions". Each option
 * is read as a nullable bool that is null while its checkbox is disabled, so callers can tell "not
 * offered" apart from "unchecked". The close-session option depends on the kernel option: checking
 * shutdown disables the close-session checkbox and makes CloseSession report true. Setting an
 * option to null leaves its checkbox as it was.
 */
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Settings;
using LumosLIB.Tools;
using I18n = LumosLIB.Tools.I18n;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using Lumos.GUI.Properties;

namespace Lumos.GUI.Windows.Various
{
    public class ProgramExitForm : LumosForm
    {
        /// <summary>
        /// Holds the caller's choice for close-session separately, because the checkbox's own
        /// Enabled flag is also turned off while shutdown is checked.
        /// </summary>
        private bool _closeSessionEnabled;
        private LumosControls.Controls.LumosGroupBox gbOptions;
        private LumosControls.Controls.LumosCheckBox cbCloseSession;
        private LumosControls.Controls.LumosCheckBox cbFreeze;
        private LumosControls.Controls.LumosCheckBox cbShutDownKernel;
        private LumosControls.Controls.LumosCheckBox cbSaveProject;
        private LumosControls.Controls.ChevronButton bShowHideOptions;
        private LumosControls.Controls.LumosLabel label1;
        private LumosControls.Controls.LumosButton bYes;
        private LumosControls.Controls.LumosButton bNo;
        private PictureBox pictureBox1;
        private IContainer components = null;

        public ProgramExitForm()
        {
            InitializeComponent();

            //Translate ProgramExitForm
            TranslateForm();
        }

        /// <summary>
        /// The designer layout starts with the group visible, so HideOptions collapses it first and
        /// the saved flag is then applied to the chevron.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            HideOptions();
            bool expanded = SettingsManager.getInstance().getUnregisteredGuiSetting(this.Name + "_showOptions", false);
            bShowHideOptions.Expanded = expanded;
        }

        /// <summary>
        /// Returns null whenever the checkbox is disabled, even if it is checked.
        /// </summary>
        public bool? ShutdownKernel
        {
            get
            {
                return ShutdownKernelEnabled ? cbShutDownKernel.Checked : (bool?)null;
            }
            set
            {
                if (value != null)
                    cbShutDownKernel.Checked = value.Value;
            }
        }

        public bool ShutdownKernelEnabled
        {
            get
            {
                return cbShutDownKernel.Enabled;
            }
            set
            {
                cbShutDownKernel.Enabled = value;
            }
        }

        /// <summary>
        /// Shutdown wins: with shutdown checked this returns true even if CloseSessionEnabled is
        /// false or the box is unchecked.
        /// </summary>
        public bool? CloseSession
        {
            get
            {
                // Closing the session in case of a shutdown is required, return true
                if (ShutdownKernel == true)
                {
                    return true;
                }

                return CloseSessionEnabled ? cbCloseSession.Checked : (bool?)null;
            }
            set
            {
                if (value != null)
                    cbCloseSession.Checked = value.Value;
            }
        }

        /// <summary>
        /// The setter also recomputes the checkbox's enabled state, so it can be set before or
        /// after ShutdownKernel with the same result.
        /// </summary>
        public bool CloseSessionEnabled
        {
            get
            {
                return _closeSessionEnabled;
            }
            set
            {
                _closeSessionEnabled = value;
                SetCloseSessionEnabledCheckboxEnabledState();
            }
        }

        public bool? FreezeOnClose
        {
            get
            {
                return FreezeOnCloseEnabled ? cbFreeze.Checked : (bool?)null;
            }
            set
            {
                if (value != null)
                    cbFreeze.Checked = value.Value;
            }
        }

        public bool FreezeOnCloseEnabled
        {
            get
            {
                return cbFreeze.Enabled;
            }
            set
            {
                cbFreeze.Enabled = value;
            }
        }

        public bool? SaveProject
        {
            get
            {
                return SaveProjectEnabled ? cbSaveProject.Checked : (bool?)null;
            }
            set
            {
                if (value != null)
                    cbSaveProject.Checked = value.Value;
            }
        }

        public bool SaveProjectEnabled
        {
            get
            {
                return cbSaveProject.Enabled;
            }
            set
            {
                cbSaveProject.Enabled = value;
            }
        }

        /// <summary>
        /// Resizes the form to match the chevron and stores the new state, so the next dialog opens
        /// the same way.
        /// </summary>
        private void bShowHideOptions_ExpandedChanged(object sender, EventArgs e)
        {
            if (!bShowHideOptions.Expanded)
                HideOptions();
            else
                ShowOptions();

            SettingsManager.getInstance().setUnregisteredGuiSetting(this.Name + "_showOptions", bShowHideOptions.Expanded);
        }

        /// <summary>
        /// The Visible guard pairs each height change with one toggle; the form grows by the group
        /// height (118 in the designer) only once, however often this is called.
        /// </summary>
        private void ShowOptions()
        {
            if (!gbOptions.Visible)
            {
                this.Height += gbOptions.Height;
                gbOptions.Visible = true;
                bShowHideOptions.Text = I18n.T._("Hide shutdown options");
            }
        }

        /// <summary>
        /// Same guard as ShowOptions, so repeated calls shrink the form only once.
        /// </summary>
        private void HideOptions()
        {
            if (gbOptions.Visible)
            {
                gbOptions.Visible = false;

                this.Height -= gbOptions.Height;
                bShowHideOptions.Text = I18n.T._("Show shutdown options");
            }
        }

        private void cbShutDownKernel_CheckedChanged(object sender, EventArgs e)
        {
            SetCloseSessionEnabledCheckboxEnabledState();
        }

        private void cbShutDownKernel_EnabledChanged(object sender, EventArgs e)
        {
            SetCloseSessionEnabledCheckboxEnabledState();
        }

        /// <summary>
        /// Example: CloseSessionEnabled true and shutdown checked gives a disabled checkbox, though
        /// CloseSession still reports true.
        /// </summary>
        private void SetCloseSessionEnabledCheckboxEnabledState()
        {
            cbCloseSession.Enabled = CloseSessionEnabled && ShutdownKernel != true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the options group sits at y 149 and is 118 high, which is the amount
        /// ShowOptions and HideOptions add to or take from the form height.
        /// </summary>
        private void InitializeComponent()
        {
            this.gbOptions = new LumosControls.Controls.LumosGroupBox();
            this.cbCloseSession = new LumosControls.Controls.LumosCheckBox();
            this.cbFreeze = new LumosControls.Controls.LumosCheckBox();
            this.cbShutDownKernel = new LumosControls.Controls.LumosCheckBox();
            this.cbSaveProject = new LumosControls.Controls.LumosCheckBox();
            this.bShowHideOptions = new LumosControls.Controls.ChevronButton();
            this.label1 = new LumosControls.Controls.LumosLabel();
            this.bYes = new LumosControls.Controls.LumosButton();
            this.bNo = new LumosControls.Controls.LumosButton();
            this.pictureBox1 = new PictureBox();
            this.gbOptions.SuspendLayout();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // gbOptions
            // 
            this.gbOptions.Controls.Add(this.cbCloseSession);
            this.gbOptions.Controls.Add(this.cbFreeze);
            this.gbOptions.Controls.Add(this.cbShutDownKernel);
            this.gbOptions.Controls.Add(this.cbSaveProject);
            this.gbOptions.Location = new Point(12, 149);
            this.gbOptions.Name = "gbOptions";
            this.gbOptions.Size = new Size(424, 118);
            this.gbOptions.TabIndex = 0;
            this.gbOptions.TabStop = false;
            this.gbOptions.Text = "Shutdown options";
            // 
            // cbCloseSession
            // 
            this.cbCloseSession.AutoSize = true;
            this.cbCloseSession.Location = new Point(6, 88);
            this.cbCloseSession.Name = "cbCloseSession";
            this.cbCloseSession.Size = new Size(92, 17);
            this.cbCloseSession.TabIndex = 3;
            this.cbCloseSession.Text = "Close Session";
            this.cbCloseSession.UseVisualStyleBackColor = true;
            // 
            // cbFreeze
            // 
            this.cbFreeze.AutoSize = true;
            this.cbFreeze.Location = new Point(6, 65);
            this.cbFreeze.Name = "cbFreeze";
            this.cbFreeze.Size = new Size(131, 17);
            this.cbFreeze.TabIndex = 2;
            this.cbFreeze.Text = "Keep last DMX values";
            this.cbFreeze.UseVisualStyleBackColor = true;
            // 
            // cbShutDownKernel
            // 
            this.cbShutDownKernel.AutoSize = true;
            this.cbShutDownKernel.Location = new Point(6, 42);
            this.cbShutDownKernel.Name = "cbShutDownKernel";
            this.cbShutDownKernel.Size = new Size(107, 17);
            this.cbShutDownKernel.TabIndex = 1;
            this.cbShutDownKernel.Text = "Shutdown Kernel";
            this.cbShutDownKernel.UseVisualStyleBackColor = true;
            this.cbShutDownKernel.CheckedChanged += new EventHandler(this.cbShutDownKernel_CheckedChanged);
            this.cbShutDownKernel.EnabledChanged += new EventHandler(this.cbShutDownKernel_EnabledChanged);
            // 
            // cbSaveProject
            // 
            this.cbSaveProject.AutoSize = true;
            this.cbSaveProject.Location = new Point(6, 19);
            this.cbSaveProject.Name = "cbSaveProject";
            this.cbSaveProject.Size = new Size(86, 17);
            this.cbSaveProject.TabIndex = 0;
            this.cbSaveProject.Text = "Save project";
            this.cbSaveProject.UseVisualStyleBackColor = true;
            // 
            // bShowHideOptions
            // 
            this.bShowHideOptions.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.bShowHideOptions.Location = new Point(12, 274);
            this.bShowHideOptions.Name = "bShowHideOptions";
            this.bShowHideOptions.Size = new Size(230, 23);
            this.bShowHideOptions.TabIndex = 1;
            this.bShowHideOptions.Text = "Hide shutdown options";
            this.bShowHideOptions.UseVisualStyleBackColor = true;
            this.bShowHideOptions.ExpandedChanged += new EventHandler(this.bShowHideOptions_ExpandedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Microsoft Sans Serif", 18.25F);
            this.label1.Location = new Point(90, 36);
            this.label1.Name = "label1";
            this.label1.Size = new Size(300, 100);
            this.label1.MinimumSize = new Size(200, 50);
            this.label1.TabIndex = 2;
            this.label1.Text = "Really close \r\nBrisaBex 3 GUI?";
            // 
            // bYes
            // 
            this.bYes.DialogResult = DialogResult.Yes;
            this.bYes.Location = new Point(280, 111);
            this.bYes.Name = "bYes";
            this.bYes.Size = new Size(75, 23);
            this.bYes.TabIndex = 3;
            this.bYes.Text = "Yes";
            this.bYes.UseVisualStyleBackColor = true;
            // 
            // bNo
            // 
            this.bNo.DialogResult = DialogResult.No;
            this.bNo.Location = new Point(361, 111);
            this.bNo.Name = "bNo";
            this.bNo.Size = new Size(75, 23);
            this.bNo.TabIndex = 4;
            this.bNo.Text = "No";
            this.bNo.UseVisualStyleBackColor = true;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ResourceImages64.question;
            this.pictureBox1.Location = new Point(12, 34);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(64, 64);
            this.pictureBox1.TabIndex = 5;
            this.pictureBox1.TabStop = false;
            // 
            // ProgramExitForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(448, 309);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.bNo);
            this.Controls.Add(this.bYes);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.bShowHideOptions);
            this.Controls.Add(this.gbOptions);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "ProgramExitForm";
            this.Text = "Really close?";
            this.gbOptions.ResumeLayout(false);
            this.gbOptions.PerformLayout();
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private bool IsInitTranslated { get; set; }

        /// <summary>
        /// Replaces designer texts with translated ones, using the English texts as fallbacks; if
        /// any lookup throws, the warning is logged, the rest keep their designer text and
        /// IsInitTranslated stays false.
        /// </summary>
        private void TranslateForm()
        {
            try
            {
                this.gbOptions.Text = I18n.T._p("ProgramExitForm.gbOptions.Text", "Shutdown options");
                this.cbCloseSession.Text = I18n.T._p("ProgramExitForm.cbCloseSession.Text", "Close Session");
                this.cbFreeze.Text = I18n.T._p("ProgramExitForm.cbFreeze.Text", "Keep last DMX values");
                this.cbShutDownKernel.Text = I18n.T._p("ProgramExitForm.cbShutDownKernel.Text", "Shutdown Kernel");
                this.cbSaveProject.Text = I18n.T._p("ProgramExitForm.cbSaveProject.Text", "Save project");
                // Later changes to the chevron's text come from ShowOptions and HideOptions
                // instead.
                this.bShowHideOptions.Text = I18n.T._p("ProgramExitForm.bShowHideOptions.Text", "Hide shutdown options");
                this.label1.Text = I18n.T._p("ProgramExitForm.label1.Text", "Really close \r\nBrisaBex 3 GUI?");
                this.bYes.Text = I18n.T._p("ProgramExitForm.bYes.Text", "Yes");
                this.bNo.Text = I18n.T._p("ProgramExitForm.bNo.Text", "No");
                this.Text = I18n.T._p("ProgramExitForm.Text", "Really close?");
                IsInitTranslated = true;
            }
            catch (Exception ex)
            {
                log.Warn("Unable to Translate Form: {0}", ex, ex.Message);
            }
        }
    }
}
