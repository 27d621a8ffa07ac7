/*
 * Exposes audio metadata to the GUI by fetching the kernel's audio manager again on every access.
 * It gets a lookup command for "/AudioManager" from the current GUI session and executes it.
 * getInstance returns one shared instance.
 */
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using org.symefen.lumos.Kernel.Audio;
using org.symefen.lumos.Kernel.Command;
using System.Collections.ObjectModel;

namespace Lumos.GUI.Audio
{
	public class AudioManager : AbstractAudioManager
	{

		private static readonly AudioManager instance = new AudioManager();

		public static AudioManager getInstance()
		{
			return instance;
		}

		private IAudioManager KernelResourceManager
		{
			get
			{
				if (ConnectionManager.getInstance().Connected)
				{
					try
					{
						var session = ConnectionManager.getInstance().GuiSession;
						var lookupCommand = ((ILookupProvider)session).getLookupCommand("/AudioManager");
						return (IAudioManager) lookupCommand.execute();
					}
					catch (NotConnectedException)
					{ /* ignore */}
				}
				// Reached when there is no connection or the lookup throws NotConnectedException,
				// so callers get null rather than an exception.
				return null;
			}
		}

		public override ReadOnlyCollection<AudioMetadata> AudioMetadata
		{
			get { return KernelResourceManager.AudioMetadata; }
		}
	}
}
