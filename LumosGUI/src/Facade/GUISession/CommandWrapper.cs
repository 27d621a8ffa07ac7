/*
 * Wraps a command object so that failures in reading its properties or in execute and undo are
 * logged and reported as NotConnectedException. Name, security level and timeout are read once in
 * the constructor and served from those cached values afterwards, while the other properties are
 * read live on each access. Execution either runs synchronously on a dedicated task bounded by the
 * command's timeout, or, for void commands when async mode is on, is queued onto the thread pool
 * with at most one run in flight. While such a background run is active, disposal is deferred
 * through a lock-protected flag.
 */
namespace Lumos.GUI.Facade.GUISession
{
    using Lumos.GUI.Exceptions;
    using LumosLIB.Kernel.Log;
    using LumosLIB.Tools;
    using org.symefen.lumos.Kernel.Command;
    using System;
    using System.Diagnostics;
    using System.Threading;
    using System.Threading.Tasks;

    public class CommandWrapper : ICommand, IDisposable
    {
        private static readonly ILumosLog log = LumosLogger.getInstance(typeof(CommandWrapper));

        private readonly bool debugCommands = false;

        private readonly bool executeAsync = false;

        private readonly ICommand wrappedCommand;

        /// <summary>
        /// Filled in by the constructor from the wrapped command; if that name is null, Name falls
        /// back to asking the wrapped command again on every read.
        /// </summary>
        private readonly string _nameBackup;

        /// <summary>
        /// The constructor assigns non-null ints here and to _timeout, so after construction the
        /// fallbacks in SecurityLevel and TimeoutInMs never reach the wrapped command.
        /// </summary>
        private readonly int? _security;

        private readonly int? _timeout;

        /// <summary>
        /// Set by Dispose when a background run is active; that run's finally block checks it and
        /// completes the disposal once asyncRunning is cleared. The flags are written under
        /// asyncLock, while execute and undo read isDisposed without the lock.
        /// </summary>
        private bool disposeFlag = false;
        private bool asyncRunning = false;
        private bool isDisposed = false;
        private readonly object asyncLock = new object();

        public CommandWrapper(ICommand c, bool debug, bool executeAsync)
        {
            if (c == null) throw new ArgumentNullException("c", "Command to Wrap can't be null!");
            this.wrappedCommand = c;
            this.debugCommands = debug;
            this.executeAsync = executeAsync;
            // The backing fields are still null at this point, so these property reads go to the
            // wrapped command and capture its current values; a failure here surfaces from the
            // constructor as NotConnectedException.
            this._nameBackup = Name;
            this._security = SecurityLevel;
            this._timeout = TimeoutInMs;
        }

        public string Name
        {
            get
            {
                try
                {
                    return _nameBackup ?? wrappedCommand.Name;
                }
                catch (Exception ex)
                {
                    log.Error("Could not retrieve name of command. ", ex, ex.Message);
                    throw new NotConnectedException(ex);
                }
            }
        }

        #region ICommand Members

        /// <summary>
        /// Not cached: each read goes to the wrapped command, as do CanUndo, IsVoid and Executed
        /// below.
        /// </summary>
        public CommandParameterList Parameters
        {
            get
            {
                try
                {
                    return this.wrappedCommand.Parameters;
                }
                catch (Exception ex)
                {
                    log.Error("Could not retrieve parameterlist of command {0}: {1}", ex, Name, ex.Message);
                    throw new NotConnectedException(ex);
                }
            }
        }

        public int SecurityLevel
        {
            get
            {
                try
                {
                    return _security ?? this.wrappedCommand.SecurityLevel;
                }
                catch (Exception ex)
                {
                    log.Error("Could not retrieve security level of command {0}: {1}", ex, Name, ex.Message);
                    throw new NotConnectedException(ex);
                }
            }
        }

        public int TimeoutInMs
        {
            get
            {
                try
                {
                    return _timeout ?? this.wrappedCommand.TimeoutInMs;
                }
                catch (Exception ex)
                {
                    log.Error("Could not retrieve timeout of command {0}: {1}", ex, Name, ex.Message);
                    throw new NotConnectedException(ex);
                }
            }
        }

        public bool CanUndo
        {
            get
            {
                try
                {
                    return this.wrappedCommand.CanUndo;
                }
                catch (Exception ex)
                {
                    log.Error("Could not retrieve can undo of command {0}: {1}", ex, Name, ex.Message);
                    throw new NotConnectedException(ex);
                }
            }
        }

        public bool IsVoid
        {
            get
            {
                try
                {
                    return this.wrappedCommand.IsVoid;
                }
                catch (Exception ex)
                {
                    log.Error("Could not retrieve is void of command {0}: {1}", ex, Name, ex.Message);
                    throw new NotConnectedException(ex);
                }
            }
        }

        public bool Executed
        {
            get
            {
                try
                {
                    return wrappedCommand.Executed;
                }
                catch (Exception ex)
                {
                    log.Error("Could not retreive executed of command {0}: {1}", ex, Name, ex.Message);
                    throw new NotConnectedException(ex);
                }
            }
        }

