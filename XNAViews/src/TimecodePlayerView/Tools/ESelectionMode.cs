using System;

namespace org.symefen.lumos.XNAViews.TimecodePlayerView.Tools {
	/// <summary>
	/// operation mode for selecting tracks
	/// </summary>
	[Flags]
	public enum ESelectionMode {
		None = 0b00000000,
		Select = 0b00000001,
		FromTo = 0b00000010,
	}
}
