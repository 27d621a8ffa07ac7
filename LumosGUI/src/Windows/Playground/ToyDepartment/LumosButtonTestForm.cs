/*
 * Builds a window that lays out forty-five custom buttons in a nine-by-five grid filling the form,
 * so they can be compared side by side. Across the first row the text alignment steps from
 * top-left to bottom-right, with the fifth left at its default. The middle rows use defaults, and
 * the bottom row is disabled.
 */
using Lumos.GUI.BaseWindow;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Lumos.GUI.Windows.Playground.ToyDepartment
{
#pragma warning disable 1591

    /// <summary>
    /// All of its state is the grid panel and its buttons. They are built once in
    /// InitializeComponent, and no event handlers are attached.
    /// </summary>
    internal class LumosButtonTestForm : ToolWindow
    {
        /// <summary>
        /// Private, so only code inside this class can create the window. The fields stay null
        /// until InitializeComponent has run.
        /// </summary>
        private LumosButtonTestForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Layout is suspended while the rows, columns and buttons are added, then resumed without
        /// a forced pass. Dock Fill makes the sizes set here only starting values. Example: each
        /// cell is 111 pixels wide with a 3-pixel margin, giving 105. Eight columns take 888 of the
        /// 1008 pixels, leaving 120, so the last column's buttons are 114.
        /// </summary>
        void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.lumosButton1 = new LumosControls.Controls.LumosButton();
            this.lumosButton2 = new LumosControls.Controls.LumosButton();
            this.lumosButton3 = new LumosControls.Controls.LumosButton();
            this.lumosButton4 = new LumosControls.Controls.LumosButton();
            this.lumosButton5 = new LumosControls.Controls.LumosButton();
            this.lumosButton6 = new LumosControls.Controls.LumosButton();
            this.lumosButton7 = new LumosControls.Controls.LumosButton();
            this.lumosButton8 = new LumosControls.Controls.LumosButton();
            this.lumosButton9 = new LumosControls.Controls.LumosButton();
            this.lumosButton10 = new LumosControls.Controls.LumosButton();
            this.lumosButton11 = new LumosControls.Controls.LumosButton();
            this.lumosButton12 = new LumosControls.Controls.LumosButton();
            this.lumosButton13 = new LumosControls.Controls.LumosButton();
            this.lumosButton14 = new LumosControls.Controls.LumosButton();
            this.lumosButton15 = new LumosControls.Controls.LumosButton();
            this.lumosButton16 = new LumosControls.Controls.LumosButton();
            this.lumosButton17 = new LumosControls.Controls.LumosButton();
            this.lumosButton18 = new LumosControls.Controls.LumosButton();
            this.lumosButton19 = new LumosControls.Controls.LumosButton();
            this.lumosButton20 = new LumosControls.Controls.LumosButton();
            this.lumosButton21 = new LumosControls.Controls.LumosButton();
            this.lumosButton22 = new LumosControls.Controls.LumosButton();
            this.lumosButton23 = new LumosControls.Controls.LumosButton();
            this.lumosButton24 = new LumosControls.Controls.LumosButton();
            this.lumosButton25 = new LumosControls.Controls.LumosButton();
            this.lumosButton26 = new LumosControls.Controls.LumosButton();
            this.lumosButton27 = new LumosControls.Controls.LumosButton();
            this.lumosButton28 = new LumosControls.Controls.LumosButton();
            this.lumosButton29 = new LumosControls.Controls.LumosButton();
            this.lumosButton30 = new LumosControls.Controls.LumosButton();
            this.lumosButton31 = new LumosControls.Controls.LumosButton();
            this.lumosButton32 = new LumosControls.Controls.LumosButton();
            this.lumosButton33 = new LumosControls.Controls.LumosButton();
            this.lumosButton34 = new LumosControls.Controls.LumosButton();
            this.lumosButton35 = new LumosControls.Controls.LumosButton();
            this.lumosButton36 = new LumosControls.Controls.LumosButton();
            this.lumosButton37 = new LumosControls.Controls.LumosButton();
            this.lumosButton39 = new LumosControls.Controls.LumosButton();
            this.lumosButton38 = new LumosControls.Controls.LumosButton();
            this.lumosButton40 = new LumosControls.Controls.LumosButton();
            this.lumosButton42 = new LumosControls.Controls.LumosButton();
            this.lumosButton41 = new LumosControls.Controls.LumosButton();
            this.lumosButton43 = new LumosControls.Controls.LumosButton();
            this.lumosButton44 = new LumosControls.Controls.LumosButton();
            this.lumosButton45 = new LumosControls.Controls.LumosButton();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 9;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 11.11111F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 11.11111F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 11.11111F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 11.11111F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 11.11111F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 11.11111F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 11.11111F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 11.11111F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 11.11111F));
            this.tableLayoutPanel1.Controls.Add(this.lumosButton1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton2, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton3, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton4, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton5, 4, 0);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton6, 5, 0);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton7, 6, 0);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton8, 7, 0);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton9, 8, 0);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton10, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton11, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton12, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton13, 3, 1);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton14, 4, 1);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton15, 5, 1);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton16, 6, 1);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton17, 7, 1);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton18, 8, 1);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton19, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton20, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton21, 2, 2);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton22, 3, 2);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton23, 4, 2);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton24, 5, 2);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton25, 6, 2);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton26, 7, 2);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton27, 8, 2);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton28, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton29, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton30, 2, 3);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton31, 3, 3);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton32, 4, 3);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton33, 5, 3);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton34, 6, 3);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton35, 7, 3);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton36, 8, 3);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton37, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton39, 2, 4);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton38, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton40, 3, 4);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton42, 5, 4);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton41, 4, 4);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton43, 6, 4);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton44, 7, 4);
            this.tableLayoutPanel1.Controls.Add(this.lumosButton45, 8, 4);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 5;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(1008, 636);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // lumosButton1
            // 
            this.lumosButton1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton1.Location = new System.Drawing.Point(3, 3);
            this.lumosButton1.Name = "lumosButton1";
            this.lumosButton1.Size = new System.Drawing.Size(105, 121);
            this.lumosButton1.TabIndex = 1;
            this.lumosButton1.Text = "lumosButton1";
            this.lumosButton1.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.lumosButton1.UseVisualStyleBackColor = true;
            // 
            // lumosButton2
            // 
            this.lumosButton2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton2.Location = new System.Drawing.Point(114, 3);
            this.lumosButton2.Name = "lumosButton2";
            this.lumosButton2.Size = new System.Drawing.Size(105, 121);
            this.lumosButton2.TabIndex = 2;
            this.lumosButton2.Text = "lumosButton2";
            this.lumosButton2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.lumosButton2.UseVisualStyleBackColor = true;
            // 
            // lumosButton3
            // 
            this.lumosButton3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton3.Location = new System.Drawing.Point(225, 3);
            this.lumosButton3.Name = "lumosButton3";
            this.lumosButton3.Size = new System.Drawing.Size(105, 121);
            this.lumosButton3.TabIndex = 3;
            this.lumosButton3.Text = "lumosButton3";
            this.lumosButton3.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.lumosButton3.UseVisualStyleBackColor = true;
            // 
            // lumosButton4
            // 
            this.lumosButton4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton4.Location = new System.Drawing.Point(336, 3);
            this.lumosButton4.Name = "lumosButton4";
            this.lumosButton4.Size = new System.Drawing.Size(105, 121);
            this.lumosButton4.TabIndex = 4;
            this.lumosButton4.Text = "lumosButton4";
            this.lumosButton4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lumosButton4.UseVisualStyleBackColor = true;
            // 
            // lumosButton5
            // 
            this.lumosButton5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton5.Location = new System.Drawing.Point(447, 3);
            this.lumosButton5.Name = "lumosButton5";
            this.lumosButton5.Size = new System.Drawing.Size(105, 121);
            this.lumosButton5.TabIndex = 5;
            this.lumosButton5.Text = "lumosButton5";
            this.lumosButton5.UseVisualStyleBackColor = true;
            // 
            // lumosButton6
            // 
            this.lumosButton6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton6.Location = new System.Drawing.Point(558, 3);
            this.lumosButton6.Name = "lumosButton6";
            this.lumosButton6.Size = new System.Drawing.Size(105, 121);
            this.lumosButton6.TabIndex = 6;
            this.lumosButton6.Text = "lumosButton6";
            this.lumosButton6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lumosButton6.UseVisualStyleBackColor = true;
            // 
            // lumosButton7
            // 
            this.lumosButton7.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton7.Location = new System.Drawing.Point(669, 3);
            this.lumosButton7.Name = "lumosButton7";
            this.lumosButton7.Size = new System.Drawing.Size(105, 121);
            this.lumosButton7.TabIndex = 7;
            this.lumosButton7.Text = "lumosButton7";
            this.lumosButton7.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.lumosButton7.UseVisualStyleBackColor = true;
            // 
            // lumosButton8
            // 
            this.lumosButton8.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton8.Location = new System.Drawing.Point(780, 3);
            this.lumosButton8.Name = "lumosButton8";
            this.lumosButton8.Size = new System.Drawing.Size(105, 121);
            this.lumosButton8.TabIndex = 8;
            this.lumosButton8.Text = "lumosButton8";
            this.lumosButton8.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.lumosButton8.UseVisualStyleBackColor = true;
            // 
            // lumosButton9
            // 
            this.lumosButton9.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton9.Location = new System.Drawing.Point(891, 3);
            this.lumosButton9.Name = "lumosButton9";
            this.lumosButton9.Size = new System.Drawing.Size(114, 121);
            this.lumosButton9.TabIndex = 9;
            this.lumosButton9.Text = "lumosButton9";
            this.lumosButton9.TextAlign = System.Drawing.ContentAlignment.BottomRight;
            this.lumosButton9.UseVisualStyleBackColor = true;
            // 
            // lumosButton10
            // 
            this.lumosButton10.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton10.Location = new System.Drawing.Point(3, 130);
            this.lumosButton10.Name = "lumosButton10";
            this.lumosButton10.Size = new System.Drawing.Size(105, 121);
            this.lumosButton10.TabIndex = 10;
            this.lumosButton10.Text = "lumosButton10";
            this.lumosButton10.UseVisualStyleBackColor = true;
            // 
            // lumosButton11
            // 
            this.lumosButton11.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton11.Location = new System.Drawing.Point(114, 130);
            this.lumosButton11.Name = "lumosButton11";
            this.lumosButton11.Size = new System.Drawing.Size(105, 121);
            this.lumosButton11.TabIndex = 11;
            this.lumosButton11.Text = "lumosButton11";
            this.lumosButton11.UseVisualStyleBackColor = true;
            // 
            // lumosButton12
            // 
            this.lumosButton12.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton12.Location = new System.Drawing.Point(225, 130);
            this.lumosButton12.Name = "lumosButton12";
            this.lumosButton12.Size = new System.Drawing.Size(105, 121);
            this.lumosButton12.TabIndex = 12;
            this.lumosButton12.Text = "lumosButton12";
            this.lumosButton12.UseVisualStyleBackColor = true;
            // 
            // lumosButton13
            // 
            this.lumosButton13.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton13.Location = new System.Drawing.Point(336, 130);
            this.lumosButton13.Name = "lumosButton13";
            this.lumosButton13.Size = new System.Drawing.Size(105, 121);
            this.lumosButton13.TabIndex = 13;
            this.lumosButton13.Text = "lumosButton13";
            this.lumosButton13.UseVisualStyleBackColor = true;
            // 
            // lumosButton14
            // 
            this.lumosButton14.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton14.Location = new System.Drawing.Point(447, 130);
            this.lumosButton14.Name = "lumosButton14";
            this.lumosButton14.Size = new System.Drawing.Size(105, 121);
            this.lumosButton14.TabIndex = 14;
            this.lumosButton14.Text = "lumosButton14";
            this.lumosButton14.UseVisualStyleBackColor = true;
            // 
            // lumosButton15
            // 
            this.lumosButton15.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton15.Location = new System.Drawing.Point(558, 130);
            this.lumosButton15.Name = "lumosButton15";
            this.lumosButton15.Size = new System.Drawing.Size(105, 121);
            this.lumosButton15.TabIndex = 15;
            this.lumosButton15.Text = "lumosButton15";
            this.lumosButton15.UseVisualStyleBackColor = true;
            // 
            // lumosButton16
            // 
            this.lumosButton16.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton16.Location = new System.Drawing.Point(669, 130);
            this.lumosButton16.Name = "lumosButton16";
            this.lumosButton16.Size = new System.Drawing.Size(105, 121);
            this.lumosButton16.TabIndex = 16;
            this.lumosButton16.Text = "lumosButton16";
            this.lumosButton16.UseVisualStyleBackColor = true;
            // 
            // lumosButton17
            // 
            this.lumosButton17.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton17.Location = new System.Drawing.Point(780, 130);
            this.lumosButton17.Name = "lumosButton17";
            this.lumosButton17.Size = new System.Drawing.Size(105, 121);
            this.lumosButton17.TabIndex = 17;
            this.lumosButton17.Text = "lumosButton17";
            this.lumosButton17.UseVisualStyleBackColor = true;
            // 
            // lumosButton18
            // 
            this.lumosButton18.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton18.Location = new System.Drawing.Point(891, 130);
            this.lumosButton18.Name = "lumosButton18";
            this.lumosButton18.Size = new System.Drawing.Size(114, 121);
            this.lumosButton18.TabIndex = 18;
            this.lumosButton18.Text = "lumosButton18";
            this.lumosButton18.UseVisualStyleBackColor = true;
            // 
            // lumosButton19
            // 
            this.lumosButton19.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton19.Location = new System.Drawing.Point(3, 257);
            this.lumosButton19.Name = "lumosButton19";
            this.lumosButton19.Size = new System.Drawing.Size(105, 121);
            this.lumosButton19.TabIndex = 19;
            this.lumosButton19.Text = "lumosButton19";
            this.lumosButton19.UseVisualStyleBackColor = true;
            // 
            // lumosButton20
            // 
            this.lumosButton20.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton20.Location = new System.Drawing.Point(114, 257);
            this.lumosButton20.Name = "lumosButton20";
            this.lumosButton20.Size = new System.Drawing.Size(105, 121);
            this.lumosButton20.TabIndex = 20;
            this.lumosButton20.Text = "lumosButton20";
            this.lumosButton20.UseVisualStyleBackColor = true;
            // 
            // lumosButton21
            // 
            this.lumosButton21.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton21.Location = new System.Drawing.Point(225, 257);
            this.lumosButton21.Name = "lumosButton21";
            this.lumosButton21.Size = new System.Drawing.Size(105, 121);
            this.lumosButton21.TabIndex = 21;
            this.lumosButton21.Text = "lumosButton21";
            this.lumosButton21.UseVisualStyleBackColor = true;
            // 
            // lumosButton22
            // 
            this.lumosButton22.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton22.Location = new System.Drawing.Point(336, 257);
            this.lumosButton22.Name = "lumosButton22";
            this.lumosButton22.Size = new System.Drawing.Size(105, 121);
            this.lumosButton22.TabIndex = 22;
            this.lumosButton22.Text = "lumosButton22";
            this.lumosButton22.UseVisualStyleBackColor = true;
            // 
            // lumosButton23
            // 
            this.lumosButton23.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton23.Location = new System.Drawing.Point(447, 257);
            this.lumosButton23.Name = "lumosButton23";
            this.lumosButton23.Size = new System.Drawing.Size(105, 121);
            this.lumosButton23.TabIndex = 23;
            this.lumosButton23.Text = "lumosButton23";
            this.lumosButton23.UseVisualStyleBackColor = true;
            // 
            // lumosButton24
            // 
            this.lumosButton24.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton24.Location = new System.Drawing.Point(558, 257);
            this.lumosButton24.Name = "lumosButton24";
            this.lumosButton24.Size = new System.Drawing.Size(105, 121);
            this.lumosButton24.TabIndex = 24;
            this.lumosButton24.Text = "lumosButton24";
            this.lumosButton24.UseVisualStyleBackColor = true;
            // 
            // lumosButton25
            // 
            this.lumosButton25.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton25.Location = new System.Drawing.Point(669, 257);
            this.lumosButton25.Name = "lumosButton25";
            this.lumosButton25.Size = new System.Drawing.Size(105, 121);
            this.lumosButton25.TabIndex = 25;
            this.lumosButton25.Text = "lumosButton25";
            this.lumosButton25.UseVisualStyleBackColor = true;
            // 
            // lumosButton26
            // 
            this.lumosButton26.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton26.Location = new System.Drawing.Point(780, 257);
            this.lumosButton26.Name = "lumosButton26";
            this.lumosButton26.Size = new System.Drawing.Size(105, 121);
            this.lumosButton26.TabIndex = 26;
            this.lumosButton26.Text = "lumosButton26";
            this.lumosButton26.UseVisualStyleBackColor = true;
            // 
            // lumosButton27
            // 
            this.lumosButton27.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton27.Location = new System.Drawing.Point(891, 257);
            this.lumosButton27.Name = "lumosButton27";
            this.lumosButton27.Size = new System.Drawing.Size(114, 121);
            this.lumosButton27.TabIndex = 27;
            this.lumosButton27.Text = "lumosButton27";
            this.lumosButton27.UseVisualStyleBackColor = true;
            // 
            // lumosButton28
            // 
            this.lumosButton28.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton28.Location = new System.Drawing.Point(3, 384);
            this.lumosButton28.Name = "lumosButton28";
            this.lumosButton28.Size = new System.Drawing.Size(105, 121);
            this.lumosButton28.TabIndex = 28;
            this.lumosButton28.Text = "lumosButton28";
            this.lumosButton28.UseVisualStyleBackColor = true;
            // 
            // lumosButton29
            // 
            this.lumosButton29.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton29.Location = new System.Drawing.Point(114, 384);
            this.lumosButton29.Name = "lumosButton29";
            this.lumosButton29.Size = new System.Drawing.Size(105, 121);
            this.lumosButton29.TabIndex = 29;
            this.lumosButton29.Text = "lumosButton29";
            this.lumosButton29.UseVisualStyleBackColor = true;
            // 
            // lumosButton30
            // 
            this.lumosButton30.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton30.Location = new System.Drawing.Point(225, 384);
            this.lumosButton30.Name = "lumosButton30";
            this.lumosButton30.Size = new System.Drawing.Size(105, 121);
            this.lumosButton30.TabIndex = 30;
            this.lumosButton30.Text = "lumosButton30";
            this.lumosButton30.UseVisualStyleBackColor = true;
            // 
            // lumosButton31
            // 
            this.lumosButton31.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton31.Location = new System.Drawing.Point(336, 384);
            this.lumosButton31.Name = "lumosButton31";
            this.lumosButton31.Size = new System.Drawing.Size(105, 121);
            this.lumosButton31.TabIndex = 31;
            this.lumosButton31.Text = "lumosButton31";
            this.lumosButton31.UseVisualStyleBackColor = true;
            // 
            // lumosButton32
            // 
            this.lumosButton32.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton32.Location = new System.Drawing.Point(447, 384);
            this.lumosButton32.Name = "lumosButton32";
            this.lumosButton32.Size = new System.Drawing.Size(105, 121);
            this.lumosButton32.TabIndex = 32;
            this.lumosButton32.Text = "lumosButton32";
            this.lumosButton32.UseVisualStyleBackColor = true;
            // 
            // lumosButton33
            // 
            this.lumosButton33.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton33.Location = new System.Drawing.Point(558, 384);
            this.lumosButton33.Name = "lumosButton33";
            this.lumosButton33.Size = new System.Drawing.Size(105, 121);
            this.lumosButton33.TabIndex = 33;
            this.lumosButton33.Text = "lumosButton33";
            this.lumosButton33.UseVisualStyleBackColor = true;
            // 
            // lumosButton34
            // 
            this.lumosButton34.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton34.Location = new System.Drawing.Point(669, 384);
            this.lumosButton34.Name = "lumosButton34";
            this.lumosButton34.Size = new System.Drawing.Size(105, 121);
            this.lumosButton34.TabIndex = 34;
            this.lumosButton34.Text = "lumosButton34";
            this.lumosButton34.UseVisualStyleBackColor = true;
            // 
            // lumosButton35
            // 
            this.lumosButton35.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton35.Location = new System.Drawing.Point(780, 384);
            this.lumosButton35.Name = "lumosButton35";
            this.lumosButton35.Size = new System.Drawing.Size(105, 121);
            this.lumosButton35.TabIndex = 35;
            this.lumosButton35.Text = "lumosButton35";
            this.lumosButton35.UseVisualStyleBackColor = true;
            // 
            // lumosButton36
            // 
            this.lumosButton36.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton36.Location = new System.Drawing.Point(891, 384);
            this.lumosButton36.Name = "lumosButton36";
            this.lumosButton36.Size = new System.Drawing.Size(114, 121);
            this.lumosButton36.TabIndex = 36;
            this.lumosButton36.Text = "lumosButton36";
            this.lumosButton36.UseVisualStyleBackColor = true;
            // 
            // lumosButton37
            // 
            this.lumosButton37.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton37.Enabled = false;
            this.lumosButton37.Location = new System.Drawing.Point(3, 511);
            this.lumosButton37.Name = "lumosButton37";
            this.lumosButton37.Size = new System.Drawing.Size(105, 122);
            this.lumosButton37.TabIndex = 37;
            this.lumosButton37.Text = "lumosButton37";
            this.lumosButton37.UseVisualStyleBackColor = true;
            // 
            // lumosButton39
            // 
            this.lumosButton39.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton39.Enabled = false;
            this.lumosButton39.Location = new System.Drawing.Point(225, 511);
            this.lumosButton39.Name = "lumosButton39";
            this.lumosButton39.Size = new System.Drawing.Size(105, 122);
            this.lumosButton39.TabIndex = 39;
            this.lumosButton39.Text = "lumosButton39";
            this.lumosButton39.UseVisualStyleBackColor = true;
            // 
            // lumosButton38
            // 
            this.lumosButton38.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton38.Enabled = false;
            this.lumosButton38.Location = new System.Drawing.Point(114, 511);
            this.lumosButton38.Name = "lumosButton38";
            this.lumosButton38.Size = new System.Drawing.Size(105, 122);
            this.lumosButton38.TabIndex = 38;
            this.lumosButton38.Text = "lumosButton38";
            this.lumosButton38.UseVisualStyleBackColor = true;
            // 
            // lumosButton40
            // 
            this.lumosButton40.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton40.Enabled = false;
            this.lumosButton40.Location = new System.Drawing.Point(336, 511);
            this.lumosButton40.Name = "lumosButton40";
            this.lumosButton40.Size = new System.Drawing.Size(105, 122);
            this.lumosButton40.TabIndex = 40;
            this.lumosButton40.Text = "lumosButton40";
            this.lumosButton40.UseVisualStyleBackColor = true;
            // 
            // lumosButton42
            // 
            this.lumosButton42.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton42.Enabled = false;
            this.lumosButton42.Location = new System.Drawing.Point(558, 511);
            this.lumosButton42.Name = "lumosButton42";
            this.lumosButton42.Size = new System.Drawing.Size(105, 122);
            this.lumosButton42.TabIndex = 42;
            this.lumosButton42.Text = "lumosButton42";
            this.lumosButton42.UseVisualStyleBackColor = true;
            // 
            // lumosButton41
            // 
            this.lumosButton41.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton41.Enabled = false;
            this.lumosButton41.Location = new System.Drawing.Point(447, 511);
            this.lumosButton41.Name = "lumosButton41";
            this.lumosButton41.Size = new System.Drawing.Size(105, 122);
            this.lumosButton41.TabIndex = 41;
            this.lumosButton41.Text = "lumosButton41";
            this.lumosButton41.UseVisualStyleBackColor = true;
            // 
            // lumosButton43
            // 
            this.lumosButton43.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton43.Enabled = false;
            this.lumosButton43.Location = new System.Drawing.Point(669, 511);
            this.lumosButton43.Name = "lumosButton43";
            this.lumosButton43.Size = new System.Drawing.Size(105, 122);
            this.lumosButton43.TabIndex = 43;
            this.lumosButton43.Text = "lumosButton43";
            this.lumosButton43.UseVisualStyleBackColor = true;
            // 
            // lumosButton44
            // 
            this.lumosButton44.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton44.Enabled = false;
            this.lumosButton44.Location = new System.Drawing.Point(780, 511);
            this.lumosButton44.Name = "lumosButton44";
            this.lumosButton44.Size = new System.Drawing.Size(105, 122);
            this.lumosButton44.TabIndex = 44;
            this.lumosButton44.Text = "lumosButton44";
            this.lumosButton44.UseVisualStyleBackColor = true;
            // 
            // lumosButton45
            // 
            this.lumosButton45.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosButton45.Enabled = false;
            this.lumosButton45.Location = new System.Drawing.Point(891, 511);
            this.lumosButton45.Name = "lumosButton45";
            this.lumosButton45.Size = new System.Drawing.Size(114, 122);
            this.lumosButton45.TabIndex = 45;
            this.lumosButton45.Text = "lumosButton45";
            this.lumosButton45.UseVisualStyleBackColor = true;
            // 
            // LumosButtonTestForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(1008, 636);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "LumosButtonTestForm";
            this.Text = "LumosButtonTestForm";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Field order does not match the grid. Each button's cell comes only from the column and
        /// row passed to Controls.Add.
        /// </summary>
        private TableLayoutPanel tableLayoutPanel1;
        private LumosControls.Controls.LumosButton lumosButton1;
        private LumosControls.Controls.LumosButton lumosButton21;
        private LumosControls.Controls.LumosButton lumosButton22;
        private LumosControls.Controls.LumosButton lumosButton23;
        private LumosControls.Controls.LumosButton lumosButton24;
        private LumosControls.Controls.LumosButton lumosButton25;
        private LumosControls.Controls.LumosButton lumosButton2;
        private LumosControls.Controls.LumosButton lumosButton3;
        private LumosControls.Controls.LumosButton lumosButton4;
        private LumosControls.Controls.LumosButton lumosButton5;
        private LumosControls.Controls.LumosButton lumosButton6;
        private LumosControls.Controls.LumosButton lumosButton7;
        private LumosControls.Controls.LumosButton lumosButton8;
        private LumosControls.Controls.LumosButton lumosButton9;
        private LumosControls.Controls.LumosButton lumosButton10;
        private LumosControls.Controls.LumosButton lumosButton11;
        private LumosControls.Controls.LumosButton lumosButton12;
        private LumosControls.Controls.LumosButton lumosButton13;
        private LumosControls.Controls.LumosButton lumosButton14;
        private LumosControls.Controls.LumosButton lumosButton15;
        private LumosControls.Controls.LumosButton lumosButton16;
        private LumosControls.Controls.LumosButton lumosButton17;
        private LumosControls.Controls.LumosButton lumosButton18;
        private LumosControls.Controls.LumosButton lumosButton19;
        private LumosControls.Controls.LumosButton lumosButton20;
        private LumosControls.Controls.LumosButton lumosButton26;
        private LumosControls.Controls.LumosButton lumosButton27;
        private LumosControls.Controls.LumosButton lumosButton28;
        private LumosControls.Controls.LumosButton lumosButton29;
        private LumosControls.Controls.LumosButton lumosButton30;
        private LumosControls.Controls.LumosButton lumosButton31;
        private LumosControls.Controls.LumosButton lumosButton32;
        private LumosControls.Controls.LumosButton lumosButton33;
        private LumosControls.Controls.LumosButton lumosButton34;
        private LumosControls.Controls.LumosButton lumosButton35;
        private LumosControls.Controls.LumosButton lumosButton36;
        private LumosControls.Controls.LumosButton lumosButton37;
        private LumosControls.Controls.LumosButton lumosButton39;
        private LumosControls.Controls.LumosButton lumosButton38;
        private LumosControls.Controls.LumosButton lumosButton40;
        private LumosControls.Controls.LumosButton lumosButton42;
        private LumosControls.Controls.LumosButton lumosButton41;
        private LumosControls.Controls.LumosButton lumosButton43;
        private LumosControls.Controls.LumosButton lumosButton44;
        private LumosControls.Controls.LumosButton lumosButton45;
    }
}
