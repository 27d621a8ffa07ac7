namespace org.symefen.lumos.Kernel.Input.v2
{
    /// <summary>What an input element exchanges: value type(s) and range.</summary>
    public interface IIOInformation
    {
        EWellKnownInputType AutoGraphIOType { get; }
        EWellKnownInputType[] AdditionallySupportedIOTypes { get; }
        object Min { get; }
        object Max { get; }
    }
}
