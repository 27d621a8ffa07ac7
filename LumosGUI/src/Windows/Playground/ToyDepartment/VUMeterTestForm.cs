/*
 * Shows sixteen VUMeter controls in a 4×4 grid and animates them from the clock. The constructor
 * builds the grid, then starts a loop that writes each meter's Value until the form is disposed,
 * idling while the form is hidden.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Lumos.GUI.BaseWindow;
using LumosControls.Controls;

namespace Lumos.GUI.Windows.Playground.ToyDepartment
{
    class VUMeterTestForm : ToolWindow
    {
        private TableLayoutPanel tableLayoutPanel1;
        private VUMeter vuMeter16;
        private VUMeter vuMeter15;
        private VUMeter vuMeter14;
        private VUMeter vuMeter13;
        private VUMeter vuMeter12;
        private VUMeter vuMeter11;
        private VUMeter vuMeter10;
        private VUMeter vuMeter9;
        private VUMeter vuMeter8;
        private VUMeter vuMeter7;
        private VUMeter vuMeter6;
        private VUMeter vuMeter5;
        private VUMeter vuMeter4;
        private VUMeter vuMeter3;
        private VUMeter vuMeter2;
        private VUMeter vuMeter1;

        private VUMeterTestForm()
        {
            InitializeComponent();
            // LongRunning suits a loop that blocks on Sleep for the form's whole life.
            var loop = new Task(() =>
                {
                    while (!IsDisposed)
                    {
                        if (Visible)
                        {
                            // Every child of the panel must be a VUMeter, since foreach casts each
                            // one.
                            foreach (VUMeter vuMeter in tableLayoutPanel1.Controls)
                            {
                                // Sawtooth over each 10 s of clock time, running from -0.2 up to
                                // 1.3; e.g. 7.5 s into the cycle gives 0.75*1.5 = 1.125, minus 0.2
                                // = 0.925.
                                vuMeter.Value = ((float)(DateTime.Now.TimeOfDay.TotalMilliseconds / 1000 % 10 / 10 * 1.5) - 0.2f);
                                Thread.Sleep(5);
                            }
                        }
                        else Thread.Sleep(1000);
                    }
                }, TaskCreationOptions.LongRunning);
            loop.Start();
        }

        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.vuMeter16 = new LumosControls.Controls.VUMeter();
            this.vuMeter15 = new LumosControls.Controls.VUMeter();
            this.vuMeter14 = new LumosControls.Controls.VUMeter();
            this.vuMeter13 = new LumosControls.Controls.VUMeter();
            this.vuMeter12 = new LumosControls.Controls.VUMeter();
            this.vuMeter11 = new LumosControls.Controls.VUMeter();
            this.vuMeter10 = new LumosControls.Controls.VUMeter();
            this.vuMeter9 = new LumosControls.Controls.VUMeter();
            this.vuMeter8 = new LumosControls.Controls.VUMeter();
            this.vuMeter7 = new LumosControls.Controls.VUMeter();
            this.vuMeter6 = new LumosControls.Controls.VUMeter();
            this.vuMeter5 = new LumosControls.Controls.VUMeter();
            this.vuMeter4 = new LumosControls.Controls.VUMeter();
            this.vuMeter3 = new LumosControls.Controls.VUMeter();
            this.vuMeter2 = new LumosControls.Controls.VUMeter();
            this.vuMeter1 = new LumosControls.Controls.VUMeter();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 4;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16.66667F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 27.77778F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 27.77778F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 27.77778F));
            this.tableLayoutPanel1.Controls.Add(this.vuMeter16, 3, 3);
            this.tableLayoutPanel1.Controls.Add(this.vuMeter15, 2, 3);
            this.tableLayoutPanel1.Controls.Add(this.vuMeter14, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.vuMeter13, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.vuMeter12, 3, 2);
            this.tableLayoutPanel1.Controls.Add(this.vuMeter11, 2, 2);
            this.tableLayoutPanel1.Controls.Add(this.vuMeter10, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.vuMeter9, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.vuMeter8, 3, 1);
            this.tableLayoutPanel1.Controls.Add(this.vuMeter7, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.vuMeter6, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.vuMeter5, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.vuMeter4, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.vuMeter3, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.vuMeter2, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.vuMeter1, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 160F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(1609, 626);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // vuMeter16
            // 
            this.vuMeter16.AxisLabel = new double[] {
        0D,
        0.25D,
        0.5D,
        0.75D,
        0.9D,
        1D};
            this.vuMeter16.CriticalAxisLowerLabel = new double[] {
        -0.2D};
            this.vuMeter16.CriticalAxisUpperLabel = new double[] {
        1.2D};
            this.vuMeter16.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vuMeter16.Location = new System.Drawing.Point(1163, 473);
            this.vuMeter16.Name = "vuMeter16";
            this.vuMeter16.Size = new System.Drawing.Size(443, 150);
            this.vuMeter16.TabIndex = 16;
            this.vuMeter16.Text = "vuMeter16";
            // 
            // vuMeter15
            // 
            this.vuMeter15.AxisLabel = new double[] {
        0D,
        0.25D,
        0.5D,
        0.75D,
        0.9D,
        1D};
            this.vuMeter15.CriticalAxisLowerLabel = new double[] {
        -0.2D};
            this.vuMeter15.CriticalAxisUpperLabel = new double[] {
        1.2D};
            this.vuMeter15.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vuMeter15.Location = new System.Drawing.Point(717, 473);
            this.vuMeter15.Name = "vuMeter15";
            this.vuMeter15.Size = new System.Drawing.Size(440, 150);
            this.vuMeter15.TabIndex = 15;
            this.vuMeter15.Text = "vuMeter15";
            // 
            // vuMeter14
            // 
            this.vuMeter14.AxisLabel = new double[] {
        0D,
        0.25D,
        0.5D,
        0.75D,
        0.9D,
        1D};
            this.vuMeter14.CriticalAxisLowerLabel = new double[] {
        -0.2D};
            this.vuMeter14.CriticalAxisUpperLabel = new double[] {
        1.2D};
            this.vuMeter14.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vuMeter14.Location = new System.Drawing.Point(271, 473);
            this.vuMeter14.Name = "vuMeter14";
            this.vuMeter14.Size = new System.Drawing.Size(440, 150);
            this.vuMeter14.TabIndex = 14;
            this.vuMeter14.Text = "vuMeter14";
            // 
            // vuMeter13
            // 
            this.vuMeter13.AxisLabel = new double[] {
        0D,
        0.25D,
        0.5D,
        0.75D,
        0.9D,
        1D};
            this.vuMeter13.CriticalAxisLowerLabel = new double[] {
        -0.2D};
            this.vuMeter13.CriticalAxisUpperLabel = new double[] {
        1.2D};
            this.vuMeter13.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vuMeter13.Location = new System.Drawing.Point(3, 473);
            this.vuMeter13.Name = "vuMeter13";
            this.vuMeter13.Size = new System.Drawing.Size(262, 150);
            this.vuMeter13.TabIndex = 13;
            this.vuMeter13.Text = "vuMeter13";
            // 
            // vuMeter12
            // 
            this.vuMeter12.AxisLabel = new double[] {
        0D,
        0.25D,
        0.5D,
        0.75D,
        0.9D,
        1D};
            this.vuMeter12.CriticalAxisLowerLabel = new double[] {
        -0.2D};
            this.vuMeter12.CriticalAxisUpperLabel = new double[] {
        1.2D};
            this.vuMeter12.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vuMeter12.Location = new System.Drawing.Point(1163, 318);
            this.vuMeter12.Name = "vuMeter12";
            this.vuMeter12.Size = new System.Drawing.Size(443, 149);
            this.vuMeter12.TabIndex = 12;
            this.vuMeter12.Text = "vuMeter12";
            // 
            // vuMeter11
            // 
            this.vuMeter11.AxisLabel = new double[] {
        0D,
        0.25D,
        0.5D,
        0.75D,
        0.9D,
        1D};
            this.vuMeter11.CriticalAxisLowerLabel = new double[] {
        -0.2D};
            this.vuMeter11.CriticalAxisUpperLabel = new double[] {
        1.2D};
            this.vuMeter11.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vuMeter11.Location = new System.Drawing.Point(717, 318);
            this.vuMeter11.Name = "vuMeter11";
            this.vuMeter11.Size = new System.Drawing.Size(440, 149);
            this.vuMeter11.TabIndex = 11;
            this.vuMeter11.Text = "vuMeter11";
            // 
            // vuMeter10
            // 
            this.vuMeter10.AxisLabel = new double[] {
        0D,
        0.25D,
        0.5D,
        0.75D,
        0.9D,
        1D};
            this.vuMeter10.CriticalAxisLowerLabel = new double[] {
        -0.2D};
            this.vuMeter10.CriticalAxisUpperLabel = new double[] {
        1.2D};
            this.vuMeter10.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vuMeter10.Location = new System.Drawing.Point(271, 318);
            this.vuMeter10.Name = "vuMeter10";
            this.vuMeter10.Size = new System.Drawing.Size(440, 149);
            this.vuMeter10.TabIndex = 10;
            this.vuMeter10.Text = "vuMeter10";
            // 
            // vuMeter9
            // 
            this.vuMeter9.AxisLabel = new double[] {
        0D,
        0.25D,
        0.5D,
        0.75D,
        0.9D,
        1D};
            this.vuMeter9.CriticalAxisLowerLabel = new double[] {
        -0.2D};
            this.vuMeter9.CriticalAxisUpperLabel = new double[] {
        1.2D};
            this.vuMeter9.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vuMeter9.Location = new System.Drawing.Point(3, 318);
            this.vuMeter9.Name = "vuMeter9";
            this.vuMeter9.Size = new System.Drawing.Size(262, 149);
            this.vuMeter9.TabIndex = 9;
            this.vuMeter9.Text = "vuMeter9";
            // 
            // vuMeter8
            // 
            this.vuMeter8.AxisLabel = new double[] {
        0D,
        0.25D,
        0.5D,
        0.75D,
        0.9D,
        1D};
            this.vuMeter8.CriticalAxisLowerLabel = new double[] {
        -0.2D};
            this.vuMeter8.CriticalAxisUpperLabel = new double[] {
        1.2D};
            this.vuMeter8.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vuMeter8.Location = new System.Drawing.Point(1163, 163);
            this.vuMeter8.Name = "vuMeter8";
            this.vuMeter8.Size = new System.Drawing.Size(443, 149);
            this.vuMeter8.TabIndex = 8;
            this.vuMeter8.Text = "vuMeter8";
            // 
            // vuMeter7
            // 
            this.vuMeter7.AxisLabel = new double[] {
        0D,
        0.25D,
        0.5D,
        0.75D,
        0.9D,
        1D};
            this.vuMeter7.CriticalAxisLowerLabel = new double[] {
        -0.2D};
            this.vuMeter7.CriticalAxisUpperLabel = new double[] {
        1.2D};
            this.vuMeter7.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vuMeter7.Location = new System.Drawing.Point(717, 163);
            this.vuMeter7.Name = "vuMeter7";
            this.vuMeter7.Size = new System.Drawing.Size(440, 149);
            this.vuMeter7.TabIndex = 7;
            this.vuMeter7.Text = "vuMeter7";
            // 
            // vuMeter6
            // 
            this.vuMeter6.AxisLabel = new double[] {
        0D,
        0.25D,
        0.5D,
        0.75D,
        0.9D,
        1D};
            this.vuMeter6.CriticalAxisLowerLabel = new double[] {
        -0.2D};
            this.vuMeter6.CriticalAxisUpperLabel = new double[] {
        1.2D};
            this.vuMeter6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vuMeter6.Location = new System.Drawing.Point(271, 163);
            this.vuMeter6.Name = "vuMeter6";
            this.vuMeter6.Size = new System.Drawing.Size(440, 149);
            this.vuMeter6.TabIndex = 6;
            this.vuMeter6.Text = "vuMeter6";
            // 
            // vuMeter5
            // 
            this.vuMeter5.AxisLabel = new double[] {
        0D,
        0.25D,
        0.5D,
        0.75D,
        0.9D,
        1D};
            this.vuMeter5.CriticalAxisLowerLabel = new double[] {
        -0.2D};
            this.vuMeter5.CriticalAxisUpperLabel = new double[] {
        1.2D};
            this.vuMeter5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vuMeter5.Location = new System.Drawing.Point(3, 163);
            this.vuMeter5.Name = "vuMeter5";
            this.vuMeter5.Size = new System.Drawing.Size(262, 149);
            this.vuMeter5.TabIndex = 5;
            this.vuMeter5.Text = "vuMeter5";
            // 
            // vuMeter4
            // 
            this.vuMeter4.AxisLabel = new double[] {
        0D,
        0.25D,
        0.5D,
        0.75D,
        0.9D,
        1D};
            this.vuMeter4.CriticalAxisLowerLabel = new double[] {
        -0.2D};
            this.vuMeter4.CriticalAxisUpperLabel = new double[] {
        1.2D};
            this.vuMeter4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vuMeter4.Location = new System.Drawing.Point(1163, 3);
            this.vuMeter4.Name = "vuMeter4";
            this.vuMeter4.Size = new System.Drawing.Size(443, 154);
            this.vuMeter4.TabIndex = 4;
            this.vuMeter4.Text = "vuMeter4";
            // 
            // vuMeter3
            // 
            this.vuMeter3.AxisLabel = new double[] {
        0D,
        0.25D,
        0.5D,
        0.75D,
        0.9D,
        1D};
            this.vuMeter3.CriticalAxisLowerLabel = new double[0];
            this.vuMeter3.CriticalAxisUpperLabel = new double[] {
        1.5D,
        2D};
            this.vuMeter3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vuMeter3.Location = new System.Drawing.Point(717, 3);
            this.vuMeter3.Name = "vuMeter3";
            this.vuMeter3.Size = new System.Drawing.Size(440, 154);
            this.vuMeter3.TabIndex = 3;
            this.vuMeter3.Text = "vuMeter3";
            // 
            // vuMeter2
            // 
            this.vuMeter2.AxisLabel = new double[] {
        0D,
        0.25D,
        0.5D,
        0.75D,
        0.9D,
        1D};
            this.vuMeter2.CriticalAxisLowerLabel = new double[] {
        -0.2D};
            this.vuMeter2.CriticalAxisUpperLabel = new double[] {
        1.2D,
        1.4D};
            this.vuMeter2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vuMeter2.Location = new System.Drawing.Point(271, 3);
            this.vuMeter2.Name = "vuMeter2";
            this.vuMeter2.Size = new System.Drawing.Size(440, 154);
            this.vuMeter2.TabIndex = 2;
            this.vuMeter2.Text = "vuMeter2";
            // 
            // vuMeter1
            // 
            this.vuMeter1.AxisLabel = new double[] {
        0D,
        5D,
        10D,
        15D,
        20D,
        25D};
            this.vuMeter1.CriticalAxisLowerLabel = new double[0];
            this.vuMeter1.CriticalAxisUpperLabel = new double[] {
        30D};
            this.vuMeter1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vuMeter1.Location = new System.Drawing.Point(3, 3);
            this.vuMeter1.Name = "vuMeter1";
            this.vuMeter1.Size = new System.Drawing.Size(262, 154);
            this.vuMeter1.SmallTickSpace = 1D;
            this.vuMeter1.TabIndex = 1;
            this.vuMeter1.Text = "vuMeter1";
            this.vuMeter1.Title = "A";
            this.vuMeter1.Value = 24D;
            this.vuMeter1.VendorText = "Blub";
            // 
            // VUMeterTestForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(1609, 626);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "VUMeterTestForm";
            this.Text = "VUMeterTestForm";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
