/*
 * Declares whether a graph node is an input, an output or a processor.
 */
namespace org.symefen.lumos.Kernel.Input.v2
{
    public enum ENodeType
    {
        INPUT,
        OUTPUT,
        PROCESSOR
    }
}
