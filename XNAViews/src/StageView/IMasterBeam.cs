using System.Collections.ObjectModel;

namespace org.symefen.lumos.XNAViews.StageView {
	/// <summary>
	/// contract for BeamLight. Needed to break circular dependencies between the classes
	/// </summary>
	public interface IMasterBeam {
		// Variables
		bool SlavesVisible { get; }
		Collection<ISlaveBeam> SlaveBeams { get; }
		string Number { get; }
		System.Drawing.PointF Location { get; }
		System.Drawing.RectangleF Bounds { get; }
		System.Drawing.RectangleF TextNameBounds { get; }
	}
}
