namespace LumosControls.Theme
{
	/// <summary>Which theme colour a themed cell or control uses as its back colour.</summary>
	public enum EBackColor
	{
		Default,
		NONE,
		NAValue,
		Empty,
		Plue,
		Error
	}
}
