/*
 * Wraps a DMX interface's metadata so a parameter grid can list, read, write and check its
 * settings, with every call going to the PluginManager singleton by the interface's ID. Parameter
 * definitions are built lazily on first read and kept until reloadParameters. Values are cached
 * per parameter name in a dictionary, which is locked on each access. Writes and tests always go
 * straight to the plugin manager.
 */
using System.Collections.Generic;
using System.Linq;
using DMXLIB;
using LumosLIB.GUI.Facade;
using LumosLIB.Kernel;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Plugin;
using Lumos.GUI.Plugin;

namespace Lumos.GUI.Windows.DMXInterface
{
    /// <summary>
    /// Adapter used to make Lumos DMXInterfaceMetadata interface compatible with WPFParameterGrid.
    /// </summary>
    class DMXConfigurableAdapter: IConfigurable, IParametersReloadable
    {
        /// <summary>
        /// Supplies the InterfaceID for every plugin-manager call and the vendor and model text for
        /// ConfigName.
        /// </summary>
        private readonly DMXInterfaceMetadata _meta;
        private IEnumerable<GenericParameter> _configParameters;
        /// <summary>
        /// Keyed by GenericParameter.Name, so two parameters with the same name share one cached
        /// value.
        /// </summary>
        private readonly Dictionary<string, object> _configParameterValues = new Dictionary<string, object>();

        public DMXConfigurableAdapter(DMXInterfaceMetadata meta)
        {
            _meta = meta;
        }

        public string ConfigName
        {
            get { return _meta.Vendor + ", " + _meta.Model; }
        }

        public IEnumerable<GenericParameter> ConfigParameters
        {
            get
            {
                // ReSharper disable once ConvertIfStatementToNullCoalescingExpression
                if (_configParameters == null)
                {
                    // Only the deferred query is stored, not a list, so each enumeration of
                    // ConfigParameters runs the Select again and creates new GenericParameter
                    // objects.
                    _configParameters =
                        PluginManager.getInstance()
                            .GetInterfaceParameters(_meta.InterfaceID)
                            .Select(c =>
                            {
                                var para = new GenericParameter(c.Name, c.ParameterType, c.Options, c.EnumValues)
                                {
                                    Unit = c.Unit,
                                    Description = T._(c.Description),
                                    DisplayName = T._(c.Name),
                                    IsTranslated = true,
                                };

                                // A null RootCategory gives null through the ?. operator, and that
                                // counts as blank, so the category is then left unset.
                                if (!string.IsNullOrWhiteSpace(c.RootCategory?.Name))
                                {
                                    para.RootCategory = new ParameterCategory(T._(c.RootCategory.Name));
                                }

                                return para;
                            });
                }
                return _configParameters;
            }
        }

        public object getConfigParameter(GenericParameter para)
        {
            lock (_configParameterValues)
            {
                // A cache hit returns without calling the plugin manager.
                if (_configParameterValues.ContainsKey(para.Name)) return _configParameterValues[para.Name];

                // A fetched value is cached even when it is null, so a null result is not fetched
                // again until reloadParameters runs or the parameter is set.
                object value = PluginManager.getInstance().GetInterfaceParameter(_meta.InterfaceID, para.Name);
                _configParameterValues[para.Name] = value;
                                
                return value;

            }
        }

        public void setConfigParameter(GenericParameter para, object value)
        {
            // Writing drops the cached value, so the next getConfigParameter fetches it again.
            PluginManager.getInstance().SetInterfaceParameter(_meta.InterfaceID, para.Name, value);
            // The cache entry is removed only after the plugin write returns, so a write that
            // throws leaves the old cached value in place.
            lock (_configParameterValues)
            {
                _configParameterValues.Remove(para.Name);
            }
        }

        public bool testConfigParameter(GenericParameter para, object value)
        {
            return PluginManager.getInstance().TestInterfaceParameter(_meta.InterfaceID, para.Name, value);
        }

        /// <summary>
        /// Clearing both caches makes the next ConfigParameters read rebuild the definitions and
        /// the next getConfigParameter fetch values again; only the value dictionary is cleared
        /// under the lock.
        /// </summary>
        public void reloadParameters()
        {
            _configParameters = null;
            lock (_configParameterValues)
            {
                _configParameterValues.Clear();
            }
        }
    }
}
