namespace Lumos.GUI.BaseWindow
{
	/// <summary>
	/// A window that a hardware controller (jog wheels, buttons) can drive while it is active.
	/// </summary>
	public interface IGUIControlInterface
	{
		bool IsActive { get; }

		/// <summary>
		/// Returns true when the window used the movement.
		/// </summary>
		bool HandleJogEvent(EJogChannel channel, double delta);

		bool HandleButtonEvent(EButtonChannel channel, bool down);
	}

	public enum EJogChannel
	{
		JogChannel1,
		JogChannel2,
	}

	public enum EButtonChannel
	{
		ButtonChannel1,
		ButtonChannel2,
	}
}
