namespace org.symefen.lumos.Kernel.Settings
{
    /// <summary>Which store a setting is read from or written to: the application's (the kernel's, with the GUI
    /// settings and the new-project defaults) or the current project's. The files name each store several ways.</summary>
    public enum ESettingsType
    {
        APPLICATION,
        PROJECT,
        SERVER = APPLICATION,
        CLIENT = PROJECT,
        UI = PROJECT,
        Kernel = APPLICATION,
        Live = PROJECT,
        Simulation = APPLICATION
    }

    /// <summary>Where and how a registered setting is offered.</summary>
    public enum ESettingsRegisterType
    {
        APPLICATION,
        PROJECT,
        SERVER = APPLICATION,
        CLIENT = PROJECT,
        ALL
    }
}
