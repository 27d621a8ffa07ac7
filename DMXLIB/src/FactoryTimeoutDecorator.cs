/*
 * Wraps another factory so that each member call runs on a thread-pool task and is waited on for
 * at most Timeout milliseconds. On timeout, VendorID falls back to the wrapped type's name, the
 * Logger and CommunicationFactory getters return null, and initialize, the setters, Interfaces,
 * SupportedInterfaces and CreateInterface throw TimeoutException. Each task gets a continuation
 * that logs its run time, at a level that rises with duration, to the logger set through this
 * decorator.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace DMXLIB
{
    public class FactoryTimeoutDecorator : IDMXInterfaceFactory
    {
        private readonly IDMXInterfaceFactory _member;
        private ILog _logger;

        /// <summary>
        /// In milliseconds. Negative values reset it to 3000; zero is kept, and then a call
        /// succeeds only if its task has already finished when Wait is reached.
        /// </summary>
        private int timeout = 3000;

        public FactoryTimeoutDecorator(IDMXInterfaceFactory member)
        {
            if (member == null)
                throw new ArgumentNullException("member");
            _member = member;
        }

        #region Timeout Settings
        public int Timeout
        {
            get
            {
                return timeout;
            }
            set
            {
                if (value < 0)
                    timeout = 3000;
                else timeout = value;
            }
        }
        #endregion

        /// <summary>
        /// The wrapped Dispose runs on a task that is not awaited, so this returns at once.
        /// </summary>
        public void Dispose()
        {
            Task.Factory.StartNew(()=>_member.Dispose());
        }

        public string VendorID
        {
            get 
            {
                var sw = Stopwatch.StartNew();
                var task = Task.Factory.StartNew(() => _member.VendorID);

                task.ContinueWith(t =>LogTime(sw,"VendorID"));

                // If the wrapped getter throws, Wait rethrows it wrapped in an AggregateException
                // instead of using the fallback.
                if (task.Wait(Timeout))
                    return task.Result;
                return _member.GetType().Name;
            }
        }

        public void initialize()
        {
            var sw = Stopwatch.StartNew();
            var task = Task.Factory.StartNew(() => _member.initialize());
            
            task.ContinueWith(t =>LogTime(sw, "initialize"));

            if (!task.Wait(Timeout))
                throw new TimeoutException();
        }

        public ILog Logger
        {
            get 
            {
                // A logger set through this decorator is returned without asking the wrapped
                // factory.
                if (_logger != null)
                    return _logger;

                var sw = Stopwatch.StartNew();
                var task = Task.Factory.StartNew(() => _member.Logger);

                task.ContinueWith(t => LogTime(sw, "GetLogger"));

                if (task.Wait(Timeout))
                    return task.Result;

                return null;
            }
            set
            {
                var sw = Stopwatch.StartNew();
                var task = Task.Factory.StartNew(() => _member.Logger = value);

                task.ContinueWith(t =>LogTime(sw, "SetLogger"));

                if (!task.Wait(Timeout))
                    throw new TimeoutException();
                // Stored only after the wrapped factory accepted it in time. LogTime writes
                // through this field, so timings are logged only once a logger has been set here.
                _logger = value;
            }
        }

        public IClientCommunicationFactory CommunicationFactory
        {
            get
            {
                var sw = Stopwatch.StartNew();
                var task = Task.Factory.StartNew(() => _member.CommunicationFactory);

                task.ContinueWith(t => LogTime(sw, "GetCommunicationFactory"));

                if (task.Wait(Timeout))
                    return task.Result;

                return null;
            }
            set
            {
                var sw = Stopwatch.StartNew();
                var task = Task.Factory.StartNew(() => _member.CommunicationFactory = value);

                task.ContinueWith(t => LogTime(sw, "SetCommunicationFactory"));

                if (!task.Wait(Timeout))
                    throw new TimeoutException();
            }
        }

        public IEnumerable<DMXInterfaceMetadata> Interfaces
        {
            get 
            {
                var sw = Stopwatch.StartNew();
                // The sequence is copied inside the task, so a lazily built one is also enumerated
                // under the timeout; null becomes an empty sequence.
                var task = Task.Factory.StartNew<IEnumerable<DMXInterfaceMetadata>>(() =>
                {
                    var ret = _member.Interfaces;
                    if (ret == null)
                        return Enumerable.Empty<DMXInterfaceMetadata>();
                    return ret.ToList();
                });

                task.ContinueWith(t => LogTime(sw, "Interfaces"));

                if (task.Wait(Timeout))
                    return task.Result;
                throw new TimeoutException();
            }
        }

        public IEnumerable<DMXInterfaceMetadata> SupportedInterfaces
        {
            get
            {
                var sw = Stopwatch.StartNew();
                var task = Task.Factory.StartNew<IEnumerable<DMXInterfaceMetadata>>(() =>
                {
                    var ret = _member.SupportedInterfaces;
                    if (ret == null)
                        return Enumerable.Empty<DMXInterfaceMetadata>();
                    return ret.ToList();
                });

                task.ContinueWith(t => LogTime(sw, "SupportedInterfaces"));

                if (task.Wait(Timeout))
                    return task.Result;
                throw new TimeoutException();   
            }
        }

        public IDMXInterface CreateInterface(DMXInterfaceMetadata meta)
        {
            var sw = Stopwatch.StartNew();
            var task = Task.Factory.StartNew(() => _member.CreateInterface(meta));

            task.ContinueWith(t => LogTime(sw, "CreateInterface"));

            if (task.Wait(Timeout))
                return task.Result;
            // The timed-out task keeps running. If it later completes, the interface it created is
            // disposed, since the caller never receives it.
            task.ContinueWith(t => (t.Result as IDisposable)?.Dispose(), TaskContinuationOptions.OnlyOnRanToCompletion);
            throw new TimeoutException();
        }

        public override string ToString()
        {
            return "FTD: " + _member.GetType().FullName;
        }

        /// <summary>
        /// Calls under 20 ms are not logged, under 100 ms they log at debug, under 500 ms at info,
        /// otherwise at warning; a 250 ms call, for example, logs at info.
        /// </summary>
        private void LogTime(Stopwatch sw, string method)
        {
            sw.Stop();
            if (sw.ElapsedMilliseconds < 20)
                return;
            if (sw.ElapsedMilliseconds < 100)
                _logger?.Debug("Execution of {0} took {1} ms in Factory {2}", method,  sw.ElapsedMilliseconds, _member.GetType().Name);
            else if (sw.ElapsedMilliseconds < 500)
                _logger?.Info("Execution of {0} took {1} ms in Factory {2}", method, sw.ElapsedMilliseconds, _member.GetType().Name);
            else _logger?.Warn("Execution of {0} took {1} ms in Factory {2}", method, sw.ElapsedMilliseconds, _member.GetType().Name);
        }
    }
}
