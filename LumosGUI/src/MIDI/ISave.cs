/*
 * Initializes from, and saves into, a managed tree item.
 */
using org.symefen.lumos.Kernel.Resource;

namespace Lumos.GUI.MIDI
{
    public interface ISave
    {
        void Init(ManagedTreeItem i);

        void Save(ManagedTreeItem i);
    }
}
