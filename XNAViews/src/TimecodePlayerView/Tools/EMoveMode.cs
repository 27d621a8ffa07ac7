using System;

namespace org.symefen.lumos.XNAViews.TimecodePlayerView.Tools {
	/// <summary>
	/// operation mode for moving tracks in the TimecodePlayerView
	/// </summary>
	[Flags]
	public enum EMoveMode {
		None = 0b00000000,
		Move = 0b00000001,
		Trim = 0b00000010,
		Separate = 0b00000100,
		Size = 0b00001000,
		Left = 0b00100000,
		Right = 0b01000000
	}
}
