using System.Collections.Generic;
using System.Linq;
using org.symefen.lumos.Kernel.Resource;

namespace Lumos.GUI.Run
{
	/// <summary>
	/// IO context dedicated to LumosGUI.
	/// Holds all IO errors put on by IO threads and errors acquired while processing the IO requests.
	/// </summary>
	public class LumosGUIIOContext
	{
		public readonly bool OnError;
		private readonly List<IOError> ioErrors = new List<IOError>(); 

		public LumosGUIIOContext(bool onError)
		{
			OnError = onError;
			ResetDirty = true;
		}

		public void PushIOError(IOError error)
        {
            // Locking on the list serializes adds coming from several IO threads at once.
            lock (ioErrors)
            {
                ioErrors.Add(error);
            }
        }

		public bool ResetDirty { get; set; }

		/// <summary>
		/// Returns a fresh list on each read, so callers can enumerate it while IO threads keep
		/// pushing.
		/// </summary>
		public IEnumerable<IOError> Errors
		{
			get
			{
				lock (ioErrors)
				{
					return ioErrors.ToList();
				}
			}
		}
	}
}
