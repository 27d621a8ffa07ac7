/*
 * Exposes a named, grouped list of facade parameters whose values can be read and written by
 * parameter name.
 */
using System.Collections.Generic;
using Lumos.GUI.Facade;

namespace Lumos.GUI.Windows
{
    public interface IPropertyHookProvider
    {
        string Name { get; }
        string Group { get; }
        List<FacadeParameter> FacadeParameters { get; }
        object getFacadeParameter(string name);
        void setFacadeParameter(string name, object value);
    }
}
