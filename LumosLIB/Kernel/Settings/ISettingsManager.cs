/*
 * Contract for reading, writing and registering settings by path in the application or project
 * store. Registered settings have a type, a default and allowed values. The unregistered get and
 * set overloads work on any path and take their default from the caller. Registration describes a
 * setting with SettingsMetadata, whose Path is the key.
 */
using System;
using System.Collections.Generic;

namespace org.symefen.lumos.Kernel.Settings
{
    /// <summary>Reading, writing and registering settings (kernel side and GUI side).</summary>
    public interface ISettingsManager
    {
        /// <summary>
        /// With throwOnNotFound false, AbstractSettingsManager returns default(T) for an
        /// unregistered path instead of throwing.
        /// </summary>
        T getSetting<T>(ESettingsType type, string path, bool throwOnNotFound = true);
        /// <summary>
        /// False means the value was rejected; AbstractSettingsManager does so for a value outside
        /// the setting's allowed list.
        /// </summary>
        bool setSetting(ESettingsType type, string path, string value);
        bool setSetting(ESettingsType type, string path, int value);
        bool setSetting(ESettingsType type, string path, double value);
        bool setSetting(ESettingsType type, string path, bool value);
        string getUnregisteredSetting(ESettingsType type, string path, string defaultValue);
        int getUnregisteredSetting(ESettingsType type, string path, int defaultValue);
        double getUnregisteredSetting(ESettingsType type, string path, double defaultValue);
        bool getUnregisteredSetting(ESettingsType type, string path, bool defaultValue);
        bool setUnregisteredSetting(ESettingsType type, string path, string value);
        bool setUnregisteredSetting(ESettingsType type, string path, int value);
        bool setUnregisteredSetting(ESettingsType type, string path, double value);
        bool setUnregisteredSetting(ESettingsType type, string path, bool value);
        void registerSetting(SettingsMetadata meta, string defaultValue);
        void registerSetting(SettingsMetadata meta, int defaultValue);
        void registerSetting(SettingsMetadata meta, double defaultValue);
        void registerSetting(SettingsMetadata meta, bool defaultValue);
        /// <summary>
        /// True only for a non-null path that was registered before.
        /// </summary>
        bool isRegisteredSetting(string path);
        IEnumerable<SettingsMetadata> RegisteredSettings { get; }
        IEnumerable<string> RegisteredDefaultConfigurations { get; }
        Type getSettingType(string path);
        /// <summary>
        /// Allowed values of a registered setting, or null when it has none or is not registered.
        /// </summary>
        object[] getEnumValues(string path);
    }
}
