namespace org.symefen.lumos.Kernel.Settings
{
    /// <summary>Which store a setting is read from or written to.</summary>
    public enum ESettingsType
    {
        APPLICATION,
        PROJECT,
        SERVER,
        CLIENT,
        UI,
        Kernel,
        Live,
        Simulation
    }

    /// <summary>Where and how a registered setting is offered.</summary>
    public enum ESettingsRegisterType
    {
        APPLICATION,
        PROJECT,
        SERVER,
        CLIENT,
        ALL
    }
}