        public Object execute(params Object[] parameters)
        {
            if (isDisposed) throw new ObjectDisposedException(Name);

            if (this.debugCommands)
            {
                log.Debug("Executing Command: {0}", Name);
            }

            // Only void commands run in the background, since no result has to be handed back;
            // non-void commands take the synchronous branch even when executeAsync is set.
            if (executeAsync && IsVoid)
            {
                bool startRun;
                lock (asyncLock)
                {
                    // If a background run is already active, this call is dropped rather than
                    // queued: startRun stays false and null is returned without running the
                    // command.
                    startRun = !asyncRunning;
                    asyncRunning = true;
                }
                if (startRun)
                {
                    ThreadPool.QueueUserWorkItem(o =>
                    {
                        try
                        {
                            this.wrappedCommand.execute(parameters);
                        }
                        catch (OutOfMemoryException oEx)
                        {
                            // No caller waits on the background path, so an out-of-memory error
                            // goes to the GUI's exception handler and any other error is only
                            // logged.
                            GUI.Run.GuiRunManager.getInstance().HandleException(oEx, false, false);
                        }
                        catch (Exception ex)
                        {
                            log.Warn("Error when executing command {0}: {1}", ex, Name, ex.Message);
                        }
                        finally
                        {
                            // Clearing the flag and checking for a deferred dispose under one lock
                            // means a concurrent Dispose either sees the run as active and sets
                            // disposeFlag, or sees it finished and disposes directly. The lock
                            // Dispose takes again here is reentrant on the same thread.
                            lock (asyncLock)
                            {
                                asyncRunning = false;
                                if (disposeFlag) ((IDisposable)this).Dispose();
                            }
                        }
                    });
                }
                // The async path always returns null, whether or not a run was started.
                return null;
            }
            else
            {
                try
                {
                    Stopwatch stopWatch = new Stopwatch();
                    string commandname = wrappedCommand.Name;
                    // A thread of its own (not the pool's): callers that wait here from pool threads would
                    // otherwise starve the pool and time out commands that never started.
                    Task<object> task = Task.Factory.StartNew<object>(() => wrappedCommand.execute(parameters), TaskCreationOptions.LongRunning);
                    // The wait gets a 10 percent margin over the command's timeout, truncated to
                    // int; for example 2000 ms becomes 2200 ms and 15 ms becomes 16 ms.
                    int timeoutinms = (int)(TimeoutInMs * 1.1);
                    stopWatch.Start();
                    // On timeout the task is not cancelled and keeps running. The TimeoutException
                    // thrown here is caught by the general handler below, which rethrows it
                    // unchanged only if its type carries ValidCommandExceptionAttribute and
                    // otherwise wraps it in NotConnectedException.
                    if (!task.Wait(timeoutinms)) throw new TimeoutException(String.Format("The Command \"{0}\" has timeouted after {1}ms", commandname, timeoutinms));
                    stopWatch.Stop();
                    // Only commands that took longer than one second are logged.
                    if (stopWatch.ElapsedMilliseconds > 1000) log.Debug("The Command \"{0}\" has been processed in {1}ms.", wrappedCommand.Name, stopWatch.ElapsedMilliseconds);
                    return task.Result;
                }
                catch (OutOfMemoryException oEx)
                {
                    // The GUI handler is invoked on a pool thread, and the exception is still
                    // rethrown to the caller.
                    ThreadPool.QueueUserWorkItem(o => GUI.Run.GuiRunManager.getInstance().HandleException(oEx, false, false));
                    throw;
                }
                catch (AggregateException e)
                {
                    // A faulted task surfaces its error from Wait as an AggregateException. The
                    // first inner exception whose type carries ValidCommandExceptionAttribute is
                    // rethrown so callers see the command's own error; anything else becomes
                    // NotConnectedException.
                    foreach (var ex in e.Flatten().InnerExceptions)
                    {
                        if (ReflectionTools.hasAttributeAttached<ValidCommandExceptionAttribute>(ex.GetType()))
                            throw ex;
                    }
                    log.Warn("AggregateException when executing Command {0}: {1}", e, Name, e.Message);
                    throw new NotConnectedException(e);
                }
                catch (Exception ex)
                {
                    // Exceptions whose type is marked with ValidCommandExceptionAttribute count as
                    // legitimate command outcomes and pass through unchanged; all others are
                    // logged and wrapped.
                    if (ReflectionTools.hasAttributeAttached<ValidCommandExceptionAttribute>(ex.GetType()))
                        throw;
                    else
                    {
                        log.Warn("Exception when executing Command {0}: {1}", ex, Name, ex.Message);
                        throw new NotConnectedException(ex);
                    }
                }
            }
        }

        public Object undo()
        {
            // Undo runs on the caller's thread with no timeout, unlike the synchronous execute
            // path.
            if (isDisposed) throw new ObjectDisposedException(Name); 
            if (this.debugCommands)
            {
                log.Debug("Executing Undo: {0}", Name);
            }
            try
            {
                return this.wrappedCommand.undo();
            }
            catch (Exception ex)
            {
                log.Warn("Exception when executing Undo {0}: {1}", ex, Name, ex.Message);
                throw new NotConnectedException(ex);
            }
        }

        #endregion

        /// <summary>
        /// Implemented explicitly, so it is reachable only through an IDisposable reference, which
        /// is why the background finally block casts this. If a background run is active, the
        /// dispose is only recorded and is carried out when that run finishes. Otherwise the
        /// wrapper is marked disposed and the wrapped command is disposed through its IDisposable
        /// implementation.
        /// </summary>
        void IDisposable.Dispose()
        {
            lock (asyncLock)
            {
                if (asyncRunning) disposeFlag = true;
                else
                {
                    isDisposed = true;
                    ((IDisposable)wrappedCommand).Dispose();
                }
            }
        }
    }
}
