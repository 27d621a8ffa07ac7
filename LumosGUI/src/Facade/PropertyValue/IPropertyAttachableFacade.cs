using org.symefen.lumos.Kernel.Naming;
using Lumos.GUI.Facade.DeviceProperties;
using org.symefen.lumos.Kernel.PropertyValue.Attachable;
using LumosLIB.Kernel;

namespace Lumos.GUI.Facade.PropertyValue
{
    /// <summary>
    /// Interface to show property attachables within the GUI
    /// </summary>
    public interface IPropertyAttachableFacade : IGUIPropertyAttachable, ILookupable, IParameterable<AttachableParameter>
    {
        /// <summary>
        /// the parent channel
        /// </summary>
        IDevicePropertyFacade ParentProperty { get; }

        /// <summary>
        /// set a parameter forwards to the backend and ignores undoables!
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        bool setAttachableParameter(AttachableParameter parameter, object value);

        /// <summary>
        /// gets a parameter forwards to the backend
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        object getAttachableParameter(AttachableParameter parameter);
    }
}
