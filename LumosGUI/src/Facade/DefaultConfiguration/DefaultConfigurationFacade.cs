/*
 * Wraps an IGUIDefaultConfiguration so the GUI can read its ID, name, parameter type and settings
 * type, and can expose its parameters as IConfigurable. Each of those four properties first looks
 * in the base class's keyed cache (this[...]) and reads the wrapped Value only on a miss, storing
 * the result. When that read throws, reload(e) decides whether to retry by calling the same getter
 * again or to rethrow, and reloadSuccess() runs afterwards either way. The constructor reads
 * ConfigurationType once to pick the fixed display name used by ConfigName.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using org.symefen.lumos.Kernel.DefaultConfiguration;
using LumosLIB.GUI.Facade;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Settings;
using org.symefen.lumos.Kernel.Messaging.Message;
using LumosLIB.Tools.I18n;

namespace Lumos.GUI.Facade.DefaultConfiguration
{
    /// <summary>
    /// Facade for an <see cref="IGUIDefaultConfiguration"/>.
    /// </summary>
    public class DefaultConfigurationFacade : AbstractParameterableFacade<IGUIDefaultConfiguration, GenericParameter>, IDefaultConfigurationFacade
    {
        private readonly string _configName;

        /// <summary>
        /// Only APPLICATION and PROJECT get a display name; any other settings type leaves
        /// _configName null.
        /// </summary>
        public DefaultConfigurationFacade(IGUIDefaultConfiguration defaultConfiguration)
            : base(defaultConfiguration)
        {
            if (ConfigurationType == ESettingsType.APPLICATION)
                _configName = "Application Default Configuration";
            else if (ConfigurationType == ESettingsType.PROJECT)
                _configName = "Project Default Configuration";
        }

        /// <summary>
        /// The GUI facade id is the wrapped configuration's ID, fetched through the same cache.
        /// </summary>
        protected override string GUIFacadeID
        {
            get { return ID; }
        }

        #region IDefaultConfiguration Members

        public string ID
        {
            get
            {
                // The `as string` test treats a cached null like a miss, so a null ID is read from
                // Value again on every call.
                string buffer = this["ID"] as string;
                if (buffer != null)
                    return buffer;

                try
                {
                    this["ID"] = buffer = Value.ID;
                }
                catch (Exception e)
                {
                    // A true result means a retry: the getter calls itself, and that call starts
                    // from the cache again.
                    if (reload(e))
                        return ID;

                    throw;
                }
                finally
                {
                    this.reloadSuccess();
                }

                return buffer;
            }
        }

        public string Name
        {
            get
            {
                string buffer = this["Name"] as string;
                if (buffer != null)
                    return buffer;

                try
                {
                    this["Name"] = buffer = Value.Name;
                }
                catch (Exception e)
                {
                    if (reload(e))
                        return Name;

                    throw;
                }
                finally
                {
                    this.reloadSuccess();
                }

                return buffer;
            }
        }

        public Type ParameterType
        {
            get
            {
                object buffer = this["ParameterType"];
                // Checked with `is Type`, so a missing or null entry falls through to the wrapped
                // object.
                if (buffer is Type)
                    return (Type)buffer;

                try
                {
                    this["ParameterType"] = buffer = Value.ParameterType;
                }
                catch (Exception e)
                {
                    if (reload(e))
                        return ParameterType;

                    throw;
                }
                finally
                {
                    this.reloadSuccess();
                }

                return (Type)buffer;
            }
        }

        #endregion

        #region IConfigurable Members

        string IConfigurable.ConfigName
        {
            get
            {
                // E.g. Name "X" with an application configuration gives "X Application Default
                // Configuration".
                return Name + " " + ConfigurationName;
            }
        }

        IEnumerable<GenericParameter> IConfigurable.ConfigParameters
        {
            get
            {
                // Runs lazily: each parameter's root category is replaced only as the caller
                // enumerates, wrapping the previous root in a new category titled with the
                // translated "Default Configuration".
                foreach (GenericParameter p in ConfigParameters)
                {
                    ParameterCategory config = new ParameterCategory(T._("Default Configuration"), p.RootCategory);
                    p.RootCategory = config;

                    yield return p;
                }
            }
        }

        object IConfigurable.getConfigParameter(GenericParameter para)
        {
            // GetType() must equal ParameterType exactly, so a subclass of the expected parameter
            // type does not match and null is returned.
            if (para.GetType() == ParameterType)
                return getParameter(para.Name);
            return null;
        }

        void IConfigurable.setConfigParameter(GenericParameter para, object value)
        {
            if (para.GetType() == ParameterType)
                setParameter(para.Name, value);
        }

        bool IConfigurable.testConfigParameter(GenericParameter para, object value)
        {
            // A null result from testParameter counts as failing.
            if (para.GetType() == ParameterType)
                return testParameter(para.Name, value) ?? false;
            return false; 
        }

        #endregion

        #region IGUIFacade Members

        public ESettingsType ConfigurationType
        {
            get
            {
                object buffer = this["ConfigurationType"];
                // The enum is stored boxed; `is ESettingsType` rejects an absent entry so it is
                // fetched from Value.
                if (buffer is ESettingsType)
                    return (ESettingsType)buffer;

                try
                {
                    this["ConfigurationType"] = buffer = Value.ConfigurationType;
                }
                catch (Exception e)
                {
                    if (reload(e))
                        return ConfigurationType;

                    throw;
                }
                finally
                {
                    this.reloadSuccess();
                }

                return (ESettingsType)buffer;
            }
        }

        public string ConfigurationName
        {
            get { return _configName; }
        }

        #endregion
    }
}
