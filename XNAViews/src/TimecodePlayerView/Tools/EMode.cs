using System;

namespace org.symefen.lumos.XNAViews.TimecodePlayerView.Tools {
	/// <summary>
	/// operation mode of TimecodePlayerView
	/// </summary>
	[Flags]
	public enum EMode {
		Play = 0b00000000,
		Edit = 0b00000001,
		Add = 0b00000010,
		Lock = 0b10000000
	}
}
