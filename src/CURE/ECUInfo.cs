/*
 * A read-only snapshot of one detected ECU, copied field by field from the core library's ECUInfo
 * when the internal constructor runs. ReflashViewModel builds these during detection and keys them
 * by Address, then later looks up the reflash target by that same address.
 */
using System.Runtime.CompilerServices;

namespace CURE
{
	public class ECUInfo
	{
		private string hardwarePartNumber;

		private string productId;

		private string serialNumber;

		private uint address;

		private string ecmId;

		private string calibrationVersion;

		private bool isCrossCalibration;

		private bool isRunningInApplication;

		private string deviceType;

		public bool IsRunningInApplication
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return isRunningInApplication;
			}
		}

		public string HardwarePartNumber
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return hardwarePartNumber;
			}
		}

		public uint Address
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return address;
			}
		}

		public string SerialNumber
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return serialNumber;
			}
		}

		public string CalibrationVersion
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return calibrationVersion;
			}
		}

		public string ProductId
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return productId;
			}
		}

		public string EcmId
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return ecmId;
			}
		}

		public bool IsCrossCalibration
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return isCrossCalibration;
			}
		}

		public string DeviceType
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return deviceType;
			}
		}

		/// <summary>
		/// Only the product id is normalised; every other field is copied as it stands, so any of
		/// the other string properties can still be null.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal ECUInfo(CureCore.ECUInfo ecuInfo)
		{
			// The empty string is written back onto the source object itself, so after this call
			// neither the core object nor this copy has a null ProductId.
			if (ecuInfo.ProductId == null)
			{
				ecuInfo.ProductId = "";
			}
			productId = ecuInfo.ProductId;
			ecmId = ecuInfo.EcmId;
			hardwarePartNumber = ecuInfo.partNumber;
			serialNumber = ecuInfo.serialNumber;
			address = ecuInfo.address;
			calibrationVersion = ecuInfo.ECUcalibrationVersion;
			isCrossCalibration = ecuInfo.isCrossCalibration;
			isRunningInApplication = ecuInfo.isRunningInApplication;
			deviceType = ecuInfo.deviceType;
		}
	}
}
