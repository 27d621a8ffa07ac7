/*
 * Models RDM traffic. RDMUID packs a 48-bit unique ID into a ulong, RDMMessage holds one request
 * or response, and RDMMessageFactory builds the discovery commands for unmuting all devices,
 * muting one, and probing a UID range.
 */
using System;

namespace DMXLIB
{
	/// <summary>
	/// A 48-bit RDM unique ID: manufacturer ID in the upper 16 bits, device ID in the lower 32.
	/// </summary>
	[Serializable]
	public struct RDMUID : IEquatable<RDMUID>
	{
		/// <summary>
		/// Keeps the low 48 bits.
		/// </summary>
		private const ulong MASK = 0xFFFFFFFFFFFF;

		public static readonly RDMUID Empty = new RDMUID(0);
		public static readonly RDMUID Broadcast = new RDMUID(MASK);

		private readonly ulong _value;

		private RDMUID(ulong value)
		{
			// Masking drops any bits above 47, so FromULong(ulong.MaxValue) equals Broadcast.
			_value = value & MASK;
		}

		/// <summary>
		/// For the value 0x12345678ABCD, the shift gives manufacturer 0x1234 and the cast in
		/// DeviceID gives 0x5678ABCD.
		/// </summary>
		public ushort ManufacturerID { get { return (ushort)(_value >> 32); } }

		public uint DeviceID { get { return (uint)_value; } }

		public static RDMUID FromULong(ulong value)
		{
			return new RDMUID(value);
		}

		public static implicit operator ulong(RDMUID uid)
		{
			return uid._value;
		}

		public static bool operator ==(RDMUID a, RDMUID b)
		{
			return a._value == b._value;
		}

		public static bool operator !=(RDMUID a, RDMUID b)
		{
			return a._value != b._value;
		}

		public bool Equals(RDMUID other)
		{
			return _value == other._value;
		}

		public override bool Equals(object obj)
		{
			// A boxed value of any other type compares unequal.
			return obj is RDMUID && Equals((RDMUID)obj);
		}

		public override int GetHashCode()
		{
			return _value.GetHashCode();
		}

		public override string ToString()
		{
			// Prints the example above as "1234:5678ABCD".
			return String.Format("{0:X4}:{1:X8}", ManufacturerID, DeviceID);
		}
	}

	/// <summary>
	/// One RDM request or response. The interface fills port, source UID and counters when it sends.
	/// </summary>
	[Serializable]
	public class RDMMessage
	{
		public ERDM_Command Command { get; set; }
		public ERDM_Parameter Parameter { get; set; }
		public RDMUID DestUID { get; set; }
		public RDMUID SourceUID { get; set; }
		public byte PortID_or_Responsetype { get; set; }
		public byte MessageCounter { get; set; }
		public byte TransactionCounter { get; set; }
		public ushort SubDevice { get; set; }
		public byte[] ParameterData { get; set; }

		public override string ToString()
		{
			return String.Format("{0} {1} {2} -> {3}", Command, Parameter, SourceUID, DestUID);
		}
	}

	public static class RDMMessageFactory
	{
		public static RDMMessage BuildDiscUnmute()
		{
			return Build(ERDM_Parameter.DISC_UN_MUTE, RDMUID.Broadcast, new byte[0]);
		}

		public static RDMMessage BuildDiscMute(RDMUID uid)
		{
			return Build(ERDM_Parameter.DISC_MUTE, uid, new byte[0]);
		}

		/// <summary>
		/// Asks every device whose UID lies between lower and upper (inclusive) to answer.
		/// </summary>
		public static RDMMessage BuildDiscUniqueBranch(RDMUID lower, RDMUID upper)
		{
			// Holds two 6-byte UIDs: lower at offset 0 and upper at offset 6.
			var data = new byte[12];
			WriteUID(lower, data, 0);
			WriteUID(upper, data, 6);
			return Build(ERDM_Parameter.DISC_UNIQUE_BRANCH, RDMUID.Broadcast, data);
		}

		/// <summary>
		/// SourceUID, the port and the counters stay at their defaults.
		/// </summary>
		private static RDMMessage Build(ERDM_Parameter parameter, RDMUID destination, byte[] data)
		{
			return new RDMMessage
			{
				Command = ERDM_Command.DISCOVERY_COMMAND,
				Parameter = parameter,
				DestUID = destination,
				ParameterData = data
			};
		}

		/// <summary>
		/// Writes most significant byte first, so buffer[offset] is uid &gt;&gt; 40; an RDMUID
		/// argument converts through the implicit ulong operator.
		/// </summary>
		private static void WriteUID(ulong uid, byte[] buffer, int offset)
		{
			for (int i = 0; i < 6; i++)
				buffer[offset + i] = (byte)(uid >> (8 * (5 - i)));
		}
	}
}
