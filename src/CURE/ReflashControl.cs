/*
 * A WPF user control that a host program drives through public methods. Nearly every method logs
 * the call through CurePCLTraceMessage and then hands the work to a ReflashViewModel; the two
 * debug-log methods only pass through to CurePCLTraceMessage. InitializeReflashControl has to
 * succeed before anything that uses the view model, because it is the only place the view model is
 * created. Status reports come back from the view model through a listener that is registered
 * while the control is loaded. They are then raised to the host through ReflashStatusChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using CertificateLicensing;
using CureCore;
using Engine;

namespace CURE
{
	[LicenseProvider(typeof(CertificateLicenseProvider))]
	public partial class ReflashControl : UserControl
	{
		/// <summary>
		/// Signature that host handlers must match; each call passes one status object supplied by
		/// the view model.
		/// </summary>
		public delegate void ReflashStatusChangedHandler(ReflashStatusInfo info);

		/// <summary>
		/// Stays null until InitializeReflashControl finds a license, and nothing here checks it.
		/// Every method that uses it, including OnLoaded, throws NullReferenceException if it runs
		/// before a successful initialization.
		/// </summary>
		private ReflashViewModel viewModel;

		public event ReflashStatusChangedHandler ReflashStatusChanged;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ReflashControl()
		{
			InitializeComponent();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool InitializeReflashControl()
		{
			CurePCLTraceMessage.UpdateLog(StringLookup.GetString(232), "");
			License license;
			// The bool result of IsValid is ignored; only whether a License object came back
			// decides success.
			System.ComponentModel.LicenseManager.IsValid(typeof(ReflashControl), this, out license);
			if (license != null)
			{
				// Runs only when a license was found, before the view model is built and bound as
				// DataContext; with no license, nothing is started and false is returned.
				DownloadLibrary.startSystem();
				viewModel = new ReflashViewModel();
				DataContext = viewModel;
				return true;
			}
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void _DLASelected(DeviceInfo currentDevice)
		{
			// The DLL name and device id are joined with no separator, so DllName "A" and id 12
			// are logged as "A12".
			CurePCLTraceMessage.UpdateLog(StringLookup.GetString(288), currentDevice.DllName + currentDevice.DeviceId.ToString());
			SelectDevice(currentDevice);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool EnableDebugTraceLog(string logFileName)
		{
			return CurePCLTraceMessage.EnableDebugTraceLog(logFileName);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void DisableDebugTraceLog()
		{
			CurePCLTraceMessage.DisableDebugTraceLog();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetLanguage(int language)
		{
			CurePCLTraceMessage.UpdateLog(StringLookup.GetString(320), "SetLanguage::" + language);
			viewModel.SetLanguage(language);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetToolInformation(short toolId, byte[] toolVersion, byte[] toolInstance, string licensedProducts, string licensedProductGroups, byte toolFamily = 2)
		{
			// Builds one trace line from the tool id, then every toolVersion byte and every
			// toolInstance byte wrapped in the same prefix and suffix, then the family and both
			// license lists. A null array throws here, before anything is forwarded.
			string text = StringLookup.GetString(430) + toolId.ToString(StringLookup.GetString(456)) + StringLookup.GetString(462);
			text += StringLookup.GetString(468);
			for (int i = 0; i < toolVersion.Length; i++)
			{
				text = text + StringLookup.GetString(502) + toolVersion[i].ToString(StringLookup.GetString(456)) + StringLookup.GetString(510);
			}
			text += StringLookup.GetString(518);
			for (int j = 0; j < toolInstance.Length; j++)
			{
				text = text + StringLookup.GetString(502) + toolInstance[j].ToString(StringLookup.GetString(456)) + StringLookup.GetString(510);
			}
			text = text + StringLookup.GetString(554) + toolFamily.ToString(StringLookup.GetString(456)) + StringLookup.GetString(462);
			text = text + StringLookup.GetString(590) + licensedProducts;
			text = text + StringLookup.GetString(634) + licensedProductGroups;
			CurePCLTraceMessage.UpdateLog(StringLookup.GetString(690), text);
			// Only two empty strings trigger the default; null is not equal to "", so a null list
			// goes through unchanged.
			if (licensedProductGroups == "" && licensedProducts == "")
			{
				licensedProducts = StringLookup.GetString(734);
			}
			viewModel.SetToolInformation(toolId, toolVersion, toolInstance, toolFamily, licensedProducts, licensedProductGroups);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public List<ECUInfo> GetDetectedDevices(DownloadAlgo algorithm, string productID = "")
		{
			CurePCLTraceMessage.UpdateLog(StringLookup.GetString(762), StringLookup.GetString(806) + algorithm.ToString() + StringLookup.GetString(832) + productID);
			// productID defaults to empty and is forwarded to the view model unchanged.
			return viewModel.DetectEcus(algorithm, productID);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetSelectedReflashInfo(string calibrationFile, uint deviceAddress, uint toolAddress = 255u)
		{
			CurePCLTraceMessage.UpdateLog(StringLookup.GetString(860), StringLookup.GetString(912) + calibrationFile + StringLookup.GetString(952) + deviceAddress.ToString(StringLookup.GetString(456)) + StringLookup.GetString(994) + toolAddress.ToString(StringLookup.GetString(456)) + StringLookup.GetString(462));
			// When the host omits it, toolAddress is 255.
			viewModel.SetReflashTarget(calibrationFile, deviceAddress, toolAddress);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void StartDownload()
		{
			CurePCLTraceMessage.UpdateLog(StringLookup.GetString(1034), "");
			viewModel.StartReflash();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetConfig(string name, string value)
		{
			CurePCLTraceMessage.UpdateLog(StringLookup.GetString(1068), StringLookup.GetString(1094) + name + StringLookup.GetString(1110) + value);
			viewModel.ApplyPdlConfig(name, value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnReflashStatusChanged(ReflashStatusInfo info)
		{
			// Raising is skipped when no host handler is attached, so status reports are dropped
			// rather than failing.
			if (ReflashStatusChanged != null)
			{
				ReflashStatusChanged(info);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// The listener is added before the loaded notice, so the notice reaches the host.
			viewModel.AddStatusListener(OnReflashStatusChanged);
			viewModel.NotifyControlLoaded();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			// Mirrors OnLoaded: the unloaded notice is sent while the listener is still attached,
			// so the host receives it before the listener is removed.
			viewModel.NotifyControlUnloaded();
			viewModel.RemoveStatusListener(OnReflashStatusChanged);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SelectDevice(DeviceInfo device)
		{
			viewModel.SelectDevice(device);
		}
	}
}
