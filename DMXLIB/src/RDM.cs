/*
 * Enums with explicit underlying types and values for RDM commands, responses, NACK reasons,
 * status levels, parameter IDs, unit prefixes, and power and lamp states. Because of these values
 * they can be cast to and from raw bytes or 16-bit words. It also declares message urgency,
 * channel kinds, and a channel interface for messages sent to the user.
 */
using System;
using DMXLIB.I18N;

namespace DMXLIB
{

	#region RDM Enums
	/// <summary>
	/// Each response code is its request code plus one, for example GET_COMMAND 0x20 and
	/// GET_COMMAND_RESPONSE 0x21.
	/// </summary>
	public enum ERDM_Command : byte
	{
		NONE = 0x00,
		DISCOVERY_COMMAND = 0x10,
		DISCOVERY_COMMAND_RESPONSE = 0x11,
		GET_COMMAND = 0x20,
		GET_COMMAND_RESPONSE = 0x21,
		SET_COMMAND = 0x30,
		SET_COMMAND_RESPONSE = 0x31,
	};

	/// <summary>
	/// GET_SET equals GET | SET (0x01 | 0x02 = 0x03), so a bitwise test for either bit matches it,
	/// even though the enum is not marked [Flags].
	/// </summary>
	public enum ERDM_CommandClass : byte
	{
		GET = 0x01,
		SET = 0x02,
		GET_SET = 0x03,
	}

	public enum ERDM_ResponseType : byte
	{
		ACK = 0x00,
		ACK_TIMER = 0x01,
		NACK_REASON = 0x02,
		ACK_OVERFLOW = 0x03
	}

	/// <summary>
	/// Members after NOT_DEFINED count up implicitly: BIT_FIELD is 0x01 and SIGNED_DWORD is 0x08.
	/// </summary>
	public enum ERDM_DataType : byte
	{
		NOT_DEFINED = 0x00,
		BIT_FIELD,
		ASCII,
		UNSIGNED_BYTE,
		SIGNED_BYTE,
		UNSIGNED_WORD,
		SIGNED_WORD,
		UNSIGNED_DWORD,
		SIGNED_DWORD
	}

	/// <summary>
	/// These values are 16 bits wide, so the underlying type is ushort rather than byte.
	/// </summary>
	public enum ERDM_NackReason : ushort
	{
		UNKNOWN_PID = 0x0000,
		FORMAT_ERROR = 0x0001,
		HARDWARE_FAULT = 0x0002,
		PROXY_REJECT = 0x0003,
		WRITE_PROTECT = 0x0004,
		UNSUPPORTED_COMMAND_CLASS = 0x0005,
		DATA_OUT_OF_RANGE = 0x0006,
		BUFFER_FULL = 0x0007,
		PACKET_SIZE_UNSUPPORTED = 0x0008,
		SUB_DEVICE_OUT_OF_RANGE = 0x0009,
		PROXY_BUFFER_FULL = 0x000a
	}

	/// <summary>
	/// A cleared status is its base level plus 0x10, for example WARNING 0x03 and WARNING_CLEARED
	/// 0x13.
	/// </summary>
	public enum ERDM_Status : byte
	{
		NONE = 0x00,
		GET_LAST_MESSAGE = 0x01,
		ADVISORY = 0x02,
		WARNING = 0x03,
		ERROR = 0x04,
		ADVISORY_CLEARED = 0x12,
		WARNING_CLEARED = 0x13,
		ERROR_CLEARED = 0x14
	}

