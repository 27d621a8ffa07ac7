/*
 * Adapts a device icon for the live view and exposes its slave beams and their visibility by
 * casting the wrapped icon to IMasterBeam.
 */
using org.symefen.lumos.XNAViews.StageView;

namespace Lumos.GUI.Windows.LiveView
{
	public class DeviceIconFacade : DeviceOrBeamIconFacade<DeviceIcon, DeviceMatrix>, IMasterBeam
	{
		public DeviceIconFacade(AbstractDeviceOrBeamBase icon) : base(icon)
		{
		}

		public System.Collections.ObjectModel.Collection<ISlaveBeam> SlaveBeams
		{
			get { return ((IMasterBeam) MemberIcon).SlaveBeams; }
		}

		public bool SlavesVisible
		{
			get { return ((IMasterBeam) MemberIcon).SlavesVisible; }
		}

		/// <summary>
		/// These are explicit implementations, so IMasterBeam's PointF Location can sit beside the
		/// inherited Point Location, and Bounds and TextNameBounds are reached only through the
		/// interface.
		/// </summary>
		System.Drawing.PointF IMasterBeam.Location { get { return ((IMasterBeam) MemberIcon).Location; } }
		System.Drawing.RectangleF IMasterBeam.Bounds { get { return ((IMasterBeam) MemberIcon).Bounds; } }
		System.Drawing.RectangleF IMasterBeam.TextNameBounds { get { return ((IMasterBeam) MemberIcon).TextNameBounds; } }
	}
}
