/*
 * An immutable pair of a reflash status code and the ECU it concerns, handed to
 * ReflashStatusChanged handlers. Both values are set once in the constructor and exposed only
 * through getters.
 */
using System.Runtime.CompilerServices;

namespace CURE
{
	public class ReflashStatusInfo
	{
		/// <summary>
		/// Members are numbered from zero in declaration order, so inserting or reordering members
		/// changes the numbers seen by code that stores them as integers.
		/// </summary>
		public enum ReflashStatus
		{
			ReflashControlLoaded,
			ReflashControlUnloaded,
			DetectStart,
			DetectComplete,
			NoEcuDetected,
			FailToReadCalFile,
			CalibrationFileNotCompatible,
			ReflashStart,
			ReflashFailNoResponse,
			ReflashFailNack,
			ReflashSuccess,
			DriverError,
			UnknownError,
			NoCompatibleCalFound,
			InvalidCalFileCRC,
			KeySwitchOff,
			KeySwitchON,
			NoValidLicense,
			InvalidUDSKey,
			UnsupportedEcuDetected,
			NoDLASelected,
			InvalidConfigParameter,
			ConfigurationSet,
			RunLocation,
			EraseDefaultCal,
			LoadingCalFile,
			IncompatibleBootLoaderVersion
		}

		private ReflashStatus status;

		/// <summary>
		/// Stored as given with no null check, so handlers may receive a null EcuInfo.
		/// </summary>
		private ECUInfo ecuInfo;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ReflashStatusInfo(ECUInfo ecuInfo, ReflashStatus status)
		{
			this.ecuInfo = ecuInfo;
			this.status = status;
		}

		public ReflashStatus Status
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return status;
			}
		}

		public ECUInfo EcuInfo
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return ecuInfo;
			}
		}
	}
}
