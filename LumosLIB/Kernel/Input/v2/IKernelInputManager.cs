using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Input.v2
{
    /// <summary>The kernel's input manager: GUI sessions register their sources and sinks through proxies.</summary>
    public interface IKernelInputManager : IGUIInputManager
    {
        IInputSourceProxy RegisterSourceProxy(string id, string displayName, ParameterCategory category, string sessionName);
        IInputSinkProxy RegisterSinkProxy(string id, string displayName, ParameterCategory category, string sessionName);
        void UnRegisterSourceProxy(string id, string sessionName);
        void UnRegisterSinkProxy(string id, string sessionName);
    }
}
