using System;

namespace Lumos.GUI.Windows.LiveView
{

	/// <summary>
	/// EventArgs for LiveView events
	/// </summary>
	public class LiveViewEventArgs : EventArgs
	{
		#region ReadOnly-Properties

		/// <summary>
		/// the passed LiveView
		/// </summary>
		public readonly LiveViewMetadata LiveView;

		#endregion

		#region Constructor

		/// <summary>
		/// creates a new LiveViewEventArgs that contains the passed LiveView
		/// </summary>
		public LiveViewEventArgs(LiveViewMetadata args)
		{
			// The reference is stored as passed; a null metadata is not rejected here.
			LiveView = args;
		}

		#endregion

	}
}
