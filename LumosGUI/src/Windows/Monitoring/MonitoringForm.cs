/*
 * A docked tool window that charts CPU usage, RAM usage and available RAM over time. A 500 ms
 * timer polls the GUI monitoring manager's slots, keeps only those three types, and feeds each
 * value into the usage history graph. Whenever AddValue returns true, a legend entry is built: a
 * checkbox that toggles the series, a spacer and a color swatch. Right-clicking the checkbox or
 * clicking the swatch opens a color dialog that recolors both the series and the swatch. Hiding
 * the window stops the timer and discards all series and legend entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.Monitoring;
using LumosControls.Controls;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Monitoring;
using LumosLIB.GUI.Windows;

namespace Lumos.GUI.Windows.Monitoring
{
    /// <summary>
    /// Monitors CPU and memory usage within Lumos.
    /// </summary>
    public class MonitoringForm : Lumos.GUI.BaseWindow.ToolWindow
    {
        private UsageControl.UsageHistoryControl usageHistory;
        private SplitContainer splitContainer1;
        private Timer timer1;
        /// <summary>
        /// Holds one Panel per series, and each Panel's children are always in the order checkbox,
        /// spacer, ColorPreview. The handlers below index Controls[0..2] on that order.
        /// </summary>
        private FlowLayoutPanel flowLayoutPanel;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is init translated.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is init translated; otherwise, <c>false</c>.
        /// </value>
        private bool IsInitTranslated { get; set; }

        /// <summary>
        /// Translates the form.
        /// </summary>
        private void TranslateForm()
        {
            try
            {
                this.Text = T._p("MonitoringForm.Text", @"Monitoring");
                this.TabText = T._p("MonitoringForm.TabText", @"Monitoring");
                // This is set only if both lookups succeed. On an exception it stays false and the
                // designer's "Monitoring" text remains.
                this.IsInitTranslated = true;
            }
            catch (Exception ex)
            {
                this.Logger.Warn("Unable to Translate Form: {0}", ex, ex.Message);
            }
        }

        /// <summary>
        /// The default graph colors
        /// </summary>
        public Color[] DefaultGraphColors =
            new[]
                {
                    Color.FromArgb(0, 255, 255), Color.FromArgb(0, 191, 191), Color.FromArgb(0, 127, 127),
                    Color.FromArgb(255, 255, 0), Color.FromArgb(191, 191, 0), Color.FromArgb(127, 127, 0),
                    Color.Magenta, Color.Red, Color.DarkRed, Color.FromArgb(255, 255, 255)
                };

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="MonitoringForm"/> class.
        /// </summary>
        public MonitoringForm()
        {
            this.InitializeComponent();
            // This must follow InitializeComponent, because the designer assigns Text and TabText
            // and the translated values have to overwrite them.
            this.TranslateForm();
        }

        /// <summary>
        /// Called when [visible changed hook].
        /// </summary>
        protected override void OnVisibleChangedHook()
        {
            if (!Visible)
            {
                // The timer is never enabled in InitializeComponent, so this hook is the only
                // thing that starts and stops polling.
                timer1.Enabled = false;
                usageHistory.RemoveValues();
                // ToList takes a snapshot first, because disposing a child control removes it from
                // its parent's collection, which would change the collection being enumerated.
                foreach (Control c in flowLayoutPanel.Controls.Cast<Control>().ToList())
                {
                    c.Dispose();
                }
                flowLayoutPanel.Controls.Clear();
            }
            else
            {
                timer1.Enabled = true;
            }
        }

        /// <summary>
        /// Handles the Tick event of the timer1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Where is lazy, so the slot list is filtered afresh each time foreach runs on a tick.
            IEnumerable<MonitorSlot> usageslots =
                GuiMonitoringManager.getInstance().MonitorSlots.Where(
                    c => c.Type == EMonitorSlotType.C080_IS_CPU_USAGE || c.Type == EMonitorSlotType.C081_IS_RAM_USAGE
                         || c.Type == EMonitorSlotType.C082_IS_RAM_AVAILABLE);

            foreach (MonitorSlot usageslot in usageslots)
            {
                // The CPU series takes Value and both RAM series take ValueBackup, each truncated
                // to int by the cast. The series key is the slot's ToString(), so slots with equal
                // strings share one series and one legend entry.
                if (usageHistory.AddValue(usageslot.ToString(),
                                          usageslot.Type == EMonitorSlotType.C080_IS_CPU_USAGE
                                              ? (int)usageslot.Value
                                              : (int)usageslot.ValueBackup))
                {
                    LumosCheckBox b = AddCheckboxControl(usageslot.ToString());

                    // The auto factor is off only for CPU and on for the two RAM types.
                    usageHistory.SetAutoFactor(usageslot.ToString(),
                                               !(usageslot.Type == EMonitorSlotType.C080_IS_CPU_USAGE));

                    // The palette entry follows the new panel's position in the legend. Index 2
                    // gets the third color, while index 12 is clamped by Math.Min(12, 9) to the
                    // last color, so every entry from the tenth on shares it.
                    Color newColor =
                        DefaultGraphColors[
                            Math.Min(flowLayoutPanel.Controls.IndexOf(b.Parent), DefaultGraphColors.Length - 1)];

                    // Tag holds the same string as usageslot.ToString(), so this key matches the
                    // one given to AddValue.
                    usageHistory.SetColor((string)b.Tag, newColor);

                    var cp = b.Parent.Controls[2] as ColorPreview;
                    cp.PreviewColor = newColor;
                }
            }
        }

        /// <summary>
        /// Adds the checkbox control.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        private LumosCheckBox AddCheckboxControl(string name)
        {
            // Tag keeps the series key, and the handlers read Tag instead of Text.
            var b = new LumosCheckBox { Text = name, Tag = name, AutoSize = true, Height = 16 };
            b.Dock = DockStyle.Left;
            b.SizeChanged += B_SizeChanged;

            var cp = new ColorPreview { PreviewColor = Color.White, Dock = DockStyle.Left, AutoSize = false, Size = new Size(17, 17) };

            // Any click on the swatch is forwarded as a right-button event with the checkbox as
            // sender. This reuses b_MouseUp's right-click branch to open the color dialog.
            cp.MouseClick += (sender, e) =>
                             {
                                 b_MouseUp(b,
                                           new MouseEventArgs(MouseButtons.Right, e.Clicks, e.X, e.Y,
                                                              e.Delta));
                             };

            Panel p = new Panel();
            // The add order fixes the child indexes that B_SizeChanged, timer1_Tick and b_MouseUp
            // rely on.
            p.Controls.AddRange(new Control[] {b, new Panel() {Dock = DockStyle.Left, Size = new Size(3, 3)}, cp});
            flowLayoutPanel.Controls.Add(p);

            // Checked is set before CheckStateChanged is subscribed, so this initial check does
            // not call SetDisplayed.
            b.Checked = true;

            b.CheckStateChanged += b_CheckStateChanged;
            b.MouseUp += b_MouseUp;
            // The direct call sizes the new panel at once instead of waiting for the checkbox to
            // resize.
            B_SizeChanged(b, EventArgs.Empty);
            return b;
        }

        /// <summary>
        /// Handles the SizeChanged event of the B control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void B_SizeChanged(object sender, EventArgs e)
        {
            LumosCheckBox self = (LumosCheckBox)sender;
            // The panel width is the sum of its three children at a fixed height of 17. For
            // example, a 60 px checkbox plus the 3 px spacer plus the 17 px swatch gives 80.
            self.Parent.Size = new Size(self.Parent.Controls[0].Width + self.Parent.Controls[1].Width + self.Parent.Controls[2].Width, 17);
            self.Parent.PerformLayout();
        }

        /// <summary>
        /// Handles the CheckStateChanged event of the b control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void b_CheckStateChanged(object sender, EventArgs e)
        {
            LumosCheckBox cb = (LumosCheckBox)sender;
            usageHistory.SetDisplayed((string)cb.Tag, cb.Checked);
        }

        /// <summary>
        /// Handles the MouseUp event of the b control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        private void b_MouseUp(object sender, MouseEventArgs e)
        {
            LumosCheckBox cb = (LumosCheckBox)sender;

            if (e.Button == MouseButtons.Right)
            {
                ColorDialog cd = new ColorDialog();
                cd.FullOpen = cd.AllowFullOpen = true;
                // The dialog opens on the swatch's current color, which mirrors the series color.
                cd.Color = ((ColorPreview)cb.Parent.Controls[2]).PreviewColor;
                if (cd.ShowDialog() == DialogResult.OK)
                {
                    // Only OK applies the choice, so a cancelled dialog leaves the series and the
                    // swatch unchanged.
                    usageHistory.SetColor((string)cb.Tag, cd.Color);
                    var cp = cb.Parent.Controls[2] as ColorPreview;
                    cp.PreviewColor = cd.Color;
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // The timer was created with this container, so disposing it also disposes the
                // timer.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out a horizontal split with the graph in the top 216 px and the legend panel
        /// filling the rest. The timer interval is 500 ms, but the timer is left disabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MonitoringForm));
            this.usageHistory = new UsageControl.UsageHistoryControl();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.flowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // usageHistory
            // 
            this.usageHistory.BackColor = System.Drawing.Color.Black;
            this.usageHistory.Dock = System.Windows.Forms.DockStyle.Fill;
            this.usageHistory.Location = new System.Drawing.Point(0, 0);
            this.usageHistory.Name = "usageHistory";
            this.usageHistory.Size = new System.Drawing.Size(459, 216);
            this.usageHistory.TabIndex = 0;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.usageHistory);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.flowLayoutPanel);
            this.splitContainer1.Size = new System.Drawing.Size(459, 266);
            this.splitContainer1.SplitterDistance = 216;
            this.splitContainer1.TabIndex = 1;
            // 
            // timer1
            // 
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // flowLayoutPanel
            // 
            this.flowLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel.Name = "flowLayoutPanel";
            this.flowLayoutPanel.Size = new System.Drawing.Size(459, 46);
            this.flowLayoutPanel.TabIndex = 0;
            // 
            // MonitoringForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(459, 266);
            this.Controls.Add(this.splitContainer1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(0, 0);
            this.MainFormMenu = LumosLIB.GUI.Windows.MenuType.Settings;
            this.Name = "MonitoringForm";
            this.TabText = "Monitoring";
            this.Text = "Monitoring";
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
