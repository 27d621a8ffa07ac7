namespace LumosControls.Theme
{
	/// <summary>A data grid row that tells the themed grid which back colour its cells take.</summary>
	public interface IDataGridThemingSupport
	{
		EBackColor CellBackColor { get; }
	}
}
