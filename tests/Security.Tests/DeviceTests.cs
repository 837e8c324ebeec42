/*
 * Checks that selecting a device makes it the current one, raises CurrentDla and passes its baud
 * rate to the shared link settings.
 */
using System.Collections.Generic;
using CURE;
using CureCore;
using Xunit;

namespace Security.Tests
{
	public class DeviceTests : ReflashTestBase
	{
		[Fact]
		public void SelectedDeviceBecomesCurrentAndSetsTheBaudRate()
		{
			List<string> changed = new List<string>();
			viewModel.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
			DeviceInfo device = new DeviceInfo(busFile, 3, 500000);
			viewModel.SelectDevice(device);
			Assert.Same(device, viewModel.GetCurrentDevice());
			Assert.Contains("CurrentDla", changed);
			// BaudRate is static and shared by every test.
			Assert.Equal(500000u, DatalinkService.BaudRate);
		}
	}
}
