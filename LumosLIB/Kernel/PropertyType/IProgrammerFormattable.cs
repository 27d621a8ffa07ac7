/*
 * Lets a value give its own text form for the programmer.
 */
namespace org.symefen.lumos.Kernel.PropertyType
{
    public interface IProgrammerFormattable
    {
        string ToProgrammerString();
    }
}
