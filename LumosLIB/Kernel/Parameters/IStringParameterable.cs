/*
 * Reads, sets and tests parameter values found by name; the test may answer null.
 */
namespace LumosLIB.Kernel
{
    /// <summary>Parameters addressed by their name.</summary>
    public interface IStringParameterable
    {
        object getParameter(string name);

        bool setParameter(string name, object value);

        bool? testParameter(string name, object value);
    }
}
