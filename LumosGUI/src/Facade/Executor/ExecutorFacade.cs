/*
 * Gives the GUI a view of one kernel executor and a way to drive it. The control methods each look
 * up a named "Kernel" command on the current GUI session and run it with this executor's ID first.
 * If the connection is down, the call is dropped without an error. Most property getters read a
 * per-key cache through the base-class indexer and fall back to the base-class Value only when
 * that entry is missing or has the wrong type. When that read fails, reload(e) decides whether to
 * retry or rethrow. Incoming property-change messages are turned into the typed events declared
 * here, and DisposeHook detaches all of their subscribers.
 */
#region

using System;
using System.Collections.Generic;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade.SceneList;
using org.symefen.lumos.Kernel.Executor;
using org.symefen.lumos.Kernel.GUISession;
using org.symefen.lumos.Kernel.Messaging.Message;
using LumosLIB.GUI.Facade;
using LumosLIB.Kernel;
using LumosLIB.Kernel.Log;
using LumosLIB.GUI.Windows.Programmer;

#endregion

namespace Lumos.GUI.Facade.Executor
{
    /// <summary>
    /// Typed executor parameters (ExecutorParameter) go to the base class's parameter methods, and
    /// everything else goes to its facade-level ones. Equality and hashing are both keyed on ID, so
    /// two facades with the same ID compare equal.
    /// </summary>
    public class ExecutorFacade : AbstractParameterableFacade<IGUIExecutor, ExecutorParameter>, IExecutorFacade
    {
        private static readonly ILumosLog log = LumosLogger.getInstance(typeof (ExecutorFacade));

        #region Events

        /// <summary>
        /// These events are raised only from OnPropertyChangedMessage, when a message's Name
        /// matches. Each handler gets this facade and the value read back through the matching
        /// property after the base class has handled the message.
        /// </summary>
        public event FacadeChangedEvent<uint> ExecutorNumberChanged;
        public event FacadeChangedEvent<string> SceneListIDChanged;
        public event FacadeChangedEvent<int> SceneCountChanged;

        /// <summary>
        /// Both carry doubles read through FaderValue and ActualValue. Those two properties also
        /// have setters, but a setter does not raise these events itself; only a message naming the
        /// property does.
        /// </summary>
        public event FacadeChangedEvent<double> FaderValueChanged;
        public event FacadeChangedEvent<double> ActualValueChanged;

        /// <summary>
        /// Each button has its own event. The argument is the value of the matching ButtonNActive
        /// property when the message arrives.
        /// </summary>
        public event FacadeChangedEvent<bool> Button1ActiveChanged;
        public event FacadeChangedEvent<bool> Button2ActiveChanged;
        public event FacadeChangedEvent<bool> Button3ActiveChanged;
        public event FacadeChangedEvent<bool> Button4ActiveChanged;
        public event FacadeChangedEvent<string> NameChanged;

        #endregion

        #region Contructors

        /// <summary>
        /// Holds no state of its own. The executor goes to the base constructor, and every later
        /// read here goes through the base indexer or Value.
        /// </summary>
        public ExecutorFacade(IGUIExecutor executor) : base(executor)
        {
        }

        #endregion

        /// <summary>
        /// Resolving the facade ID through ID means the first use can query the executor if the ID
        /// is not yet cached.
        /// </summary>
        protected override string GUIFacadeID => ID;

        /// <summary>
        /// The base hook runs first. Then every event declared here is cleared, so this facade no
        /// longer holds references to its subscribers.
        /// </summary>
        protected override void DisposeHook()
        {
            base.DisposeHook();

            // Once these are null, the OnXChanged triggers find no delegate and do nothing, unless
            // someone subscribes again.
            ExecutorNumberChanged = null;
            SceneListIDChanged = null;
            SceneCountChanged = null;
            FaderValueChanged = null;
            ActualValueChanged = null;
            Button1ActiveChanged = null;
            Button2ActiveChanged = null;
            Button3ActiveChanged = null;
            Button4ActiveChanged = null;
            NameChanged = null;
        }

        #region Control Methods

        /// <summary>
        /// Same pattern as every control method below: fetch the command by name from the current
        /// GUI session, then run it with ID first. Only NotConnectedException is swallowed; any
        /// other exception from the session or the command reaches the caller.
        /// </summary>
        public void go()
        {
            try
            {
                // The manager is asked for the session on each call, so the command runs on
                // whatever session is current at that moment.
                var s = ConnectionManager.getInstance().GuiSession;
                var c = s.getCommandInstance("Kernel", "goExecutor");

                // ID is resolved on each call. It may come from the cache or trigger a read from
                // the executor, with the reload/retry handling inside the ID getter.
                c.execute(ID);
            }
            catch (NotConnectedException)
            {
                // ignore
            }
        }

