/*
 * Shows one executor's name, fader and buttons, and sends every user action to the assigned
 * IExecutorFacade through invoke, which does nothing without a facade and logs any failure. Name
 * and fader events from the facade come back through refresh and setFader, moved onto the UI
 * thread when needed. _updatingFader stops the fader from echoing a value that came from the
 * executor back to it. The whole strip stays disabled until a facade is assigned.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Lumos.GUI.Controls.MasterCtrl;
using Lumos.GUI.Facade.Executor;
using Lumos.GUI.Windows.Programmer;
using LumosControls.Controls;
using LumosLIB.GUI.Windows.Programmer;
using LumosLIB.Kernel.Log;
using LumosLIB.Tools.I18n;

namespace Lumos.GUI.Controls.ExecutorCtrl
{
    /// <summary>
    /// One executor strip of the executor window: name, fader, Go/Back/Pause/Stop, the held
    /// buttons Flash/Swop/Stomp and the four free buttons. Each control calls the executor facade
    /// that is assigned. While the main window's store mode is on, a click on the name stores the
    /// programmer at the end of the executor's cue list.
    /// </summary>
    public class Executor : UserControl
    {
        private static readonly ILumosLog log = LumosLogger.getInstance(typeof(Executor));
        /// <summary>
        /// The trackbar's integer range 0..1000 maps to the facade's range 0.0..1.0, so 0.5 sits at
        /// 500 and one step is 0.001.
        /// </summary>
        private const int FADER_RESOLUTION = 1000;

        private readonly Label _name;
        private readonly LumosTrackBar _fader;
        private readonly MasterButton _flash, _swop, _stomp, _b1, _b2, _b3, _b4;
        private IExecutorFacade _executor;
        /// <summary>
        /// Set while setFader moves the trackbar, so fader_ValueChanged does not write the
        /// executor's own value back to it.
        /// </summary>
        private bool _updatingFader;

        /// <summary>
        /// The Fill fader is added first so that the controls docked afterwards take their edges
        /// before it fills the space that is left.
        /// </summary>
        public Executor()
        {
            Size = new Size(100, 330);
            BorderStyle = BorderStyle.FixedSingle;

            _name = new Label { Dock = DockStyle.Top, Height = 30, TextAlign = ContentAlignment.MiddleCenter, Cursor = Cursors.Hand };
            _name.Click += name_Click;
            _fader = new LumosTrackBar { Orientation = Orientation.Vertical, Dock = DockStyle.Fill, TickStyle = TickStyle.None, Minimum = 0, Maximum = FADER_RESOLUTION };
            _fader.ValueChanged += fader_ValueChanged;

            var commands = new TableLayoutPanel { Dock = DockStyle.Bottom, Height = 56, ColumnCount = 2, RowCount = 2 };
            commands.Controls.Add(commandButton(T._("Go"), f => f.go()), 0, 0);
            commands.Controls.Add(commandButton(T._("Back"), f => f.goBack()), 1, 0);
            commands.Controls.Add(commandButton(T._("Pause"), f => f.pause()), 0, 1);
            commands.Controls.Add(commandButton(T._("Stop"), f => f.stop()), 1, 1);

            _b4 = heldButton("4", (f, a) => f.button4(a));
            _b3 = heldButton("3", (f, a) => f.button3(a));
            _b2 = heldButton("2", (f, a) => f.button2(a));
            _b1 = heldButton("1", (f, a) => f.button1(a));
            _stomp = heldButton(T._("Stomp"), (f, a) => f.stomp(a));
            _swop = heldButton(T._("Swop"), (f, a) => f.swop(a));
            _flash = heldButton(T._("Flash"), (f, a) => f.flash(a));

            Controls.Add(_fader);
            Controls.Add(commands);
            Controls.AddRange(new Control[] { _b4, _b3, _b2, _b1, _stomp, _swop, _flash });
            Controls.Add(_name);
            // Stays disabled until a facade is assigned; refresh then enables the strip.
            Enabled = false;
        }

        /// <summary>
        /// The executor shown; null empties the strip.
        /// </summary>
        public IExecutorFacade ExecutorFacade
        {
            get { return _executor; }
            set
            {
                // Detaches from the old facade before attaching to the new one, so the previous
                // executor's events no longer change this strip.
                if (_executor != null)
                {
                    _executor.NameChanged -= executor_NameChanged;
                    _executor.FaderValueChanged -= executor_FaderValueChanged;
                }
                _executor = value;
                if (_executor != null)
                {
                    _executor.NameChanged += executor_NameChanged;
                    _executor.FaderValueChanged += executor_FaderValueChanged;
                }
                refresh();
            }
        }

        private void refresh()
        {
            Enabled = _executor != null;
            if (_executor == null)
            {
                _name.Text = string.Empty;
                setFader(0);
                return;
            }
            try
            {
                // For example, executor number 3 named Chase is shown as "3 Chase".
                _name.Text = string.Format("{0} {1}", _executor.ExecutorNumber, _executor.Name);
                setFader(_executor.FaderValue);
                // An empty key name falls back to the button's number.
                _b1.Text = string.IsNullOrEmpty(_executor.Button1Key) ? "1" : _executor.Button1Key;
                _b2.Text = string.IsNullOrEmpty(_executor.Button2Key) ? "2" : _executor.Button2Key;
                _b3.Text = string.IsNullOrEmpty(_executor.Button3Key) ? "3" : _executor.Button3Key;
                _b4.Text = string.IsNullOrEmpty(_executor.Button4Key) ? "4" : _executor.Button4Key;
            }
            catch (Exception e)
            {
                // If a facade read fails, the labels already set stay and the strip remains
                // enabled.
                log.Warn("Unable to show executor: {0}", e, e.Message);
            }
        }

        private void setFader(double value)
        {
            // Clamps to 0..1 and then scales: 1.3 gives 1000, -0.2 gives 0, and 0.4567 gives
            // 456.7, which rounds to 457.
            int v = (int)Math.Round(Math.Max(0, Math.Min(1, value)) * FADER_RESOLUTION);
            // Skips the write when nothing changed, so ValueChanged is not raised.
            if (_fader.Value == v)
                return;
            _updatingFader = true;
            try
            {
                _fader.Value = v;
            }
            finally
            {
                _updatingFader = false;
            }
        }

        private Button commandButton(string text, Action<IExecutorFacade> command)
        {
            var b = new LumosButton { Text = text, Dock = DockStyle.Fill, Margin = new Padding(1) };
            b.Click += (s, e) => invoke(command);
            return b;
        }

        private MasterButton heldButton(string text, Action<IExecutorFacade, bool> command)
        {
            var b = new MasterButton { Text = text, Dock = DockStyle.Bottom, Height = 24 };
            // Each ActiveChanged sends the button's current Active state, so both engaging and
            // releasing reach the executor.
            b.ActiveChanged += (s, e) => invoke(f => command(f, b.Active));
            return b;
        }

        private void invoke(Action<IExecutorFacade> command)
        {
            // Reads the facade at call time; with none assigned the command is dropped. Exceptions
            // are logged so a failing call does not escape the UI event.
            var f = _executor;
            if (f == null)
                return;
            try
            {
                command(f);
            }
            catch (Exception e)
            {
                log.Warn("Executor command failed: {0}", e, e.Message);
            }
        }

        private void fader_ValueChanged(object sender, EventArgs e)
        {
            // A user move to 250 sends 0.25. Moves made by setFader are ignored.
            if (!_updatingFader)
                invoke(f => f.FaderValue = _fader.Value / (double)FADER_RESOLUTION);
        }

        private void name_Click(object sender, EventArgs e)
        {
            var wm = WindowManager.getInstance();
            // The name click does something only in store mode with an executor assigned.
            if (_executor == null || !wm.StoreActive)
                return;
            ProgrammerFilterPredicate p = null;
            // Holding Shift skips the filter dialog and stores with a null filter. Storing at
            // index SceneCount appends after the last cue.
            if ((ModifierKeys & Keys.Shift) == Keys.Shift || ProgrammerFilter.ShowFilter(out p))
                invoke(f => f.storeProgrammerAtExecutor(f.SceneCount, p));
            // Called even when the filter dialog was cancelled and nothing was stored.
            wm.ElementStored();
        }

        private void executor_NameChanged(object sender, string value)
        {
            // Facade events may arrive on another thread; BeginInvoke moves the update to the UI
            // thread without waiting for it.
            if (InvokeRequired)
                BeginInvoke(new Action(refresh));
            else
                refresh();
        }

        private void executor_FaderValueChanged(object sender, double value)
        {
            // Passes the event's value along to setFader on the UI thread.
            if (InvokeRequired)
                BeginInvoke(new Action<double>(setFader), value);
            else
                setFader(value);
        }
    }
}
