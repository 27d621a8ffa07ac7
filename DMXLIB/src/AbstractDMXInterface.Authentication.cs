namespace DMXLIB
{
	public abstract partial class AbstractDMXInterface
	{
		/// <summary>
		/// Turns the client's challenge into the answer sent back by Authenticate. An interface that
		/// sets EInterfaceOptions.NEEDS_AUTHENTICATION overrides both hooks with its own algorithm.
		/// </summary>
		protected virtual byte[] ProcessClientChallenge(byte[] clientChallenge)
		{
			return clientChallenge;
		}

		/// <summary>
		/// Gives the answer that the client must have made of the interface's challenge.
		/// </summary>
		protected virtual byte[] ProcessInterfaceChallenge(byte[] interfaceChallenge)
		{
			return interfaceChallenge;
		}
	}
}