	public enum ERDM_Parameter : ushort
	{
		NONE = 0x0000,
		DISC_UNIQUE_BRANCH = 0x0001,
		DISC_MUTE = 0x0002,
		DISC_UN_MUTE = 0x0003,
		PROXIED_DEVICES = 0x0010,
		PROXIED_DEVICES_COUNT = 0x0011,
		COMMS_STATUS = 0x0015,
		QUEUED_MESSAGE = 0x0020,
		STATUS_MESSAGES = 0x0030,
		STATUS_ID_DESCRIPTION = 0x0031,
		CLEAR_STATUS_ID = 0x0032,
		SUB_DEVICE_STATUS_REPORT_THRESHOLD = 0x0033,
		SUPPORTED_PARAMETERS = 0x0050,
		PARAMETER_DESCRIPTION = 0x0051,
		DEVICE_INFO = 0x0060,
		PRODUCT_DETAIL_IF_LIST = 0x0070,
		DEVICE_MODEL_DESCRIPTION = 0x0080,
		MANUFACTURER_LABEL = 0x0081,
		DEVICE_LABEL = 0x0082,
		FACTORY_DEFAULTS = 0x0090,
		LANGUAGE_CAPABILITIES = 0x00a0,
		LANGUAGE = 0x00b0,
		SOFTWARE_VERSION_LABEL = 0x00c0,
		BOOT_SOFTWARE_VERSION_ID = 0x00c1,
		BOOT_SOFTWARE_VERSION_LABEL = 0x00c2,
		DMX_PERSONALITY = 0x00e0,
		DMX_PERSONALITY_DESCRIPTION = 0x00e1,
		DMX_START_ADDRESS = 0x00f0,
		SLOT_INFO = 0x0120,
		SLOT_DESCRIPTION = 0x0121,
		DEFAULT_SLOT_VALUE = 0x0122,
		SENSOR_DEFINITION = 0x0200,
		SENSOR_VALUE = 0x0201,
		RECORD_SENSORS = 0x0202,
		DEVICE_HOURS = 0x0400,
		LAMP_HOURS = 0x0401,
		LAMP_STRIKES = 0x0402,
		LAMP_STATE = 0x0403,
		LAMP_ON_MODE = 0x0404,
		DEVICE_POWER_CYCLES = 0x0405,
		DISPLAY_INVERT = 0x0500,
		DISPLAY_LEVEL = 0x0501,
		PAN_INVERT = 0x0600,
		TILT_INVERT = 0x0601,
		PAN_TILT_SWAP = 0x0602,
		REAL_TIME_CLOCK = 0x0603,
		IDENTIFY_DEVICE = 0x1000,
		RESET_DEVICE = 0x1001,
		POWER_STATE = 0x1010,
		PERFORM_SELFTEST = 0x1020,
		SELF_TEST_DESCRIPTION = 0x1021,
		CAPTURE_PRESET = 0x1030,
		PRESET_PLAYBACK = 0x1031,
	}

	/// <summary>
	/// Fractional prefixes count up implicitly from DECI 0x01 to YOCTO 0x0A. DECA restarts the
	/// count at 0x11, so each multiple is its fractional partner plus 0x10, for example MILLI 0x03
	/// and KILO 0x13.
	/// </summary>
	public enum ERDM_UnitPrefix : byte
	{
		NONE = 0x00,
		DECI,
		CENTI,
		MILLI,
		MICRO,
		NANO,
		PICO,
		FEMPTO,
		ATTO,
		ZEPTO,
		YOCTO,
		DECA = 0x11,
		HECTO,
		KILO,
		MEGA,
		GIGA,
		TERRA,
		PETA,
		EXA,
		ZETTA,
		YOTTA
	}

	/// <summary>
	/// NORMAL is 0xff, not the next value in the sequence, so code must not treat these values as
	/// an ordered range.
	/// </summary>
	public enum ERDM_PowerState : byte
	{
		FULL_OFF = 0x00,
		SHUTDOWN = 0x01,
		STANDBY = 0x02,
		NORMAL = 0xff
	}

	public enum ERDM_LampState : byte
	{
		OFF = 0x00,
		ON = 0x01,
		STRIKE = 0x02,
		STANDBY = 0x03,
		NOT_PRESENT = 0x04,
		ERROR = 0x7f
	}

	/// <summary>
	/// Values count up implicitly from 0x00, so ON_MODE_AFTER_CAL is 0x03.
	/// </summary>
	public enum ERDM_LampMode : byte
	{
		ON_MODE_OFF = 0x00,
		ON_MODE_DMX,
		ON_MODE_ON,
		ON_MODE_AFTER_CAL
	}


	#endregion /* RDM Enums */

	/// <summary>
	/// The values rise with severity (INFO 0, WARN 1, ERROR 2), so urgencies can be compared
	/// numerically.
	/// </summary>
	public enum EChannelUrgency : int
	{
		INFO = 0,
		WARN,
		ERROR
	}

	/// <summary>
	/// Each kind is a single bit, so kinds can be combined; CONSOLE | MESSAGE_BOX gives 0x3.
	/// </summary>
	[Flags]
	public enum ECommunicationChannelType
	{
		NONE = 0,
		CONSOLE = 0x1,
		MESSAGE_BOX = 0x2,
		MESSAGE_YES_NO = 0x4,
		MESSAGE_OK_CANCEL = 0x8
	}

	public interface IClientCommunicationChannel : IDisposable
	{
		ECommunicationChannelType Type { get; set; }
		EChannelUrgency Urgency { get; set; }
		string Sender { get; }
		string Topic { get; set; }

		/// <summary>
		/// The params array carries extra values for the message. The callback receives a bool
		/// result, which suits yes/no or OK/cancel channel types.
		/// </summary>
		bool SendMessage(string message, System.Action<bool> resultCallback, params object[] parameters);
	}
}
