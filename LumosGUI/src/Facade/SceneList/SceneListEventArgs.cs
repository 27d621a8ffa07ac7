/*
 * Carries scene list event data to handlers: each class copies its constructor arguments into
 * public readonly fields, and only SceneFadeEventArgs adds a settable Type that the constructor
 * leaves alone.
 */
using System;
using org.symefen.lumos.Kernel.Messaging.Message;

namespace Lumos.GUI.Facade.SceneList
{
	/// <summary>
	/// Holds information about the data that changed
	/// </summary>
	public class ScenelistGroupChangedEventArgs : EventArgs
	{
		public readonly string ID;
		public readonly string ScenelistID;
		public readonly ScenelistGroupChangedMessage.EChangeType Type;

		public ScenelistGroupChangedEventArgs(string id, string scenelistId, ScenelistGroupChangedMessage.EChangeType type)
		{
			this.ID = id;
			this.ScenelistID = scenelistId;
			this.Type = type;
		}
	}

	/// <summary>
	/// Holds information about the data that changed
	/// </summary>
	public class SceneChangedEventArgs : EventArgs
	{
		public readonly string SceneListID;
		public readonly int CurrentIndex;
		public readonly int NextIndex;
		public readonly long FadeTime;
		public readonly long DelayTime;
		public readonly long Duration;

		public SceneChangedEventArgs(string sceneListId, int currentIndex, int nextIndex, long fadeTime, long delayTime, long duration)
		{
			this.SceneListID = sceneListId;
			this.CurrentIndex = currentIndex;
			this.NextIndex = nextIndex;
			this.FadeTime = fadeTime;
			this.DelayTime = delayTime;
			this.Duration = duration;
		}
	}


	/// <summary>
	/// Holds information about the data that changed
	/// </summary>
	public class ScenelistChangedEventArgs : EventArgs
	{
		public readonly string ID;
		public readonly int SceneIndex;
		/// <summary>
		/// Nullable, unlike SceneIndex, so handlers must check HasValue before reading it.
		/// </summary>
		public readonly int? SourceSceneIndex;
		public readonly string SceneID;
		public readonly ScenelistChangedMessage.EChangeType Type;

		public ScenelistChangedEventArgs(string id, int sceneIndex, int? sourceSceneIndex, string sceneId, ScenelistChangedMessage.EChangeType type)
		{
			this.ID = id;
			this.SceneIndex = sceneIndex;
			this.SourceSceneIndex = sourceSceneIndex;
			this.SceneID = sceneId;
			this.Type = type;
		}
	}

	public class SceneListStoppedEventArgs : EventArgs
	{
		public readonly string SceneListID;
		public readonly bool Reset;

		public SceneListStoppedEventArgs(string sceneListId, bool reset)
		{
			this.SceneListID = sceneListId;
			this.Reset = reset;
		}

	}

	public class SceneFadeEventArgs : EventArgs
	{
		public readonly String FadeValue;
		public readonly String SceneListID;
		public readonly int SceneIndex;

		/// <summary>
		/// These progress values are passed through unchanged and may each be null; ToString treats
		/// a null FadePercent as 0.
		/// </summary>
		public readonly double? FadePercent;
		public readonly double? PercentToWait;
		public readonly long? FadeTimeLeft;
		public readonly long? DelayTimeLeft;
		public readonly long? SceneDurationLeft;

		public SceneFadeEventArgs(String FadeValue, double? fadePercent, double? percentToWait, long? fadeTimeLeft, long? delayTimeLeft, long? sceneDurationLeft, string sceneListId, int sceneIndex)
		{
			// The parameter has the same name as the field, so the this qualifier is what makes
			// the value reach the field instead of assigning the parameter to itself.
			this.FadeValue = FadeValue;
			this.FadePercent = fadePercent;
			this.PercentToWait = percentToWait;
			this.FadeTimeLeft = fadeTimeLeft;
			this.DelayTimeLeft = delayTimeLeft;
			this.SceneDurationLeft = sceneDurationLeft;
			SceneListID = sceneListId;
			SceneIndex = sceneIndex;
		}

		/// <summary>
		/// Not set by the constructor, so it keeps the enum's default value until a caller assigns
		/// it.
		/// </summary>
		public EFadeChangeType Type { get; set; }

		public override String ToString()
		{
			var fadePercent = FadePercent;

			// Rounding to one decimal hides the text once the fade is effectively done: 99.96
			// rounds to 100.0 and gives an empty string, while 99.94 rounds to 99.9 and returns
			// FadeValue, as does a null percent.
			if (Math.Round(fadePercent ?? 0, 1) == 100)
				return String.Empty;
			return FadeValue;
		}

	}
}
