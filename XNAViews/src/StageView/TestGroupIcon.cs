/*
 * Minimal group icon for designer testing, with a random GUID id, an empty name, an origin
 * location and no slaves.
 */
namespace org.symefen.lumos.XNAViews.StageView
{
	using System;
	using System.Drawing;
	using System.Collections.ObjectModel;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	
	/// <summary>
	/// This class is used during the XNA-Test-Designer process
	/// </summary>
	internal class TestGroupIcon : GroupOrGroupBeamIcon, IMasterBeam
	{
		#region XNAdesignerTools
		/// <summary>
		/// Stored through Number; reading a non-numeric Number throws FormatException.
		/// </summary>
		internal int id    { get => Convert.ToInt32(Number); set => Number = value.ToString(); }
		
		public override System.Drawing.PointF  Location {get => base.Location; set => base.Location = value;} 
		#endregion
		
		public TestGroupIcon() : base(Guid.NewGuid().ToString(),  System.Drawing.Point.Empty, string.Empty)
		{}
		
		#region IMasterBeam implementation
		public bool SlavesVisible => false;
		/// <summary>
		/// Null, not empty, so callers that walk the slaves must check for it.
		/// </summary>
		public Collection<ISlaveBeam> SlaveBeams => null;
		#endregion
	}
}
