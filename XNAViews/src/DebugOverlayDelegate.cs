using System;

namespace org.symefen.lumos.XNAViews
{
	/// <summary>
	/// info text overlay delegate
	/// </summary>
	public delegate String DebugOverlayDelegate();
}
