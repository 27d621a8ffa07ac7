/*
 * Project-explorer settings node that fetches its configurable from the settings manager by its id
 * path and opens it in an item configuration dialog. The Live settings type drives double-click
 * and the properties view. The Simulation type decides whether GUI-category parameters exist, and
 * when that type is opened the parameters are reloaded first if the configurable supports it. A
 * static helper extracts the last segment of a colon-separated path.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.Windows;
using LumosLIB.GUI.Facade;
using LumosLIB.GUI.Windows.ProjectExplorer;
using org.symefen.lumos.Kernel.Settings;

namespace Lumos.GUI.Settings.PE
{
    /// <summary>
    /// Node that exposes one IConfigurable as its Properties
    /// </summary>
    public class ConfigurableSettingsNode : AbstractSettingsNode
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="settingId">The id path to the settings configurable</param>
        /// <param name="displayName">The displayName in the PE</param>
        /// <param name="imageKey">The ImageKey in the Image List</param>
        public ConfigurableSettingsNode(string settingId, string displayName, string imageKey)
            : base(settingId, displayName, imageKey)
        {

        }

        /// <summary>
        /// Reached from the inherited nodeDoubleClick, so a double-click opens the Live settings.
        /// </summary>
        public override void showProperties()
        {
            showProperties(ESettingsType.Live);
        }

        public override EPropertiesMode PropertiesMode
        {
            get { return EPropertiesMode.SeparateForms; }
        }

        public override IConfigurable PropertiesElement
        {
            get
            {
                return GetPropertiesElement(ESettingsType.Live);
            }
        }

        public override bool ContainsGUISettings
        {
            get
            {
                // Uses the Simulation configurable, not the Live one returned by
                // PropertiesElement.
                var pe = GetPropertiesElement(ESettingsType.Simulation);
                return containsGuiSettings(pe);
            }
        }

        private bool containsGuiSettings(IConfigurable pe)
        {
            // A null configurable gives false; otherwise true as soon as any parameter's root
            // category name equals the GUI category name.
            return pe != null && pe.ConfigParameters.Any(c => SettingsConverter.GUI_CATEGORY_NAME.Equals(c.RootCategory.Name));
        }

        public override IConfigurable GetPropertiesElement(ESettingsType type)
        {
            // Looked up again on every call; the node caches nothing.
            return SettingsManager.getInstance().GetConfigurableByPath(type, settingId);
        }

        public override void showProperties(ESettingsType type)
        {
            ItemConfig itemConfig;
            switch (type)
            {
                
                case ESettingsType.Simulation:
                {
                        // The null-conditional skips the reload when the element is null or not
                        // reloadable.
                        var pe = GetPropertiesElement(type);
                        (pe as IParametersReloadable)?.reloadParameters();

                        // The GUI flag is computed from the same freshly reloaded element that is
                        // shown.
                        itemConfig = new ItemConfig(pe, containsGuiSettings(pe), false);
                        break;
                    }                    
                default:
                    // Every other type, Live included, passes false and true for the two flags.
                    itemConfig = new ItemConfig(GetPropertiesElement(type), false, true);
                    break;
            }
            // The dialog is modal, owned by the main form, and disposed once it closes.
            using (var itemConfigWindow = itemConfig)
            {
                itemConfigWindow.ShowDialog(WindowManager.getInstance().MainFormWindow);
            }
        }


        /// <summary>
        /// Helper for getting the displayname from the path. 
        /// Takes all chars after the last ':'
        /// </summary>
        public static string GetLastID(string settingId)
        {
            int index;
            // Example: "a:b:c" gives index 3 and Substring(4, 1) = "c". No colon returns null, and
            // a trailing colon returns an empty string.
            return (index = settingId.LastIndexOf(":", StringComparison.InvariantCulture)) < 0 ? null : settingId.Substring(index + 1, settingId.Length - index - 1);
        }
    }
}
