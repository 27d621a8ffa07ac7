namespace org.symefen.lumos.XNAViews
{
	/// <summary>
	/// Switches of the XNA views, set by the GUI's "-xna:Name" start parameters.
	/// </summary>
	public static class XNARuntimeParameters
	{
		/// <summary>
		/// Draw the views' debug texts (frame statistics, camera, counts) over their content.
		/// </summary>
		public static bool DebugOverlay { get; set; }
	}
}
