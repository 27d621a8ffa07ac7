using System;

namespace Lumos.GUI.Exceptions
{
	/// <summary>
	/// The GUI reached a state it cannot go on from.
	/// </summary>
	public class GUIPanicException : Exception
	{
		public GUIPanicException(string message) : base(message) { }
	}
}
