/*
 * Coordinates DMX output and RDM messaging on the same physical ports, where each port is switched
 * between DMX and RDM transfer mode through the subclass's SetRDMTransferMode. Every send on a
 * port runs under that port's lock object. An RDM send switches the port into RDM mode and
 * afterwards flushes any DMX values that arrived meanwhile, while a DMX send switches the port
 * back. DMX writes that cannot get the lock within 5 ms are recorded as dirty and replayed by
 * CheckBufferedDMXValuesAndSend, and a one-shot timer per port forces a full DMX resend after the
 * port has stayed in RDM mode for MAX_DMX_NO_SEND_TIME milliseconds. PerformDiscovery builds on
 * SendRDMMessage to find device UIDs by recursive range splitting with DISC_UNIQUE_BRANCH and
 * DISC_MUTE.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace DMXLIB
{
    /// <summary>
    /// Implementation of Input-/OutputHandling for DMX-Physical-Interfaces Implemetations have to be thread-safe, so they can data from multiple sources
    /// Plug-In Developers will subclass this and provide Serialization-Functions for their owned Config-File-Format.</p> The IsWorking Flag is to be handled
    /// externally in PluginManager
    /// </summary>
    public abstract class AbstractRDMInterface : AbstractDMXInterface, IRDMInterface
    {
        #region Static

        /// <summary>
        /// Default in milliseconds for how long a port may stay in RDM transfer mode before the
        /// timer forces DMX output again.
        /// </summary>
        public static readonly int MAX_DMX_NO_SEND_TIME_DEFAULT = 200;

        /// <summary>
        /// Mutable and shared by all instances; a new value takes effect only when a port's timer
        /// is created or restarted, not on a timer that is already running.
        /// </summary>
        public static int MAX_DMX_NO_SEND_TIME = MAX_DMX_NO_SEND_TIME_DEFAULT;

        #endregion Static

        #region Private

        /// <summary>
        /// Per-port RDM switch set through SetPortRDMState; like the other per-port arrays, it
        /// stays null when the metadata lists no ports.
        /// </summary>
        private readonly bool[] _rdmPortEnabled;

        /// <summary>
        /// Per-port RDM transaction number, incremented under a lock on this array and wrapping
        /// from 255 to 0.
        /// </summary>
        private readonly byte[] _transactionCounter;

        /// <summary>
        /// Null until EnabledRDM is first set, so a first assignment of false still counts as a
        /// change and fires the disable callbacks.
        /// </summary>
        private bool? _rdmEnabled;

        /// <summary>
        /// These Objects ensures turning of DMX first before turning onn RDM
        /// </summary>
        private readonly object[] _sendLockers;

        #endregion Private

        #region Protected

        /// <summary>
        /// True while the port is taken to be in RDM transfer mode; it is updated only through
        /// setRDMTransferEnabled, from the result SetRDMTransferMode reports.
        /// </summary>
        private readonly bool[] _rdmTransferEnabled;

        /// <summary>
        /// Set when a DMX send could not get the port lock, so the flush after the next RDM send
        /// knows that buffered values must go out.
        /// </summary>
        private readonly bool[] _portDmxDirty;
        /// <summary>
        /// Addresses of single-value DMX writes that were skipped because of lock contention; each
        /// set is created lazily and guarded by a lock on the whole array.
        /// </summary>
        private readonly HashSet<int>[] _dirtyAddresses;
        /// <summary>
        /// One-shot timers, created lazily per port, that switch a port back to DMX after it has
        /// stayed in RDM mode.
        /// </summary>
        private readonly Timer[] _switchToDMXTimers;

        #endregion Protected

        #region Implemented Abstracts

        //RDM

        protected abstract bool SendRDMMessageInternal(int port, RDMMessage message, out RDMMessage response);

        protected abstract bool SendDiscUniqueBranchInternal(int port, RDMMessage message, out RDMMessage response);

        protected abstract bool SetRDMTransferMode(int port, bool mode);

        #endregion Implemented Abstracts

        #region Initialization

        protected AbstractRDMInterface(DMXInterfaceMetadata metadata)
            : base(metadata, true)
        {
            if (Metadata.PortMetadata.Any())
            {
                // Arrays are sized by the highest port number plus one, so ports 0, 2 and 5 give
                // length 6 and gaps still get slots; lock objects are created only for listed
                // ports, so gap indices hold a null lock.
                int portCnt = Metadata.PortMetadata.Max(c => c.Port + 1);

                _rdmPortEnabled = new bool[portCnt];
                _transactionCounter = new byte[portCnt];

                _rdmTransferEnabled = new bool[portCnt];
                _sendLockers = new object[portCnt];

                _portDmxDirty = new bool[portCnt];
                _dirtyAddresses = new HashSet<int>[portCnt];
                _switchToDMXTimers = new Timer[portCnt];

                foreach (var port in Metadata.PortMetadata)
                {
                    _sendLockers[port.Port] = new Object();
                }
            }
        }

        #endregion Initialization

        #region RDM - Public

        public RDMUID ControllerUID { get; set; }

        /// <summary>
        /// Returns false instead of throwing when the interface has no ports and the array is null.
        /// </summary>
        protected bool getRDMTransferEnabled(int port)
        {
            return (_rdmTransferEnabled != null) && _rdmTransferEnabled[port];
        }

        /// <summary>
        /// Records the port's transfer mode and arms the fallback timer when switching to RDM;
        /// switching to DMX stops it. _switchToDMXTimers is touched only when _rdmTransferEnabled
        /// exists, which holds because the constructor creates both together.
        /// </summary>
        private void setRDMTransferEnabled(int port, bool value)
        {
            if (_rdmTransferEnabled != null)
            {
                _rdmTransferEnabled[port] = value;

                if (value)
                {
                    if (_switchToDMXTimers[port] == null)
                    {
                        var aTimer = new Timer(MAX_DMX_NO_SEND_TIME);
                        aTimer.AutoReset = false;
                        _switchToDMXTimers[port] = aTimer;
                        // The timer fires on a thread-pool thread, so the handler takes the port
                        // lock to serialize with RDM and DMX sends before acting.
                        aTimer.Elapsed += (sender, args) =>
                        {
                            aTimer.Stop();
                            lock (_sendLockers[port])
                            {
                                // After disposal the timer disposes itself instead of resending,
                                // so no DMX goes to a disposed interface.
                                if (IsDisposed)
                                {
                                    aTimer.Dispose();
                                    return;
                                }
                                // force=true resends the whole universe, and that send path
                                // switches the port out of RDM transfer mode again.
                                CheckBufferedDMXValuesAndSend(port, true);
                            }
                        };
                        aTimer.Start();
                    }
                    else if (!_switchToDMXTimers[port].Enabled)
                    {
                        // Restarting a stopped timer picks up the current MAX_DMX_NO_SEND_TIME.
                        var timer = _switchToDMXTimers[port];
                        timer.Interval = MAX_DMX_NO_SEND_TIME;
                        timer.Start();
                    }
                }
                else
                {
                    // Stopping is enough; the timer object is kept and restarted on the next
                    // switch to RDM.
                    if (_switchToDMXTimers[port] != null)
                    {
                        _switchToDMXTimers[port].Stop();
                    }
                }
            }
        }

        public virtual bool HasRDM { get; protected set; }

        public virtual bool HasPortRDM(int port)
        {
            return HasRDM && Metadata.PortMetadata.Any(c => c.Port == port);
        }

        public bool EnabledRDM
        {
            get
            {
                // RDM counts as enabled only while the interface itself is enabled and RDM has
                // been explicitly switched on.
                return Enabled && (_rdmEnabled ?? false);
            }
            set
            {
                if (_rdmEnabled != value)
                {
                    // Callbacks run before the field is updated, so overrides still see the old
                    // EnabledRDM value.
                    OnRDMEnabledChanged(value);
                    if (value)
                        OnRDMEnabled();
                    else
                        OnRDMDisabled();

                    _rdmEnabled = value;
                }
            }
        }

        public bool GetPortRDMState(int port)
        {
            if (_rdmPortEnabled == null)
                throw new InvalidOperationException("Can't access port on an interface that has no ports");

            return _rdmPortEnabled[port];
        }

        public void SetPortRDMState(int port, bool state)
        {
            if (_rdmPortEnabled == null)
                throw new InvalidOperationException("Can't access port on an interface that has no ports");

            // Setting the current state again does nothing and fires no callbacks.
            if (GetPortRDMState(port) == state)
                return;

            OnRDMStateChanged(port, state);
            if (state)
                OnRDMEnabled(port);
            else
                OnRDMDisabled(port);

            // The new state is stored only after the RDM callbacks, and the generic port-state
            // notification follows it.
            _rdmPortEnabled[port] = state;
            OnPortStateChanged(port);
        }

        #endregion RDM - Public

        #region RDM - Internal

        /// <summary>
        /// Only call this when you have a lock on
        /// <code>_sendLockers[port]</code>
        /// </summary>
        /// <param name="port"></param>
        /// <param name="force"></param>
        private void CheckBufferedDMXValuesAndSend(int port, bool force = false)
        {
            // Without force, nothing happens unless a DMX send was skipped since the last flush;
            // the flag is cleared before sending, so contention during the flush marks it again.
            if (!_portDmxDirty[port] && !force)
                return;
            _portDmxDirty[port] = false;

            var universe = GetUniverse(port);
            if (universe == null)
                return;

            // In SINGLE_DMX mode values are replayed one address at a time; in other modes the
            // whole universe goes out starting at address 0.
            if (SendMode == ESendMode.SINGLE_DMX)
            {
                var dirtyAddress = _dirtyAddresses[port];
                if (!force)
                {
                    if (dirtyAddress == null || dirtyAddress.Count == 0)
                        return;

                    int[] addresses;
                    // Copies and clears the set under the lock that SendDMXInternal also takes
                    // when recording addresses, then sends outside that lock.
                    lock (_dirtyAddresses)
                    {
                        addresses = dirtyAddress.ToArray();
                        dirtyAddress.Clear();
                    }
                    foreach (var address in addresses)
                    {
                        // The value is read from the universe at replay time, so the latest value
                        // goes out, not the one that was skipped.
                        SendDMXInternal(port, address, universe[address]);
                    }
                }
                else
                {
                    // A forced flush sends every slot, for example 512 single writes for a full
                    // universe, and then discards the recorded addresses because all of them are
                    // now covered.
                    for (int i = 0; i < universe.Length; i++)
                        SendDMXInternal(port, i, universe[i]);

                    lock (_dirtyAddresses)
                        dirtyAddress?.Clear();
                }
            }
            else
            {
                SendDMXInternal(port, 0, universe);
            }
        }

        protected sealed override void SendDMXInternal(int port, int address, byte value)
        {
            // Waits at most 5 ms for the port lock; while an RDM exchange holds it, the value is
            // buffered instead of blocking the caller.
            if (Monitor.TryEnter(_sendLockers[port], 5))
            {
                try
                {
                    if (getRDMTransferEnabled(port))
                    {
                        // SetRDMTransferMode reports success, so the stored flag is its negation:
                        // a successful switch to DMX leaves RDM transfer off. If the switch fails,
                        // DMX is still sent.
                        setRDMTransferEnabled(port,!SetRDMTransferMode(port, false));
                        if (getRDMTransferEnabled(port))
                            Logger.Warn("Unable to disable RDM Transfer Mode. Sending DMX anyway.");
                    }

                    SendDMXInternal_RDMSyncronized(port, address, value);
                }
                finally
                {
                    Monitor.Exit(_sendLockers[port]);
                }
            }
            else
            {
                // Marks the port and remembers the address, so the flush after the RDM send
                // replays it.
                _portDmxDirty[port] = true;
                lock (_dirtyAddresses)
                {
                    if (_dirtyAddresses[port] == null)
                        _dirtyAddresses[port] = new HashSet<int>();
                    _dirtyAddresses[port].Add(address);
                }

            }
            return ;
        }

        protected sealed override void SendDMXInternal(int port, int address, byte[] values)
        {
            if (Monitor.TryEnter(_sendLockers[port], 5))
            {
                try
                {
                    if (getRDMTransferEnabled(port))
                    {
                        setRDMTransferEnabled(port, !SetRDMTransferMode(port, false));
                        if (getRDMTransferEnabled(port))
                            Logger.Warn("Unable to disable RDM Transfer Mode. Sending DMX anyway.");
                    }

                    SendDMXInternal_RDMSyncronized(port, address, values);
                }
                finally
                {
                    Monitor.Exit(_sendLockers[port]);
                }
            }
            else
            {
                // Only the dirty flag is set and no address is recorded, so in SINGLE_DMX mode the
                // flush covers only addresses buffered by the single-value overload.
                _portDmxDirty[port] = true;
            }
        }

        /// <summary>
        /// Hook for subclasses to write DMX; it runs with the port lock held, after an attempt to
        /// switch the port out of RDM mode.
        /// </summary>
        protected virtual void SendDMXInternal_RDMSyncronized(int port, int address, byte value)
        {
        }

        protected virtual void SendDMXInternal_RDMSyncronized(int port, int address, byte[] values)
        {
        }

        /// <summary>
        /// Returns false without sending when RDM is disabled globally or for the port, or when the
        /// interface is disposed; GetPortRDMState throws on an interface without ports.
        /// </summary>
        public bool SendRDMMessage(int port, RDMMessage message, out RDMMessage response)
        {
            response = null;
            if (!(EnabledRDM && GetPortRDMState(port)) || IsDisposed)
                return false;

            // Port ID, source UID and transaction number are stamped before locking, so these
            // fields come from this interface and not from the caller.
            SetMessageData(port, message);

            lock (_sendLockers[port])
            {
                try
                {
                    if (!getRDMTransferEnabled(port))
                    {
                        // Switches the port into RDM mode only if it is not already there; the
                        // stored flag follows the success that is reported.
                        setRDMTransferEnabled(port,SetRDMTransferMode(port, true));
                        if (!getRDMTransferEnabled(port))
                        {
                            Logger.Warn("Unable to enable RDM Transfer Mode");
                            return false;
                        }
                    }
                    // DISC_UNIQUE_BRANCH discovery requests go to their own hook; every other
                    // request uses SendRDMMessageInternal.
                    bool success = message.Command == ERDM_Command.DISCOVERY_COMMAND && message.Parameter == ERDM_Parameter.DISC_UNIQUE_BRANCH ? SendDiscUniqueBranchInternal(port, message, out response) : SendRDMMessageInternal(port, message, out response);
                    return success;
                }
                finally
                {
                    // Runs on every exit, including failure, so DMX values buffered while the lock
                    // was held are sent and the port leaves RDM mode if any were pending.
                    CheckBufferedDMXValuesAndSend(port);
                }
            }
        }

        #endregion RDM - Internal

        #region RDM - Private

        private void SetMessageData(int port, RDMMessage messageToSend)
        {
            // Port IDs in the message are one-based: port 0 is sent as 1.
            messageToSend.PortID_or_Responsetype = (byte)(port + 1);
            messageToSend.SourceUID = ControllerUID;
            messageToSend.MessageCounter = 0;

            lock (_transactionCounter)
            { // make sure it's unique for the given port}
                // Post-increment gives this message the current number and the next message on the
                // port one more, wrapping after 255.
                messageToSend.TransactionCounter = _transactionCounter[port]++;
            }
        }

        #endregion RDM - Private

        #region RDM Callbacks - do not to throw Exceptions in Here!!

        protected virtual void OnRDMStateChanged(int port, bool state)
        {
        }

        protected virtual void OnRDMEnabled(int port)
        {
        }

        protected virtual void OnRDMDisabled(int port)
        {
        }

        protected virtual void OnRDMEnabledChanged(bool state)
        {
        }

        protected virtual void OnRDMEnabled()
        {
        }

        protected virtual void OnRDMDisabled()
        {
        }

        #endregion RDM Callbacks - do not to throw Exceptions in Here!!

        #region RDM-API

        #region Discovery

        /// <summary>
        /// Base Discovery Function for complete DISC_UNIQUE_BRANCH process
        /// </summary>
        /// <param name="port"></param>
        /// <param name="full"></param>
        /// <returns></returns>
        public virtual ICollection<RDMUID> PerformDiscovery(int port, bool full)
        {
            // Null signals that discovery could not run, as distinct from an empty set when no
            // device was found.
            if (!HasRDM || !EnabledRDM || IsDisposed)
                return null;

            if (!HasPortRDM(port) || !GetPortRDMState(port))
                return null;

            // First Unmute All
            if (full)
            {
                // Makes up to 10 DISC_UNMUTE attempts; a full discovery aborts if none is reported
                // sent.
                bool success = false;
                // try to send a DISC_UNMUTE Command a few times before exiting
                for (int i = 0; i < 10 && !success; i++)
                {
                    var unmute = RDMMessageFactory.BuildDiscUnmute();
                    RDMMessage resp;
                    success = SendRDMMessage(port, unmute, out resp);
                }
                if (!success)
                {
                    Logger.Error("Unable do send DISC_UNMUTE Command.");
                    return null;
                }
            }

            var devices = new HashSet<RDMUID>();

            // Searches the whole UID space below the broadcast UID; found devices are muted and
            // added to the set.
            DiscoverDevicesBinarySearch(port, RDMUID.Empty, RDMUID.Broadcast - 1, devices);

            return devices;
        }

        /// <summary>
        /// Recursively narrows [uidStart, uidEnd]: a single-UID range is muted directly, a valid
        /// reply mutes its sender and repeats the range, and a missing reply splits the range.
        /// </summary>
        private void DiscoverDevicesBinarySearch(int port, ulong uidStart, ulong uidEnd, HashSet<RDMUID> resultSet)
        {
            // An inverted range ends the recursion.
            if (uidStart > uidEnd)
                return;
            if (uidStart == uidEnd)
            {
                var uid = RDMUID.FromULong(uidStart);
                // final recursion step, nobody answered.
                TryMuteSingleDeviceAndAdd(port, uid, resultSet);
            }
            else
            {
                Logger.Debug("Doing Discovery for Range {0} - {1}", RDMUID.FromULong(uidStart), RDMUID.FromULong(uidEnd));

                // Sends the branch request up to three times until one is reported sent; a send
                // that succeeds may still bring no response.
                bool success = false;
                RDMMessage response = null;
                // try to send a DISC_UNIQUE_BRANCH Command a few times before exiting
                for (int i = 0; i < 3 && !success; i++)
                {
                    var uniqueBranch = RDMMessageFactory.BuildDiscUniqueBranch(RDMUID.FromULong(uidStart), RDMUID.FromULong(uidEnd));

                    success = SendRDMMessage(port, uniqueBranch, out response);
                }
                if (!success)
                {
                    //Broken Interface. Will break as well if I continue..
                    return;
                }

                // A valid reply is taken as coming from one device in the range, which is muted so
                // the range can be searched again.
                if (response != null)
                {
                    if ((response.Parameter == ERDM_Parameter.DISC_UNIQUE_BRANCH &&
                         response.Command == ERDM_Command.DISCOVERY_COMMAND_RESPONSE) )
                    {

                        var tval = TryMuteSingleDeviceAndAdd(port, response.SourceUID, resultSet);
                        // true means the device is now muted, so repeating the same range reaches
                        // the remaining devices; false means muting failed and this range is not
                        // searched further.
                        if (tval == true)
                        {
                            //found a device, do this again..
                            DiscoverDevicesBinarySearch(port, uidStart, uidEnd, resultSet);
                        }
                        else if (tval == null)
                        {
                            // null means the UID was already found, so that UID is cut out of the
                            // range: for range 10..20 and val 15, the search continues on 10..14
                            // and 16..20.
                            ulong val = response.SourceUID;
                            if (val == uidStart)
                            {
                                // continue with larger half
                                DiscoverDevicesBinarySearch(port, uidStart + 1, uidEnd, resultSet);
                            }
                            else if (val == uidEnd)
                            {
                                // continue with smaller half
                                DiscoverDevicesBinarySearch(port, uidStart, uidEnd - 1, resultSet);
                            }
                            else if(val > uidStart && val < uidEnd)
                            {
                                // continue with both halfs above and below
                                // to stay efficient, cut answered Part in the middle
                                DiscoverDevicesBinarySearch(port, uidStart, val - 1, resultSet);
                                DiscoverDevicesBinarySearch(port, val + 1, uidEnd, resultSet);
                            }
                            else
                            {
                                Logger.Warn("Device {0} answered outside of its UID Range!!! Go, throw it into the trash.",response.SourceUID);
                            }
                        }
                    }
                    else
                    {
                        Logger.Warn("Strange Discovery Answer recieved in Interface {0}/{1}: {2}", GetType(), port, response);
                    }
                }
                else //answers==null, Timeout
                {
                    // 1. split range into first half and second half.
                    var delta = uidEnd - uidStart; //delta has to be at least 1, else we wouldnt be here
                    // A missing reply splits the range in halves: for 0..9, delta 9 and halfdelta
                    // 4 give 0..4 and 5..9.
                    var halfdelta = delta/2;
                    DiscoverDevicesBinarySearch(port, uidStart, uidStart + halfdelta, resultSet);
                    DiscoverDevicesBinarySearch(port, uidStart + halfdelta + 1, uidEnd, resultSet);
                    // A range of three or more UIDs is searched again in thirds; for 0..9,
                    // thirddelta 3 gives 0..3, 4..7 and 8..9.
                    if (delta >= 2)
                    {
                        // 2. In addition, 3 parts instead of 2 halfs.
                        // 1/3 + 1/3 + 1/3, or (delta/2)+(1/3)+(1/3,+1) = delta => 2/3delta+x=delta 
                        var thirddelta = delta / 3; 
                        // Snapshot of the results, so the log below lists only devices found by
                        // the thirds pass.
                        HashSet<RDMUID> preset = new HashSet<RDMUID>(resultSet);

                        var range1End = uidStart + thirddelta;
                        var range2Start = range1End + 1;
                        var range2End = (uidStart + (2 * thirddelta) + 1);
                        var range3start = range2End + 1;
                        DiscoverDevicesBinarySearch(port, uidStart, range1End, resultSet);
                        DiscoverDevicesBinarySearch(port, range2Start, range2End, resultSet);
                        DiscoverDevicesBinarySearch(port, range3start, uidEnd, resultSet);

                        if (preset.Count != resultSet.Count)
                        {
                            Logger.Warn("You are lucky to use BrisaBex! Some Devices don't have a proper RDM implementation as they seam to have an off by one error, but we handled that for you: [{0}]", string.Join(",", resultSet.Except(preset)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null if the UID is already in the result set, true once a matching DISC_MUTE
        /// response arrives, and false after 10 failed attempts.
        /// </summary>
        private bool? TryMuteSingleDeviceAndAdd(int port, RDMUID uid, HashSet<RDMUID> resultSet)
        {
            if (resultSet.Contains(uid))
            {
                Logger.Warn("Faulty device {0} did not mute properly as it responded again although it was muted!",uid);
                return null;
            }

            bool success = false;
            // try to send a DISC_MUTE Command a few times before exiting
            for (int i = 0; i < 10 && !success; i++)
            {
                var mute = RDMMessageFactory.BuildDiscMute(uid);
                RDMMessage resp;
                success = SendRDMMessage(port, mute, out resp);
                // A send counts only if the reply is a DISC_MUTE discovery response from the same
                // UID.
                success &= resp != null && resp.Command == ERDM_Command.DISCOVERY_COMMAND_RESPONSE && resp.Parameter == ERDM_Parameter.DISC_MUTE && resp.SourceUID == uid;
            }

            if (success)
                resultSet.Add(uid);
            else
            {
                Logger.Warn("Unable to Mute Device {0}. Not added to List of discovered Items. Hopefully discovery works anyway.", uid);
            }
            return success;
        }

        #endregion Discovery

        #endregion RDM-API
    }
}
