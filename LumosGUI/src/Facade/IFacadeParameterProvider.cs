using System;
using System.Collections.Generic;

namespace Lumos.GUI.Facade
{
    /// <summary>
    /// Adds extra facade parameters to any IGUIFacade, so ProviderID should be unique.
    /// </summary>
    public interface IFacadeParameterProvider
    {
        /// <summary>
        /// id that should be unique so the provided parameters
        /// can be identified more easily
        /// </summary>
        String ProviderID { get; }
        /// <summary>
        /// provides a list of facade parameters for an IGUIFacade object
        /// </summary>
        /// <param name="facade"></param>
        /// <returns></returns>
        IEnumerable<FacadeParameter> getProvidedParameters(IGUIFacade facade);

        /// <summary>
        /// Called when a Provided Parameter changed
        /// </summary>
        /// <param name="facade"></param>
        /// <param name="parameter"></param>
        /// <param name="newValue"></param>
        void providedParameterChanged(IGUIFacade facade, FacadeParameter parameter, Object newValue);

        /// <summary>
        /// called when a parameter is requested by the facade
        /// </summary>
        /// <param name="facade"></param>
        /// <param name="parameter"></param>
        void getParameterValueHook(IGUIFacade facade, FacadeParameter parameter);
    }
}