        /// <summary>
        /// Runs "stopExecutor" with only the ID. When not connected, the call silently does
        /// nothing.
        /// </summary>
        public void stop()
        {
            try
            {
                var s = ConnectionManager.getInstance().GuiSession;
                var c = s.getCommandInstance("Kernel", "stopExecutor");

                c.execute(ID);
            }
            catch (NotConnectedException)
            {
                // ignore
            }
        }

        /// <summary>
        /// Runs "goBackExecutor" with only the ID, with the same silent drop when disconnected.
        /// </summary>
        public void goBack()
        {
            try
            {
                var s = ConnectionManager.getInstance().GuiSession;
                var c = s.getCommandInstance("Kernel", "goBackExecutor");

                c.execute(ID);
            }
            catch (NotConnectedException)
            {
                // ignore
            }
        }

        /// <summary>
        /// The active flag goes to the command unchanged as the second argument after ID. The same
        /// shape is used by swop, stomp and the four button methods.
        /// </summary>
        public void flash(bool active)
        {
            try
            {
                var s = ConnectionManager.getInstance().GuiSession;
                var c = s.getCommandInstance("Kernel", "flashExecutor");

                c.execute(ID, active);
            }
            catch (NotConnectedException)
            {
                // ignore
            }
        }

        /// <summary>
        /// Runs "swopExecutor" with ID and active; nothing happens here to the cached SwopActive
        /// value.
        /// </summary>
        public void swop(bool active)
        {
            try
            {
                var s = ConnectionManager.getInstance().GuiSession;
                var c = s.getCommandInstance("Kernel", "swopExecutor");

                c.execute(ID, active);
            }
            catch (NotConnectedException)
            {
                // ignore
            }
        }

        /// <summary>
        /// Runs "stompExecutor" with ID and active; the cached StompActive entry is left as is.
        /// </summary>
        public void stomp(bool active)
        {
            try
            {
                var s = ConnectionManager.getInstance().GuiSession;
                var c = s.getCommandInstance("Kernel", "stompExecutor");

                c.execute(ID, active);
            }
            catch (NotConnectedException)
            {
                // ignore
            }
        }

        /// <summary>
        /// Each of the four button methods uses its own command name, "button1Executor" to
        /// "button4Executor". Otherwise they are identical: ID and active are passed, and
        /// NotConnectedException is ignored.
        /// </summary>
        public void button1(bool active)
        {
            try
            {
                var s = ConnectionManager.getInstance().GuiSession;
                var c = s.getCommandInstance("Kernel", "button1Executor");

                c.execute(ID, active);
            }
            catch (NotConnectedException)
            {
                // ignore
            }
        }

        /// <summary>
        /// Same as button1 but with command "button2Executor".
        /// </summary>
        public void button2(bool active)
        {
            try
            {
                var s = ConnectionManager.getInstance().GuiSession;
                var c = s.getCommandInstance("Kernel", "button2Executor");

                c.execute(ID, active);
            }
            catch (NotConnectedException)
            {
                // ignore
            }
        }

        /// <summary>
        /// Same as button1 but with command "button3Executor".
        /// </summary>
        public void button3(bool active)
        {
            try
            {
                var s = ConnectionManager.getInstance().GuiSession;
                var c = s.getCommandInstance("Kernel", "button3Executor");

                c.execute(ID, active);
            }
            catch (NotConnectedException)
            {
                // ignore
            }
        }

        /// <summary>
        /// Same as button1 but with command "button4Executor".
        /// </summary>
        public void button4(bool active)
        {
            try
            {
                var s = ConnectionManager.getInstance().GuiSession;
                var c = s.getCommandInstance("Kernel", "button4Executor");

                c.execute(ID, active);
            }
            catch (NotConnectedException)
            {
                // ignore
            }
        }

        /// <summary>
        /// The index goes to the command as given. Neither SceneCount nor any other bound is
        /// checked here, so a negative or too-large index reaches the kernel unchanged.
        /// </summary>
        public void goTo(int index)
        {
            try
            {
                var s = ConnectionManager.getInstance().GuiSession;
                var c = s.getCommandInstance("Kernel", "goToExecutor");

                c.execute(ID, index);
            }
            catch (NotConnectedException)
            {
                // ignore
            }
        }

