namespace LumosControls.Controls
{
    partial class ScenelistGroupIntelligentSettingsEditorControl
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.lgbPropertys = new LumosControls.Controls.LumosGroupBox();
            this.tlpPropertys = new System.Windows.Forms.TableLayoutPanel();
            this.lgbNumber = new LumosControls.Controls.LumosGroupBox();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.lMin = new LumosControls.Controls.LumosLabel();
            this.lnudMax = new LumosControls.Controls.LumosNumericUpDown();
            this.lMax = new LumosControls.Controls.LumosLabel();
            this.lnudMin = new LumosControls.Controls.LumosNumericUpDown();
            this.lgbSetting = new LumosControls.Controls.LumosGroupBox();
            this.lrbPropertys = new LumosControls.Controls.LumosRadioButton();
            this.lrbNumber = new LumosControls.Controls.LumosRadioButton();
            this.lrbName = new LumosControls.Controls.LumosRadioButton();
            this.lrbNone = new LumosControls.Controls.LumosRadioButton();
            this.lgbName = new LumosControls.Controls.LumosGroupBox();
            this.ltbName = new LumosControls.Controls.LumosTextBox_v2();
            this.lbOK = new LumosControls.Controls.LumosButton();
            this.tableLayoutPanel1.SuspendLayout();
            this.lgbPropertys.SuspendLayout();
            this.lgbNumber.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lnudMax)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lnudMin)).BeginInit();
            this.lgbSetting.SuspendLayout();
            this.lgbName.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
            this.tableLayoutPanel1.Controls.Add(this.lgbPropertys, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.lgbNumber, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.lgbSetting, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lgbName, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.lbOK, 1, 4);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(6, 6);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 5;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(426, 274);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // lgbPropertys
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.lgbPropertys, 2);
            this.lgbPropertys.Controls.Add(this.tlpPropertys);
            this.lgbPropertys.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lgbPropertys.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lgbPropertys.Location = new System.Drawing.Point(3, 260);
            this.lgbPropertys.Name = "lgbPropertys";
            this.lgbPropertys.Size = new System.Drawing.Size(420, 1);
            this.lgbPropertys.TabIndex = 5;
            this.lgbPropertys.TabStop = false;
            this.lgbPropertys.Text = "Propertys";
            // 
            // tlpPropertys
            // 
            this.tlpPropertys.AutoScroll = true;
            this.tlpPropertys.ColumnCount = 2;
            this.tlpPropertys.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpPropertys.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpPropertys.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpPropertys.Location = new System.Drawing.Point(3, 18);
            this.tlpPropertys.Name = "tlpPropertys";
            this.tlpPropertys.RowCount = 2;
            this.tlpPropertys.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpPropertys.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpPropertys.Size = new System.Drawing.Size(414, 0);
            this.tlpPropertys.TabIndex = 0;
            // 
            // lgbNumber
            // 
            this.lgbNumber.AutoSize = true;
            this.lgbNumber.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.SetColumnSpan(this.lgbNumber, 2);
            this.lgbNumber.Controls.Add(this.tableLayoutPanel2);
            this.lgbNumber.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lgbNumber.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lgbNumber.Location = new System.Drawing.Point(3, 181);
            this.lgbNumber.Name = "lgbNumber";
            this.lgbNumber.Size = new System.Drawing.Size(420, 73);
            this.lgbNumber.TabIndex = 3;
            this.lgbNumber.TabStop = false;
            this.lgbNumber.Text = "Number";
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.AutoSize = true;
            this.tableLayoutPanel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Controls.Add(this.lMin, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.lnudMax, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.lMax, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.lnudMin, 1, 0);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(3, 18);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 2;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(414, 52);
            this.tableLayoutPanel2.TabIndex = 5;
            // 
            // lMin
            // 
            this.lMin.AutoSize = true;
            this.lMin.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lMin.Location = new System.Drawing.Point(3, 0);
            this.lMin.Name = "lMin";
            this.lMin.Size = new System.Drawing.Size(32, 16);
            this.lMin.TabIndex = 0;
            this.lMin.Text = "Min:";
            // 
            // lnudMax
            // 
            this.lnudMax.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lnudMax.DecimalPlaces = 0;
            this.lnudMax.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lnudMax.Hexadecimal = false;
            this.lnudMax.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.lnudMax.Location = new System.Drawing.Point(38, 29);
            this.lnudMax.Maximum = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this.lnudMax.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.lnudMax.Name = "lnudMax";
            this.lnudMax.Size = new System.Drawing.Size(373, 20);
            this.lnudMax.TabIndex = 4;
            this.lnudMax.Text = "110";
            this.lnudMax.Value = new decimal(new int[] {
            110,
            0,
            0,
            0});
            // 
            // lMax
            // 
            this.lMax.AutoSize = true;
            this.lMax.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lMax.Location = new System.Drawing.Point(3, 26);
            this.lMax.Name = "lMax";
            this.lMax.Size = new System.Drawing.Size(32, 16);
            this.lMax.TabIndex = 1;
            this.lMax.Text = "Max";
            // 
            // lnudMin
            // 
            this.lnudMin.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lnudMin.DecimalPlaces = 0;
            this.lnudMin.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lnudMin.Hexadecimal = false;
            this.lnudMin.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.lnudMin.Location = new System.Drawing.Point(38, 3);
            this.lnudMin.Maximum = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this.lnudMin.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.lnudMin.Name = "lnudMin";
            this.lnudMin.SelectionLength = 1;
            this.lnudMin.Size = new System.Drawing.Size(373, 20);
            this.lnudMin.TabIndex = 3;
            this.lnudMin.Text = "100";
            this.lnudMin.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            // 
            // lgbSetting
            // 
            this.lgbSetting.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.SetColumnSpan(this.lgbSetting, 2);
            this.lgbSetting.Controls.Add(this.lrbPropertys);
            this.lgbSetting.Controls.Add(this.lrbNumber);
            this.lgbSetting.Controls.Add(this.lrbName);
            this.lgbSetting.Controls.Add(this.lrbNone);
            this.lgbSetting.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lgbSetting.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lgbSetting.Location = new System.Drawing.Point(3, 3);
            this.lgbSetting.Name = "lgbSetting";
            this.lgbSetting.Size = new System.Drawing.Size(420, 125);
            this.lgbSetting.TabIndex = 0;
            this.lgbSetting.TabStop = false;
            this.lgbSetting.Text = "Setting";
            // 
            // lrbPropertys
            // 
            this.lrbPropertys.AutoSize = true;
            this.lrbPropertys.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lrbPropertys.Location = new System.Drawing.Point(6, 99);
            this.lrbPropertys.Name = "lrbPropertys";
            this.lrbPropertys.Size = new System.Drawing.Size(84, 20);
            this.lrbPropertys.TabIndex = 3;
            this.lrbPropertys.Text = "Propertys";
            this.lrbPropertys.UseVisualStyleBackColor = true;
            this.lrbPropertys.CheckedChanged += new System.EventHandler(this.lrbPropertys_CheckedChanged);
            // 
            // lrbNumber
            // 
            this.lrbNumber.AutoSize = true;
            this.lrbNumber.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lrbNumber.Location = new System.Drawing.Point(6, 73);
            this.lrbNumber.Name = "lrbNumber";
            this.lrbNumber.Size = new System.Drawing.Size(74, 20);
            this.lrbNumber.TabIndex = 2;
            this.lrbNumber.Text = "Number";
            this.lrbNumber.UseVisualStyleBackColor = true;
            this.lrbNumber.CheckedChanged += new System.EventHandler(this.lrbNumber_CheckedChanged);
            // 
            // lrbName
            // 
            this.lrbName.AutoSize = true;
            this.lrbName.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lrbName.Location = new System.Drawing.Point(6, 47);
            this.lrbName.Name = "lrbName";
            this.lrbName.Size = new System.Drawing.Size(63, 20);
            this.lrbName.TabIndex = 1;
            this.lrbName.Text = "Name";
            this.lrbName.UseVisualStyleBackColor = true;
            this.lrbName.CheckedChanged += new System.EventHandler(this.lrbName_CheckedChanged);
            // 
            // lrbNone
            // 
            this.lrbNone.AutoSize = true;
            this.lrbNone.Checked = true;
            this.lrbNone.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lrbNone.Location = new System.Drawing.Point(6, 21);
            this.lrbNone.Name = "lrbNone";
            this.lrbNone.Size = new System.Drawing.Size(59, 20);
            this.lrbNone.TabIndex = 0;
            this.lrbNone.TabStop = true;
            this.lrbNone.Text = "None";
            this.lrbNone.UseVisualStyleBackColor = true;
            this.lrbNone.CheckedChanged += new System.EventHandler(this.lrbNone_CheckedChanged);
            // 
            // lgbName
            // 
            this.lgbName.AutoSize = true;
            this.lgbName.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.SetColumnSpan(this.lgbName, 2);
            this.lgbName.Controls.Add(this.ltbName);
            this.lgbName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lgbName.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lgbName.Location = new System.Drawing.Point(3, 134);
            this.lgbName.Name = "lgbName";
            this.lgbName.Size = new System.Drawing.Size(420, 41);
            this.lgbName.TabIndex = 1;
            this.lgbName.TabStop = false;
            this.lgbName.Text = "Name";
            // 
            // ltbName
            // 
            this.ltbName.Dock = System.Windows.Forms.DockStyle.Top;
            this.ltbName.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.ltbName.Location = new System.Drawing.Point(3, 18);
            this.ltbName.Name = "ltbName";
            this.ltbName.Size = new System.Drawing.Size(414, 20);
            this.ltbName.TabIndex = 0;
            this.ltbName.Text = "New";
            // 
            // lbOK
            // 
            this.lbOK.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbOK.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lbOK.Location = new System.Drawing.Point(329, 257);
            this.lbOK.Name = "lbOK";
            this.lbOK.Size = new System.Drawing.Size(94, 14);
            this.lbOK.TabIndex = 6;
            this.lbOK.Text = "OK";
            this.lbOK.UseVisualStyleBackColor = true;
            this.lbOK.Click += new System.EventHandler(this.lbOK_Click);
            // 
            // ScenelistGroupIntelligentSettingsEditorControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSize = true;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.Name = "ScenelistGroupIntelligentSettingsEditorControl";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Size = new System.Drawing.Size(438, 286);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.lgbPropertys.ResumeLayout(false);
            this.lgbNumber.ResumeLayout(false);
            this.lgbNumber.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lnudMax)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lnudMin)).EndInit();
            this.lgbSetting.ResumeLayout(false);
            this.lgbSetting.PerformLayout();
            this.lgbName.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private LumosControls.Controls.LumosGroupBox lgbPropertys;
        private LumosControls.Controls.LumosGroupBox lgbNumber;
        private LumosControls.Controls.LumosNumericUpDown lnudMax;
        private LumosControls.Controls.LumosNumericUpDown lnudMin;
        private LumosControls.Controls.LumosLabel lMax;
        private LumosControls.Controls.LumosLabel lMin;
        private LumosControls.Controls.LumosGroupBox lgbSetting;
        private LumosControls.Controls.LumosRadioButton lrbPropertys;
        private LumosControls.Controls.LumosRadioButton lrbNumber;
        private LumosControls.Controls.LumosRadioButton lrbName;
        private LumosControls.Controls.LumosRadioButton lrbNone;
        private LumosControls.Controls.LumosGroupBox lgbName;
        private LumosControls.Controls.LumosTextBox_v2 ltbName;
        private LumosControls.Controls.LumosButton lbOK;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.TableLayoutPanel tlpPropertys;
    }
}
