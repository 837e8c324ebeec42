/*
 * Runs whole reflashes against the bus and calibration files and checks the final status, the
 * progress and the text shown for success, a missing calibration file, an ECU gone from the bus
 * and an undetected address.
 */
using System.IO;
using System.Linq;
using System.Threading;
using CureCore;
using ReflashDownloader;
using Xunit;
using Status = CURE.ReflashStatusInfo.ReflashStatus;

namespace Security.Tests
{
	public class ReflashTests : ReflashTestBase
	{
		/// <summary>
		/// Id 9 picks English, which builds the expected texts.
		/// </summary>
		private static readonly Language english = Language.CreateInstance(9);

		[Fact]
		public void DetectedEcuIsReflashed()
		{
			Detect();
			Assert.Equal(Status.ReflashSuccess, Reflash(61));
			// Reflash clears earlier statuses, so only the four reflash statuses remain.
			Assert.Equal(new[] { Status.ReflashStart, Status.KeySwitchOff, Status.KeySwitchON, Status.ReflashSuccess }, Statuses());
			DownloadMonitor monitor = viewModel.ReflashList[0];
			Assert.Equal(100, monitor.Progress);
			Assert.Equal(english.GetString(Language.StringId.DownloadComplete), monitor.DownloadStatusText);
		}

		[Fact]
		public void MissingCalibrationFileFails()
		{
			Detect();
			File.Delete(calFile);
			// Address 0 is on the bus, so the missing file, not the ECU, causes the failure.
			Assert.Equal(Status.FailToReadCalFile, Reflash(0));
			string expected = string.Format(english.GetString(Language.StringId.FailToDownload), english.GetString(Language.StringId.DescFailToReadCalFile));
			Assert.Equal(expected, viewModel.ReflashList[0].DownloadStatusText);
		}

		[Fact]
		public void EcuTakenOffTheBusDoesNotRespond()
		{
			Detect();
			// Only address 0 stays on the bus, so ECU 61, detected earlier, is gone when the
			// download runs.
			File.WriteAllText(busFile, "0x00,X15,ECM-A,4358812,7981,01.02,Engine");
			Assert.Equal(Status.ReflashFailNoResponse, Reflash(61));
		}

		[Fact]
		public void UndetectedAddressFailsAndEndsTheReflash()
		{
			Detect();
			viewModel.SetReflashTarget(calFile, 99);
			viewModel.StartReflash();
			// Waits up to 40 × 50 ms, about 2 s, for the reflash to end and report UnknownError.
			for (int wait = 0; wait < 40 && (viewModel.IsReflashing || !Statuses().Contains(Status.UnknownError)); wait++)
			{
				Thread.Sleep(50);
			}
			Assert.Contains(Status.UnknownError, Statuses());
			Assert.False(viewModel.IsReflashing);
		}
	}
}
