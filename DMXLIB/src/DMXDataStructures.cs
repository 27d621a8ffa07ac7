using System;
using DMXLIB.I18N;
using System.Collections.Generic;
using System.Linq;

namespace DMXLIB
{
	public enum EReceiveMode
	{
		DELTA_UNIVERSE,
		SINGLE_DMX
	}

	public enum ESendMode
	{
		DELTA_UNIVERSE,
		FULL_UNIVERSE,
		SINGLE_DMX
	}

	/// <summary>
	/// Flag values are powers of two so options can be combined; NONE is zero and is meant to be
	/// checked by equality, not with a bitwise AND.
	/// </summary>
	[Flags]
	public enum EInterfaceOptions
	{
		NONE = 0,
		NEEDS_AUTHENTICATION = 1,
		SUPPORTS_HEARTBEAT = 2
	}

	#region DMXInterfaceParameter
	/// <summary>
	/// NORMAL is zero, so it means "no other flag set" and can never be found with a bitwise AND;
	/// HIDDEN, READONLY, PERSISTENT and STATIC combine freely.
	/// </summary>
	[Flags]
	public enum EDMXInterfaceParameterType
	{
		/// <summary>
		/// Parameter should be hidden from end user. Should only be used for parameters used in special situations that an end user should not mess with, e.g. special EN2 network commands.
		/// </summary>
		HIDDEN = 4,
		/// <summary>
		/// Normal parameter.
		/// </summary>
		NORMAL = 0,
		/// <summary>
		/// Readonly parameters are not editable, only readable.
		/// </summary>
		READONLY = 2,
		/// <summary>
		/// Persistent parameters are serialized to settings files and saved, usually because they implement user preferences in the interface.
		/// </summary>
		PERSISTENT = 1,
		/// <summary>
		/// When <c>STATIC</c> is set the parameter is considered global and the query/set methods will be called just once for the entire <c>IDMXInterfaceFactory</c>
		/// </summary>
		STATIC = 8
	}
	#endregion

	#region Objects and Exceptions

	public static class Extensions
	{
		/// <summary>
		/// The display text is taken from ToString once, when the object is wrapped. A null object
		/// throws here.
		/// </summary>
		public static ObjectContainer ToObjectContainer(this object o)
		{
			if (o == null) throw new ArgumentNullException("o");
			return new ObjectContainer(o.ToString(), o);
		}

		public static IEnumerable<ObjectContainer> ToObjectContainer<T>(this IEnumerable<T> e)
		{
			if (e == null) throw new ArgumentNullException("e");
			// Select is deferred, so elements are wrapped only when enumerated. A null element
			// throws at that point, not when this method is called.
			return e.Select(i => i.ToObjectContainer());
		}
	}

	#endregion
}
