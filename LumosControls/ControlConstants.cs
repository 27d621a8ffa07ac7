using System.Drawing;

namespace LumosControls
{
	/// <summary>Constants shared by the controls.</summary>
	public static class ControlConstants
	{
		private static readonly Color[] FixedColors =
		{
			Color.RoyalBlue, Color.OrangeRed, Color.SeaGreen, Color.Gold, Color.MediumOrchid, Color.DeepSkyBlue,
			Color.Chocolate, Color.LimeGreen, Color.Crimson, Color.SlateGray
		};

		/// <summary>The index-th colour of a fixed palette; the palette repeats.</summary>
		public static Color GetFixedColor(int index)
		{
			int i = index % FixedColors.Length;
			return FixedColors[i < 0 ? i + FixedColors.Length : i];
		}
	}
}
