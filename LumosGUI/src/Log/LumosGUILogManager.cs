/*
 * Gathers GUI log4net events and kernel logs into one view, and shows kernel notifications as
 * message boxes. LumosGuiLogAppender passes every event to the singleton's appendLog, which keeps
 * events above Debug in a bounded buffer and raises NewLog with a converted LogContainer.
 * LogEvents merges that buffer with the kernel's log list whenever the connection is up. onMessage
 * forwards kernel log messages to NewLog and turns notifications into message boxes. Those boxes
 * wait for ReadyForMessages, which connectionEstablished sets after a delay and connectionClosing
 * clears.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using LumosLIB.Kernel.Log;
using LumosLIB.Tools;
using LumosLIB.Tools.Collections;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.Messaging.Listener;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Run;

namespace Lumos.GUI.Log
{
    /// <summary>
    /// Lumos GUI Log Engine
    /// Provides an Interface for logging from within the Lumos GUI and also provides a basic log4net appender for LumosGUI
    /// </summary>
    public class GuiLogManager : AbstractManagerAndService, Run.IGuiProjectManager, IMessageListener
    {

        /// <summary>
        /// Created when the type is initialised; the private constructor leaves getInstance as the
        /// only way in.
        /// </summary>
        private static readonly GuiLogManager instance = new GuiLogManager();

        /// <summary>
        /// Log buffer size for GUI logging - if kernel is connected the logs will be retrieved
        /// </summary>
        private readonly CircularBuffer<LoggingEvent> logs = new CircularBuffer<LoggingEvent>(1000);

        private GuiLogManager()
        {
            // Notification boxes are held back until a connection has been established and the
            // delay in connectionEstablished has run out.
            ReadyForMessages = false;
        }

        /// <returns>the global manager instance</returns>
        public static GuiLogManager getInstance()
        {
            return instance;
        }

        /// <summary>
        /// Written by the Task.Delay continuation in connectionEstablished and by
        /// connectionClosing, and polled by notification tasks on thread-pool threads.
        /// </summary>
        private bool ReadyForMessages { get; set; }

        /// <returns>a new copied list of the current log events since start</returns>
        public IEnumerable<LogContainer> LogEvents
        {
            get
            {
                IEnumerable<LogContainer> logs = null;
                // When connected, the kernel's list comes from the "/LogManager/Logs" lookup
                // command; if that throws NotConnectedException, logs stays null and only GUI
                // entries are returned.
                if (Connection.ConnectionManager.getInstance().Connected)
                {
                    try
                    {
                        Facade.GUISession.ISessionFacade session = Connection.ConnectionManager.getInstance().GuiSession;
                        ICommand command = ((ILookupProvider)session).getLookupCommand("/LogManager/Logs");
                        ReadOnlyCollection<LogContainer> roLogs = (ReadOnlyCollection<LogContainer>)command.execute();
                        logs = roLogs;
                    }
                    catch (GUI.Exceptions.NotConnectedException)
                    {
                        // Ignore
                    }
                }

                // GUI events are kept raw in the buffer and converted again on every read, so this
                // list is a fresh snapshot.
                List<LogContainer> guiLogs = this.logs.Select(c => convertLoggingEvent(c)).ToList();
                // When LumosTools.Empty reports nothing from the kernel, the GUI list is used
                // alone; otherwise the kernel entries come first and the GUI entries follow.
                if (LumosTools.Empty(logs))
                    logs = guiLogs;
                else
                    logs = logs.Concat(guiLogs);

                // OrderBy is deferred and stable, so the result is sorted by Timestamp each time
                // it is enumerated, and entries with equal timestamps keep kernel-before-GUI
                // order.
                logs = logs.OrderBy(c => c.Timestamp);
                return logs;
            }
        }

        /// <summary>
        /// Append a log event. This method is thread safed.
        /// </summary>
        /// <param name="logEvent">Logging event - on object stored in our internal log list, even if kernel is connected</param>
        public void appendLog(LoggingEvent logEvent)
        {
            // Debug and lower levels are dropped here: they are neither buffered nor raised, so
            // LogEvents never returns them.
            if (logEvent.Level > log4net.Core.Level.Debug)
            {
                logs.Add(logEvent);
                // Subscribers get a converted copy, raised synchronously on the thread that
                // logged.
                OnNewLog(convertLoggingEvent(logEvent));
            }
        }

        /// <summary>
        /// Executed on connect remote message
        /// </summary>
        /// <param name="message"></param>
        public void onMessage(IMessage message)
        {
            // Messages that are not GenericMessage are ignored; both branches expect MessageData
            // to be an object array with the LogContainer as its first element.
            GenericMessage generic = message as GenericMessage;
            if (generic != null)
            {
                // Kernel log events go straight to NewLog subscribers and are not buffered; kernel
                // history is fetched on demand in LogEvents instead.
                if (message.MessageID.Equals("OnLogEvent"))
                {
                    LogContainer logEvent = (LogContainer)((object[])generic.MessageData)[0];
                    OnNewLog(logEvent);
                }
                else if (message.MessageID.Equals("OnNotificationEvent"))
                {
                    LogContainer logEvent = (LogContainer)((object[])generic.MessageData)[0];
                    // Blank notifications produce no dialog.
                    if (!string.IsNullOrWhiteSpace(logEvent.Message))
                    {
                        // Runs on a pool thread because it may sleep up to 60 seconds waiting for
                        // ReadyForMessages, and onMessage must return right away.
                        Task.Run(() =>
                        {
                            MessageBoxIcon icon;
                            // Error and Warning map to their icons, and any other entry type gets
                            // the information icon.
                            switch (logEvent.Level)
                            {
                                case EventLogEntryType.Error: icon = MessageBoxIcon.Error; break;
                                case EventLogEntryType.Warning: icon = MessageBoxIcon.Warning; break;
                                default: icon = MessageBoxIcon.Information; break;
                            }

                            // Caption is the logger, then the translated category joined by " - ",
                            // e.g. Logger "Patch" and Category "Fixture" give "Patch - <translated
                            // Fixture>"; with neither set, the translated "Unknown" is shown.
                            string caption = null;
                            if (!string.IsNullOrWhiteSpace(logEvent.Logger))
                                caption = logEvent.Logger;
                            if (!string.IsNullOrWhiteSpace(logEvent.Category))
                            {
                                string category = T._(logEvent.Category, logEvent.Parameters);
                                if (caption == null)
                                    caption = category;
                                else
                                    caption += " - " + category;
                            }

                            string messageStr = T._(logEvent.Message, logEvent.Parameters);

                            // Polls once a second, at most 60 times; after about a minute the box
                            // is shown even if ReadyForMessages never became true.
                            for (var i = 60; i > 0 && !ReadyForMessages; i--)
                                Thread.Sleep(1000);

                            // BeginInvoke moves MessageBox.Show onto the UI thread with the main
                            // form as owner; if MainFormWindow is null at this point, ?. skips the
                            // call and the notification is not shown.
                            WindowManager.getInstance().MainFormWindow?.BeginInvoke(new Action(
                                () => MessageBox.Show(WindowManager.getInstance().MainFormWindow, messageStr, caption ?? T._("Unknown"),
                                    MessageBoxButtons.OK, icon)));
                        });
                    }
                }
            }
        }

        private void OnNewLog(LogContainer log)
        {
            if (NewLog != null)
                NewLog(this, new NewLogEventArgs(log));
        }

        /// <summary>
        /// Log4Net Event Handler
        /// </summary>
        public event EventHandler<NewLogEventArgs> NewLog;

        /// <summary>
        /// Above Warn (Error, Fatal and higher) becomes Error, exactly Warn becomes Warning, and
        /// anything else becomes Information; Debug is set for levels below Info, and Identity
        /// fills Category.
        /// </summary>
        private LogContainer convertLoggingEvent(LoggingEvent e)
        {
            LogContainer container = new LogContainer();
            container.Message = e.RenderedMessage;
            container.Logger = e.LoggerName;
            container.Level = EventLogEntryType.Information;
            container.Debug = e.Level < log4net.Core.Level.Info;
            if (e.Level > log4net.Core.Level.Warn)
                container.Level = EventLogEntryType.Error;
            else if (e.Level == log4net.Core.Level.Warn)
                container.Level = EventLogEntryType.Warning;
            container.Category = e.Identity;
            container.Timestamp = e.TimeStamp;
            container.System = "GUI";
            return container;
        }

        void IManager.initialize()
        {
            // Subscribes only to OnNotificationEvent from KernelLogManager, then runs the base
            // initialisation.
            Connection.ConnectionManager.getInstance().registerMessageListener(this, "KernelLogManager", "OnNotificationEvent");
            initializeManager();
        }

        void IManager.shutdown()
        {
            // Undoes initialize in reverse order: base shutdown first, then the listener is
            // deregistered.
            shutdownManager();
            Connection.ConnectionManager.getInstance().deregisterMessageListener(this, "KernelLogManager", "OnNotificationEvent");
        }

        ReadOnlyCollection<System.Type> IManager.ManagerDependencies
        {
            get
            {
                // ConnectionManager is a dependency because initialize, shutdown and LogEvents all
                // call into it.
                List<Type> list = new List<Type>();
                list.Add(typeof(Connection.ConnectionManager));
                return list.AsReadOnly();
            }
        }

        void Run.IGuiProjectManager.connectionEstablished(Run.LumosGUIIOContext context)
        {
            // After 7 seconds the flag takes the connection state at that moment, so a connection
            // already closed by then leaves boxes blocked.
            Task.Delay(7000).ContinueWith(t => ReadyForMessages = Connection.ConnectionManager.getInstance().Connected);
        }

        void Run.IGuiProjectManager.connectionClosing(Run.LumosGUIIOContext context)
        {
            ReadyForMessages = false;
        }

        bool Run.IGuiProjectManager.Dirty
        {
            // Holds no project data, so it never reports unsaved changes and the project hooks
            // below do nothing.
            get { return false; }
        }

        void Run.IGuiProjectManager.loadProject(Run.LumosGUIIOContext context)
        {
        }

        void Run.IGuiProjectManager.closeProject(Run.LumosGUIIOContext context)
        {
        }

        void Run.IGuiProjectManager.saveProject(Run.LumosGUIIOContext context)
        {
        }
    }

    /// <summary>
    /// Parameter Object for NewLog Event
    /// </summary>
    public class NewLogEventArgs : EventArgs
    {
        public readonly LogContainer Log;

        public NewLogEventArgs(LogContainer log)
        {
            this.Log = log;
        }

    }

    /// <summary>
    /// log4net Appender of our GUI
    /// </summary>
    class LumosGuiLogAppender : AppenderSkeleton
    {
        /// <summary>
        /// Hands every event log4net gives this appender to the singleton; the level filtering
        /// happens in appendLog.
        /// </summary>
        protected override void Append(LoggingEvent loggingEvent)
        {
            GuiLogManager.getInstance().appendLog(loggingEvent);
        }
    }

}