        /// <summary>
        /// Passes ID and index to "loadExecutor" with no range check, just like goTo.
        /// </summary>
        public void load(int index)
        {
            try
            {
                var s = ConnectionManager.getInstance().GuiSession;
                var c = s.getCommandInstance("Kernel", "loadExecutor");

                c.execute(ID, index);
            }
            catch (NotConnectedException)
            {
                // ignore
            }
        }

        /// <summary>
        /// Runs "pauseExecutor" with only the ID.
        /// </summary>
        public void pause()
        {
            try
            {
                var s = ConnectionManager.getInstance().GuiSession;
                var c = s.getCommandInstance("Kernel", "pauseExecutor");

                c.execute(ID);
            }
            catch (NotConnectedException)
            {
                // ignore
            }
        }

        /// <summary>
        /// Runs "pauseBackExecutor" with only the ID.
        /// </summary>
        public void pauseBack()
        {
            try
            {
                var s = ConnectionManager.getInstance().GuiSession;
                var c = s.getCommandInstance("Kernel", "pauseBackExecutor");

                c.execute(ID);
            }
            catch (NotConnectedException)
            {
                // ignore
            }
        }
        /// <summary>
        /// Unlike the other control methods, the first argument is the programmer session's name,
        /// followed by ID, the index and the filter predicate.
        /// </summary>
        public void storeProgrammerAtExecutor(int index, ProgrammerFilterPredicate predicate)
        {
            try
            {
                var s = ConnectionManager.getInstance().GuiSession;
                var c = s.getCommandInstance("Kernel", "storeProgrammerExecutor");

                // The programmer session is read inside the try as well, so a
                // NotConnectedException raised while building this argument list is swallowed just
                // like one from the GUI session.
                c.execute(ConnectionManager.getInstance().ProgrammerSession.Name, ID, index, predicate);
            }
            catch (NotConnectedException)
            {
                //ignore
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// This is the cache-or-fetch pattern used by most getters. First read the entry; on a
        /// miss, fetch from Value, store it and return it. If the fetch throws, reload(e) returning
        /// false rethrows the original exception. Returning true makes the getter call itself
        /// again, retrying the whole lookup.
        /// </summary>
        public string ID
        {
            get
            {
                // The `as` cast yields null both when the key is absent and when it holds a
                // non-string, and both count as a miss.
                string val = this["ID"] as string;

                // If the executor itself returns null, null is stored, and the next call sees a
                // miss again and asks the executor again.
                if (val == null)
                    try
                    {
                        // The chained assignment writes the cache and the local in one step, so
                        // the value returned is exactly the one stored.
                        this["ID"] = val = Value.ID;
                        return val;
                    }
                    catch (Exception e)
                    {
                        // A bare `throw;` rethrows the caught exception with its original stack
                        // trace.
                        if (!reload(e))
                            throw;
                        // This recursive call goes through the cache check again. If the failed
                        // fetch stored nothing, it is another executor read.
                        return ID;
                    }
                    finally
                    {
                        // The finally runs on every path through the fetch branch: success, retry
                        // and rethrow. On a cache hit, reloadSuccess is not called.
                        reloadSuccess();
                    }

                return val;
            }
        }

        /// <summary>
        /// A value-type entry is checked with `is uint`, so a missing key (null) or a value of any
        /// other type is treated as a miss and overwritten with a fresh read.
        /// </summary>
        public uint ExecutorNumber
        {
            get
            {
                object val = this["ExecutorNumber"];

                if (!(val is uint))
                    try
                    {
                        this["ExecutorNumber"] = val = Value.ExecutorNumber;
                        // This cast cannot fail, because val was just assigned from the executor's
                        // uint property.
                        return (uint) val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return ExecutorNumber;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                // Reached only on a cache hit, where the `is uint` test has already guaranteed the
                // cast.
                return (uint) val;
            }
        }

        /// <summary>
        /// Uses `is string` instead of `as`, but behaves the same: null or a non-string entry
        /// causes a fetch, and a null from the executor is fetched again next time.
        /// </summary>
        public string SceneListID
        {
            get
            {
                object val = this["SceneListID"];

                if (!(val is string))
                    try
                    {
                        this["SceneListID"] = val = Value.SceneListID;
                        return (string) val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return SceneListID;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                return (string) val;
            }
        }

        /// <summary>
        /// Not cached. Each access asks the current session to resolve the ID into a scene list
        /// facade.
        /// </summary>
        public ISceneListFacade SceneList
        {
            get
            {
                // A null or empty ID returns null without touching the session. SceneListID is
                // fetched here and then answered from the cache on the next read below.
                if (string.IsNullOrEmpty(SceneListID)) return null;

                try
                {
                    var s = ConnectionManager.getInstance().GuiSession;
                    // The session lookup receives the ID string as is. What it returns for an
                    // unknown ID is decided by the session, not here.
                    return s.GetSceneListByID(SceneListID);
                }
                catch (NotConnectedException)
                {
                    // When disconnected this property returns null instead of throwing, so callers
                    // must handle null in both the no-ID and the no-connection case.
                    return null;
                }
            }
        }

        /// <summary>
        /// Cached int. For example, if the entry is missing, Value.SceneCount is read, say 12, then
        /// stored and returned, and later calls return 12 from the cache until the entry changes.
        /// </summary>
        public int SceneCount
        {
            get
            {
                object val = this["SceneCount"];

                if (!(val is int))
                    try
                    {
                        this["SceneCount"] = val = Value.SceneCount;
                        return (int) val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return SceneCount;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                return (int) val;
            }
        }

        /// <summary>
        /// Readable and writable. The getter uses the usual `is double` cache check.
        /// </summary>
        public double FaderValue
        {
            get
            {
                object val = this["FaderValue"];

                if (!(val is double))
                    try
                    {
                        this["FaderValue"] = val = Value.FaderValue;
                        return (double) val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return FaderValue;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                return (double) val;
            }
            // The setter writes the cache before the executor. If the executor write throws and is
            // not retried, the cache keeps the new value even though the executor may still hold
            // the old one.
            set
            {
                try
                {
                    this["FaderValue"] = value;
                    Value.FaderValue = value;
                }
                catch (Exception e)
                {
                    // When reload(e) allows a retry, the setter calls itself with the same value.
                    // That writes the cache again and then the executor again.
                    if (!reload(e))
                        throw;
                    FaderValue = value;
                }
                finally
                {
                    // The whole setter body is inside the try, so reloadSuccess runs after every
                    // set, including each level of a retry.
                    reloadSuccess();
                }
            }
        }

        /// <summary>
        /// Same get/set shape as FaderValue. The setter likewise writes the cache first and then
        /// Value.ActualValue.
        /// </summary>
        public double ActualValue
        {
            get
            {
                object val = this["ActualValue"];

                if (!(val is double))
                    try
                    {
                        this["ActualValue"] = val = Value.ActualValue;
                        return (double) val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return ActualValue;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                return (double) val;
            }
            set
            {
                try
                {
                    this["ActualValue"] = value;
                    Value.ActualValue = value;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    ActualValue = value;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        /// <summary>
        /// OnPropertyChangedMessage has no case for "FlashActive", so no typed event announces
        /// changes to this value. The same is true of SwopActive and StompActive.
        /// </summary>
        public bool FlashActive
        {
            get
            {
                object val = this["FlashActive"];

                if (!(val is bool))
                    try
                    {
                        this["FlashActive"] = val = Value.FlashActive;
                        return (bool) val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return FlashActive;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                return (bool) val;
            }
        }

        /// <summary>
        /// Cached bool read through the usual `is bool` test, with no matching event.
        /// </summary>
        public bool SwopActive
        {
            get
            {
                object val = this["SwopActive"];

                if (!(val is bool))
                    try
                    {
                        this["SwopActive"] = val = Value.SwopActive;
                        return (bool) val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return SwopActive;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                return (bool) val;
            }
        }

        /// <summary>
        /// Cached bool read through the usual `is bool` test, with no matching event.
        /// </summary>
        public bool StompActive
        {
            get
            {
                object val = this["StompActive"];

                if (!(val is bool))
                    try
                    {
                        this["StompActive"] = val = Value.StompActive;
                        return (bool) val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return StompActive;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                return (bool) val;
            }
        }

        /// <summary>
        /// Unlike the flash, swop and stomp flags, the four ButtonNActive values each have a case
        /// in the message switch and a matching event.
        /// </summary>
        public bool Button1Active
        {
            get
            {
                object val = this["Button1Active"];

                if (!(val is bool))
                    try
                    {
                        this["Button1Active"] = val = Value.Button1Active;
                        return (bool) val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return Button1Active;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                return (bool) val;
            }
        }

        /// <summary>
        /// Same as Button1Active, but under the key "Button2Active".
        /// </summary>
        public bool Button2Active
        {
            get
            {
                object val = this["Button2Active"];

                if (!(val is bool))
                    try
                    {
                        this["Button2Active"] = val = Value.Button2Active;
                        return (bool) val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return Button2Active;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                return (bool) val;
            }
        }

        /// <summary>
        /// Same as Button1Active, but under the key "Button3Active".
        /// </summary>
        public bool Button3Active
        {
            get
            {
                object val = this["Button3Active"];

                if (!(val is bool))
                    try
                    {
                        this["Button3Active"] = val = Value.Button3Active;
                        return (bool) val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return Button3Active;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                return (bool) val;
            }
        }

        /// <summary>
        /// Same as Button1Active, but under the key "Button4Active".
        /// </summary>
        public bool Button4Active
        {
            get
            {
                object val = this["Button4Active"];

                if (!(val is bool))
                    try
                    {
                        this["Button4Active"] = val = Value.Button4Active;
                        return (bool) val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return Button4Active;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                return (bool) val;
            }
        }

        /// <summary>
        /// String getter with the `as string` check, like ID. A null name from the executor is
        /// fetched again on each call, and IConfigurable's ConfigName returns this value.
        /// </summary>
        public string Name
        {
            get
            {
                string val = this["Name"] as string;

                if (val == null)
                    try
                    {
                        this["Name"] = val = Value.Name;
                        return val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return Name;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                return val;
            }
            set
            {
                try
                {
                    // In the inner try, a failed set that reload(e) approves calls the setter
                    // recursively. Each recursion level has its own outer finally, so
                    // reloadSuccess runs once per level.
                    try
                    {
                        this["Name"] = value;
                        Value.Name = value;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e)) throw;
                        Name = value;
                    }
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        /// <summary>
        /// The cache key here is "Button1", not "Button1Key". Any code that reads or clears this
        /// entry by key must use that spelling. The other three key properties follow the same
        /// "ButtonN" scheme.
        /// </summary>
        public string Button1Key
        {
            get
            {
                string val = this["Button1"] as string;

                if (val == null)
                    try
                    {
                        this["Button1"] = val = Value.Button1Key;
                        return val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return Button1Key;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                return val;
            }
        }

        /// <summary>
        /// Cached under "Button2"; same as Button1Key.
        /// </summary>
        public string Button2Key
        {
            get
            {
                string val = this["Button2"] as string;

                if (val == null)
                    try
                    {
                        this["Button2"] = val = Value.Button2Key;
                        return val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return Button2Key;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                return val;
            }
        }

        /// <summary>
        /// Cached under "Button3"; same as Button1Key.
        /// </summary>
        public string Button3Key
        {
            get
            {
                string val = this["Button3"] as string;

                if (val == null)
                    try
                    {
                        this["Button3"] = val = Value.Button3Key;
                        return val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return Button3Key;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                return val;
            }
        }

        /// <summary>
        /// Cached under "Button4"; same as Button1Key.
        /// </summary>
        public string Button4Key
        {
            get
            {
                string val = this["Button4"] as string;

                if (val == null)
                    try
                    {
                        this["Button4"] = val = Value.Button4Key;
                        return val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return Button4Key;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                return val;
            }
        }

        /// <summary>
        /// Enum entry checked with `is EExecutorType`; a missing key triggers a read of
        /// Value.ExecutorType.
        /// </summary>
        public EExecutorType ExecutorType
        {
            get
            {
                object val = this["ExecutorType"];

                if (!(val is EExecutorType))
                    try
                    {
                        this["ExecutorType"] = val = Value.ExecutorType;
                        return (EExecutorType) val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return ExecutorType;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                return (EExecutorType) val;
            }
        }

        /// <summary>
        /// Cached EExecutorFaderMode, with the same fetch-on-miss and reload retry as the other
        /// getters.
        /// </summary>
        public EExecutorFaderMode FaderMode
        {
            get
            {
                object val = this["FaderMode"];

                if (!(val is EExecutorFaderMode))
                    try
                    {
                        this["FaderMode"] = val = Value.FaderMode;
                        return (EExecutorFaderMode) val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return FaderMode;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                return (EExecutorFaderMode) val;
            }
        }

        /// <summary>
        /// Cached EExecutorFaderType, read through the same cache-or-fetch pattern.
        /// </summary>
        public EExecutorFaderType FaderType
        {
            get
            {
                object val = this["FaderType"];

                if (!(val is EExecutorFaderType))
                    try
                    {
                        this["FaderType"] = val = Value.FaderType;
                        return (EExecutorFaderType) val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return FaderType;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                return (EExecutorFaderType) val;
            }
        }

        /// <summary>
        /// Cached bool. There is no event for it, so listeners only see a new value when they read
        /// the property again.
        /// </summary>
        public bool SwopProtect
        {
            get
            {
                object val = this["SwopProtect"];

                if (!(val is bool))
                    try
                    {
                        this["SwopProtect"] = val = Value.SwopProtect;
                        return (bool) val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return SwopProtect;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                return (bool) val;
            }
        }

        /// <summary>
        /// Cached double. No clamping against FaderValue happens in this class.
        /// </summary>
        public double FaderUpperBound
        {
            get
            {
                object val = this["FaderUpperBound"];

                if (!(val is double))
                    try
                    {
                        this["FaderUpperBound"] = val = Value.FaderUpperBound;
                        return (double) val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return FaderUpperBound;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                return (double) val;
            }
        }

        /// <summary>
        /// Cached int passed through as the executor reports it. This class does not convert or
        /// validate its units.
        /// </summary>
        public int FaderFadeUp
        {
            get
            {
                object val = this["FaderFadeUp"];

                if (!(val is int))
                    try
                    {
                        this["FaderFadeUp"] = val = Value.FaderFadeUp;
                        return (int) val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return FaderFadeUp;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                return (int) val;
            }
        }

        /// <summary>
        /// Cached int, read the same way as FaderFadeUp.
        /// </summary>
        public int FaderFadeDown
        {
            get
            {
                object val = this["FaderFadeDown"];

                if (!(val is int))
                    try
                    {
                        this["FaderFadeDown"] = val = Value.FaderFadeDown;
                        return (int) val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return FaderFadeDown;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                return (int) val;
            }
        }

        /// <summary>
        /// Cached EExecutorFlashMode, with the standard fetch and retry.
        /// </summary>
        public EExecutorFlashMode FlashMode
        {
            get
            {
                object val = this["FlashMode"];

                if (!(val is EExecutorFlashMode))
                    try
                    {
                        this["FlashMode"] = val = Value.FlashMode;
                        return (EExecutorFlashMode) val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return FlashMode;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                return (EExecutorFlashMode) val;
            }
        }

        /// <summary>
        /// Cached double, read the same way as FaderUpperBound.
        /// </summary>
        public double FlashUpperBound
        {
            get
            {
                object val = this["FlashUpperBound"];

                if (!(val is double))
                    try
                    {
                        this["FlashUpperBound"] = val = Value.FlashUpperBound;
                        return (double) val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return FlashUpperBound;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                return (double) val;
            }
        }

        /// <summary>
        /// Cached int, read the same way as FaderFadeUp.
        /// </summary>
        public int FlashFadeUp
        {
            get
            {
                object val = this["FlashFadeUp"];

                if (!(val is int))
                    try
                    {
                        this["FlashFadeUp"] = val = Value.FlashFadeUp;
                        return (int) val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return FlashFadeUp;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                return (int) val;
            }
        }

        /// <summary>
        /// Cached int, read the same way as FaderFadeUp.
        /// </summary>
        public int FlashFadeDown
        {
            get
            {
                object val = this["FlashFadeDown"];

                if (!(val is int))
                    try
                    {
                        this["FlashFadeDown"] = val = Value.FlashFadeDown;
                        return (int) val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return FlashFadeDown;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                return (int) val;
            }
        }

        /// <summary>
        /// Cached EExecutorIntensityPriority, with the standard fetch and retry.
        /// </summary>
        public EExecutorIntensityPriority IntensityPriority
        {
            get
            {
                object val = this["IntensityPriority"];

                if (!(val is EExecutorIntensityPriority))
                    try
                    {
                        this["IntensityPriority"] = val = Value.IntensityPriority;
                        return (EExecutorIntensityPriority) val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return IntensityPriority;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                return (EExecutorIntensityPriority) val;
            }
        }

        /// <summary>
        /// Treated as a bit-flag value by HasOption. The getter itself only caches and returns the
        /// whole combined value.
        /// </summary>
        public EExecutorOptions Options
        {
            get
            {
                object val = this["Options"];

                if (!(val is EExecutorOptions))
                    try
                    {
                        this["Options"] = val = Value.Options;
                        return (EExecutorOptions) val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return Options;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                return (EExecutorOptions) val;
            }
        }

        /// <summary>
        /// True only when every bit set in o is also set in Options. One call can therefore test
        /// several flags together.
        /// </summary>
        public bool HasOption(EExecutorOptions o)
        {
            // For example, with Options = A|B: HasOption(A) gives (A|B)&A = A, which is true.
            // HasOption(A|C) gives A, which is not A|C, so false. An argument with no bits set is
            // always true.
            return (Options & o) == o;
        }

        /// <summary>
        /// Cached bool with no matching event, like the other IsToggle flags below.
        /// </summary>
        public bool Button1IsToggle
        {
            get
            {
                object val = this["Button1IsToggle"];

                if (!(val is bool))
                    try
                    {
                        this["Button1IsToggle"] = val = Value.Button1IsToggle;
                        return (bool) val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return Button1IsToggle;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                return (bool) val;
            }
        }

        /// <summary>
        /// Same as Button1IsToggle, but under the key "Button2IsToggle".
        /// </summary>
        public bool Button2IsToggle
        {
            get
            {
                object val = this["Button2IsToggle"];

                if (!(val is bool))
                    try
                    {
                        this["Button2IsToggle"] = val = Value.Button2IsToggle;
                        return (bool) val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return Button2IsToggle;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                return (bool) val;
            }
        }

        /// <summary>
        /// Same as Button1IsToggle, but under the key "Button3IsToggle".
        /// </summary>
        public bool Button3IsToggle
        {
            get
            {
                object val = this["Button3IsToggle"];

                if (!(val is bool))
                    try
                    {
                        this["Button3IsToggle"] = val = Value.Button3IsToggle;
                        return (bool) val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return Button3IsToggle;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                return (bool) val;
            }
        }

        /// <summary>
        /// Same as Button1IsToggle, but under the key "Button4IsToggle".
        /// </summary>
        public bool Button4IsToggle
        {
            get
            {
                object val = this["Button4IsToggle"];

                if (!(val is bool))
                    try
                    {
                        this["Button4IsToggle"] = val = Value.Button4IsToggle;
                        return (bool) val;
                    }
                    catch (Exception e)
                    {
                        if (!reload(e))
                            throw;
                        return Button4IsToggle;
                    }
                    finally
                    {
                        reloadSuccess();
                    }

                return (bool) val;
            }
        }

        #endregion

        #region IConfigurable

        /// <summary>
        /// The configuration name is the executor's Name, so it can change when Name is set or when
        /// the cache is refreshed.
        /// </summary>
        string IConfigurable.ConfigName => Name;

        /// <summary>
        /// Exposes the base class's ConfigParameters through the explicit interface member.
        /// </summary>
        IEnumerable<GenericParameter> IConfigurable.ConfigParameters => ConfigParameters;

        /// <summary>
        /// Dispatches on the runtime type. ExecutorParameter instances use the typed base method,
        /// and every other GenericParameter uses the facade-level lookup.
        /// </summary>
        object IConfigurable.getConfigParameter(GenericParameter para)
        {
            if (para is ExecutorParameter) return getParameter((ExecutorParameter) para);
            return getFacadeParameter(para);
        }

        /// <summary>
        /// value is dynamic, so the matching overload of setParameter or setFacadeParameter is
        /// chosen at run time from value's actual type.
        /// </summary>
        void IConfigurable.setConfigParameter(GenericParameter para, dynamic value)
        {
            if (para is ExecutorParameter) setParameter((ExecutorParameter) para, value);
            else setFacadeParameter(para, value);
        }

        /// <summary>
        /// Uses the same split as get and set, so validation goes to the same handler that would
        /// store the value.
        /// </summary>
        bool IConfigurable.testConfigParameter(GenericParameter para, dynamic value)
        {
            if (para is ExecutorParameter) return testParameter((ExecutorParameter) para, value);
            return testFacadeParameter(para, value);
        }

        #endregion

        #region Override default facade methods

        /// <summary>
        /// Two ExecutorFacade instances are equal when their IDs are equal, even if they are
        /// separate objects. Any other type is compared by the base class's Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ExecutorFacade)
            {
                ExecutorFacade fac = (ExecutorFacade)obj;

                // Both IDs may be fetched from their executors here, so comparing facades can
                // trigger a remote read and the reload handling.
                return fac.ID.Equals(ID);
            }
            else
                return base.Equals(obj);
        }

        /// <summary>
        /// Hashing the same ID that Equals compares keeps equal facades in the same hash bucket in
        /// dictionaries and sets.
        /// </summary>
        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }

        #endregion

        #region Messaging

        /// <summary>
        /// Turns each incoming PropertyChangedMessage into a typed event for the names listed
        /// below. Any other name gets only the base handling.
        /// </summary>
        protected override void OnPropertyChangedMessage(PropertyChangedMessage m)
        {
            // The base runs first, so whatever it does with the message happens before the
            // property is read to produce the event argument.
            base.OnPropertyChangedMessage(m);

            // m.Name is matched against the exact strings used as cache keys. A name not listed
            // here, such as "Options" or "FlashActive", raises no event.
            switch (m.Name)
            {
                case "ExecutorNumber":
                    // The value comes from the property, not from the message. It is therefore
                    // whatever the cache holds after the base handler, or a fresh read if that
                    // entry is missing.
                    OnExecutorNumberChanged(ExecutorNumber);
                    break;
                case "SceneListID":
                    OnSceneListIDChanged(SceneListID);
                    break;
                case "SceneCount":
                    OnSceneCountChanged(SceneCount);
                    break;
                case "FaderValue":
                    OnFaderValueChanged(FaderValue);
                    break;
                case "ActualValue":
                    OnActualValueChanged(ActualValue);
                    break;
                case "Button1Active":
                    OnButton1ActiveChanged(Button1Active);
                    break;
                case "Button2Active":
                    OnButton2ActiveChanged(Button2Active);
                    break;
                case "Button3Active":
                    OnButton3ActiveChanged(Button3Active);
                    break;
                case "Button4Active":
                    OnButton4ActiveChanged(Button4Active);
                    break;
                case "Name":
                    OnNameChanged(Name);
                    break;
            }
        }

        #endregion

        #region EventTriggers

        /// <summary>
        /// The delegate is copied to a local before the null check, so a subscriber removed on
        /// another thread between the check and the call cannot cause a null invocation.
        /// </summary>
        protected virtual void OnExecutorNumberChanged(uint executorNumber)
        {
            var e = ExecutorNumberChanged;
            if (e != null)
                e(this, executorNumber);
        }

        /// <summary>
        /// Same copy-then-invoke pattern; the argument may be null if the executor reports no scene
        /// list.
        /// </summary>
        protected virtual void OnSceneListIDChanged(string sceneListID)
        {
            var e = SceneListIDChanged;
            if (e != null)
                e(this, sceneListID);
        }

        /// <summary>
        /// Same copy-then-invoke pattern, passing the SceneCount value read in the switch.
        /// </summary>
        protected virtual void OnSceneCountChanged(int sceneCount)
        {
            var e = SceneCountChanged;
            if (e != null)
                e(this, sceneCount);
        }

        /// <summary>
        /// Same copy-then-invoke pattern, passing the FaderValue read in the switch.
        /// </summary>
        protected virtual void OnFaderValueChanged(double faderValue)
        {
            var e = FaderValueChanged;
            if (e != null)
                e(this, faderValue);
        }

        /// <summary>
        /// Same copy-then-invoke pattern, passing the ActualValue read in the switch.
        /// </summary>
        protected virtual void OnActualValueChanged(double actualValue)
        {
            var e = ActualValueChanged;
            if (e != null)
                e(this, actualValue);
        }

        /// <summary>
        /// Each button trigger raises only its own event. The parameter, named flashActive in all
        /// four, carries that button's active state.
        /// </summary>
        protected virtual void OnButton1ActiveChanged(bool flashActive)
        {
            var e = Button1ActiveChanged;
            if (e != null)
                e(this, flashActive);
        }

        /// <summary>
        /// Raises Button2ActiveChanged with Button2Active, using the same copy-then-invoke pattern.
        /// </summary>
        protected virtual void OnButton2ActiveChanged(bool flashActive)
        {
            var e = Button2ActiveChanged;
            if (e != null)
                e(this, flashActive);
        }

        /// <summary>
        /// Raises Button3ActiveChanged with Button3Active, using the same copy-then-invoke pattern.
        /// </summary>
        protected virtual void OnButton3ActiveChanged(bool flashActive)
        {
            var e = Button3ActiveChanged;
            if (e != null)
                e(this, flashActive);
        }

        /// <summary>
        /// Raises Button4ActiveChanged with Button4Active, using the same copy-then-invoke pattern.
        /// </summary>
        protected virtual void OnButton4ActiveChanged(bool flashActive)
        {
            var e = Button4ActiveChanged;
            if (e != null)
                e(this, flashActive);
        }

        /// <summary>
        /// Raises NameChanged with the value read through Name. After DisposeHook has cleared the
        /// event, this does nothing.
        /// </summary>
        protected virtual void OnNameChanged(string executorName)
        {
            var e = NameChanged;
            if (e != null)
                e(this, executorName);
        }

        #endregion
    }
}
