/*
 * Holds fades and an add method, a show toggle and a top offset, plus the fade being moved and its
 * minimum and maximum tick values.
 */
using org.symefen.lumos.XNAViews.TimecodePlayerView.Tracks;
using System.Collections.Generic;

namespace org.symefen.lumos.XNAViews.TimecodePlayerView.Interfaces {
	/// <summary>
	/// contract for FadeView (FadeConrol)
	/// </summary>
	public interface IFades {
		ICollection<Fade> Fades { get; }
		void AddNewFade(Fade fade);
		float FadeTopOffset { get; }
		bool ShowFade { get; set; }
		Fade MovingFade { get; set; }
		long MovingFadeMinTicks { get; set; }
		long MovingFadeMaxTicks { get; set; }
	}
}
