namespace org.symefen.lumos.XNAViews.Tools {
	/// <summary>
	/// define the shortcuts in the View for interaction
	/// </summary>
	internal interface IShortcutInteractive {
		/// <summary>
		/// list of all availabe shortcuts in the View that can be interacted with
		/// </summary>
		Shortcut[] AvailableShortcuts { get; }
	}
}
