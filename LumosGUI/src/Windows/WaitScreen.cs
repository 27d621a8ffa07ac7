/*
 * A non-modal "please wait" window that blocks its caller until a given Task finishes, pumping the
 * WinForms message loop with Application.DoEvents while it waits. Wait first gives the task a
 * short grace period and only shows the form if the task is still running. While shown, it can
 * subscribe to one producer/event pair through ConnectionManager and poll an optional progress
 * delegate. Incoming GenericStringMessages and the delegate both update the labels, progress bar
 * and picture through property setters, which marshal onto the UI thread with BeginInvoke when
 * needed.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.Resource;
using LumosControls.Controls;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Messaging.Listener;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Resource;

namespace Lumos.GUI.Windows
{
    public class WaitScreen : LumosForm, IMessageListener
    {
        #region Private Variables

        /// <summary>
        /// Budget for both labels. WaitText cuts longer text to 72 characters plus "...", so an
        /// 80-character text is shown as exactly 75.
        /// </summary>
        private const int MAX_TEXT_LENGTH = 75;

        private bool IsInitTranslated { get; set; }

        /// <summary>
        /// On failure the designer title "Please wait..." stays, and IsInitTranslated remains
        /// false.
        /// </summary>
        private void TranslateForm()
        {
            try
            {
                this.Text = T._p("WaitScreen.Text", "Please wait...");
                IsInitTranslated = true;
            }
            catch (Exception ex)
            {
                log.Warn("Unable to Translate Form: {0}", ex, ex.Message);
            }            
        }

        #endregion

        private readonly Task _waitTask;
        /// <summary>
        /// These defaults apply only to the parameterless constructor; spinnWaitTime is the polling
        /// step of the visible wait loop.
        /// </summary>
        private readonly int initialWaitTime = 200;
        private readonly int spinnWaitTime = 50;
        private readonly bool withAnimation = false;

        #region Constructors

        public WaitScreen()
        {
            InitializeComponent();
            TranslateForm();
            MessageText = "";
        }

        // warning: don't use the WAitScreen in for example the callctx.invoke() because it runs in the main
        // thread and therefore the messages can't update until that function is done. so a spinner would be
        // the red flag

        public WaitScreen(string text, Task waitTask, int initialWaitTime) : this(text, waitTask, initialWaitTime, false) {}

        /// <summary>
        /// Chains to the parameterless constructor first, so the labels exist before WaitText is
        /// assigned. Without animation, the picture box is removed and the form shrinks to height
        /// 131.
        /// </summary>
        public WaitScreen(string text, Task waitTask, int initialWaitTime, bool withAnimation)
            : this()
        {
            WaitText = text;
            _waitTask = waitTask;
            this.initialWaitTime = initialWaitTime;
            this.withAnimation = withAnimation;

            if (!withAnimation)
            {
                Controls.Remove(pictureBox1);
                Height = 131;
            }
        }

        #endregion

        public bool WasShown { get; private set; }

        /// <summary>
        /// Waits until the task is completed.
        ///
        /// The screen is only shown if the task is still running after the initial wait time.
        /// While waiting, the message loop of the application is kept alive.
        /// </summary>
        public void Wait()
        {
            Wait(null, null, null);
        }

        public void Wait(WaitProgressDelegate del)
        {
            Wait(null, null, del);
        }

        public void Wait(string producerName, string eventName)
        {
            Wait(producerName, eventName, null);
        }

        public void Wait(string producerName, string eventName, WaitProgressDelegate del)
        {
            // True here means the wait is already over and no screen is needed.
            bool renderWaitScreen = _waitTask.IsCompleted;

            // Splits the grace period into five WaitOne slices with DoEvents between them; 200
            // gives five 40 ms waits. With 5 or less the grace period is skipped, and a running
            // task gets the screen at once.
            if (initialWaitTime > 5) {
                for (int i = 0; (i < 5) && ! renderWaitScreen; i++)
                {
                    renderWaitScreen = ((IAsyncResult)_waitTask).AsyncWaitHandle.WaitOne(initialWaitTime/5);
                    // A faulted or canceled task also ends the wait without showing the form.
                    renderWaitScreen |= _waitTask.IsFaulted || _waitTask.IsCanceled;
                    Application.DoEvents();
                }
            }

            if (!renderWaitScreen)
            {
                var valid = false;
                // Subscribes only when the producer exists and offers the event; valid records
                // this so that deregistration below happens only after a registration.
                if (producerName != null && eventName != null
                    && ConnectionManager.getInstance().MessageProducers.Contains(producerName)
                    && ConnectionManager.getInstance().getProducersMessages(producerName).Contains(eventName))
                {
                    // sehr ultimativ hacky..grml
                    // prüfen ob der producer existiert, denn das kann hier ein problem sein
                    // meist ist der server noch nicht ganz hochgelaufen wenn das waitscreen aktiv wird
                    ConnectionManager.getInstance().registerMessageListener(this, producerName, eventName);
                    valid = true;
                }

                // Shown owned by the main window, not modally, so the caller stays inside this
                // method; WasShown is set only on this path.
                Show(WindowManager.getInstance().MainFormWindow);
                WasShown = true;

                try
                {
                    // Runs at least once, then repeats while Task.Wait(50) times out. Task.Wait
                    // throws for a faulted or canceled task, which ends the loop through the
                    // catch.
                    do
                    {
                        Application.DoEvents();
                        if (del != null)
                        {
                            int? currentProgress;
                            string currentMessage;
                            // The delegate reports an optional percentage and an optional message;
                            // an empty message leaves the current text unchanged.
                            del(out currentProgress, out currentMessage);

                            if (! string.IsNullOrEmpty(currentMessage))
                                MessageText = currentMessage;

                            // An in-range value switches the bar to Blocks and sets it. Null
                            // switches back to Marquee, and an out-of-range value leaves the bar
                            // as it is.
                            if (currentProgress != null && currentProgress >= waitProgressBar.Minimum && currentProgress <= waitProgressBar.Maximum)
                            {
                                if (this.waitProgressBar.Style != ProgressBarStyle.Blocks)
                                    this.waitProgressBar.Style = ProgressBarStyle.Blocks;
                                waitProgressBar.Value = (int) currentProgress;
                            }
                            else if (currentProgress == null && waitProgressBar.Style != ProgressBarStyle.Marquee)
                                waitProgressBar.Style = ProgressBarStyle.Marquee;
                        }
                    } while (!_waitTask.Wait(spinnWaitTime) && !_waitTask.IsFaulted && !_waitTask.IsCanceled);
                }
                catch (Exception ex)
                {
                    // Exceptions from the task or the delegate are only logged, so deregistration
                    // and Close below still run.
                    log.Debug("Exception in Wait: {0}", ex, ex.Message);
                }

                if (valid)
                {
                    ConnectionManager.getInstance().deregisterMessageListener(this, producerName, eventName);
                }

                Close();
            }
        }

        #region Properties

        private string messageText;

        private string messageProgress;

        /// <summary>
        /// The name is stored first, so SetPicture reads the new value even when it runs later
        /// through BeginInvoke.
        /// </summary>
        public string Picture
        {
            get { return picture; }
            set
            {
                picture = value;
                if (InvokeRequired)
                    BeginInvoke(new Action(SetPicture));
                else SetPicture();
            }
        }

        /// <summary>
        /// Does nothing without animation, since the picture box was removed. Empty names and names
        /// without a PNG resource are ignored, and the old image is kept.
        /// </summary>
        private void SetPicture()
        {
            if (withAnimation)
            {
                if (!String.IsNullOrEmpty(Picture))
                {
                    if (ResourceManager.getInstance().existsResource(EResourceDataType.Png, Picture))
                    {
                        byte[] data = ResourceManager.getInstance().loadResource(EResourceDataType.Png, Picture);
                        Image displayImage = Image.FromStream(new MemoryStream(data));
                        pictureBox1.Image = displayImage;
                    }
                }
            }
        }

        /// <summary>
        /// The getter returns the label text, which after a cross-thread set may not yet hold the
        /// new value.
        /// </summary>
        public string WaitText
        {
            get { return waitLabel.Text; }
            set
            {
                var text = value;
                if (text.Length > MAX_TEXT_LENGTH)
                {
                    text = text.Substring(0, 72);
                    text += "...";
                }
                if (InvokeRequired)
                    BeginInvoke(new Action<string>(SetWaitLabel), text);
                else SetWaitLabel(text);
            }
        }

        private void SetWaitLabel(string text)
        {
            waitLabel.Text = text;
        }

        /// <summary>
        /// The setter and MessageProgress's both rebuild the same label, combining the text with
        /// the progress suffix.
        /// </summary>
        public string MessageText
        {
            get { return messageText; }
            set
            {
                messageText = value;
                if (InvokeRequired)
                    BeginInvoke(new Action(SetMessageLabel));
                else SetMessageLabel();
            }
        }

        public string MessageProgress
        {
            // Null becomes "", so the length arithmetic in SetMessageLabel works before any
            // progress arrives.
            get { return messageProgress ?? ""; }
            set
            {
                messageProgress = value;
                if (InvokeRequired)
                    BeginInvoke(new Action(SetMessageLabel));
                else SetMessageLabel();
            }
        }

        /// <summary>
        /// Text and progress share the 75-character budget, with one space between them. With
        /// progress "50%" the limit is 71, so a longer text becomes 68 characters plus "..." and
        /// then " 50%", 75 in total.
        /// </summary>
        private void SetMessageLabel()
        {
            var txt = MessageText;
            var prg = MessageProgress;
            if (txt.Length > MAX_TEXT_LENGTH - prg.Length - 1)
            {
                txt = txt.Substring(0, 71 - prg.Length);
                txt += "...";
            }
            txt += " " + prg;
            messageLabel.Text = txt;
            // Forces an immediate repaint, because the UI thread is otherwise busy in the Wait
            // loop and paints only during DoEvents.
            messageLabel.Refresh();
        }

        #endregion

        #region IDisposable

        private IContainer components = null;

        private void DisposeHandle(bool disposing) { }

        #endregion

        /// <summary>
        /// Routes messages by StringID to the matching property; other IDs and other message types
        /// are ignored. Equal values are skipped to avoid a needless BeginInvoke and repaint.
        /// </summary>
        void IMessageListener.onMessage(IMessage message)
        {
            if (message is GenericStringMessage)
            {
                GenericStringMessage genMsg = (GenericStringMessage) message;

                switch (genMsg.StringID)
                {
                    case "ActualMessage":
                        if (!Object.Equals(MessageText, genMsg.Message))
                            MessageText = genMsg.Message;
                        break;
                    case "ActualProgress":
                        if (!Object.Equals(MessageProgress, genMsg.Message))
                            MessageProgress = genMsg.Message;
                        break;
                    case "Picture":
                        if (!Object.Equals(Picture, genMsg.Message))
                            Picture = genMsg.Message;
                        break;
                }
            }
        }

        /// <summary>
        /// Releases the designer container, if one exists, before the base form disposes its
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {

            if (disposing && (components != null))
            {
                components.Dispose();
            }

            DisposeHandle(disposing);

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///     Required method for Designer support - do not modify
        ///     the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(
                typeof(WaitScreen));
            this.waitLabel = new LumosControls.Controls.LumosLabel();
            this.waitProgressBar = new LumosControls.Controls.LumosProgressBar();
            this.messageLabel = new LumosControls.Controls.LumosLabel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // waitLabel
            // 
            this.waitLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top |
                System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right));
            this.waitLabel.Location = new System.Drawing.Point(12, 9);
            this.waitLabel.Name = "waitLabel";
            this.waitLabel.Size = new System.Drawing.Size(390, 17);
            this.waitLabel.TabIndex = 0;
            this.waitLabel.Text = "waitLabel";
            this.waitLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // waitProgressBar
            // 
            this.waitProgressBar.Anchor =
                ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Bottom |
                                                        System.Windows.Forms.AnchorStyles.Left)
                                                       | System.Windows.Forms.AnchorStyles.Right)));
            this.waitProgressBar.Location = new System.Drawing.Point(12, 101);
            this.waitProgressBar.Name = "waitProgressBar";
            this.waitProgressBar.Size = new System.Drawing.Size(390, 23);
            this.waitProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.waitProgressBar.TabIndex = 1;
            // 
            // messageLabel
            // 
            this.messageLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom |
                System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right));
            this.messageLabel.Location = new System.Drawing.Point(12, 132);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new System.Drawing.Size(390, 17);
            this.messageLabel.TabIndex = 2;
            this.messageLabel.Text = "messageLabel";
            this.messageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top |
                System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right));
            this.pictureBox1.Location = new System.Drawing.Point(12, 31);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(390, 60);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 3;
            this.pictureBox1.TabStop = false;
            // 
            // WaitScreen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(414, 159);
            this.ControlBox = false;
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.waitProgressBar);
            this.Controls.Add(this.waitLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "WaitScreen";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TopLevel = true;
            this.Text = "Please wait...";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        #region Form Components

        private LumosLabel waitLabel;
        private LumosProgressBar waitProgressBar;
        private LumosLabel messageLabel;
        private PictureBox pictureBox1;
        /// <summary>
        /// Backing field of Picture, holding a resource name rather than an image.
        /// </summary>
        private string picture;

        #endregion
    }
}
