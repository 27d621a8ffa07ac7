using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Lumos.GUI.Facade
{
    /// <summary>
    /// Raised by a facade with no payload; listeners re-read whatever state they need from the
    /// sender.
    /// </summary>
    public delegate void FacadeEvent(object sender);
    public delegate void FacadeParameterChangedEvent<T>(object sender, string parameterName, T newValue);

    /// <summary>
    /// A GUI-side object whose settings are read and written by parameter name or by
    /// FacadeParameter descriptor.
    /// </summary>
    public interface IGUIFacade
    {
        event FacadeParameterChangedEvent<Object> FacadeParameterChanged;

        string ObjectFacadeID
        {
            get;
        }

        List<FacadeParameter> FacadeParameters { get; }

        Object getFacadeParameter(string name);

        Object getFacadeParameter(FacadeParameter parameter);

        /// <summary>
        /// Each parameter can be set by name or by descriptor, and both overloads take the value
        /// untyped as Object.
        /// </summary>
        void setFacadeParameter(string name, Object value);

        void setFacadeParameter(FacadeParameter parameter, Object value);

        /// <summary>
        /// Lets a caller check whether a value would be accepted for the parameter before setting
        /// it.
        /// </summary>
        bool testFacadeParameter(string name, Object value);

        bool testFacadeParameter(FacadeParameter parameter, Object value);
    }
}
