/*
 * Links the GUI to the kernel through .NET Remoting, over a local IPC channel, over TCP to a
 * remote host, or in-process through an injected session manager. The single instance is shared;
 * connect builds a SessionFacade that obtains the kernel session through getMainSession, then
 * replays the locally stored message-listener registrations and tells GuiRunManager. disconnect
 * runs the same steps in reverse. A ReaderWriterLockSlim orders changes to ConnectionState and the
 * facade. Batched messages are queued and drained by a background dispatcher thread, single
 * messages are delivered at once, and both paths apply each listener's own filter. The class also
 * forwards project load, close and save calls, and routes transported objects to callbacks
 * registered by type.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using Lumos.GUI.Actions;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.GuiActions;
using Lumos.GUI.Net;
using Lumos.GUI.Run;
using Lumos.GUI.Settings;
using Lumos.GUI.Windows;
using Lumos.GUI.Windows.Connection;
using LumosLIB.Kernel;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel;
using org.symefen.lumos.Kernel.Exceptions;
using org.symefen.lumos.Kernel.Exceptions.Connection;
using org.symefen.lumos.Kernel.GUISession;
using org.symefen.lumos.Kernel.Messaging;
using org.symefen.lumos.Kernel.Messaging.Listener;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Net;
using org.symefen.lumos.Kernel.Resource;
using org.symefen.lumos.Kernel.Run;
using IMessageListener=org.symefen.lumos.Kernel.Messaging.Listener.IMessageListener;
using IMessage=org.symefen.lumos.Kernel.Messaging.Message.IMessage;

namespace Lumos.GUI.Connection {
	/// <summary>
	/// The ConnectionManager connects the GUI with the Kernel.
	/// </summary>
	public sealed class ConnectionManager : AbstractManagerAndService, IConnectionManager, IGuiProjectManager, IActionProvider
	{
	    /// <summary>
	    /// Settings key read by disconnect(bool): the values "Close" and "Suspend" are compared
	    /// ignoring case and pick the action without asking. Any other value, including none, shows
	    /// a dialog instead.
	    /// </summary>
	    public static readonly string SESSION_HANDLING_SETTING = "CONNECTION_MANAGER.SESSION_HANDLING";

		/// <summary>
		/// The instance every caller shares. Calls that arrive on any other instance of this class
		/// are passed on to this one by the getInstance() != this checks. One example is an object
		/// that remoting creates for the well-known service registered in startConnectionService.
		/// </summary>
		private static readonly ConnectionManager _instance = new ConnectionManager();

		private EConnectionType _connection = EConnectionType.IPC;
		private string remoteHost = "localhost";

		/// <summary>
		/// Created by startConnectionService and released and set to null by stopConnectionService.
		/// ServiceStarted reads these fields together with Connection.
		/// </summary>
		private TcpChannel remoteChannel;
		private IpcChannel localChannel;

		/// <summary>
		/// Written only through the private GuiSession setter, which disposes the facade it
		/// replaces.
		/// </summary>
		private ISessionFacade guiSession;
		private ISessionFacade programmerSession;

		/// <summary>
		/// A new GUID is made on every connect. getMainSession compares its argument with this
		/// value, so a facade built for an earlier connect cannot fetch a session for the current
		/// one.
		/// </summary>
		private string uniqueSessionID;

		/// <summary>
		/// Maps each message key, built from the message and producer IDs, to its local listeners.
		/// Each list is locked on itself. A non-empty list is what connect replays to the kernel
		/// session and what disconnect withdraws. Lists that become empty stay in the map.
		/// </summary>
		private readonly ConcurrentDictionary<string, List<IMessageListener>> _listeners = new ConcurrentDictionary<string, List<IMessageListener>>();
		/// <summary>
		/// Filters per message key and per listener. onMessage checks them locally, and
		/// setAsMessageFilter ORs them into one filter for the session.
		/// </summary>
		private readonly ConcurrentDictionary<string, ConcurrentDictionary<IMessageListener, MessageFilter>> _listenerFilters =
            new ConcurrentDictionary<string, ConcurrentDictionary<IMessageListener, MessageFilter>>();


		/// <summary>
		/// Callbacks per exact runtime type for transportData. Every access locks on this
		/// dictionary.
		/// </summary>
		private readonly Dictionary<Type, List<Action<object, string>>> transportListeners = new Dictionary<Type, List<Action<object, string>>>();

		/// <summary>
		/// Recursion is allowed because connect enters the write lock, and the GuiSession getter
		/// enters the read lock, while the upgradeable read lock is already held by the same
		/// thread.
		/// </summary>
		private readonly ReaderWriterLockSlim _connectionLockSlim = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

		public EConnectionState ConnectionState { get; private set; } = EConnectionState.UNKNOWN;

		#region Constructor

		/// <summary>
		/// The dispatcher thread is only created here. IManager.initialize starts it.
		/// </summary>
		private ConnectionManager() {
			messageDispatcherThread = new Thread(messageDispatcherRun);
			messageDispatcherThread.IsBackground = true;
			messageDispatcherThread.Name = "ConnectionManager-MessageDispatcher";
			// Default name; IManager.initialize may replace it with the last saved name.
			SessionName = SystemInformation.ComputerName;
		}

		public static ConnectionManager getInstance() {
			return _instance;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets  or sets the connection type used to connect to the session. 
		/// </summary>
		public EConnectionType Connection {
			get { return _connection; }
			set { _connection = value; }
		}

		/// <summary>
		/// Gets or sets the remote host to connect to.
		/// </summary>
		public string RemoteHost {
			get { return remoteHost; }
			set { remoteHost = value; }
		}

		/// <summary>
		/// Gets or sets the user/session name that is used when connecting to a LumosSession. This identifies the user/session.
		/// </summary>
		public string SessionName { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the connection is automatically established when the GUI starts up.
		/// </summary>
		public bool AutoConnect {
			// Stored in the GUI settings under its own key with false as default. Nothing in this
			// class reads it.
			get { return SettingsManager.getInstance().getUnregisteredGuiSetting("ConnectionManager.AUTO_CONNECT", false); }
			set { SettingsManager.getInstance().setUnregisteredGuiSetting("ConnectionManager.AUTO_CONNECT", value); }
		}

		/// <summary>
		/// Gets the SystemInfo of the GUI.
		/// </summary>
		public LumosSystemInfo SystemInfo => GuiRunManager.getInstance().SystemInfo;

        /// <summary>
        /// Gets the connected GUI Session.
        /// </summary>
        /// <exception cref="NotConnectedException">If the connection manager is not connected.</exception>
        public ISessionFacade GuiSession {
			// The facade is returned while CONNECTED or CLOSING (both count as Connected) and also
			// while CLOSING_ON_ERROR, so an error disconnect can still shut the session down.
			// During CONNECTING and after disconnect the getter throws.
			get {
				try {
					_connectionLockSlim.EnterReadLock();
					if (Connected || ConnectionState == EConnectionState.CLOSING_ON_ERROR) {
						return guiSession;
					}
					throw new NotConnectedException("ConnectionManager is currently not connected!");
				} finally {
					// The lock is entered inside the try, so this check keeps the finally from
					// exiting a read lock that was never taken.
					if (_connectionLockSlim.IsReadLockHeld)
						_connectionLockSlim.ExitReadLock();
				}
			}
			private set {
			    // Assigning the facade that is already stored does nothing. A different facade, or
			    // null, disposes the old one first, so GuiSession = null during disconnect
			    // releases it.
			    if ((value == null) || !LumosTools.EqualsReferential(value, guiSession)) {
			        guiSession?.Dispose();
                    guiSession = value;
			    }
			}
		}

		public ISessionFacade ProgrammerSession {
			get { return programmerSession; }
			// The event fires before the field changes, with (new, old) as arguments, so handlers
			// still read the old value from ProgrammerSession.
			set {
				OnProgrammerSessionChanged(value, programmerSession);
				programmerSession = value;
			}
		}

		/// <summary>
		/// Answers a ping.
		/// </summary>
		/// <param name="s">A string that is to be sent.</param>
		/// <returns>The same string.</returns>
		public string sendPing(string s) {
			// Plain echo. getMainSession uses the same echo check on the remote session.
			return s;
		}

		#endregion

		/// <summary>
		/// Tries to connect to the session on startup.
		/// </summary>
		/// <returns>True, if started up, false otherwise.</returns>
		public EConnectResult tryConnect() {
			// Every failure becomes a result value: NotInitializedException maps to
			// KERNEL_NOT_STARTED and everything else maps to ERROR. With NoNetwork set, the type
			// is forced to IPC and the local server is started first.
			try {
			    if (GuiRunManager.getInstance().NoNetwork) {
			        Connection = EConnectionType.IPC;
			        return startupServerAndConnect();
			    }

				switch (Connection) {
					case EConnectionType.IPC:
						// For IPC a RemotingException leads to starting the local server and
						// retrying through startupServerAndConnect. For TCP no server is started,
						// and the exception goes to the outer catch.
						try {
							return connect();
						}
                        catch (RemotingException) {
							// Probably the kernel is not running, try to start and repeat.
							return startupServerAndConnect();
						}
					case EConnectionType.TCP:
						return connect();
					default:
						// An unknown connection type throws here, and the outer catch reports it
						// as ERROR.
						throw new InvalidOperationException();
				}
			} catch (Exception e) {
				log.Warn("Unable to connect: {0}", e, e.Message);
				if (e is NotInitializedException) {
					return EConnectResult.KERNEL_NOT_STARTED;
				}
				return EConnectResult.ERROR;
			}
		}

		/// <summary>
		/// NOT_RUNNING from startLocalServer ends at once with KERNEL_NOT_STARTED. Any other state
		/// that is not RUNNING is treated as still starting and is polled.
		/// </summary>
		private EConnectResult startupServerAndConnect() {
			var serverState = GuiRunManager.getInstance().startLocalServer();
			if (serverState == GuiRunManager.ELocalServerState.NOT_RUNNING) 
                return EConnectResult.KERNEL_NOT_STARTED;

		    if (serverState != GuiRunManager.ELocalServerState.RUNNING) {
				// wait for server startup ...
				var maxWait = 10;
				// maxWait-- > 0 passes for 10, 9, … 1. That gives at most ten checks with 2-second
				// sleeps, about 20 seconds, before connecting is tried regardless.
				while ((GuiRunManager.getInstance().IsLocalServerRunning != GuiRunManager.ELocalServerState.RUNNING) && (maxWait-- > 0)) {
					Thread.Sleep(2000);
				}
			}
			// maxRetries runs 5, 4, … 0. That is six connect attempts with 5-second pauses between
			// them. The sixth failure shows the server window and rethrows to tryConnect.
			var maxRetries = 5;
			while (maxRetries >= 0) {
				try {
					return connect();
				} catch (Exception e) {
					if (maxRetries <= 0) {
						// we don't want to shutdown on error anymore, since that breaks debugging.
						RemoteShowServer();
						throw;
					}
					log.Warn("Exception when trying to connect!", e);
					Thread.Sleep(5000);
				}
				maxRetries--;
			}
			return EConnectResult.ERROR;
		}

		/// <summary>
		/// A new proxy is fetched from SessionManager on each call. Any failure, such as an
		/// unreachable kernel, is only logged.
		/// </summary>
		public void RemoteShutdownServer() {
			try {
				var manager = SessionManager;
				manager.RemoteShutdown();
			} catch (Exception e) {
				log.Warn("Exception in RemoteShutdownServer: {0}", e, e.Message);
			}
		}

		public void RemoteShowServer() {
			try {
				var manager = SessionManager;
				manager.RemoteShow();
			} catch (Exception e) {
				log.Warn("Exception in RemoteShowServer: {0}", e, e.Message);
			}
		}

		/// <summary>
		/// Any failure asking the kernel counts as the session not being used.
		/// </summary>
		public bool IsSessionUsed {
			get {
				try {
					var manager = SessionManager;
					return manager.IsSessionUsed(SessionName);
				} catch (Exception) {
					return false;
				}
			}
		}

		/// <summary>
		/// Holding the upgradeable read lock for the whole method lets only one connect or
		/// disconnect run at a time, since only one thread can hold that mode. Readers of
		/// GuiSession can still proceed.
		/// </summary>
		private EConnectResult connect() {
		    if (getInstance() != this)
		        return getInstance().connect();
            
			LumosGUIIOContext context;

			try {
			    _connectionLockSlim.EnterUpgradeableReadLock();
			    // A second connect while connected changes nothing and reports ALREADY_CONNECTED.
			    if (ConnectionState == EConnectionState.CONNECTED) {
			        return EConnectResult.ALREADY_CONNECTED;
			    }
                
			    // tryConnect turns this exception into KERNEL_NOT_STARTED.
			    if (!GuiRunManager.getInstance().AllManagersAndServicesStarted) {
			        throw NotInitializedException.GUINotStarted;
			    }

			    ConnectionState = EConnectionState.CONNECTING;

			    // Undoes the flag set by the previous disconnect, so incoming messages are
			    // delivered again.
			    messageDispatcherDisabled = false;
			    // ServiceStarted also depends on Connection, so switching between IPC and TCP
			    // rebuilds the callback channel here.
			    if (!ServiceStarted) {
					startConnectionService();
				}
				log.Debug("Opening Connection to {0} / {1}", RemoteHost, Connection);

				uniqueSessionID = Guid.NewGuid().ToString();
				try {
				    try {
				        // The write lock blocks GuiSession readers while the facade is replaced
				        // and initialized. The facade is handed getMainSession and the new ID.
				        _connectionLockSlim.EnterWriteLock();
						log.Debug("Initializing Session {0}.", uniqueSessionID);
				        var session = new SessionFacade(getMainSession, uniqueSessionID);
						// Assigned before initialize, which disposes any earlier facade.
						GuiSession = session;
				        session.initialize();
						log.Debug("Successfully initialized Session {0}.", uniqueSessionID);
				    } finally {
				        if (_connectionLockSlim.IsWriteLockHeld)
				            _connectionLockSlim.ExitWriteLock();
				    }
				} catch (Exception e) {
			        log.Error("Error when Connecting: {0}", e, e.Message);
			        // ConnectionState is still CONNECTING, so disconnect(true, false) goes ahead.
			        // It sets CLOSING_ON_ERROR, shuts down the facade and returns to NOT_CONNECTED
			        // before the exception is rethrown.
			        disconnectOnError(false);
			        throw;
			    }
			    // Set only after a successful initialize. registerAsMessageListener checks
			    // Connected, so the replay below reaches the session only from this point on.
			    ConnectionState = EConnectionState.CONNECTED;

				log.Debug("Registering for Listeners in the Session.");

				// Keys that cannot be split back into parts are dropped by NotNull. Part 0 is
				// passed as producer ID and part 1 as message ID. Listeners added while
				// disconnected were only stored locally and are registered with the session here.
				foreach (var listeners in _listeners.Where(c => c.Value.Count > 0).Select(c => AbstractMessage.GetPartsFromKey(c.Key)).NotNull()) {
					registerAsMessageListener(listeners[0], listeners[1]);
				}



                context = new LumosGUIIOContext(false);
				try {
				    log.Debug("Informing Managers on connection established.");
                    // If a manager fails here, the connection is torn down again with the error
                    // flag and the exception is rethrown after the collected errors are logged.
                    GuiRunManager.getInstance().connectionEstablished(context);
				}
				catch (Exception e) {
					context.Errors.Log(log);
					log.Error("Error when establishing connection: {0}", e, e.Message);
					disconnectOnError(false);
					throw;
				}

				// Name, host and type are saved only after a successful connect, and
				// IManager.initialize restores them next time.
				saveSettings();

				return EConnectResult.SUCCESS;
			}
			finally {
				if (_connectionLockSlim.IsUpgradeableReadLockHeld)
					_connectionLockSlim.ExitUpgradeableReadLock();
				
			}	
		}

		/// <summary>
		/// Disconnects from the session.
		/// </summary>
		/// <param name="onShutdown"></param>
		/// <returns>True, if the connection manager has disconnected properly. False, if connection was canceled by the user.</returns>
		public bool disconnect(bool onShutdown) {
		    // On shutdown no dialog is shown. The session is closed if GuiRunManager asks to close
		    // the session or to shut down the kernel, and suspended otherwise.
		    if (onShutdown) {
		        return disconnect(false, GuiRunManager.getInstance().CloseSession || GuiRunManager.getInstance().ShutdownKernel);
		    }
		    var desiredAction = SettingsManager.getInstance().getGuiSetting<string>(SESSION_HANDLING_SETTING, true);
		    if (LumosTools.EqualsIgnoreCase("Close", desiredAction, true)) {
				return disconnect(false, true);
			}
		    if (LumosTools.EqualsIgnoreCase("Suspend", desiredAction, true)) {
		        return disconnect(false, false);
		    }

		    // r starts as No, so holding Ctrl skips the dialog and suspends. Only at run level
		    // SYSTEM is Cancel offered, and Cancel returns false without disconnecting. Invoke
		    // runs the dialog on the main window's thread and waits for it.
		    var r = DialogResult.No;
		    if ((Control.ModifierKeys & Keys.Control) == 0) {
		        var b = MessageBoxButtons.YesNo;
		        if (GuiRunManager.getInstance().RunLevel == ERunLevel.SYSTEM) {
		            b = MessageBoxButtons.YesNoCancel;
		        }
		        var mainWindow = WindowManager.getInstance().MainFormWindow;
		        mainWindow.Invoke(new Action(() => r = MessageBox.Show(mainWindow,
		            T._(
		                "Do you want to close the Session completely? Yes to close Session and clear Programmer, No to suspend Session."),
		            T._("Close or Suspend Session?"), b, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1)));
		    }

		    if (r == DialogResult.Yes || r == DialogResult.No) {
		        return disconnect(false, r == DialogResult.Yes);
		    }

		    return false;
		}

		/// <summary>
		/// Always disconnects with the error flag and suspends rather than closes the session.
		/// Exceptions are logged and give false.
		/// </summary>
		public bool disconnectOnError(bool onShutdown) {
			try {
				return disconnect(true, false);
			} catch (Exception e) {
				log.Error("Error when disconnecting on Error: {0}", e, e.Message);
				return false;
			}
		}

		/// <summary>
		/// When a disconnect is already done or running, the notice is ignored, so disconnect is
		/// not entered again. In the other states an error disconnect follows.
		/// </summary>
		public void informSessionDisposed() {
			if (getInstance() != this) {
				getInstance().informSessionDisposed();
			    return;
			}
		    log.Warn("Session was Disposed in Kernel. Closing!");
		    switch (ConnectionState) {
		        case EConnectionState.NOT_CONNECTED:
		        case EConnectionState.CLOSING:
		        case EConnectionState.CLOSING_ON_ERROR:
		            return;
		        default:
		            disconnectOnError(false);
		            return;
		    }
		}

        /// <summary>
        /// Disconnects from the server.
        /// </summary>
        /// <param name="error">True, if the disocnnect is called due to an error in the connection.</param>
        /// <param name="closeSession">True, if the session should be closed. If false, the session will only be suspended until it is reopened on next connect from this or another client/user with the same name.</param>
        /// <returns>True, if disconnected properly. False, if cancelled by the user or disconnection failed.</returns>
        private bool disconnect(bool error, bool closeSession) {
		    // Order matters: wait for project IO unless this is an error, stop message delivery,
		    // notify managers, withdraw remote listeners, shut down the session, then drop the
		    // facade. Local listener lists are kept so the next connect can replay them.
		    if (getInstance() != this) {
		        return getInstance().disconnect(error, closeSession);
		    }
		    
		    // Application.DoEvents keeps the message loop running while the wait polls every 10
		    // ms.
		    while (WindowManager.getInstance().ProjectIO && !error) {
		        Application.DoEvents();
		        Thread.Sleep(10);
		    }

		    // From here on, onMessage drops messages and the dispatcher clears its queue. The flag
		    // stays set until the next connect, even when the method returns false below.
		    messageDispatcherDisabled = true;
            while (messageDispatcherWorking) {
                Application.DoEvents();
                Thread.Sleep(10);
            }

            try {
                _connectionLockSlim.EnterUpgradeableReadLock();

                // Nothing to close if no connection was ever made or it has already ended.
                if (ConnectionState == EConnectionState.NOT_CONNECTED || ConnectionState == EConnectionState.UNKNOWN) {
                    return false;
                }

                // CLOSING keeps Connected true, so the deregistrations below still reach the
                // session. CLOSING_ON_ERROR makes Connected false, so they are skipped, while
                // GuiSession still returns the facade for the shutdown call.
                ConnectionState = error ? EConnectionState.CLOSING_ON_ERROR : EConnectionState.CLOSING;

			    var context = new LumosGUIIOContext(error);
			    GuiRunManager.getInstance().connectionClosing(context);

                context.Errors.Log(log);

			    foreach (var listeners in _listeners.Where(c => c.Value.Count > 0).Select(c => AbstractMessage.GetPartsFromKey(c.Key)).NotNull()) {
			        deregisterAsMessageListener(listeners[0], listeners[1]);
			    }

			    try {
			        // closeSession true ends the session; false only suspends it. A failure is
			        // logged so that the state below is still reset.
			        GuiSession?.shutdown(closeSession);
			    } catch (Exception e) {
			        log.Error("Couldn't shutdown session: {0}", e, e.Message);
			    }

			    try {
			        _connectionLockSlim.EnterWriteLock();

			        // Setting null disposes the facade through the GuiSession setter.
			        GuiSession = null;
			        
			        ConnectionState = EConnectionState.NOT_CONNECTED;
			    } finally {
			        if (_connectionLockSlim.IsWriteLockHeld)
			            _connectionLockSlim.ExitWriteLock();
			    }


			    return true;
		    } finally {
                if (_connectionLockSlim.IsUpgradeableReadLockHeld)
                    _connectionLockSlim.ExitUpgradeableReadLock();
            }
		}

		/// <summary>
		/// CLOSING counts as connected so that teardown can still talk to the session.
		/// </summary>
		public bool Connected => (ConnectionState == EConnectionState.CONNECTED) || (ConnectionState == EConnectionState.CLOSING);

	    /// <summary>
		/// Starts a service on this instance of the GUI to provide callbacks from the Kernel.
		/// The used channel is based on the connection type.
		/// </summary>
		private void startConnectionService() {
		    // With an injected session manager everything runs in-process and no channel is
		    // registered.
		    if (embededSessionManager.HasValue)
		        return;

			// Both channel fields are null after this, so a channel is built for the current
			// connection type.
			stopConnectionService();

			// TCP is used only when NoNetwork is off and the listen port is free. Otherwise an
			// error box is shown, no TCP channel exists, ServiceStarted stays false, and the next
			// connect tries again.
			if ((remoteChannel == null && Connection == EConnectionType.TCP) && !GuiRunManager.getInstance().NoNetwork) {
				if (GuiNetManager.getInstance().IsPortAvailable(NetConstants.CONNECTIONMANAGER_LISTEN_PORT)) {
					var settings = new System.Collections.Hashtable();
					settings["port"] = NetConstants.CONNECTIONMANAGER_LISTEN_PORT;
					settings["name"] = string.Empty; //if empty uses default name "tcp".
					settings["secure"] = false;
					remoteChannel = new TcpChannel(settings, null, null);
					ChannelServices.RegisterChannel(remoteChannel, false); // settings["secure"] is false; Mono's TcpChannel has no IsSecured
					log.Info("ConnectionManager started on TCP Port: {0}", NetConstants.CONNECTIONMANAGER_LISTEN_PORT);
				}
				else {
					log.Error("Unable to start ConnectionManager on TCP Port {0} because Port is in use!", NetConstants.CONNECTIONMANAGER_LISTEN_PORT);
					MessageBox.Show(T._("Unable to start ConnectionManager, because Port {0} is in use. Remote connection not possible!", NetConstants.CONNECTIONMANAGER_LISTEN_PORT), T._("Connection not possible!"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			if (localChannel == null && Connection == EConnectionType.IPC) {
				// Fixed IPC port name for the GUI's callback channel.
				string portName = "LumosClient";
				localChannel = new IpcChannel(portName);
				ChannelServices.RegisterChannel(localChannel, false);
			}

			if (localChannel != null || remoteChannel != null) {
				// Publishes this type at the URI "ConnectionManager" in Singleton mode on the
				// registered channels.
				RemotingConfiguration.RegisterWellKnownServiceType(typeof(ConnectionManager), "ConnectionManager", WellKnownObjectMode.Singleton);
			}
		}

		/// <summary>
		/// Stops the registered service and stream channels.
		/// </summary>
		private void stopConnectionService() {
			if (remoteChannel != null) {
				ChannelServices.UnregisterChannel(remoteChannel);
				remoteChannel = null;
			}
			if (localChannel != null) {
				ChannelServices.UnregisterChannel(localChannel);
				localChannel = null;
			}
		}

		/// <summary>
        /// Checks, if the service has succesfully been started.
        /// </summary>
        public bool ServiceStarted => (remoteChannel != null && (Connection == EConnectionType.TCP)) || ((localChannel != null && (Connection == EConnectionType.IPC)));

	    #region MessageProducer

	    /// <summary>
	    /// Both members go through GuiSession, so they throw NotConnectedException when not
	    /// connected.
	    /// </summary>
	    public ReadOnlyCollection<string> MessageProducers => GuiSession.MessageProducers;

	    public ReadOnlyCollection<string> getProducersMessages(string producerID) {
	        return GuiSession.getProducersMessages(producerID);
	    }

	    /// <summary>
	    /// A listener already in the list is ignored. The first listener for a key registers this
	    /// manager with the session, which only happens while Connected, and connect replays it
	    /// otherwise. Later listeners cause the list to be re-sorted.
	    /// </summary>
	    public void registerMessageListener(IMessageListener listener, string producerID, string messageID)
        {
			if (getInstance() != this) {
				getInstance().registerMessageListener(listener, producerID, messageID);
			    return;
			}
			var key = AbstractMessage.CreateMessageKey(messageID, producerID);
			var listenerList = _listeners.GetOrAdd(key, _ => new List<IMessageListener>());
			if (listenerList == null)
                throw new GUIPanicException("List of MessageListener is NULL in registerMessageListener!");
			// onMessage copies the list under the same lock, so a delivery never sees a
			// half-updated list.
			lock (listenerList) {
				if (!listenerList.Contains(listener)) {
					listenerList.Add(listener);
					if (listenerList.Count == 1)
					{
					    registerAsMessageListener(producerID, messageID);
					}
				    else
				    {
				        listenerList.Sort(SortListenerComparison);
				    }
				}
			}
		}

        /// <summary>
        /// Puts IGUISession listeners first and Forms last, with all others equal. Example: [form,
        /// plain, session] sorts to [session, plain, form]. List.Sort is not stable, so listeners
        /// of equal rank may change order.
        /// </summary>
        private int SortListenerComparison(IMessageListener a, IMessageListener b) {
            if (a is IGUISession) {
                return -1;
            }
            if (b is IGUISession) {
                return 1;
            }
            if (a is Form) {
                return 1;
            }
            if (b is Form) {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// The filter is removed first, which may push a new combined filter. Duplicates are never
        /// added, so one removal is enough. An empty list withdraws the registration from the
        /// session, but the key stays in _listeners.
        /// </summary>
        public void deregisterMessageListener(IMessageListener listener, string producerID, string messageID)
		{
			if (getInstance() != this) {
				getInstance().deregisterMessageListener(listener, producerID, messageID);
			    return;
			}
			var key = AbstractMessage.CreateMessageKey(messageID, producerID);
			List<IMessageListener> listenerList;
			_listeners.TryGetValue(key, out listenerList);
										   
			removeMessageFilter(listener, producerID, messageID);
			if (listenerList == null) {
				return;
			}

		    lock (listenerList) {
		        for (var i = listenerList.Count - 1; i >= 0; i--) {
		            if (listenerList[i] == listener) {
						listenerList.RemoveAt(i);
						break;
					}
		        }
		        // This check runs even when the listener was not in the list, so a list that is
		        // already empty is deregistered again.
		        if (listenerList.Count == 0) {
					deregisterAsMessageListener(producerID, messageID);
		        }
		    }
		}

        /// <summary>
        /// Only listeners already registered under the key can get a filter; otherwise the call
        /// does nothing. A new filter replaces the listener's old one. While disconnected the
        /// filter is stored only locally.
        /// </summary>
        public void setMessageFilter(MessageFilter filter, IMessageListener listener, string producerID, string messageID) {
            if (getInstance() != this) {
                getInstance().setMessageFilter(filter, listener, producerID, messageID);
                return;
            }

            var key = AbstractMessage.CreateMessageKey(messageID, producerID);
            List<IMessageListener> listenerList;
            if (!_listeners.TryGetValue(key, out listenerList)) {
                return;
            }

            if (listenerList.Contains(listener)) {
                var msgfilters = _listenerFilters.GetOrAdd(key, _ => new ConcurrentDictionary<IMessageListener, MessageFilter>());

                msgfilters.AddOrUpdate(listener, _ => filter, (a, b) => filter);

                if (Connected) setAsMessageFilter(producerID, messageID, msgfilters);
            }

        }

        /// <summary>
        /// Only when a filter was actually removed and the manager is connected are the remaining
        /// filters pushed again. When none remain, the session filter is removed.
        /// </summary>
        public void removeMessageFilter(IMessageListener listener, string producerID, string messageID) {
            if (getInstance() != this) {
                getInstance().removeMessageFilter(listener, producerID, messageID);
                return;
            }

            var key = AbstractMessage.CreateMessageKey(messageID, producerID);
            ConcurrentDictionary<IMessageListener, MessageFilter> listenerFilter;
            MessageFilter currentFilter;
            if (_listenerFilters.TryGetValue(key, out listenerFilter) && listenerFilter.TryRemove(listener, out currentFilter) && Connected) {
                setAsMessageFilter(producerID, messageID, listenerFilter);
            }
        }

        /// <summary>
        /// The session gets one filter per key for this manager (listener null), built by joining
        /// every listener's filter with |. Example: filters A and B give A | B; an empty dictionary
        /// removes the filter.
        /// </summary>
        private void setAsMessageFilter(string producerID, string messageID, IDictionary<IMessageListener, MessageFilter> dict) {
            if (dict != null && dict.Count > 0) {
                MessageFilter filter = null;
                foreach (var currentFilter in dict.Values) {
                    filter = filter == null ? currentFilter : filter | currentFilter;
                }
                GuiSession.setMessageFilter(filter, null, producerID, messageID);
            }
            else {
                GuiSession.removeMessageFilter(null, producerID, messageID);
            }
            
        }
        
		/// <summary>
		/// Both calls use null as listener, so the session sees one registration from this manager
		/// per key. While not connected they do nothing and rely on the replay in connect.
		/// </summary>
		private void registerAsMessageListener(string producerID, string messageID) {
			if (Connected) GuiSession.registerMessageListener(null, producerID, messageID);
		}

		private void deregisterAsMessageListener(string producerID, string messageID) {
			if (Connected) GuiSession.deregisterMessageListener(null, producerID, messageID);
		}

		/// <summary>
		/// With OneWay, a remoting caller does not wait for this method and gets no exception back
		/// from it. The listener list is copied before delivery so listeners can register or
		/// deregister from inside onMessage. A failing listener is logged and the others still
		/// receive the message.
		/// </summary>
		[OneWay]
		public void onMessage(IMessage message) {
			if (getInstance() != this) {
				getInstance().onMessage(message);
			    return;
			}
		    if (messageDispatcherDisabled) {
		        return;
		    }

		    onOwnMessage(message);

			var key = AbstractMessage.CreateMessageKey(message);
			var listenerList = _listeners.TryGetWithDefault(key);
            var filterList = _listenerFilters.TryGetWithDefault(key);
            if (listenerList != null) {
                IMessageListener[] listenerArray;
                lock (listenerList) {
                    listenerArray = listenerList.ToArray();
                }
                foreach (var listener in listenerArray) {
                    // A listener that has a filter is skipped when CanPass rejects the message;
                    // listeners without a filter get every message.
                    if ((filterList != null) && filterList.ContainsKey(listener) && !filterList[listener].CanPass(message))
                        continue;

                    try {
                        listener.onMessage(message);
                    } catch (Exception e) {
                        log.Error("Error while receive Message.", e);
                    }
                }

			    // Skipped while the dispatcher is draining a batch, since it pumps once after the
			    // batch.
			    if (!messageDispatcherWorking)
			        Application.DoEvents();
			}
		}

	    /// <summary>
	    /// Only enqueues and wakes the dispatcher, so the caller returns without waiting for
	    /// delivery. No disabled check happens here because the dispatcher clears the queue when
	    /// disabled.
	    /// </summary>
	    public void onMessage(IMessage[] messages) {
	        if (getInstance() != this) {
	            getInstance().onMessage(messages);
	            return;
	        }
	        lock (messageQueue) {
	            for (var i = 0; i < messages.Length; i++)
	                messageQueue.Enqueue(messages[i]);
	            Monitor.Pulse(messageQueue);
	        }
	    }

	    /// <summary>
	    /// A SessionMessage refreshes the names in the main status container, which includes the
	    /// session count shown by SessionConnectedCount.
	    /// </summary>
	    private void onOwnMessage(IMessage message) {
            if (message is SessionMessage) {
                // We might have registered a client at the session. Update the session actions. :)
                GuiActionManager.getInstance().tryRefreshActionContainer(MainForm.MAIN_STATUS_CONTAINER_ID, ERefreshFlags.UPDATE_NAME);
            }
	    }

        #endregion

        /// <summary>
        /// The thread that empties the message queue.
        /// </summary>
        private readonly Thread messageDispatcherThread;

	    /// <summary>
	    /// Locked on itself and also used as the monitor for Wait and Pulse between
	    /// onMessage(IMessage[]) and the dispatcher.
	    /// </summary>
	    private readonly Queue<IMessage> messageQueue = new Queue<IMessage>(50);
        /// <summary>
        /// Checked only between batches; IManager.shutdown clears it.
        /// </summary>
        private bool messageDispatcherRunning = true;
	    /// <summary>
	    /// True while a batch is being delivered. disconnect and loadProject poll it to wait until
	    /// the batch is finished.
	    /// </summary>
	    private bool messageDispatcherWorking = false;
	    private bool messageDispatcherDisabled = false;

	    /// <summary>
	    /// The queue lock is held for the whole batch, so producers in onMessage(IMessage[]) wait
	    /// until it ends. Each dequeued message passes through onMessage, which drops it if
	    /// disconnect disables delivery mid-batch. Exceptions per message are logged and do not
	    /// stop the batch.
	    /// </summary>
	    private void messageDispatcherRun() {
            while (messageDispatcherRunning) {
                lock (messageQueue) {
                    while (messageQueue.Count == 0)
                        Monitor.Wait(messageQueue);

                    if (messageDispatcherDisabled) {
                        messageQueue.Clear();
                        continue;
                    }

                    try {
                        messageDispatcherWorking = true;
                        while (messageQueue.Count > 0) {
                            try {
                                onMessage(messageQueue.Dequeue());
                            } catch (Exception e) {
                                log.Error(string.Empty, e);
                            }
                        }
                    }
                    finally {
                        messageDispatcherWorking = false;
                        Application.DoEvents();
                    }
                }
            }
	    }

        /// <summary>
        /// This fetches the main session from the GUI Remoting Service.
        /// </summary>
        /// <param name="uniqueSessionID">The session id, so the service can check if it still points to the right session.</param>
        /// <returns>The injected main session from the GUI Remoting Service.</returns>
        /// <exception cref="NotConnectedException">If the Connection is not made.</exception>
        /// <exception cref="NotInitializedException">If the Kernel is not fully initialized.</exception>
        /// <exception cref="ConnectionException">If the versions don't match.</exception>
        /// <exception cref="Exception">If the connection could not be established.</exception>
        private IGUISession getMainSession(string uniqueSessionID) {
            // Allowed during CONNECTING because connect initializes the facade before it sets
            // CONNECTED.
            if ((!Connected && ConnectionState != EConnectionState.CONNECTING) || (this.uniqueSessionID == null))
                throw new NotConnectedException("ConnectionManager is currently not connected!");

            if (!this.uniqueSessionID.Equals(uniqueSessionID))
                throw new NotConnectedException("We are not connected to the SessionID: " + uniqueSessionID);

            var manager = SessionManager;

            // Checked before any registration: the kernel must have finished starting and its
            // version must match the GUI's.
            if (!manager.KernelStartupFinished)
                throw NotInitializedException.KernelNotStarted;

            var kernelInfo = manager.SystemInfo;
            if (!IsVersionCompatible(kernelInfo.Version, SystemInfo.Version))
                throw new ConnectionException("Kernel Version [" + kernelInfo.Version + "] differs from GUI Version [" + SystemInfo.Version + "]. Connection not possible.");
			

            // The GUI's host names and IPs are sent along with the session name.
            var hostsAndIPs = GuiNetManager.getInstance().HostNamesAndIPs.ToArray();
            log.Debug("Registering Session: {0}, Hosts: [{1}], Connection: {2}.", SessionName, LumosTools.Implode(hostsAndIPs, " ,", false), Connection);
            
            IGUISession session = null;
            Exception caldaroException = null;
                        
            // Registration runs on its own thread so it can be bounded by
            // CONNECTION_TIMEOUT_SECONDS. An exception from it is stored and rethrown on the
            // calling thread. On timeout the thread is aborted, and its ThreadAbortException
            // handler calls ResetAbort so the thread ends quietly.
            var regThread = new Thread(() => {
                try {
                    // An injected session manager registers as LOCAL; otherwise the current
                    // connection type is sent.
                    session = manager.registerSession(SessionName, hostsAndIPs, embededSessionManager.HasValue ? EConnectionType.LOCAL : Connection);                    
                }
                catch (ThreadAbortException) {
                    Thread.ResetAbort();
                }
                catch (Exception e) {
                    log.Error("Error in registering Session: {0}", e, e.Message);
                    caldaroException = e;
                }
            });
            regThread.Start();
            if (!regThread.Join((LumosConstants.CONNECTION_TIMEOUT_SECONDS) * 1000)) {
                regThread.Abort();
                throw new ConnectionException("Timeout when registering Session.");
            }

            if (caldaroException != null) {
                throw caldaroException;
            }

            if (session == null)
                throw new ConnectionException("Session was not registered.");

            // In-process only: the session's concrete type is searched by reflection for
            // setEmbededConnectionManager, which is called with this manager.
            if (embededSessionManager.HasValue) {
                var type = session.GetType();
                var method = type.GetMethod("setEmbededConnectionManager");
                method.Invoke(session, new object[] { this });                
            }

            // A fresh GUID must come back unchanged from the session's sendPing, or the connection
            // is refused.
            var s = Guid.NewGuid().ToString();
            if (!s.Equals(session.sendPing(s)))
                throw new ConnectionException("Unable to ping remote Session!");

            return session;
        }

        /// <summary>
        /// Gets the last kernel log. May be null, if we aren't connected or the kernel isn't started.
        /// </summary>
        public string LastKernelLog {
            // Any failure, including no kernel being reachable, gives null.
            get {
                try {
                    var manager = SessionManager;
                    return manager.LastKernelLog;
                } catch {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the current System info from the kernel. May be null, if we aren't connected or the kernel isn't started.
        /// </summary>
        public LumosSystemInfo? KernelSystemInfo {
            // Any failure gives null instead of an exception.
            get {
                try {
                    var manager = SessionManager;
                    return manager.SystemInfo;
                } catch {
                    return null;
                }
            }
        }

	    /// <summary>
	    /// When this holds a value, SessionManager returns it directly, no channels are started,
	    /// and registration uses LOCAL. It is set through the SessionManager setter.
	    /// </summary>
	    private readonly DMXLIB.WriteOnce<IGUISessionManager> embededSessionManager = new DMXLIB.WriteOnce<IGUISessionManager>("SessionManager", true, null);

	    /// <summary>
	    /// Each get builds a new remoting proxy with Activator.GetObject, which does not contact
	    /// the server. A dead endpoint therefore shows up only on the first call through the proxy.
	    /// Unknown connection types use the IPC URL.
	    /// </summary>
	    public IGUISessionManager SessionManager {
			private get {
				if (embededSessionManager.HasValue) return embededSessionManager.Value;
				var url = string.Empty;
				switch (Connection) {
					case EConnectionType.IPC:
					default:
						url = "ipc://LumosServer/SessionManager";
						break;
					case EConnectionType.TCP:
						using (var ping = new Ping()) {
							try {
								// The ping only produces log output; failure or an exception does
								// not stop the connect. Its timeout comes from
								// CONNECTION.PING_TIMEOUT, 1000 ms by default.
								var reply = ping.Send(RemoteHost, SettingsManager.getInstance().getUnregisteredGuiSetting("CONNECTION.PING_TIMEOUT", 1000));
								log.Debug("Trying to Ping Remote Host: {0}. Result: {1}.", RemoteHost, reply);
								if (reply.Status == IPStatus.Success) {
									log.Debug("Successfully pinged remote host.");
								}
								else {
									log.Warn("Unable to ping remote host. Trying to connect anyway.");
								}
							}
							catch (Exception e) {
								log.Warn("Unable to ping remote host. Trying to connect anyway.", e);
							}
						}

						url = $"tcp://{RemoteHost}:{NetConstants.SESSIONMANAGER_LISTEN_PORT}/SessionManager";
						break;
				}
				log.Debug("Retrieving IGUISessionManager via URL: {0}.", url);
				return (IGUISessionManager) Activator.GetObject(typeof(IGUISessionManager), url);
			}
			set { embededSessionManager.Value = value; }
		}

		/// <summary>
		/// Checks if two runtime versions are compatible.
		/// </summary>
		/// <param name="kernelVersion">The Kernel Version.</param>
		/// <param name="guiVersion">The GUI version.</param>
		/// <returns>True, if compatible, false otherwise.</returns>
		private bool IsVersionCompatible(LumosVersion kernelVersion, LumosVersion guiVersion) {
			// Major, Minor and Revision must all be equal; other parts of the version are not
			// compared. Example: 2.1.3 and 2.1.3 pass, 2.1.3 and 2.1.4 fail. An uninitialized
			// version throws ArgumentException, which getMainSession passes on.
			if (!kernelVersion.Initialized)
				throw new ArgumentException("kernelVersion is not valid!");
			if (!guiVersion.Initialized)
				throw new ArgumentException("guiVersion is not valid!");

			return (kernelVersion.Major == guiVersion.Major) && (kernelVersion.Minor == guiVersion.Minor) && (kernelVersion.Revision == guiVersion.Revision);
		}

		#region IManager implementation

		/// <summary>
		/// The dispatcher thread is started here, so this must run once only, since a Thread cannot
		/// be started twice. The last host, name and type are restored. A name already set to
		/// "LumosGUI" is kept, and NoNetwork forces the computer name and IPC.
		/// </summary>
		void IManager.initialize() {
		    messageDispatcherRunning = true;
            messageDispatcherThread.Start();
			RemoteHost = SettingsManager.getInstance().getUnregisteredGuiSetting("ConnectionManager.LAST_REMOTEHOST", "localhost");
			if (!SessionName.Equals("LumosGUI")) SessionName = SettingsManager.getInstance().getUnregisteredGuiSetting("ConnectionManager.LAST_SESSION_NAME", SystemInformation.ComputerName);
		    if (GuiRunManager.getInstance().NoNetwork) SessionName = SystemInformation.ComputerName;
		    Connection = GuiRunManager.getInstance().NoNetwork ? EConnectionType.IPC : (EConnectionType)SettingsManager.getInstance().getUnregisteredGuiSetting("ConnectionManager.LAST_CONNECTION_TYPE", (int)EConnectionType.IPC);
            
            GuiActionManager.getInstance().registerActionProvider(this);
            GuiActionManager.getInstance().tryRefreshActionContainer(MainForm.MAIN_STATUS_CONTAINER_ID, ERefreshFlags.ALL);
            
            initializeManager();
		}
		/// <summary>
		/// A live connection is suspended, not closed, and settings are saved before the channels
		/// go. The dispatcher flag is cleared last.
		/// </summary>
		void IManager.shutdown() {
		    shutdownManager();
			if (Connected) {
				disconnect(false, false);
				saveSettings();
			}
			stopConnectionService();
		    messageDispatcherRunning = false;
		}
		ReadOnlyCollection<Type> IManager.ManagerDependencies
			=> (new List<Type> {
					typeof(SettingsManager),
                    typeof(GuiActionManager)
				}
			).AsReadOnly();

		/// <summary>
		/// The connection type is stored as int and cast back in IManager.initialize.
		/// </summary>
		private void saveSettings() {
			SettingsManager.getInstance().setUnregisteredGuiSetting("ConnectionManager.LAST_SESSION_NAME", SessionName);
			SettingsManager.getInstance().setUnregisteredGuiSetting("ConnectionManager.LAST_REMOTEHOST", RemoteHost);
			SettingsManager.getInstance().setUnregisteredGuiSetting("ConnectionManager.LAST_CONNECTION_TYPE", (int)Connection);
		}
		#endregion

		#region Implementation of IGUIConnectionManager
	    /// <summary>
	    /// The two interfaces give different answers: as IGUIConnectionManager the GUI's dirty
	    /// state is reported, as project manager never dirty.
	    /// </summary>
	    bool IGUIConnectionManager.Dirty => GuiRunManager.getInstance().Dirty;

	    bool IGuiProjectManager.Dirty => false;

	    /// <summary>
	    /// Pairs with loadProject, whose finally resumes refreshing.
	    /// </summary>
	    public bool beforeLoadProject() {
			GuiActionManager.getInstance().SuspendRefreshActionContainer();
			return true;
		}

		/// <summary>
		/// Polls every 100 ms until the dispatcher's current batch is finished before loading.
		/// </summary>
		public IEnumerable<IOError> loadProject() {
		    while (messageDispatcherWorking) {
		        Application.DoEvents();
		        Thread.Sleep(100);
		    }

			try {
				var context = new LumosGUIIOContext(false);
				GuiRunManager.getInstance().loadProject(context);
				context.Errors.Log(log);
				return context.Errors;
			} finally {
				GuiActionManager.getInstance().ResumeRefreshActionContainer();
			}
		}

	    /// <summary>
	    /// The dialog runs on the main window's thread. The result is OK pressed, with Cancel as
	    /// default button. When sourceSession is this session's own name, the user is asked to
	    /// confirm despite other sessions; otherwise the user is asked whether the named session
	    /// may close the project.
	    /// </summary>
	    public bool askCloseProject(string sourceSession) {
	        if (getInstance() != this)
	            return getInstance().askCloseProject(sourceSession);
	        bool? result = null;
	        var mainWindow = WindowManager.getInstance().MainFormWindow;
	        mainWindow.Invoke(new Action(() => {
	            if (object.Equals(sourceSession, SessionName)) {
	                result = MessageBox.Show(mainWindow, T._("Really close the project? There are other connected sessions!"), T._("Close Project?"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.OK;
	            } else {
	                result = MessageBox.Show(mainWindow, T._("Session {0} wants to close the project. Is that OK?", sourceSession), T._("Close Project?"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.OK;
	            }
	        }));
	        while (!result.HasValue) Thread.Sleep(10);
	        return result.Value;
	    }

	    /// <summary>
	    /// Action-container refreshes are suspended during the close and always resumed.
	    /// </summary>
	    public IEnumerable<IOError> closeProject() {
			GuiActionManager.getInstance().SuspendRefreshActionContainer();
			try {
				var context = new LumosGUIIOContext(false);
				GuiRunManager.getInstance().closeProject(context);
				context.Errors.Log(log);
				return context.Errors;
			} finally {
				GuiActionManager.getInstance().ResumeRefreshActionContainer();
			}
		}
		
		/// <summary>
		/// Errors collected by the managers are logged and returned. This manager's own saveProject
		/// adds nothing.
		/// </summary>
		public IEnumerable<IOError> saveProject() {
			var context = new LumosGUIIOContext(false);
			GuiRunManager.getInstance().saveProject(context);
			context.Errors.Log(log);
			return context.Errors;
		}

		/// <summary>
		/// The binder limits which types may be built. A rejected type throws
		/// SerializationException to the caller. Every callback registered for the object's exact
		/// runtime type is called with it and the source session, while the dictionary lock is
		/// held. Objects of other types are dropped.
		/// </summary>
		public void transportData(byte[] data, string sourceSession) {
            if (getInstance() != this) {
                getInstance().transportData(data, sourceSession);
                return;
            }
            IFormatter formatter = new BinaryFormatter();
            formatter.Binder = new TransportBinder(this);
            using (var ms = data.ToMS()) {
                var o = formatter.Deserialize(ms);
                lock (transportListeners) {
                    if (transportListeners.ContainsKey(o.GetType())) {
                        foreach (var cb in transportListeners[o.GetType()]) cb(o, sourceSession);
                    }
                }
            }
		}

	    /// <summary>
	    /// Arrays are judged by element type. Primitives, string, decimal and DateTime always pass.
	    /// Other types pass if they are a registered key, or come from the same assembly as one,
	    /// unless that assembly is the one that defines object. Example: registering a type from
	    /// assembly X allows every type in X, while registering typeof(int) widens nothing.
	    /// </summary>
	    private bool isTransportType(Type t) {
	        var e = t.IsArray ? t.GetElementType() : t;
	        if (e.IsPrimitive || e == typeof(string) || e == typeof(decimal) || e == typeof(DateTime)) return true;
	        lock (transportListeners) {
	            return transportListeners.Keys.Any(k => k == e || (k.Assembly == e.Assembly && k.Assembly != typeof(object).Assembly));
	        }
	    }

	    /// <summary>
	    /// Resolves each type named in the stream and refuses any type that cannot be loaded or
	    /// that isTransportType rejects.
	    /// </summary>
	    private sealed class TransportBinder : SerializationBinder {
	        private readonly ConnectionManager owner;
	        public TransportBinder(ConnectionManager owner) { this.owner = owner; }
	        public override Type BindToType(string assemblyName, string typeName) {
	            var t = Type.GetType(typeName + ", " + assemblyName, false);
	            if (t != null && owner.isTransportType(t)) return t;
	            throw new SerializationException("Type not allowed for transport: " + typeName);
	        }
	    }

	    /// <summary>
	    /// A callback already registered for the type is not added again; delegate equality
	    /// compares target and method.
	    /// </summary>
	    public void registerTransportListener(Type t, Action<object, string> cb) {
	        lock (transportListeners) {
	            if (!transportListeners.ContainsKey(t)) transportListeners[t] = new List<Action<object, string>>();
	            if (!transportListeners[t].Contains(cb)) transportListeners[t].Add(cb);
	        }
	    }

	    /// <summary>
	    /// Removes one matching callback; an empty list stays in the dictionary.
	    /// </summary>
	    public void deregisterTransportListener(Type t, Action<object, string> cb) {
	        lock (transportListeners) {
	            if (transportListeners.ContainsKey(t)) transportListeners[t].Remove(cb);
	        }
	    }

	    /// <summary>
	    /// Refreshes the status container so the icon and session count follow the new state, then
	    /// raises ConnectionEstablished.
	    /// </summary>
	    void IGuiProjectManager.connectionEstablished(LumosGUIIOContext context) {
            GuiActionManager.getInstance().tryRefreshActionContainer(MainForm.MAIN_STATUS_CONTAINER_ID, ERefreshFlags.ALL);
	        OnConnectionEstablished();
	    }

	    void IGuiProjectManager.connectionClosing(LumosGUIIOContext context) {
            GuiActionManager.getInstance().tryRefreshActionContainer(MainForm.MAIN_STATUS_CONTAINER_ID, ERefreshFlags.ALL);
	        OnConnectionClosing();
	    }

	    /// <summary>
	    /// Loading goes through the facade, and closing only clears the facade's cache. saveProject
	    /// has nothing to do for this manager.
	    /// </summary>
	    void IGuiProjectManager.loadProject(LumosGUIIOContext context) {
	        GuiSession.loadFromKernel();
	    }

	    void IGuiProjectManager.closeProject(LumosGUIIOContext context) {
			GuiSession.clearCache();
		}

		void IGuiProjectManager.saveProject(LumosGUIIOContext context) {
		}
		#endregion

		#region Actions
		string IActionProvider.ID => "ConnectionManager";

	    public event EventHandler<EventArgs> ActionsChanged;
		
	    public event LumosSessionChanged ProgrammerSessionChanged;
		
		public event EventHandler ConnectionEstablished;

        public event EventHandler ConnectionClosing;

        /// <summary>
        /// Both entries open the same ConnectionView. Their display checks are opposites, so
        /// Connect shows unless CONNECTED and Disconnect shows only when CONNECTED.
        /// </summary>
        public void GetConnectionActions(ActionItemMetadata parent) {
			var connect = new ActionItemMetadata(
				"ActConnect",
				((IActionProvider)this).ID,
				T._("Connect"),
				display: EActionItemDisplayType.MENU,
				sortOrder: 0,
				groupName: "00_Connection",
				parent: parent,
				click: ConnectOrDisconnect_Click
			    ) {
			        // Checked against CONNECTED only, so during CONNECTING or CLOSING the Connect
			        // entry is displayed.
			        CheckDisplayFunction = (o, s, t) => ConnectionState != EConnectionState.CONNECTED
			    };
		    parent.AddSubAction(connect);
			var disconnect = new ActionItemMetadata(
				"ActDisconnect",
				((IActionProvider)this).ID,
				T._("Disconnect"),
				display: EActionItemDisplayType.MENU,
				sortOrder: 1,
				groupName: "00_Connection",
				parent: parent,
				click: ConnectOrDisconnect_Click
			    ) {
			        CheckDisplayFunction = (o, s, t) => ConnectionState == EConnectionState.CONNECTED
			    };
		    parent.AddSubAction(disconnect);
		}

	    /// <summary>
	    /// With NoNetwork set there are no actions at all. Otherwise one right-aligned status item
	    /// is shown in the main status container: its icon follows ConnectionState and its text is
	    /// the session count.
	    /// </summary>
	    ReadOnlyCollection<ActionItemMetadata> IActionProvider.Actions 
			=> GuiRunManager.getInstance().NoNetwork ? new List<ActionItemMetadata>().AsReadOnly() :
            (new List<ActionItemMetadata> {
                new ActionItemMetadata("ActConnectionStatus", ((IActionProvider) this).ID,
                    display: (EActionItemDisplayType) ((int) EActionItemDisplayType.ALL | (int) EActionItemDisplayType.HORIZONTAL | (int) EActionItemDisplayType.ALIGN_RIGHT),
				    sortOrder: 0,
				    groupName: "01_All",
                    click: ConnectionStatus_Click
                ) {
			        IconKeyFunction = () => ConnectionState == EConnectionState.CONNECTED ? "server" : "server_delete",
			        DisplayNameFunction = SessionConnectedCount
			    }
            }).Select(i => {
                i.AddDefaultContainers(new string[] { MainForm.MAIN_STATUS_CONTAINER_ID });
                return i;
            }).ToList().AsReadOnly();


	    /// <summary>
	    /// Adds a "disconnect" command line action handled by CommandLineDisconnect_Command.
	    /// </summary>
	    ReadOnlyCollection<CommandLineActionMetadata> IActionProvider.CommandLineActions 
	        => (new List<CommandLineActionMetadata> {
                new CommandLineActionMetadata("ComLineDisconnect", ((IActionProvider)this).ID, "disconnect", CommandLineDisconnect_Command)
            }).AsReadOnly();

	    void IActionProvider.ActionInvoked(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down) {
		}

		/// <summary>
		/// Example: three sessions give "(3)". Any state but CONNECTED gives an empty string, so
		/// GuiSession is not read when it would throw.
		/// </summary>
		private string SessionConnectedCount() {
            if (ConnectionState != EConnectionState.CONNECTED) return string.Empty;
            var usercount = GuiSession.getSessionsCount(true);            
		    return $"({usercount})";
        }

	    /// <summary>
	    /// Goes through the same setting or dialog as the menu; the outcome is ignored and the
	    /// command always reports true.
	    /// </summary>
	    private bool CommandLineDisconnect_Command(object sender, string command) {
			disconnect(false);
			return true;
		}

		/// <summary>
		/// At most one ConnectionView is open: an existing one is brought to the front instead of
		/// creating another.
		/// </summary>
		private void ConnectOrDisconnect_Click() {
			var openForm = Application.OpenForms.OfType<ConnectionView>().FirstOrDefault();
			if (openForm != null) {
				openForm.BringToFront();
			}
			else {
                openForm = new ConnectionView();
				openForm.Show(WindowManager.getInstance().MainFormWindow);
			}
		}

		/// <summary>
		/// Clicking the status item triggers the Disconnect or Connect action by ID in the main
		/// menu container, depending on Connected.
		/// </summary>
		private void ConnectionStatus_Click() {
			if (Connected)
				GuiActionManager.getInstance().InvokeAliasClick("ActDisconnect", MainForm.MAIN_MENU_CONTAINER_ID);
			else
				GuiActionManager.getInstance().InvokeAliasClick("ActConnect", MainForm.MAIN_MENU_CONTAINER_ID);
		}

        /// <summary>
        /// Handler exceptions are caught and logged so connect and disconnect go on. As with any
        /// multicast delegate, a throwing handler stops the handlers after it.
        /// </summary>
        private void OnConnectionEstablished() {
            if (ConnectionEstablished != null) {
                try {
                    ConnectionEstablished(this, EventArgs.Empty);
                } catch (Exception e) {
                    log.Error("Error in ConnectionEstablished: {0}", e, e.Message);
                }
            }
        }

        private void OnConnectionClosing() {
            if (ConnectionClosing != null) {
                try {
                    ConnectionClosing(this, EventArgs.Empty);
                } catch (Exception e) {
                    log.Error("Error in ConnectionClosing: {0}", e, e.Message);
                }
            }
        }

	    /// <summary>
	    /// Arguments are passed as (new, old), and handler exceptions are logged, so the
	    /// ProgrammerSession setter still stores the value.
	    /// </summary>
	    private void OnProgrammerSessionChanged(ISessionFacade _new, ISessionFacade old) {
	        if (ProgrammerSessionChanged != null) {
	            try {
	                ProgrammerSessionChanged(_new, old);
	            }
	            catch (Exception e) {
	                log.Error("Error in ProgrammerSessionChanged: {0}", e, e.Message);
	            }
	        }
	    }
        #endregion
    }
}
