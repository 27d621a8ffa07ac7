using System;
using org.symefen.lumos.Kernel.Settings;

namespace Lumos.GUI.Settings
{
    /// <summary>
    /// Holds the metadata, type and default value of a setting
    /// </summary>
    public class SettingBag
    {
        public readonly SettingsMetadata Metadata;
        public readonly Type Type;
        public readonly object DefaultValue;

        /// <summary>
        /// All three fields are readonly and assigned only here, so a bag never changes after
        /// construction; null arguments are stored as given.
        /// </summary>
        public SettingBag(SettingsMetadata metadata, Type type, object defaultValue)
        {
            Metadata = metadata;
            Type = type;
            DefaultValue = defaultValue;
        }
    }
}
