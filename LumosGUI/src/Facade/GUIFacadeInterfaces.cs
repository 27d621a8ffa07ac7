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
    /// <summary>
    /// Raised by a facade when one of its values changed, with the new value.
    /// </summary>
    public delegate void FacadeChangedEvent<T>(object sender, T newValue);
    /// <summary>
    /// Handler signature for GUI-side facade parameter changes, giving the sender, the parameter
    /// name and the new value.
    /// </summary>
    public delegate void FacadeParameterChangedEvent<T>(object sender, string parameterName, T newValue);

}
