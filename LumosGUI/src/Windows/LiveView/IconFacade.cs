/*
 * Gives the live view one stable wrapper around a stage icon, set once in the constructor. Its
 * properties read and write the icon directly, adapting only point types and the display-type
 * enum. Subclasses cast MemberIcon to reach kind-specific properties.
 */
using System;
using System.Drawing;
using LumosLIB.GUI.Windows.LiveView;
using org.symefen.lumos.XNAViews.StageView;
using Point = System.Drawing.Point;

namespace Lumos.GUI.Windows.LiveView
{
	public abstract class IconFacade
	{
		private readonly AbstractIconBase _memberIcon;

		protected IconFacade(AbstractIconBase memberIcon)
		{
			_memberIcon = memberIcon;
		}

		public AbstractIconBase MemberIcon
		{
			get { return _memberIcon; }
		}

		public string ID
		{
			get { return MemberIcon.ID; }
		}

		public Point Location
		{
			// Point.Ceiling rounds each coordinate up. For example, (10.2, 3.7) reads as (11, 4),
			// so reading and then writing back a fractional location moves the icon.
			get { return Point.Ceiling(MemberIcon.Location); }
			set { MemberIcon.Location = new PointF(value.X, value.Y); }
		}

		public Size Size
		{
			get { return MemberIcon.Size; }
			set { MemberIcon.Size = value; }
		}

		/// <summary>
		/// This calls GetBounds and discards the return value.
		/// </summary>
		internal void CalculateBounds()
		{
			MemberIcon.GetBounds();
		}

		public EDeviceDisplayType DisplayType
		{
			get { return (EDeviceDisplayType) MemberIcon.DisplayType; }
			set
			{
				// A value that is not defined in the icon's EDeviceIconDisplayType falls back to
				// Image instead of storing an undefined enum value.
				var enumVal = (int) value;
				if (!Enum.IsDefined(typeof (EDeviceIconDisplayType), enumVal))
					MemberIcon.DisplayType = EDeviceIconDisplayType.Image;
				else
					MemberIcon.DisplayType = (EDeviceIconDisplayType) enumVal;
			}
		}

		public string Number
		{
			get { return MemberIcon.Number; }
			set { MemberIcon.Number = value; }
		}


		public bool ShowForbidden
		{
			get { return MemberIcon.ShowForbidden; }
			set { MemberIcon.ShowForbidden = value; }
		}

		public bool ShowWarning
		{
			get { return MemberIcon.ShowWarning; }
			set { MemberIcon.ShowWarning = value; }
		}

		public bool ShowEraseLamp
		{
			get { return MemberIcon.ShowEraseLamp; }
			set { MemberIcon.ShowEraseLamp = value; }
		}

		public bool ShowStartLamp
		{
			get { return MemberIcon.ShowStartLamp; }
			set { MemberIcon.ShowStartLamp = value; }
		}

		public bool ShowReset
		{
			get { return MemberIcon.ShowReset; }
			set { MemberIcon.ShowReset = value; }
		}

		public bool ShowUnknowns
		{
			get { return MemberIcon.ShowUnknowns; }
			set { MemberIcon.ShowUnknowns = value; }
		}

		public string DisplayIcon
		{
			get { return MemberIcon.DisplayImageName; }
			set { MemberIcon.DisplayImageName = value; }
		}

		public string Name
		{
			get { return MemberIcon.Name; }
			set { MemberIcon.Name = value; }
		}
	}
}
