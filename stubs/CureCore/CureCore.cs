// Stand-in for the maker's CureCore library, which is not part of this project: the small types
// that the control calls, written from their callers.
using System.Collections.Specialized;
using System.Globalization;

namespace CureCore
{
	public enum CureErrorType_t
	{
		InvalidConfigParameter = 1,
		DriverError,
		NoValidLicense,
		NoEcuDetected,
		CURE_ERR_QUEUE_OVERFLOW,
		CURE_ERR_SERVICE_FINISH_NACK,
		CURE_ERR_INVALID_LOGICAL_LINK_STATE,
		CURE_ERR_KEY_OFF,
		CURE_ERR_LAZY_LOADING_LOADS,
		CURE_ERR_MD5_HASH_NOT_VALIDATED,
		CURE_ERR_LOAD_END_FAIL_TO_SEND,
		CURE_ERR_INVALID_LID,
		CURE_ERR_INVALID_PERIPHERAL,
		CURE_ERR_XML_MULTIPLE_SBL_ID
	}

	public enum CureResponseCode_t
	{
		CURE_RESP_NEGATIVE_RESPONSE = 1,
		CURE_RESP_OUT_OF_RANGE,
		CURE_RESP_BUFFER_OVERFLOW,
		CURE_RESP_GENERAL,
		CURE_RESP_INVALID_DATA_CRC,
		CURE_RESP_INVALID_KEY,
		CURE_RESP_INVALID_ID,
		CURE_RESP_DEVICE_LOCKED,
		CURE_RESP_ACCESS_CTRL,
		CURE_RESP_FLASH_ADDR,
		CURE_RESP_FLASH_ERASE,
		CURE_RESP_DRIVER_VOLTAGE,
		CURE_RESP_DRIVER_INIT,
		CURE_RESP_FLASH,
		CURE_RESP_INVALID_LID,
		CURE_RESP_INVALID_LID_SELECT,
		CURE_RESP_INVALID_HASH_VERSION,
		CURE_RESP_INVALID_LID_VERSION,
		CURE_RESP_INVALID_SBL_LENGTH,
		CURE_RESP_NON_FATAL,
		CURE_RESP_WRITE_COMPLETE,
		CURE_RESP_READ_COMPLETE,
		CURE_RESP_RESET_COMPLETE,
		CURE_RESP_CLEAR_COMPLETE,
		CURE_RESP_VERIFY_FAILURE,
		CURE_RESP_ERASE_FAILURE,
		CURE_RESP_WRITE_FAILURE,
		CURE_RESP_READ_FAILURE,
		CURE_RESP_RESET_FAILURE,
		CURE_RESP_CLEAR_FAILURE,
		CURE_RESP_BUSY
	}

	public enum MsgID_t
	{
		CURE_MSGID_NOT_RESP_STATUS,
		CURE_RESPID_UPLOAD,
		CURE_RESPID_PROGRAM,
		CURE_RESPID_DOWNLOAD,
		CURE_TRYING_TO_RESTART_SECONDARY_PROGRAM,
		CURE_TRYING_TO_RESTART_PRIMARY_PROGRAM
	}

	public enum CureMsgReturnType_t
	{
		CURE_MSG_RETURN_CONTINUE
	}

	public class CureException : System.Exception
	{
		private CureErrorType_t errorType;

		private CureResponseCode_t nackReasonCode;

		public CureException(CureErrorType_t errorType, CureResponseCode_t nackReasonCode = 0)
		{
			this.errorType = errorType;
			this.nackReasonCode = nackReasonCode;
		}

		public CureErrorType_t getErrorType()
		{
			return errorType;
		}

		public CureResponseCode_t getNackReasonCode()
		{
			return nackReasonCode;
		}
	}

	/// <summary>
	/// The datalink adapter's link settings, shared by every device.
	/// </summary>
	public static class DatalinkService
	{
		public static uint BaudRate { get; set; }
	}

	/// <summary>
	/// One ECU seen on the adapter's link.
	/// </summary>
	public class ECUInfo
	{
		public uint address;

		public string partNumber;

		public string serialNumber;

		public string ECUcalibrationVersion;

		public bool isCrossCalibration;

		public bool isRunningInApplication;

		public string deviceType;

		public string ProductId { get; set; }

		public string EcmId { get; set; }
	}

	public class MessageParam
	{
		public string stringValue;

		public float floatValue;

		public MessageParam(float value)
		{
			floatValue = value;
			stringValue = value.ToString(CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// A message from the core, with its parameters in the order they were added.
	/// </summary>
	public class Message
	{
		private MsgID_t identifier;

		private ListDictionary parameters = new ListDictionary();

		public Message(MsgID_t identifier, params float[] values)
		{
			this.identifier = identifier;
			foreach (float value in values)
			{
				parameters.Add(parameters.Count, new MessageParam(value));
			}
		}

		public MsgID_t getIdentifier()
		{
			return identifier;
		}

		public ListDictionary getParameters()
		{
			return parameters;
		}
	}

	/// <summary>
	/// Keeps the identity of the tool that the host last named.
	/// </summary>
	public static class DownloadFactory
	{
		public static byte[] ToolId { get; private set; }

		public static byte[] ToolVersion { get; private set; }

		public static byte[] ToolInstance { get; private set; }

		public static byte ToolFamily { get; private set; }

		public static string LicensedProducts { get; private set; }

		public static string LicensedProductGroups { get; private set; }

		public static void setToolInformation(byte[] toolId, byte[] toolVersion, byte[] toolInstance, byte toolFamily, string licensedProducts, string licensedProductGroups)
		{
			ToolId = (byte[])toolId.Clone();
			ToolVersion = (byte[])toolVersion.Clone();
			ToolInstance = (byte[])toolInstance.Clone();
			ToolFamily = toolFamily;
			LicensedProducts = licensedProducts;
			LicensedProductGroups = licensedProductGroups;
		}
	}
}
