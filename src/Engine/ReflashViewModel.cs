/*
 * A view model that drives one ECU reflash session. A device is chosen, DetectEcus rebuilds the
 * download library and fills a sorted map of ECUs keyed by address, and SetReflashTarget picks a
 * calibration file and address. StartReflash then runs the download through a DownloadMonitor on a
 * thread-pool thread. Progress and errors go out as ReflashStatusInfo to the status listeners, and
 * view changes are raised as PropertyChanged using enum member names. RunReflash needs the ECU map
 * and the library that DetectEcus sets up, so detection must run first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CURE;
using CureCore;
using ReflashDownloader;
using ECUInfo = CURE.ECUInfo;

namespace Engine
{
	internal class ReflashViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// Member names are raised as property names when the language changes, so bound text
		/// re-reads them.
		/// </summary>
		private enum ReflashStringId
		{
			ReflashStatusString,
			AddressString
		}

		/// <summary>
		/// Fixed-size tool identity buffers: 2 bytes id, 4 bytes version, 6 bytes instance.
		/// </summary>
		private struct ToolBuffers
		{
			/// <summary>
			/// Filled high byte first by SetToolInformation.
			/// </summary>
			public byte[] toolId;

			public byte[] toolVersionBytes;

			public byte[] toolInstanceBytes;

			public byte toolFamily;
		}

		public delegate void ReflashStatusHandler(ReflashStatusInfo info);

		/// <summary>
		/// Members are turned into PropertyChanged names with ToString, so renaming one changes the
		/// name bound views listen for.
		/// </summary>
		private enum ViewProperty
		{
			AddressList,
			SelectedAddress,
			CurrentEcuInfo,
			IsIdentifying,
			IsReflashing,
			EcuList,
			SelectedCalFile,
			ReflashList,
			IsEngineering,
			CurrentDla
		}

		private delegate void ReflashWorker();

		private ReflashStatusHandler statusHandler;

		private PropertyChangedEventHandler propertyChanged;

		private string selectedCalFile;

		private bool isIdentifying;

		private bool isReflashing;

		/// <summary>
		/// Keyed by ECU address and refilled by each DetectEcus; RunReflash looks up targetAddress
		/// here.
		/// </summary>
		private SortedList<uint, ECUInfo> ecus;

		private Language language;

		private ToolBuffers toolBuffers;

		private DeviceInfo currentDevice;

		/// <summary>
		/// Guarded by its own lock, always taken after the instance lock where both are held.
		/// </summary>
		private List<DownloadMonitor> reflashList;

		/// <summary>
		/// Must equal a key in ecus by the time RunReflash runs, or the reflash fails.
		/// </summary>
		private uint targetAddress;

		private uint toolAddress;

		/// <summary>
		/// Null until DetectEcus runs; ApplyPdlConfig and RunReflash use it, so detection must come
		/// first.
		/// </summary>
		private DownloadLibrary downloadLibrary;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddStatusListener(ReflashStatusHandler handler)
		{
			// A lock-free update: the combined delegate is swapped in only if the field still
			// holds the value that was read, otherwise the loop retries with the newer value.
			ReflashStatusHandler left = statusHandler;
			ReflashStatusHandler right;
			do
			{
				right = left;
				ReflashStatusHandler value = (ReflashStatusHandler)Delegate.Combine(right, handler);
				left = System.Threading.Interlocked.CompareExchange(ref statusHandler, value, right);
			}
			while ((object)left != right);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RemoveStatusListener(ReflashStatusHandler handler)
		{
			ReflashStatusHandler left = statusHandler;
			ReflashStatusHandler right;
			do
			{
				right = left;
				// Removing a handler that was never added leaves the list unchanged.
				ReflashStatusHandler value = (ReflashStatusHandler)Delegate.Remove(right, handler);
				left = System.Threading.Interlocked.CompareExchange(ref statusHandler, value, right);
			}
			while ((object)left != right);
		}

		public event PropertyChangedEventHandler PropertyChanged
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			add
			{
				// Uses the same compare-and-swap pattern as the status listener methods.
				PropertyChangedEventHandler left = propertyChanged;
				PropertyChangedEventHandler right;
				do
				{
					right = left;
					PropertyChangedEventHandler combined = (PropertyChangedEventHandler)Delegate.Combine(right, value);
					left = System.Threading.Interlocked.CompareExchange(ref propertyChanged, combined, right);
				}
				while ((object)left != right);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			remove
			{
				PropertyChangedEventHandler left = propertyChanged;
				PropertyChangedEventHandler right;
				do
				{
					right = left;
					PropertyChangedEventHandler remaining = (PropertyChangedEventHandler)Delegate.Remove(right, value);
					left = System.Threading.Interlocked.CompareExchange(ref propertyChanged, remaining, right);
				}
				while ((object)left != right);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ReflashViewModel()
		{
			// The buffers are allocated once here and overwritten in place by SetToolInformation.
			toolBuffers = default(ToolBuffers);
			toolBuffers.toolId = new byte[2];
			toolBuffers.toolVersionBytes = new byte[4];
			toolBuffers.toolInstanceBytes = new byte[6];
			isReflashing = false;
			isIdentifying = false;
			selectedCalFile = "";
			// 255 is the default tool address, matching the SetReflashTarget default.
			toolAddress = byte.MaxValue;
			ecus = new SortedList<uint, ECUInfo>();
			reflashList = new List<DownloadMonitor>();
			language = Language.CreateInstance(9);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public DeviceInfo GetCurrentDevice()
		{
			return currentDevice;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetCurrentDevice(DeviceInfo device)
		{
			// This is a reference comparison, so passing the same device again raises nothing.
			if (currentDevice != device)
			{
				currentDevice = device;
				OnPropertyChanged(ViewProperty.CurrentDla.ToString());
			}
		}

		public bool IsIdentifying
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return isIdentifying;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				// The same instance monitor is held by RunReflash; it is re-entrant for that
				// thread, but on other threads this setter waits until the reflash ends.
				lock (this)
				{
					if (isIdentifying != value)
					{
						isIdentifying = value;
						OnPropertyChanged(ViewProperty.IsIdentifying.ToString());
					}
				}
			}
		}

		public bool IsReflashing
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return isReflashing;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				lock (this)
				{
					if (isReflashing != value)
					{
						isReflashing = value;
						OnPropertyChanged(ViewProperty.IsReflashing.ToString());
					}
				}
			}
		}

		public DownloadMonitor[] ReflashList
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Returns a copy, so callers can enumerate it without holding the lock while
				// RunReflash or ChangeDevice modifies the list.
				lock (reflashList)
				{
					DownloadMonitor[] array = new DownloadMonitor[reflashList.Count];
					reflashList.CopyTo(array, 0);
					return array;
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetSelectedCalFile()
		{
			return selectedCalFile;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetSelectedCalFile(string calFile)
		{
			if (selectedCalFile != calFile)
			{
				selectedCalFile = calFile;
				OnPropertyChanged(ViewProperty.SelectedCalFile.ToString());
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetLanguage(int languageId)
		{
			language = Language.CreateInstance(languageId);
			// Raises every ReflashStringId name plus EcuList, so every bound string is re-read in
			// the new language.
			foreach (ReflashStringId item in Enum.GetValues(typeof(ReflashStringId)))
			{
				OnPropertyChanged(item.ToString());
			}
			OnPropertyChanged(ViewProperty.EcuList.ToString());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetToolInformation(short toolId, byte[] toolVersion, byte[] toolInstance, byte toolFamily, string licensedProducts, string licensedProductGroups)
		{
			// Splits the id big-endian: for example, 0x1234 becomes {0x12, 0x34}.
			toolBuffers.toolId[0] = (byte)((toolId & 0xFF00) >> 8);
			toolBuffers.toolId[1] = (byte)(toolId & 0xFF);
			int toolVersionIndex;
			int toolInstanceIndex;
			if (toolVersion != null)
			{
				// At most four bytes are copied, so a longer input is truncated and a shorter one
				// leaves the remaining bytes as they were from earlier calls or zero.
				for (toolVersionIndex = 0; toolVersionIndex < toolVersion.Length && toolVersionIndex < toolBuffers.toolVersionBytes.Length; toolVersionIndex++)
				{
					toolBuffers.toolVersionBytes[toolVersionIndex] = toolVersion[toolVersionIndex];
				}
			}
			if (toolInstance != null)
			{
				for (toolInstanceIndex = 0; toolInstanceIndex < toolInstance.Length && toolInstanceIndex < toolBuffers.toolInstanceBytes.Length; toolInstanceIndex++)
				{
					toolBuffers.toolInstanceBytes[toolInstanceIndex] = toolInstance[toolInstanceIndex];
				}
			}
			toolBuffers.toolFamily = toolFamily;
			DownloadFactory.setToolInformation(toolBuffers.toolId, toolBuffers.toolVersionBytes, toolBuffers.toolInstanceBytes, toolBuffers.toolFamily, licensedProducts, licensedProductGroups);
			OnPropertyChanged(ViewProperty.IsEngineering.ToString());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetReflashTarget(string calFile, uint address, uint toolAddress = byte.MaxValue)
		{
			SetSelectedCalFile(calFile);
			targetAddress = address;
			this.toolAddress = toolAddress;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ApplyPdlConfig(string name, string value)
		{
			try
			{
				// Only a CureException is mapped to a status; any other exception, including a
				// null library before detection, propagates to the caller.
				downloadLibrary.setPDLConfig(name, value);
				OnReflashStatus(new ReflashStatusInfo(null, ReflashStatusInfo.ReflashStatus.ConfigurationSet));
			}
			catch (CureException ex)
			{
				switch (ex.getErrorType())
				{
				case CureErrorType_t.InvalidConfigParameter:
					OnReflashStatus(new ReflashStatusInfo(null, ReflashStatusInfo.ReflashStatus.InvalidConfigParameter));
					break;
				default:
					OnReflashStatus(new ReflashStatusInfo(null, ReflashStatusInfo.ReflashStatus.UnknownError));
					break;
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public List<ECUInfo> DetectEcus(DownloadAlgo algorithm, string productId)
		{
			List<ECUInfo> list = new List<ECUInfo>();
			if (downloadLibrary != null)
			{
				try
				{
					// The old library is dropped even when Dispose throws, so a fresh one is
					// always built below.
					downloadLibrary.Dispose();
					downloadLibrary = null;
				}
				catch (Exception)
				{
					downloadLibrary = null;
				}
			}
			lock (this)
			{
				downloadLibrary = new DownloadLibrary(algorithm);
			}
			downloadLibrary.setDownloadAlgorithm(algorithm);
			downloadLibrary.setProductId(productId);
			// With no device selected, the library is still rebuilt but detection is skipped and
			// the returned list is empty.
			if (GetCurrentDevice() == null)
			{
				OnReflashStatus(new ReflashStatusInfo(null, ReflashStatusInfo.ReflashStatus.NoDLASelected));
			}
			else
			{
				OnReflashStatus(new ReflashStatusInfo(null, ReflashStatusInfo.ReflashStatus.DetectStart));
				Dictionary<uint, CureCore.ECUInfo> dictionary = new Dictionary<uint, CureCore.ECUInfo>();
				try
				{
					// On a CureException the dictionary stays empty, so the error status is
					// followed by NoEcuDetected and DetectComplete.
					dictionary = downloadLibrary.getAvailableECUs(GetCurrentDevice().DllName, GetCurrentDevice().DeviceId);
				}
				catch (CureException ex)
				{
					switch (ex.getErrorType())
					{
					case CureErrorType_t.DriverError:
						OnReflashStatus(new ReflashStatusInfo(null, ReflashStatusInfo.ReflashStatus.DriverError));
						break;
					case CureErrorType_t.NoValidLicense:
						OnReflashStatus(new ReflashStatusInfo(null, ReflashStatusInfo.ReflashStatus.NoValidLicense));
						break;
					case CureErrorType_t.NoEcuDetected:
						OnReflashStatus(new ReflashStatusInfo(null, ReflashStatusInfo.ReflashStatus.NoEcuDetected));
						break;
					default:
						OnReflashStatus(new ReflashStatusInfo(null, ReflashStatusInfo.ReflashStatus.UnknownError));
						break;
					}
				}
				// The sorted map holds only this detection's ECUs.
				ecus.Clear();
				foreach (CureCore.ECUInfo value in dictionary.Values)
				{
					list.Add(new ECUInfo(value));
					// The list and the map get separate copies; a repeated address keeps the last
					// ECU in the map but appears twice in the list.
					ecus[value.address] = new ECUInfo(value);
				}
				// For example, the library counts two ECUs but returns none; this reports
				// UnsupportedEcuDetected, then NoEcuDetected.
				if (ecus.Count == 0 && 0 < downloadLibrary.getECUCount())
				{
					OnReflashStatus(new ReflashStatusInfo(null, ReflashStatusInfo.ReflashStatus.UnsupportedEcuDetected));
				}
				if (ecus.Count == 0)
				{
					OnReflashStatus(new ReflashStatusInfo(null, ReflashStatusInfo.ReflashStatus.NoEcuDetected));
				}
				OnReflashStatus(new ReflashStatusInfo(null, ReflashStatusInfo.ReflashStatus.DetectComplete));
			}
			return list;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SelectDevice(DeviceInfo device)
		{
			ChangeDevice(device);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RefreshDevice()
		{
			// Re-selecting the same device raises no CurrentDla change, but it still clears the
			// reflash list and raises ReflashList.
			ChangeDevice(currentDevice);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void StartReflash()
		{
			// Runs on a thread-pool thread; RunReflash reports its own failures.
			new ReflashWorker(RunReflash).BeginInvoke(null, null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void NotifyControlLoaded()
		{
			OnReflashStatus(new ReflashStatusInfo(null, ReflashStatusInfo.ReflashStatus.ReflashControlLoaded));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void NotifyControlUnloaded()
		{
			OnReflashStatus(new ReflashStatusInfo(null, ReflashStatusInfo.ReflashStatus.ReflashControlUnloaded));
		}

		public string ReflashStatusString
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return language.GetString(Language.StringId.ReflashStatus);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ChangeDevice(DeviceInfo device)
		{
			// Takes the instance lock before reflashList, the same order RunReflash uses.
			lock (this)
			{
				SetCurrentDevice(device);
				lock (reflashList)
				{
					reflashList.Clear();
				}
				OnPropertyChanged(ViewProperty.ReflashList.ToString());
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RunReflash()
		{
			// Holds the instance lock for the whole download, so ChangeDevice and the flag setters
			// on other threads wait until it ends.
			lock (this)
			{
				IsReflashing = true;
				try
				{
					ECUInfo ecu = ecus[targetAddress];
					string calFile = GetSelectedCalFile();
					lock (reflashList)
					{
						reflashList.Clear();
					}
					// ecu.Address equals targetAddress, since it is the key the ECU was found
					// under.
					DownloadMonitor monitor = new DownloadMonitor(ecu.Address, calFile, downloadLibrary, language, toolAddress);
					// The monitor's own status events reach the same listeners as this class's
					// events.
					monitor.AddStatusChanged(OnReflashStatus);
					lock (reflashList)
					{
						reflashList.Add(monitor);
					}
					// The view is told of the new monitor before the download begins, so it can
					// follow progress.
					OnPropertyChanged(ViewProperty.ReflashList.ToString());
					OnReflashStatus(new ReflashStatusInfo(ecu, ReflashStatusInfo.ReflashStatus.ReflashStart));
					monitor.RunDownload(GetCurrentDevice().DllName, GetCurrentDevice().DeviceId, calFile);
					// Marked succeeded right after RunDownload returns; the final status comes from
					// the monitor.
					monitor.MarkSucceeded();
					OnReflashStatus(new ReflashStatusInfo(ecu, monitor.GetReflashStatus()));
				}
				catch (Exception)
				{
					// An undetected address or no selected device ends the reflash as failed.
					OnReflashStatus(new ReflashStatusInfo(null, ReflashStatusInfo.ReflashStatus.UnknownError));
				}
				finally
				{
					// The flag is cleared on every path, including a failed lookup or download.
					IsReflashing = false;
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnPropertyChanged(string propertyName)
		{
			// Reads the field once, so a handler removed after the check is still called safely.
			PropertyChangedEventHandler handler = propertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnReflashStatus(ReflashStatusInfo info)
		{
			// Reads the field once, the same snapshot pattern as OnPropertyChanged.
			ReflashStatusHandler handler = statusHandler;
			if (handler != null)
			{
				handler(info);
			}
		}
	}
}
