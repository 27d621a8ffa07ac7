/*
 * GUI project manager contract: it loads, saves and closes projects through an IO context,
 * responds when a connection is established or closing, and reports unsaved changes.
 */
using org.symefen.lumos.Kernel.Run;
namespace Lumos.GUI.Run
{
    public interface IGuiProjectManager : IGuiManager, IManager
    {
        void connectionEstablished(LumosGUIIOContext context);

        void connectionClosing(LumosGUIIOContext context);

        bool Dirty { get;}

        void loadProject(LumosGUIIOContext context);

        void closeProject(LumosGUIIOContext context);

        void saveProject(LumosGUIIOContext context);
    }
}
