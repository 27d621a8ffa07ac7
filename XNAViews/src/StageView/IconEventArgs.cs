using System;

namespace org.symefen.lumos.XNAViews.StageView
{
	/// <summary>
	/// Description of IconEventArgs.
	/// </summary>
	public class IconEventArgs : EventArgs
	{
		public readonly IIcon Icon;
		public IconEventArgs( IIcon icon )
		{
			Icon = icon;
		}
	}
	
	/// <summary>
	/// Description of IconCancelEventArgs.
	/// </summary>
	public class IconCancelEventArgs : IconEventArgs
	{
		public IconCancelEventArgs( IIcon icon ) : base(icon)
		{
			Cancel = false;
		}
		
		public bool Cancel { get; set;}
	}

}
