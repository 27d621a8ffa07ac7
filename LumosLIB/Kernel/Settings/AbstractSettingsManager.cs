/*
 * Keeps settings as values by path in the managed tree of a resource, which a subclass supplies
 * for each settings type. Registered settings are held by path in a locked dictionary with their
 * metadata, type and default. Reads of them fall back to the default, and writes are checked
 * against their allowed values. Unregistered settings skip all checks and take the caller's
 * default. Each successful write raises SettingChanged, which tells whether the path was
 * registered. A path must be registered before getSetting or setSetting use it, or those calls
 * throw.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using org.symefen.lumos.Kernel.Exceptions;
using org.symefen.lumos.Kernel.Resource;
using org.symefen.lumos.Kernel.Run;

namespace org.symefen.lumos.Kernel.Settings
{
    /// <summary>
    /// Settings kept as values (by path) in the managed tree of a settings resource; registered settings have a type,
    /// a default value and allowed values.
    /// </summary>
    public abstract class AbstractSettingsManager : AbstractManagerAndService, ISettingsManager, IService
    {
        /// <summary>
        /// Per-path record made by Register: the metadata, the value type picked by the
        /// registerSetting overload, and the default returned when the store has no value.
        /// </summary>
        private sealed class Registration
        {
            public SettingsMetadata Meta;
            public Type Type;
            public object DefaultValue;
        }

        /// <summary>
        /// Keyed by SettingsMetadata.Path. Each access locks on this dictionary, and registering a
        /// path again replaces its entry.
        /// </summary>
        private readonly Dictionary<string, Registration> registered = new Dictionary<string, Registration>();

        /// <summary>Raised when a setting of this manager's stores changed.</summary>
        public event SettingEvent SettingChanged;

        /// <summary>Asked for the allowed values of a registered setting that has none of its own.</summary>
        public event SettingEnumValuesResolveHandler SettingEnumValuesResolve;

        /// <summary>The resource whose managed tree holds the settings of <paramref name="type"/>.</summary>
        protected abstract LumosResource getLumosResource(ESettingsType type);

        /// <summary>
        /// Resolves the resource on every call rather than caching it. Throws
        /// NotInitializedException when the resource or its managed tree is missing, so every read
        /// and write fails until the subclass can supply one.
        /// </summary>
        private ManagedTreeItem Store(ESettingsType type)
        {
            LumosResource res = getLumosResource(type);
            if (res == null || res.ManagedData == null)
                throw new NotInitializedException("No settings store for " + type);
            return res.ManagedData;
        }

        /// <summary>
        /// Virtual so a subclass can add to or replace the notification; the ?. reads the event
        /// once, so a handler removed during the call causes no null call.
        /// </summary>
        protected virtual void OnSettingChanged(SettingChangedEventArgs args)
        {
            SettingChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Looks up the registration under the lock but reads the store outside it. An unregistered
        /// path throws, or gives default(T) when throwOnNotFound is false. If the store has a T at
        /// the path, that value is returned. Otherwise the registered default is put into a
        /// throwaway tree under key "v" and read back through getValueOrDefault. The default thus
        /// takes the same tree lookup as stored values, with default(T) as the last fallback.
        /// </summary>
        public virtual T getSetting<T>(ESettingsType type, string path, bool throwOnNotFound = true)
        {
            Registration r;
            lock (registered)
                registered.TryGetValue(path, out r);
            if (r == null)
            {
                if (throwOnNotFound)
                    throw new NotRegisteredException("The setting " + path + " is not registered");
                return default(T);
            }
            ManagedTreeItem store = Store(type);
            if (store.hasValue<T>(path))
                return store.getValue<T>(path);
            var fallback = new ManagedTreeItem();
            fallback.setValue("v", r.DefaultValue);
            return fallback.getValueOrDefault("v", default(T));
        }

        /// <summary>
        /// Shared body of the setSetting overloads; it throws for an unregistered path. When the
        /// metadata lists allowed values, the value must equal one directly or by string form. For
        /// example, an allowed int 2 accepts the string "2", because Convert.ToString gives "2" for
        /// both. Otherwise nothing is written and false is returned. A null or empty list allows
        /// any value. Only the metadata's own list is checked here, not values from
        /// SettingEnumValuesResolve.
        /// </summary>
        private bool Set(ESettingsType type, string path, object value)
        {
            Registration r;
            lock (registered)
                registered.TryGetValue(path, out r);
            if (r == null)
                throw new NotRegisteredException("The setting " + path + " is not registered");
            if (r.Meta.EnumValues != null && r.Meta.EnumValues.Length > 0 && !r.Meta.EnumValues.Any(c => Equals(c, value) || Equals(Convert.ToString(c), Convert.ToString(value))))
                return false;
            Store(type).setValue(path, value);
            // Raised only after the store was written; true marks the change as one of a
            // registered setting.
            OnSettingChanged(new SettingChangedEventArgs(type, path, value, true));
            return true;
        }

        public virtual bool setSetting(ESettingsType type, string path, string value) { return Set(type, path, value); }
        public virtual bool setSetting(ESettingsType type, string path, int value) { return Set(type, path, value); }
        public virtual bool setSetting(ESettingsType type, string path, double value) { return Set(type, path, value); }
        public virtual bool setSetting(ESettingsType type, string path, bool value) { return Set(type, path, value); }

        /// <summary>
        /// Reads straight from the store with no registration lookup, handing the caller's default
        /// to getValueOrDefault.
        /// </summary>
        private T GetUnregistered<T>(ESettingsType type, string path, T defaultValue)
        {
            return Store(type).getValueOrDefault(path, defaultValue);
        }

        /// <summary>
        /// Writes without checking registration or allowed values and returns true whenever Store
        /// succeeds; the event is flagged as not registered.
        /// </summary>
        private bool SetUnregistered(ESettingsType type, string path, object value)
        {
            Store(type).setValue(path, value);
            OnSettingChanged(new SettingChangedEventArgs(type, path, value, false));
            return true;
        }

        public virtual string getUnregisteredSetting(ESettingsType type, string path, string defaultValue) { return GetUnregistered(type, path, defaultValue); }
        public virtual int getUnregisteredSetting(ESettingsType type, string path, int defaultValue) { return GetUnregistered(type, path, defaultValue); }
        public virtual double getUnregisteredSetting(ESettingsType type, string path, double defaultValue) { return GetUnregistered(type, path, defaultValue); }
        public virtual bool getUnregisteredSetting(ESettingsType type, string path, bool defaultValue) { return GetUnregistered(type, path, defaultValue); }
        public virtual bool setUnregisteredSetting(ESettingsType type, string path, string value) { return SetUnregistered(type, path, value); }
        public virtual bool setUnregisteredSetting(ESettingsType type, string path, int value) { return SetUnregistered(type, path, value); }
        public virtual bool setUnregisteredSetting(ESettingsType type, string path, double value) { return SetUnregistered(type, path, value); }
        public virtual bool setUnregisteredSetting(ESettingsType type, string path, bool value) { return SetUnregistered(type, path, value); }

        /// <summary>
        /// A null meta throws before locking. The key comes from meta.Path, and a later
        /// registration of the same path replaces the earlier one without error. The default is not
        /// checked against the allowed values.
        /// </summary>
        private void Register(SettingsMetadata meta, Type type, object defaultValue)
        {
            if (meta == null) throw new ArgumentNullException("meta");
            lock (registered)
                registered[meta.Path] = new Registration { Meta = meta, Type = type, DefaultValue = defaultValue };
        }

        /// <summary>
        /// Each overload fixes the type that getSettingType reports for the path, whatever type the
        /// store later holds.
        /// </summary>
        public virtual void registerSetting(SettingsMetadata meta, string defaultValue) { Register(meta, typeof(string), defaultValue); }
        public virtual void registerSetting(SettingsMetadata meta, int defaultValue) { Register(meta, typeof(int), defaultValue); }
        public virtual void registerSetting(SettingsMetadata meta, double defaultValue) { Register(meta, typeof(double), defaultValue); }
        public virtual void registerSetting(SettingsMetadata meta, bool defaultValue) { Register(meta, typeof(bool), defaultValue); }

        /// <summary>
        /// A null path gives false rather than the ArgumentNullException the dictionary would
        /// throw.
        /// </summary>
        public virtual bool isRegisteredSetting(string path)
        {
            lock (registered)
                return path != null && registered.ContainsKey(path);
        }

        /// <summary>
        /// Returns a list copied under the lock, so callers can enumerate it while other threads
        /// register.
        /// </summary>
        public virtual IEnumerable<SettingsMetadata> RegisteredSettings
        {
            get { lock (registered) return registered.Values.Select(c => c.Meta).ToList(); }
        }

        public virtual IEnumerable<string> RegisteredDefaultConfigurations
        {
            get { return Enumerable.Empty<string>(); }
        }

        /// <summary>
        /// Null when the path is null or not registered.
        /// </summary>
        public virtual Type getSettingType(string path)
        {
            Registration r;
            lock (registered)
                return path != null && registered.TryGetValue(path, out r) ? r.Type : null;
        }

        /// <summary>
        /// A null path is looked up as an empty string. Unregistered paths give null. Next comes
        /// the metadata's own list, returned even when empty. Then the first non-null answer from
        /// the SettingEnumValuesResolve handlers, in subscription order. Otherwise the result is
        /// null.
        /// </summary>
        public virtual object[] getEnumValues(string path)
        {
            Registration r;
            lock (registered)
                registered.TryGetValue(path ?? string.Empty, out r);
            if (r == null)
                return null;
            if (r.Meta.EnumValues != null)
                return r.Meta.EnumValues;
            // The event is copied first, so handlers added or removed during the loop do not
            // change it.
            var resolve = SettingEnumValuesResolve;
            if (resolve != null)
                foreach (SettingEnumValuesResolveHandler h in resolve.GetInvocationList())
                {
                    object[] values = h(path);
                    if (values != null)
                        return values;
                }
            return null;
        }

        /// <summary>
        /// The explicit IService members forward to the members of the same names. The dependency
        /// list is a new, empty collection on every read.
        /// </summary>
        void IService.startService() { startService(); }
        void IService.stopService() { stopService(); }
        ReadOnlyCollection<Type> IService.ServiceDependencies { get { return new List<Type>().AsReadOnly(); } }
        string IService.ServiceName { get { return ServiceName; } }
        bool IService.IsStarted { get { return IsStarted; } }
    }
}
