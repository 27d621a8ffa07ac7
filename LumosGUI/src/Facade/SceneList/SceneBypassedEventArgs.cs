using System;

namespace Lumos.GUI.Facade.SceneList
{
	/// <summary>
	/// A scene of a scene list was bypassed (skipped) while the list ran.
	/// </summary>
	public class SceneBypassedEventArgs : EventArgs
	{
		public readonly string SceneListID;
		public readonly string SceneID;
		public readonly int SceneIndex;
		public readonly int BypassedType;

		public SceneBypassedEventArgs(string sceneListId, string sceneId, int sceneIndex, int bypassedType)
		{
			this.SceneListID = sceneListId;
			this.SceneID = sceneId;
			this.SceneIndex = sceneIndex;
			this.BypassedType = bypassedType;
		}
	}
}
