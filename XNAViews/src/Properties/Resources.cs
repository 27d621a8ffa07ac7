namespace org.symefen.lumos.XNAViews.Properties
{
    /// <summary>
    /// The views' text resources. The effect sources aren't in the repository; an empty source gives an effect without
    /// parameters of its own.
    /// </summary>
    internal static class Resources
    {
        internal static string colortemperatureValueEffect
        {
            get { return string.Empty; }
        }
    }
}
