/*
 * Turns the settings manager's registered kernel and GUI settings into generic parameters that a
 * configuration UI can list, read, check and write. Each parameter's category chain is rooted at
 * either the kernel root or the GUI root. That root later decides which store getConfigParameter,
 * setConfigParameter and testConfigParameter use and how they ask for its type. Kernel settings
 * are listed only while the connection is up, and GUI settings only for a SERVER converter.
 * reloadParameters empties the cache so that the next ConfigParameters read builds the list again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LumosLIB.Kernel;
using LumosLIB.Tools.I18n;
using LumosLIB.Tools;
using LumosLIB.GUI.Facade;
using Lumos.GUI.Connection;
using org.symefen.lumos.Kernel.Settings;

namespace Lumos.GUI.Settings
{
    public class SettingsConverter : IConfigurable, IParametersReloadable
    {
        /// <summary>
        /// These names are translated once, when the type is initialized, and they also name the
        /// two root categories below.
        /// </summary>
        public static readonly string GUI_CATEGORY_NAME = T._("GUI Settings");
        public static readonly string KERNEL_CATEGORY_NAME = T._("Kernel Settings");

        public readonly ESettingsType SettingsType;
        public readonly string DisplayName;
        public readonly string SettingsID;

        /// <summary>
        /// Every parameter's RootCategory is compared with these two roots through EqualsFlat. A
        /// parameter with subcategories gets a new top category that carries only the root's name,
        /// not this object itself.
        /// </summary>
        private readonly ParameterCategory _gui = new ParameterCategory(GUI_CATEGORY_NAME);
        private readonly ParameterCategory _kernel = new ParameterCategory(KERNEL_CATEGORY_NAME);
        /// <summary>
        /// Shared by the ConfigParameters getter and reloadParameters; an empty list means the
        /// cache has not been built yet.
        /// </summary>
        private List<GenericParameter> _configParametersCache = new List<GenericParameter>();

        public SettingsConverter(ESettingsType type, string settingsId, string displayName)
        {
            this.SettingsType = type;
            this.SettingsID = settingsId;
            this.DisplayName = displayName;
        }

        /// <summary>
        /// Empties the cache rather than rebuilding it, so the kernel and GUI settings are queried
        /// again only when the parameters are next read.
        /// </summary>
        public void reloadParameters()
        {
            _configParametersCache = new List<GenericParameter>();
        }

        string IConfigurable.ConfigName
        {
            get { return DisplayName; }
        }

        IEnumerable<GenericParameter> IConfigurable.ConfigParameters
        {
            get
            {
                // The cache fills lazily on first read and stays until reloadParameters clears it.
                // If a pass yields nothing, the cache stays empty and the next read queries again.
                // It is filled whole before it is kept, so a read in between (another thread, or GUI work that a
                // kernel call's message pump runs) never sees a part of it.
                if (LumosTools.Empty(_configParametersCache))
                {
                    _configParametersCache = ConfigParametersInternal.ToList();
                }
                return _configParametersCache;
            }
        }

        /// <summary>
        /// A lazy iterator, so every enumeration queries the settings manager again; only
        /// ConfigParameters materializes and caches it. Kernel settings are yielded first, then GUI
        /// settings.
        /// </summary>
        private IEnumerable<GenericParameter> ConfigParametersInternal
        {
            get
            {
                SettingsManager settingsManager = SettingsManager.getInstance();
                if (ConnectionManager.getInstance().ConnectionState == EConnectionState.CONNECTED)
                {
                    // A setting passes if it is not hidden, its category id equals SettingsID, and
                    // its register type is ALL or matches this converter. A CLIENT converter
                    // therefore gets ALL and CLIENT settings but never SERVER ones.
                    foreach (SettingsMetadata meta in settingsManager.RegisteredSettings.Where(c => !c.Hidden && (c.SettingsType == ESettingsRegisterType.ALL || (c.SettingsType == ESettingsRegisterType.SERVER && this.SettingsType == ESettingsType.SERVER) || (c.SettingsType == ESettingsRegisterType.CLIENT && this.SettingsType == ESettingsType.CLIENT)) && Equals(c.CategoryID, SettingsID)))
                    {
                        // The setting's type and its list of choices are looked up by path;
                        // getEnums supplies yes/no choices for bools.
                        SettingsParameter para = new SettingsParameter(meta.Name, meta.Path, settingsManager.getSettingType(meta.Path), getEnums(meta), SettingsType);

                        para.RootCategory = buildCategoryChain(meta, _kernel);
                        para.Description = meta.Description;

                        yield return para;
                    }
                }
                // Runs whatever the connection state is, so a disconnected SERVER converter still
                // lists its GUI settings.
                if (this.SettingsType == ESettingsType.SERVER)
                {
                    foreach (SettingsMetadata meta in settingsManager.RegisteredGuiSettings.Where(c => !c.Hidden && c.CategoryID.Equals(SettingsID)))
                    {
                        SettingsParameter para = new SettingsParameter(meta.Name, meta.Path, settingsManager.getGuiSettingType(meta.Path), getGuiEnums(meta), SettingsType);

                        para.RootCategory = buildCategoryChain(meta, _gui);
                        para.Description = meta.Description;

                        yield return para;
                    }
                }
            }
        }

        /// <summary>
        /// Returns each value as a string for the UI; a bool is mapped to the SettingsConst true or
        /// false default. It returns null for a parameter of another class or for one whose root
        /// matches neither the kernel root nor the GUI root.
        /// </summary>
        object IConfigurable.getConfigParameter(GenericParameter para)
        {
            SettingsParameter settingsPara = para as SettingsParameter;
            if (settingsPara == null) return null;

            if (settingsPara.RootCategory.EqualsFlat(_kernel))
            {
                if (SettingsManager.getInstance().getSettingType(settingsPara.Path) == typeof(bool)) return SettingsManager.getInstance().getSetting<bool>(settingsPara.SettingsType, settingsPara.Path, true) ? SettingsConst._BOOL_TRUE_DEFAULT : SettingsConst._BOOL_FALSE_DEFAULT;
                else return SettingsManager.getInstance().getSetting<string>(settingsPara.SettingsType, settingsPara.Path, true);
            }
            else if (settingsPara.RootCategory.EqualsFlat(_gui))
            {
                if (SettingsManager.getInstance().getGuiSettingType(settingsPara.Path) == typeof(bool)) return SettingsManager.getInstance().getGuiSetting<bool>(settingsPara.Path, true) ? SettingsConst._BOOL_TRUE_DEFAULT : SettingsConst._BOOL_FALSE_DEFAULT;
                else return SettingsManager.getInstance().getGuiSetting<string>(settingsPara.Path, true);
            }
            return null;
        }

        /// <summary>
        /// Writes a string from the UI back to the store chosen by the parameter's root, converted
        /// to the setting's registered type. Parameters of another class are ignored, and types
        /// other than string, int, double and bool write nothing.
        /// </summary>
        void IConfigurable.setConfigParameter(GenericParameter para, object value)
        {
            SettingsParameter settingsPara = para as SettingsParameter;
            if (settingsPara == null) return;

            string strValue = value as string;
            // The value must arrive as a string, because bools are parsed from strValue; int and
            // double are converted from the original value.
            if (strValue == null) throw new ArgumentException(string.Format("{0}, value is not a string", settingsPara.Path));

            // getType throws an ArgumentException when the root matches neither category, so an
            // unknown root fails before anything is written.
            Type type = getType(settingsPara);

            if (settingsPara.RootCategory.EqualsFlat(_kernel))
            {
                if (type == typeof(string)) SettingsManager.getInstance().setSetting(settingsPara.SettingsType, settingsPara.Path, strValue);
                else if (type == typeof(int)) SettingsManager.getInstance().setSetting(settingsPara.SettingsType, settingsPara.Path, Convert.ToInt32(value));
                else if (type == typeof(double)) SettingsManager.getInstance().setSetting(settingsPara.SettingsType, settingsPara.Path, Convert.ToDouble(value));
                else if (type == typeof(bool))
                {
                    bool result;
                    // An unparsable bool throws instead of writing a default value.
                    if (LumosTools.TryString2Bool(strValue, out result)) SettingsManager.getInstance().setSetting(settingsPara.SettingsType, settingsPara.Path, result);
                    else throw new ArgumentException();
                }
            }
            else if (settingsPara.RootCategory.EqualsFlat(_gui))
            {
                if (type == typeof(string)) SettingsManager.getInstance().setGuiSetting(settingsPara.Path, strValue);
                else if (type == typeof(int)) SettingsManager.getInstance().setGuiSetting(settingsPara.Path, Convert.ToInt32(value));
                else if (type == typeof(double)) SettingsManager.getInstance().setGuiSetting(settingsPara.Path, Convert.ToDouble(value));
                else if (type == typeof(bool))
                {
                    bool result;
                    if (LumosTools.TryString2Bool(strValue, out result)) SettingsManager.getInstance().setGuiSetting(settingsPara.Path, result);
                    else
                        throw new ArgumentException();
                }
            }
        }

        /// <summary>
        /// Returns true for an acceptable value and throws with a readable message for a bad format
        /// or an out-of-range number. It returns false for a parameter of another class, a number
        /// with no metadata, or a type it does not handle.
        /// </summary>
        bool IConfigurable.testConfigParameter(GenericParameter para, object value)
        {

            SettingsParameter settingsPara = para as SettingsParameter;
            if (settingsPara == null) return false;

            string strValue;
            try
            {
                // Any value is turned into text first, so every check below parses the same string
                // that setConfigParameter would parse.
                strValue = Convert.ToString(value);
            }
            catch (Exception)
            {
                throw new ArgumentException("Input not valid");
            }

            Type type = getType(settingsPara);

            // String settings accept any text without a range check.
            if (type == typeof(string))
            {
                return true;
            }
            else if (type == typeof(int))
            {
                int result;
                if (LumosTools.TryString2Int(strValue, out result))
                {
                    var meta = getMetadata(settingsPara);
                    if (meta != null)
                    {
                        // Both bounds are inclusive: with Min 0 and Max 100, an input of 100
                        // returns true and 150 throws.
                        if (result < meta.Min || result > meta.Max) throw new Exception(string.Format("{0} must be in the rage of {1} and {2}", settingsPara.DisplayName, meta.Min, meta.Max));
                        else return true;
                    }
                    else return false;
                }
                else throw new ArgumentException("Value must be an integer");
            }
            else if (type == typeof(double))
            {
                double result;
                if (LumosTools.TryString2Double(strValue, out result, null))
                {
                    var meta = getMetadata(settingsPara);
                    if (meta != null)
                    {
                        if (result < meta.Min || result > meta.Max) throw new Exception(string.Format("{0} must be in the rage of {1} and {2}", settingsPara.DisplayName, meta.Min, meta.Max));
                        else return true;
                    }
                    else return false;
                }
                else throw new ArgumentException("Value must be a double");
            }
            else if (type == typeof(bool))
            {
                bool result;
                if (LumosTools.TryString2Bool(strValue, out result))
                {
                    return true;
                }
                else throw new ArgumentException("Value must be a bool");
            }

            return false;
        }

        /// <summary>
        /// Used only by testConfigParameter to get the Min and Max bounds.
        /// </summary>
        private SettingsMetadata getMetadata(SettingsParameter para)
        {
            // Metadata is looked up by its unique path. SingleOrDefault returns null if none
            // matches.
            if (_kernel.EqualsFlat(para.RootCategory)) return SettingsManager.getInstance().RegisteredSettings.SingleOrDefault(c => Equals(c.Path, para.Path));
            else if (_gui.EqualsFlat(para.RootCategory)) return SettingsManager.getInstance().RegisteredGuiSettings.SingleOrDefault(c => Equals(c.Path, para.Path));
            else return null;
        }

        /// <summary>
        /// Unlike the other routing checks, the GUI root is tested first. A parameter matches at
        /// most one root, since the two roots have different names.
        /// </summary>
        private Type getType(SettingsParameter para)
        {
            if (_gui.EqualsFlat(para.RootCategory)) return SettingsManager.getInstance().getGuiSettingType(para.Path);
            else if (_kernel.EqualsFlat(para.RootCategory)) return SettingsManager.getInstance().getSettingType(para.Path);
            else throw new ArgumentException("Could not get type");
        }

        private object[] getGuiEnums(SettingsMetadata meta)
        {
            return getEnums(meta, 
                (c) => SettingsManager.getInstance().getGuiSettingType(c),
                (c) => SettingsManager.getInstance().getGuiEnumValues(c));
        }

        private object[] getEnums(SettingsMetadata meta)
        {
            return getEnums(meta, 
                (c) => SettingsManager.getInstance().getSettingType(c), 
                (c) => SettingsManager.getInstance().getEnumValues(c));
        }

        /// <summary>
        /// Explicit EnumValues in the metadata always win. Without them, a bool setting gets the
        /// yes/no list, then the manager's enum values are used if they are not null. Otherwise the
        /// result is null.
        /// </summary>
        private object[] getEnums(SettingsMetadata meta, Func<string, Type> f, Func<string, object[]> f2)
        {
            if (meta.EnumValues == null)
            {
                if (f != null)
                {
                    Type type = f(meta.Path);
                    if (type == typeof(bool)) return SettingsConst.PYesNo_E;
                }
                if (f2 != null)
                {
                    object[] values = f2(meta.Path);
                    if (values != null) return values;
                }
            }
            return meta.EnumValues;
        }

        /// <summary>
        /// Builds the chain from the innermost category outward. For SubCategories A, B under a
        /// root named Kernel Settings, it first makes B with id Kernel Settings_A_B, then makes A
        /// with id Kernel Settings_A whose child is B. It returns a new category named after the
        /// root with A as its child. With no subcategories, the root object itself is returned.
        /// </summary>
        private ParameterCategory buildCategoryChain(SettingsMetadata meta, ParameterCategory root)
        {
            if (LumosTools.Empty(meta.SubCategories)) return root;
            else
            {
                ParameterCategory innerCategory = null;
                // A separate working copy is needed because it shrinks inside the loop, while
                // meta.SubCategories is being enumerated in reverse.
                List<string> subCategoriesCopy = meta.SubCategories.ToList();
                foreach (string subCatDisplay in Enumerable.Reverse(meta.SubCategories))
                {
                    innerCategory = new ParameterCategory(buildCategoryId(subCategoriesCopy, root), subCatDisplay, innerCategory);
                    // Dropping the last entry leaves the copy as the path up to the next outer
                    // subcategory, so each id names its own position in the chain.
                    subCategoriesCopy.RemoveAt(subCategoriesCopy.Count - 1);
                }
                return new ParameterCategory(root.Name, innerCategory);
            }
        }

        /// <summary>
        /// Joins the root's name and each subcategory with underscores, in their given order.
        /// </summary>
        private string buildCategoryId(IEnumerable<string> subCategories, ParameterCategory root)
        {
            const string SEP = "_";
            StringBuilder buf = new StringBuilder();
            buf.Append(root.Name);
            foreach (string s in subCategories)
            {
                buf.AppendFormat("{0}{1}", SEP, s);
            }
            return buf.ToString();
        }
    }
}
