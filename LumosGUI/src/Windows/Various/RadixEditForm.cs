/*
 * Dialog that lets the user edit a Radix value inside a RadixControl, with OK and Cancel buttons
 * that close it with the matching DialogResult. The caller sets EditRadix before showing the
 * dialog and reads it back afterwards.
 */
using Lumos.GUI.BaseWindow;
using LumosLIB.Tools;
using I18n = LumosLIB.Tools.I18n;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Lumos.GUI.Windows.Various
{
    public class RadixEditForm : LumosForm
    {
        private LumosControls.Controls.LumosTextBox_v2 tbDescription;
        private TableLayoutPanel tableLayoutPanel3;
        private LumosControls.Controls.LumosButton buttonOK;
        private LumosControls.Controls.LumosButton buttonCancel;
        private TableLayoutPanel tableLayoutPanel2;
        private LumosControls.Controls.RadixControl radixControl1;
        private IContainer components = null;

        public RadixEditForm()
        {
            InitializeComponent();

            //Translate RadixEditForm
            TranslateForm();
        }

        /// <summary>
        /// Passes straight through to the embedded control; the form keeps no copy of its own.
        /// </summary>
        public org.symefen.lumos.Kernel.PropertyType.Radix EditRadix {
            get { return this.radixControl1.EditRadix; }
            set {
                this.radixControl1.EditRadix = value;
            }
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
        /// The radix control fills the top row of the outer table, and the buttons sit in a fixed
        /// 35 pixel strip below.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(RadixEditForm));
            this.tbDescription = new LumosControls.Controls.LumosTextBox_v2();
            this.tableLayoutPanel3 = new TableLayoutPanel();
            this.buttonOK = new LumosControls.Controls.LumosButton();
            this.buttonCancel = new LumosControls.Controls.LumosButton();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.radixControl1 = new LumosControls.Controls.RadixControl();
            this.tableLayoutPanel3.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tbDescription
            // 
            this.tbDescription.Dock = DockStyle.Fill;
            this.tbDescription.Location = new Point(3, 3);
            this.tbDescription.Multiline = true;
            this.tbDescription.Name = "tbDescription";
            this.tbDescription.ReadOnly = true;
            this.tbDescription.Size = new Size(37, 256);
            this.tbDescription.TabIndex = 2;
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.ColumnCount = 4;
            this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 81F));
            this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80F));
            this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80F));
            this.tableLayoutPanel3.Controls.Add(this.buttonOK, 2, 0);
            this.tableLayoutPanel3.Controls.Add(this.buttonCancel, 3, 0);
            this.tableLayoutPanel3.Dock = DockStyle.Fill;
            this.tableLayoutPanel3.Location = new Point(0, 506);
            this.tableLayoutPanel3.Margin = new Padding(0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 1;
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel3.Size = new Size(606, 35);
            this.tableLayoutPanel3.TabIndex = 3;
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Dock = DockStyle.Fill;
            this.buttonOK.Location = new Point(449, 3);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(74, 29);
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = "OK";
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Dock = DockStyle.Fill;
            this.buttonCancel.Location = new Point(529, 3);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(74, 29);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 1;
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel3, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.radixControl1, 0, 0);
            this.tableLayoutPanel2.Dock = DockStyle.Fill;
            this.tableLayoutPanel2.Location = new Point(0, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 2;
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 35F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel2.Size = new Size(606, 541);
            this.tableLayoutPanel2.TabIndex = 6;
            // 
            // radixControl1
            // 
            this.radixControl1.Color1 = Color.Blue;
            this.radixControl1.Color2 = Color.Red;
            this.radixControl1.Dock = DockStyle.Fill;
            this.radixControl1.Font = new Font("Microsoft Sans Serif", 13F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(0)));
            this.radixControl1.Location = new Point(0, 0);
            this.radixControl1.Margin = new Padding(0);
            this.radixControl1.Name = "radixControl1";
            this.radixControl1.Size = new Size(606, 506);
            this.radixControl1.TabIndex = 4;
            // 
            // RadixEditForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(606, 541);
            this.Controls.Add(this.tableLayoutPanel2);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "RadixEditForm";
            this.ShowInTaskbar = false;
            this.Text = "RadixEditForm";
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private bool IsInitTranslated { get; set; }

        /// <summary>
        /// On failure the warning is logged, the buttons keep their designer text and
        /// IsInitTranslated stays false.
        /// </summary>
        private void TranslateForm()
        {
            try
            {
                this.buttonOK.Text = I18n.T._p("RadixEditForm.buttonOK.Text", "OK");
                this.buttonCancel.Text = I18n.T._p("RadixEditForm.buttonCancel.Text", "Cancel");
                IsInitTranslated = true;
            }
            catch (Exception ex)
            {
                log.Warn("Unable to Translate Form: {0}", ex, ex.Message);
            }
        }
    }
}
