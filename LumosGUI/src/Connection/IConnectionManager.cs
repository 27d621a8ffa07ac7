using Lumos.GUI.Facade.GUISession;
using org.symefen.lumos.Kernel.GUISession;

namespace Lumos.GUI.Connection
{
	/// <summary>
	/// The GUI's side of the connection to the kernel.
	/// </summary>
	public interface IConnectionManager : IGUIConnectionManager
	{
	}

	/// <summary>
	/// The state of the connection to the kernel.
	/// </summary>
	public enum EConnectionState
	{
		UNKNOWN,
		NOT_CONNECTED,
		CONNECTING,
		CONNECTED,
		CLOSING,
		CLOSING_ON_ERROR,
	}

	/// <summary>
	/// The outcome of a connect attempt.
	/// </summary>
	public enum EConnectResult
	{
		SUCCESS,
		ALREADY_CONNECTED,
		KERNEL_NOT_STARTED,
		ERROR,
	}

	/// <summary>
	/// A session (e.g. the programmer session) was replaced by another; either may be null.
	/// </summary>
	public delegate void LumosSessionChanged(ISessionFacade newSession, ISessionFacade oldSession);
}
