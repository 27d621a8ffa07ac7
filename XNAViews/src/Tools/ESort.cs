namespace org.symefen.lumos.XNAViews.Tools
{
	/// <summary>
	/// Sorting mode
	/// </summary>
	public enum ESort { None, Ascending, Descending, AscendingAndDescending }
}
