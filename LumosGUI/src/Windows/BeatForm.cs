/*
 * A small tool window for setting a beat interval in milliseconds by tapping a button, typing a
 * value, or nudging and scaling the current one. Tap gaps go into a five-slot ring buffer, and
 * their non-zero average becomes Gaverage. Gaverage divided by Multi gives Interval. Assigning a
 * new Interval sends it to the kernel's "setBeatInterval" command when connected, or -1 while the
 * Enabled box is clear, and then refreshes the labels. While visible, the window listens for
 * "OnBeat" messages and flashes a panel red until timer2 turns it black again.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LumosLIB.GUI.Windows;
using LumosLIB.Tools;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Messaging.Listener;
using Lumos.GUI.Connection;
using org.symefen.lumos.Kernel.Command;
using System.Text.RegularExpressions;
using LumosControls.Controls;
using LumosLIB.Tools.I18n;

namespace Lumos.GUI.Windows
{
    public class BeatForm : BaseWindow.ToolWindow, IMessageListener
    {
        private static readonly Color BUTTON_COLOR = Color.LightBlue;

        private readonly Stopwatch SW = new Stopwatch();
        /// <summary>
        /// Ring buffer holding the last five tap gaps in ms. A zero slot counts as empty and Calc
        /// skips it.
        /// </summary>
        private readonly long[] time = new long[5];

        /// <summary>
        /// Slot the next tap gap is written to; it wraps modulo time.Length.
        /// </summary>
        private int _currentTabIndex;
        private double _multi;
        private int interval;
        /// <summary>
        /// Base interval in ms before the multiplier is applied; it stays 0 until a first value
        /// exists, and most buttons do nothing until then.
        /// </summary>
        private int Gaverage;

        private System.ComponentModel.IContainer components = null;
        private LumosButton buttonTab;
        private Panel panel1;
        private Timer timer2;
        private LumosButton buttonSync;
        private LumosTextBox_v2 tbBpm;
        private LumosButton buttonp;
        private LumosButton buttonm;
        private LumosButton buttonDS;
        private LumosButton buttonNS;
        private LumosButton buttonHS;
        private LumosLabel labelT1;
        private LumosLabel labelT2;
        private LumosLabel labelT3;
        private LumosLabel labelT4;
        private LumosLabel labelT5;
        private LumosCheckBox checkBoxEnabled;
        private LumosCheckBox checkBoxReset;
        private ToolTip toolTip1;

        #region Translation

        private bool IsInitTranslated { get; set; }

        private void TranslateForm()
        {
            try
            {
                buttonTab.Text = LumosLIB.Tools.I18n.T._p("BeatForm.buttonTab.Text", "Tap");
                buttonSync.Text = LumosLIB.Tools.I18n.T._p("BeatForm.buttonSync.Text", "Sync");
                checkBoxEnabled.Text = LumosLIB.Tools.I18n.T._p("BeatForm.checkBoxEnabled.Text", "Enabled");
                checkBoxReset.Text = LumosLIB.Tools.I18n.T._p("BeatForm.checkBoxReset.Text", "R.M.O.C");
                this.Text = LumosLIB.Tools.I18n.T._p("BeatForm.Text", "Manual Beat");
                IsInitTranslated = true;
            }
            catch (Exception ex)
            {
                log.Warn("Unable to Translate Form: {0}", ex, ex.Message);
            }
        }

        #endregion Translation

        public BeatForm()
        {
            InitializeComponent();
            TranslateForm();

            MainFormMenu = MenuType.Windows;
            MenuIconKey = "window_equalizer";
            TabText = this.Text;
            Multi = 1.00;
        }

        private bool TimerEnabled => checkBoxEnabled.Checked;

        private double Multi
        {
            get { return _multi; }
            set
            {
                // Rounds to two decimals, then chooses the highlighted button from the value times
                // 100. Only 2.00, 1.00 and 0.50 are kept; any other value, e.g. 1.5 (150), falls
                // back to 1.00.
                _multi = Math.Round(value, 2);
                switch ((int)(_multi * 100))
                {
                    case 200:
                        buttonDS.BackColor = BUTTON_COLOR;
                        buttonNS.BackColor = buttonHS.BackColor = SystemColors.Control;
                        break;

                    case 50:
                        buttonHS.BackColor = BUTTON_COLOR;
                        buttonNS.BackColor = buttonDS.BackColor = SystemColors.Control;
                        break;

                    case 100:
                        buttonNS.BackColor = BUTTON_COLOR;
                        buttonHS.BackColor = buttonDS.BackColor = SystemColors.Control;
                        break;

                    default:
                        _multi = 1.00;
                        buttonNS.BackColor = BUTTON_COLOR;
                        buttonHS.BackColor = buttonDS.BackColor = SystemColors.Control;
                        break;
                }
            }
        }

        /// <summary>
        /// Interval given as milliseconds between two beats.
        /// </summary>
        private int Interval
        {
            get { return interval; }
            set
            {
                // An unchanged value returns early, so the command is neither sent again nor are
                // the labels refreshed.
                if (value == interval)
                    return;
                interval = value;
                ResetInterval();
                Ausgabe();
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // The first tap only starts the stopwatch and records nothing. Each later tap stores
            // the gap since the previous tap, and gaps of 10 s or more store 0.
            if (SW.IsRunning)
            {
                // Remove invalid values
                if (SW.ElapsedMilliseconds < 10000)
                    time[_currentTabIndex] = SW.ElapsedMilliseconds;
                else
                    time[_currentTabIndex] = 0;

                //go to the next index, wrap to zero if needed
                _currentTabIndex = (_currentTabIndex + 1) % time.Length;
                SW.Restart();
            }
            else
            {
                SW.Start();
            }
            // Example: slots 500, 520, 0, 0, 0 average to 510. With Multi 2.00 that gives Interval
            // 255.
            int average = Calc();
            if (average > 0) //Set to average BPM
            {
                if (checkBoxReset.Checked) Multi = 1.00;
                Gaverage = average;
                Interval = (int)(Gaverage / Multi);
            }
        }

        private void Ausgabe()
        {
            labelT1.Text = time[0].ToString();
            labelT2.Text = time[1].ToString();
            labelT3.Text = time[2].ToString();
            labelT4.Text = time[3].ToString();
            labelT5.Text = time[4].ToString();
            // Shows the interval with bpm = 60000 / value, e.g. 500 ms gives 120 bpm. The value >
            // 0 check keeps the division off zero before any interval exists.
            int value = (int)(Gaverage / Multi);
            if (value > 0)
            {
                tbBpm.Text = T._("{0} ms / {1} bpm", value, 60000 / value);
            }
        }

        private int Calc()
        {
            // use none 0 values
            var c = time.Where(b => b != 0);

            //Use Values if they are not empty
            if (c.Any())
            {
                // Calculate Average
                double erg = c.Average();
                // Rounds to the nearest ms instead of truncating, e.g. 510.5 becomes 510 under
                // banker's rounding and 511.5 becomes 512.
                int result = (int)Math.Round(erg);

                return result;
            }

            // Return Zero, field is Empty
            return 0;
        }

        /// <summary>
        /// Ends the red flash started by timerReset.
        /// </summary>
        private void timer2_Tick(object sender, EventArgs e)
        {
            timer2.Enabled = false;
            panel1.BackColor = Color.Black;
        }

        private void buttonSync_Click(object sender, EventArgs e)
        {
            if (Interval <= 1)
                return;
        }

        private void buttonP_Click(object sender, EventArgs e)
        {
            // A shorter interval means a faster beat. The guard keeps Gaverage at 1 or more, e.g.
            // 15 becomes 5 but 10 is left unchanged.
            if (Gaverage <= 10)
                return;
            Gaverage -= 10;
            Interval = (int)(Gaverage / Multi);
        }

        private void buttonM_Click(object sender, EventArgs e)
        {
            // Lengthens the base interval by 10 ms, but only once a base exists.
            if (Gaverage <= 0)
                return;
            Gaverage += 10;
            Interval = (int)(Gaverage / Multi);
        }

        private void buttonDS_Click(object sender, EventArgs e)
        {
            if (Gaverage <= 0) return;
            Multi = 2.00;
            // Sets Interval directly rather than through Multi, using integer division, e.g. a
            // Gaverage of 511 gives 255.
            Interval = (Gaverage / 2);
        }

        private void buttonNS_Click(object sender, EventArgs e)
        {
            if (Gaverage <= 0) return;
            Multi = 1.00;
            Interval = Gaverage;
        }

        private void buttonHS_Click(object sender, EventArgs e)
        {
            if (Gaverage <= 0) return;
            Multi = 0.50;
            // Example: a Gaverage of 500 gives an Interval of 1000 ms, half the beat rate.
            Interval = (Gaverage * 2);
        }

        private void checkBoxEnabled_CheckedChanged(object sender, EventArgs e)
        {
            // Re-sends the current Interval, or -1 when the box is cleared, because the Interval
            // setter only sends on a change.
            ResetInterval();
        }

        /// <summary>
        /// Set the Interval over the DMX Master
        /// </summary>
        private void ResetInterval()
        {
            // When disconnected, nothing is sent. A value chosen meanwhile reaches the kernel only
            // on the next Interval change or checkbox toggle.
            if (ConnectionManager.getInstance().Connected)
            {
                var session = ConnectionManager.getInstance().GuiSession;
                var command = session.getCommandInstance("Kernel", "setBeatInterval");
                if (TimerEnabled)
                    command.execute(Interval);
                else
                    command.execute(-1); // Turn off Beat interval
            }
        }

        protected override void OnVisibleChangedHook()
        {
            // The listener is registered only while the window is shown, so a hidden window
            // receives no beats.
            if (Visible)
            {
                // Register OnBeat Event
                ConnectionManager.getInstance().registerMessageListener(this, "ManualBeatProvider", "OnBeat");
            }
            else
            {
                ConnectionManager.getInstance().deregisterMessageListener(this, "ManualBeatProvider", "OnBeat");
            }
        }

        void IMessageListener.onMessage(IMessage message)
        {
            // The message content is not inspected. Any message received while enabled triggers a
            // flash.
            if (TimerEnabled)
            {
                timerReset();
            }
        }

        private void timerReset()
        {
            // Messages can arrive off the UI thread, so the call is re-posted through BeginInvoke
            // before any control is touched.
            if (InvokeRequired)
                BeginInvoke(new Action(timerReset));
            else
            {
                panel1.BackColor = Color.Red;
                // Switching the timer off and on restarts its countdown, so the flash length is
                // measured from the latest beat.
                timer2.Enabled = false;
                timer2.Enabled = true;
            }
        }

        private void tbBpm_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return)
                return;

            // Keeps only the text after the last '/'. For example, the displayed "500 ms / 120
            // bpm" becomes "120 bpm", whose leading digits 120 are read as bpm, giving 60000 / 120
            // = 500 ms. "250ms" is taken as 250 ms directly.
            string bpm = tbBpm.Text.Trim();
            if (bpm.Contains("/"))
                bpm = bpm.Split(new[] { '/' }).Last().Trim();

            bool isms = bpm.EndsWith("ms");
            var r = new Regex("^\\d+");
            var m = r.Match(bpm);

            // Requiring time > 0 keeps 60000 / time from dividing by zero.
            if (m.Success && LumosTools.TryConvertToInt32(m.Value, out int time) && time > 0)
            {
                int interval = isms ? time : (60000 / time);
                // Follows the same multiplier-reset rule as tapping.
                if (checkBoxReset.Checked) Multi = 1.00;
                Gaverage = interval;
                Interval = (int)(Gaverage / Multi);
                tbBpm.DeselectAll();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components owns timer2 and toolTip1, so they are released here.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and positions the controls and connects each click, key and tick event to the
        /// handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(BeatForm));
            buttonTab = new LumosButton();
            panel1 = new Panel();
            timer2 = new Timer(components);
            buttonSync = new LumosButton();
            tbBpm = new LumosTextBox_v2();
            buttonp = new LumosButton();
            buttonm = new LumosButton();
            buttonDS = new LumosButton();
            buttonNS = new LumosButton();
            buttonHS = new LumosButton();
            labelT1 = new LumosLabel();
            labelT2 = new LumosLabel();
            labelT3 = new LumosLabel();
            labelT4 = new LumosLabel();
            labelT5 = new LumosLabel();
            checkBoxEnabled = new LumosCheckBox();
            checkBoxReset = new LumosCheckBox();
            toolTip1 = new ToolTip(components);
            SuspendLayout();
            // 
            // buttonTab
            // 
            buttonTab.Location = new Point(9, 9);
            buttonTab.Margin = new Padding(2, 2, 2, 2);
            buttonTab.Name = "buttonTab";
            buttonTab.Size = new Size(56, 26);
            buttonTab.TabIndex = 0;
            buttonTab.Text = "Tap";
            buttonTab.Click += new EventHandler(button1_Click);
            // 
            // panel1
            // 
            panel1.BackColor = Color.Black;
            panel1.Location = new Point(70, 9);
            panel1.Margin = new Padding(2, 2, 2, 2);
            panel1.Name = "panel1";
            panel1.Size = new Size(17, 26);
            panel1.TabIndex = 2;
            // 
            // timer2
            // 
            timer2.Tick += new EventHandler(timer2_Tick);
            // 
            // buttonSync
            // 
            buttonSync.Location = new Point(92, 9);
            buttonSync.Margin = new Padding(2, 2, 2, 2);
            buttonSync.Name = "buttonSync";
            buttonSync.Size = new Size(56, 26);
            buttonSync.TabIndex = 3;
            buttonSync.Text = "Sync";
            buttonSync.Click += new EventHandler(buttonSync_Click);
            // 
            // tbBpm
            // 
            tbBpm.Location = new Point(9, 40);
            tbBpm.Margin = new Padding(2, 2, 2, 2);
            tbBpm.Name = "tbBpm";
            tbBpm.Size = new Size(140, 20);
            tbBpm.TabIndex = 4;
            tbBpm.ReadOnly = false;
            tbBpm.TextAlign = HorizontalAlignment.Center;
            tbBpm.KeyUp += new KeyEventHandler(tbBpm_KeyUp);
            // 
            // buttonp
            // 
            buttonp.Location = new Point(12, 87);
            buttonp.Margin = new Padding(2, 2, 2, 2);
            buttonp.Name = "buttonp";
            buttonp.Size = new Size(22, 23);
            buttonp.TabIndex = 5;
            buttonp.Text = "+";
            buttonp.Click += new EventHandler(buttonP_Click);
            // 
            // buttonm
            // 
            buttonm.Location = new Point(39, 87);
            buttonm.Margin = new Padding(2, 2, 2, 2);
            buttonm.Name = "buttonm";
            buttonm.Size = new Size(22, 23);
            buttonm.TabIndex = 6;
            buttonm.Text = "-";
            buttonm.Click += new EventHandler(buttonM_Click);
            // 
            // buttonDS
            // 
            buttonDS.Location = new Point(71, 87);
            buttonDS.Margin = new Padding(2, 2, 2, 2);
            buttonDS.Name = "buttonDS";
            buttonDS.Size = new Size(22, 23);
            buttonDS.TabIndex = 7;
            buttonDS.Text = "2";
            buttonDS.Click += new EventHandler(buttonDS_Click);
            // 
            // buttonNS
            // 
            buttonNS.Location = new Point(98, 87);
            buttonNS.Margin = new Padding(2, 2, 2, 2);
            buttonNS.Name = "buttonNS";
            buttonNS.Size = new Size(22, 23);
            buttonNS.TabIndex = 7;
            buttonNS.Text = "1";
            buttonNS.Click += new EventHandler(buttonNS_Click);
            // 
            // buttonHS
            // 
            buttonHS.Location = new Point(125, 87);
            buttonHS.Margin = new Padding(2, 2, 2, 2);
            buttonHS.Name = "buttonHS";
            buttonHS.Size = new Size(22, 23);
            buttonHS.TabIndex = 7;
            buttonHS.Text = "½";
            buttonHS.Click += new EventHandler(buttonHS_Click);
            // 
            // labelT1
            // 
            labelT1.AutoSize = true;
            labelT1.Location = new Point(27, 112);
            labelT1.Margin = new Padding(2, 0, 2, 0);
            labelT1.Name = "labelT1";
            labelT1.Size = new Size(13, 13);
            labelT1.TabIndex = 8;
            labelT1.Text = "0";
            // 
            // labelT2
            // 
            labelT2.AutoSize = true;
            labelT2.Location = new Point(50, 112);
            labelT2.Margin = new Padding(2, 0, 2, 0);
            labelT2.Name = "labelT2";
            labelT2.Size = new Size(13, 13);
            labelT2.TabIndex = 9;
            labelT2.Text = "0";
            // 
            // labelT3
            // 
            labelT3.AutoSize = true;
            labelT3.Location = new Point(72, 112);
            labelT3.Margin = new Padding(2, 0, 2, 0);
            labelT3.Name = "labelT3";
            labelT3.Size = new Size(13, 13);
            labelT3.TabIndex = 10;
            labelT3.Text = "0";
            // 
            // labelT4
            // 
            labelT4.AutoSize = true;
            labelT4.Location = new Point(94, 112);
            labelT4.Margin = new Padding(2, 0, 2, 0);
            labelT4.Name = "labelT4";
            labelT4.Size = new Size(13, 13);
            labelT4.TabIndex = 11;
            labelT4.Text = "0";
            // 
            // labelT5
            // 
            labelT5.AutoSize = true;
            labelT5.Location = new Point(117, 112);
            labelT5.Margin = new Padding(2, 0, 2, 0);
            labelT5.Name = "labelT5";
            labelT5.Size = new Size(13, 13);
            labelT5.TabIndex = 12;
            labelT5.Text = "0";
            // 
            // checkBoxEnabled
            // 
            checkBoxEnabled.AutoSize = true;
            checkBoxEnabled.Location = new Point(9, 70);
            checkBoxEnabled.Margin = new Padding(2, 2, 2, 2);
            checkBoxEnabled.Name = "checkBoxEnabled";
            checkBoxEnabled.Size = new Size(65, 17);
            checkBoxEnabled.TabIndex = 13;
            checkBoxEnabled.Text = "Enabled";
            checkBoxEnabled.UseVisualStyleBackColor = true;
            checkBoxEnabled.CheckedChanged += new EventHandler(checkBoxEnabled_CheckedChanged);
            // 
            // checkBoxReset
            // 
            checkBoxReset.AutoSize = true;
            checkBoxReset.Location = new Point(84, 70);
            checkBoxReset.Margin = new Padding(2);
            checkBoxReset.Name = "checkBoxReset";
            checkBoxReset.Size = new Size(67, 17);
            checkBoxReset.TabIndex = 14;
            checkBoxReset.Text = "R.M.O.C";
            toolTip1.SetToolTip(checkBoxReset, "Reset Multiplier On Change");
            checkBoxReset.UseVisualStyleBackColor = true;
            // 
            // BeatForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(160, 141);
            Controls.Add(checkBoxReset);
            Controls.Add(checkBoxEnabled);
            Controls.Add(labelT5);
            Controls.Add(labelT4);
            Controls.Add(labelT3);
            Controls.Add(labelT2);
            Controls.Add(labelT1);
            Controls.Add(buttonHS);
            Controls.Add(buttonNS);
            Controls.Add(buttonDS);
            Controls.Add(buttonm);
            Controls.Add(buttonp);
            Controls.Add(tbBpm);
            Controls.Add(buttonSync);
            Controls.Add(panel1);
            Controls.Add(buttonTab);
            Font = new Font("Microsoft Sans Serif", 13F, FontStyle.Regular, GraphicsUnit.Pixel, 0);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Margin = new Padding(2, 2, 2, 2);
            MinimumSize = new Size(176, 180);
            Name = "BeatForm";
            Text = "Manual Beat";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
