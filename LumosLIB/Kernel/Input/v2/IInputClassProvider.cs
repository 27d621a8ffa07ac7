/*
 * Declares a provider that lists its source and sink elements as flat sequences.
 */
using System.Collections.Generic;

namespace org.symefen.lumos.Kernel.Input.v2
{
    public interface IInputClassProvider
    {
        IEnumerable<IInputElement> FlatSourceElements { get; }
        IEnumerable<IInputElement> FlatSinkElements { get; }
    }
}
