/*
 * Adapts a beam icon for the live view through the shared device-or-beam facade. It forwards the
 * beam number and master beam to the wrapped icon, which must implement ISlaveBeam or each cast
 * throws InvalidCastException.
 */
using org.symefen.lumos.XNAViews.StageView;

namespace Lumos.GUI.Windows.LiveView
{
	public class BeamIconFacade : DeviceOrBeamIconFacade<BeamIcon, BeamMatrix>, ISlaveBeam
	{
		public BeamIconFacade(AbstractDeviceOrBeamBase icon) : base(icon)
		{
		}

		public string BeamNumber
		{
			get { return ((ISlaveBeam) MemberIcon).BeamNumber; }
			set { ((ISlaveBeam) MemberIcon).BeamNumber = value; }
		}

		public IMasterBeam MasterBeam
		{
			get { return ((ISlaveBeam) MemberIcon).MasterBeam; }
			set { ((ISlaveBeam) MemberIcon).MasterBeam = value; }
		}
	}
}
