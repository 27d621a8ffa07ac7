namespace org.symefen.lumos.XNAViews.StageView {
	/// <summary>
	/// contract for BeamLightIcon. Needed to break circular dependencies between the classes.
	/// </summary>
	public interface ISlaveBeam {
		IMasterBeam MasterBeam { get; set; }
		string BeamNumber { get; set; }
	}
}
