/*
 * Base for input sources and sinks. It holds the ID, a display name and a category, and raises
 * PropertyChanged. It is a remoting object whose lease never expires. Dispose runs the subclass
 * cleanup hook once, then drops all PropertyChanged handlers.
 */
using System;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Naming;

namespace org.symefen.lumos.Kernel.Input.v2
{
    /// <summary>
    /// Common part of input sources and sinks that live in this process. Display name and category
    /// are asked from the subclass hooks, so a subclass can follow renames of what it wraps.
    /// </summary>
    public abstract class AbstractInputElement : MarshalByRefObject, IInputElement, ILookupable, IDisposable
    {
        private readonly string _displayName;
        private readonly ParameterCategory _category;

        protected AbstractInputElement(string id, string displayName, ParameterCategory category)
        {
            // Only the ID is required; the display name and category may be null.
            if (id == null) throw new ArgumentNullException("id");
            ID = id;
            _displayName = displayName;
            _category = category;
        }

        public event PropertyChangedEvent PropertyChanged;

        public string ID { get; private set; }

        public string FQN
        {
            get { return ID; }
        }

        public string DisplayName
        {
            // The default hook returns the constructor value, so an override that returns null
            // falls back to that value.
            get { return DisplayNameHook() ?? _displayName; }
        }

        public ParameterCategory Category
        {
            get { return CategoryHook() ?? _category; }
        }

        public abstract EWellKnownInputType AutoGraphIOType { get; }

        public virtual EWellKnownInputType[] AdditionallySupportedIOTypes
        {
            get { return new EWellKnownInputType[0]; }
        }

        public abstract object Min { get; }

        public abstract object Max { get; }

        public bool IsDisposed { get; private set; }

        protected virtual string DisplayNameHook()
        {
            return _displayName;
        }

        protected virtual ParameterCategory CategoryHook()
        {
            return _category;
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            // Copying the handler first means an unsubscribe between the null check and the call
            // cannot lead to calling null.
            var handler = PropertyChanged;
            if (handler != null) handler(this, args);
        }

        protected virtual void DisposeHook(bool disposing)
        {
        }

        public void Dispose()
        {
            if (IsDisposed) return;
            // The flag is set before the hook runs, so a second or nested Dispose returns at once,
            // and IsDisposed already reads true inside DisposeHook.
            IsDisposed = true;
            DisposeHook(true);
            PropertyChanged = null;
        }

        public override object InitializeLifetimeService()
        {
            // A null lease means the remoting proxy for this object never times out.
            return null;
        }

        public override string ToString()
        {
            return DisplayName ?? ID;
        }
    }
}
