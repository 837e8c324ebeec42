using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CURE;
using CureCore;
using Engine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
	/// <summary>
	/// Starts each test behind the licence gate as InitializeReflashControl does once licensed,
	/// with a status listener, a bus file and a calibration file in a temp folder.
	/// </summary>
	public abstract class ReflashTestBase : IDisposable
	{
		internal readonly ReflashViewModel viewModel;

		protected readonly List<ReflashStatusInfo> statuses = new List<ReflashStatusInfo>();

		protected readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		protected readonly string busFile;

		protected readonly string calFile;

		protected ReflashTestBase()
		{
			Directory.CreateDirectory(folder);
			busFile = Path.Combine(folder, "bus.txt");
			calFile = Path.Combine(folder, "cal.bin");
			File.WriteAllLines(busFile, new[] { "# two ECUs", "0x00,X15,ECM-A,4358812,7981,01.02,Engine", "", "61,X12,ACM-B,5293441,7985,04.05,Aftertreatment" });
			File.WriteAllBytes(calFile, new byte[3000]);
			DownloadLibrary.startSystem();
			viewModel = new ReflashViewModel();
			viewModel.AddStatusListener(info =>
			{
				lock (statuses)
				{
					statuses.Add(info);
				}
			});
		}

		protected ReflashStatusInfo.ReflashStatus[] Statuses()
		{
			lock (statuses)
			{
				return statuses.ConvertAll(info => info.Status).ToArray();
			}
		}

		protected List<CURE.ECUInfo> Detect(string productId = "")
		{
			viewModel.SelectDevice(new DeviceInfo(busFile, 1, 0));
			return viewModel.DetectEcus(DownloadAlgo.Ixdalin, productId);
		}

		/// <summary>
		/// Starts a reflash of the ECU at address and waits for its final status, the second one
		/// that names the ECU.
		/// </summary>
		protected ReflashStatusInfo.ReflashStatus Reflash(uint address)
		{
			lock (statuses)
			{
				statuses.Clear();
			}
			viewModel.SetReflashTarget(calFile, address);
			viewModel.StartReflash();
			for (int wait = 0; wait < 200; wait++)
			{
				lock (statuses)
				{
					List<ReflashStatusInfo> named = statuses.FindAll(info => info.EcuInfo != null);
					if (named.Count == 2)
					{
						return named[1].Status;
					}
				}
				Thread.Sleep(50);
			}
			throw new TimeoutException("the reflash did not end");
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}
	}
}
