/*
 * Facade for a named default configuration, combining lookup, configuration and parameter
 * reloading with a read-only name.
 */
using LumosLIB.GUI.Facade;
using org.symefen.lumos.Kernel.DefaultConfiguration;
using org.symefen.lumos.Kernel.Naming;

namespace Lumos.GUI.Facade.DefaultConfiguration
{
    public interface IDefaultConfigurationFacade: IGUIDefaultConfiguration, ILookupable, IGUIFacade, IConfigurable, IParametersReloadable
    {
        string ConfigurationName { get; }
    }
}
