using org.symefen.lumos.Kernel.Run;
namespace Lumos.GUI.Run
{
    /// <summary>
    /// A manager of the GUI; the GuiRunManager finds, orders and initializes every one.
    /// </summary>
    public interface IGuiManager : IManager
    {
    }

    /// <summary>
    /// A service of the GUI; the GuiRunManager starts every one after all managers are initialized.
    /// </summary>
    public interface IGuiService : IService
    {
    }
}
