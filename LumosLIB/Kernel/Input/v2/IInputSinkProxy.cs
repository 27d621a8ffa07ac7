using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Input.v2
{
    /// <summary>The kernel's stand-in for a sink that lives in the GUI.</summary>
    public interface IInputSinkProxy
    {
        string ID { get; }
        void SetAutoGraphIOType(EWellKnownInputType type);
        void SetAdditionallySupportedIOTypes(EWellKnownInputType[] types);
        void SetMin(object min);
        void SetMax(object max);
        void SetDisplayName(string displayName);
        void SetCategory(ParameterCategory category);
    }
}
