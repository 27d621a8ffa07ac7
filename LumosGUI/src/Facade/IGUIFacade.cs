/*
 * Defines GUI-only parameters for a facade: an identifier, the descriptors and their current
 * values, get, set, clear and test by name or by descriptor, and a change event. AbstractGUIFacade
 * implements it on top of FacadeManager.
 */
using System;
using System.Collections.Generic;
using LumosLIB.Kernel;
using LumosLIB.Tools;

namespace Lumos.GUI.Facade
{
    public interface IGUIFacade
    {

        /// <summary>
        /// Combines the runtime type name and an instance id, so it is unique only while the ids
        /// are unique within a type.
        /// </summary>
        String ObjectFacadeID { get; }

        IEnumerable<Pair<String, Object>> FacadeParameterValues { get; }

        List<FacadeParameter> FacadeParameters { get; }

        /// <summary>
        /// Event for Parameter changes.
        /// </summary>
        event FacadeParameterChangedEvent<object> FacadeParameterChanged;

        object getFacadeParameter(String name);

        object getFacadeParameter(GenericParameter parameter);

        object getFacadeParameter(FacadeParameter parameter);

        void setFacadeParameter(String name, Object value);

        void setFacadeParameter(GenericParameter parameter, object value);

        void setFacadeParameter(FacadeParameter parameter, Object value);

        void clearFacadeParameter(String name);

        bool testFacadeParameter(String name, Object value);

        bool testFacadeParameter(GenericParameter parameter, Object value);

        bool testFacadeParameter(FacadeParameter parameter, Object value);

    }

}
