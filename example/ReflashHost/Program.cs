using System;
using System.Collections.Generic;
using System.Windows;
using CURE;

namespace ReflashHost
{
	/// <summary>
	/// A host's part, and no more: licence, language, tool identity and statuses, then a reflash
	/// of the first ECU found on the bus file's adapter once the control is loaded.
	/// </summary>
	internal static class Program
	{
		[STAThread]
		private static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.WriteLine("usage: ReflashHost BUS_FILE CALIBRATION_FILE");
				return 2;
			}
			string busFile = args[0];
			string calFile = args[1];
			ReflashControl control = new ReflashControl();
			if (!control.InitializeReflashControl())
			{
				Console.WriteLine("No valid licence was found.");
				return 1;
			}
			control.SetLanguage(9);
			control.SetToolInformation(1, new byte[] { 1, 0, 0, 0 }, new byte[] { 0, 0, 0, 0, 0, 1 }, "", "");
			control.ReflashStatusChanged += info => Console.WriteLine(info.Status);
			control.Loaded += (sender, e) =>
			{
				control._DLASelected(new DeviceInfo(busFile, 1, 250000));
				List<ECUInfo> ecus = control.GetDetectedDevices(DownloadAlgo.Ixdalin);
				if (ecus.Count > 0)
				{
					control.SetSelectedReflashInfo(calFile, ecus[0].Address);
					control.StartDownload();
				}
			};
			new Application().Run(new Window { Title = "ReflashHost", Content = control });
			return 0;
		}
	}
}
