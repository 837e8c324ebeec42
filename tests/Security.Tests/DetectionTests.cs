/*
 * Runs detection against the base class's bus file and checks which ECUs come back and which
 * statuses are reported for a normal run, no selected device, a missing file, a wrong product id
 * and a later empty bus.
 */
using System.Collections.Generic;
using System.IO;
using CURE;
using Xunit;
using Status = CURE.ReflashStatusInfo.ReflashStatus;

namespace Security.Tests
{
	public class DetectionTests : ReflashTestBase
	{
		[Fact]
		public void FindsEveryEcuOnTheBus()
		{
			// The bus file holds two ECU lines, 0x00 and 61, plus a # line and a blank line that
			// are skipped, so two ECUs are expected.
			List<ECUInfo> ecus = Detect();
			Assert.Equal(2, ecus.Count);
			// The address 61 is written in decimal in the bus file.
			ECUInfo second = ecus.Find(ecu => ecu.Address == 61);
			Assert.Equal("X12", second.ProductId);
			Assert.Equal("ACM-B", second.EcmId);
			Assert.Equal("5293441", second.HardwarePartNumber);
			Assert.Equal("7985", second.SerialNumber);
			Assert.Equal("04.05", second.CalibrationVersion);
			Assert.Equal("Aftertreatment", second.DeviceType);
			Assert.Equal(new[] { Status.DetectStart, Status.DetectComplete }, Statuses());
		}

		[Fact]
		public void NoDeviceSelectedIsReported()
		{
			// No device is selected first, so detection stops before DetectStart is ever reported.
			Assert.Empty(viewModel.DetectEcus(DownloadAlgo.Ixdalin, ""));
			Assert.Equal(new[] { Status.NoDLASelected }, Statuses());
		}

		[Fact]
		public void MissingBusFileIsADriverError()
		{
			// With the file gone, the stub's bus read fails as DriverError.
			File.Delete(busFile);
			Assert.Empty(Detect());
			Assert.Equal(new[] { Status.DetectStart, Status.DriverError, Status.NoEcuDetected, Status.DetectComplete }, Statuses());
		}

		[Fact]
		public void EcusOfAnotherProductAreUnsupported()
		{
			// X99 matches neither X15 nor X12, so every ECU on the bus is filtered out.
			Assert.Empty(Detect("X99"));
			Assert.Equal(new[] { Status.DetectStart, Status.UnsupportedEcuDetected, Status.NoEcuDetected, Status.DetectComplete }, Statuses());
		}

		[Fact]
		public void EarlierDetectionsAreForgotten()
		{
			Detect();
			// The second detection sees an empty bus and must not return the ECUs found the first
			// time.
			File.WriteAllText(busFile, "");
			Assert.Empty(Detect());
			Assert.Contains(Status.NoEcuDetected, Statuses());
		}
	}
}
