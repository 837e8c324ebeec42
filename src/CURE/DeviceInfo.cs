/*
 * Holds the driver DLL name and device id used for ECU detection and reflashing; constructing one
 * also sets the shared datalink baud rate as a side effect.
 */
using System.Runtime.CompilerServices;

namespace CURE
{
	public class DeviceInfo
	{
		private string dllName;
		private int deviceId;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public DeviceInfo(string dllName, int deviceId, uint baudRate)
		{
			this.dllName = dllName;
			this.deviceId = deviceId;
			CureCore.DatalinkService.BaudRate = baudRate;
		}

		public int DeviceId
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return deviceId;
			}
		}

		public string DllName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return dllName;
			}
		}
	}
}
