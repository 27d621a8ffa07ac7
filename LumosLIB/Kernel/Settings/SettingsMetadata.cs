/*
 * Types around settings: SettingsMetadata describes a registered setting, and SettingsParameter
 * shows one in the settings views. SettingChangedEventArgs and the two delegates carry change
 * events and value lookups. SettingsConst holds value lists and defaults for settings with fixed
 * choices. A metadata object fixes its identity and allowed values at construction, and only Min,
 * Max and Hidden stay settable. Its path doubles as saved ID and ToString text.
 * AbstractSettingsManager keys registrations by it, so a second metadata with the same path
 * replaces the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Settings
{
    /// <summary>Describes a registered setting: where it is shown (category, sub categories), its path and allowed values.</summary>
    [Serializable]
    public class SettingsMetadata
    {
        /// <summary>
        /// SubCategories is copied into a new array, so later changes to the passed sequence do not
        /// reach it, and null stays null. EnumValues keeps the given array itself without copying
        /// it.
        /// </summary>
        public SettingsMetadata(ESettingsRegisterType type, string categoryID, IEnumerable<string> subCategories, string name, string path, string description = null, object[] enumValues = null)
        {
            SettingsType = type;
            CategoryID = categoryID;
            SubCategories = subCategories == null ? null : subCategories.ToArray();
            Name = name;
            Path = path;
            Description = description;
            EnumValues = enumValues;
        }

        /// <summary>
        /// Same as the first constructor with no sub categories.
        /// </summary>
        public SettingsMetadata(ESettingsRegisterType type, string categoryID, string name, string path, string description = null, object[] enumValues = null)
            : this(type, categoryID, null, name, path, description, enumValues)
        {
        }

        public ESettingsRegisterType SettingsType { get; private set; }
        public string CategoryID { get; private set; }
        public string[] SubCategories { get; private set; }
        public string Name { get; private set; }
        /// <summary>
        /// Always equal to Name.
        /// </summary>
        public string DisplayName { get { return Name; } }
        public string Path { get; private set; }
        public string Description { get; private set; }
        /// <summary>
        /// When the array has items, AbstractSettingsManager accepts only values matching one of
        /// them. When it is null, getEnumValues asks SettingEnumValuesResolve instead. An empty
        /// array is returned as is and allows any value.
        /// </summary>
        public object[] EnumValues { get; private set; }
        /// <summary>Lowest and highest allowed number (none if null).</summary>
        public double? Min { get; set; }
        public double? Max { get; set; }
        /// <summary>Not shown in the settings views.</summary>
        public bool Hidden { get; set; }
        /// <summary>
        /// Always equal to Path.
        /// </summary>
        public string SavedID { get { return Path; } }

        public override string ToString()
        {
            return Path;
        }
    }

    /// <summary>A setting shown as a parameter in the settings views.</summary>
    [Serializable]
    public class SettingsParameter : GenericParameter
    {
        /// <summary>
        /// The allowed values go to GenericParameter as its value list; the settings path and store
        /// type are kept alongside.
        /// </summary>
        public SettingsParameter(string name, string path, Type type, object[] enumValues, ESettingsType settingsType)
            : base(name, type, EGenericParameterOptions.Default, enumValues)
        {
            Path = path;
            SettingsType = settingsType;
        }

        public string Path { get; private set; }
        public ESettingsType SettingsType { get; private set; }
    }

    [Serializable]
    public class SettingChangedEventArgs : EventArgs
    {
        /// <summary>
        /// In AbstractSettingsManager, IsRegistered is true for setSetting writes and false for
        /// setUnregisteredSetting writes.
        /// </summary>
        public SettingChangedEventArgs(ESettingsType type, string path, object newValue, bool isRegistered)
        {
            Type = type;
            SettingsPath = path;
            NewValue = newValue;
            IsRegistered = isRegistered;
        }

        public ESettingsType Type { get; private set; }
        public string SettingsPath { get; private set; }
        /// <summary>
        /// Same as SettingsPath, under a second name.
        /// </summary>
        public string PropertyName { get { return SettingsPath; } }
        public object NewValue { get; private set; }
        public bool IsRegistered { get; private set; }
    }

    /// <summary>
    /// Handler type of AbstractSettingsManager.SettingChanged.
    /// </summary>
    public delegate void SettingEvent(object sender, SettingChangedEventArgs args);

    /// <summary>Gives the allowed values of a setting whose values are only known when asked for; null if it does not know the path.</summary>
    public delegate object[] SettingEnumValuesResolveHandler(string path);

    /// <summary>Value lists and defaults of the settings with fixed choices.</summary>
    public static class SettingsConst
    {
        /// <summary>
        /// Shared choice texts, reused by the value lists and defaults below.
        /// </summary>
        public const string _BOOL_TRUE_DEFAULT = "Yes";
        public const string _BOOL_FALSE_DEFAULT = "No";
        public const string _ASK = "Ask";

        public static readonly string[] PYesNo_E = { _BOOL_TRUE_DEFAULT, _BOOL_FALSE_DEFAULT };
        public static readonly string[] PYesNoAsk_E = { _BOOL_TRUE_DEFAULT, _BOOL_FALSE_DEFAULT, _ASK };
        public static readonly string[] PCloseSuspendAsk_E = { "Close", "Suspend", _ASK };
        /// <summary>Ask (select), never, always.</summary>
        public static readonly string[] PAutoGenerateGroup_E = { _ASK, "Never", "Always" };

        /// <summary>
        /// Each default below is the Ask choice, _ASK.
        /// </summary>
        public const string WINDOW_MANAGER_LOAD_LAST_LAYOUT = _ASK;
        public const string WINDOW_MANAGER_SAVE_PROJECT = _ASK;
        public const string WINDOW_MANAGER_SHUTDOWN_SERVER = _ASK;
        public const string CONNECTION_MANAGER_SESSION_HANDLING = _ASK;
        public const string DEVICE_MANAGER_AUTOGENERATE_GROUP = _ASK;
    }
}
