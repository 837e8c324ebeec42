/*
 * Checks through the view model that a BlockSize setting is accepted and any other setting name is
 * refused, with each outcome reported as its own status after detection.
 */
using Xunit;
using Status = CURE.ReflashStatusInfo.ReflashStatus;

namespace Security.Tests
{
	public class ConfigTests : ReflashTestBase
	{
		[Fact]
		public void BlockSizeIsSetAndOtherNamesRefused()
		{
			Detect();
			viewModel.ApplyPdlConfig("BlockSize", "256");
			// Only the "Speed" name differs from the previous call, so the expected
			// InvalidConfigParameter status comes from the name alone, not the value.
			viewModel.ApplyPdlConfig("Speed", "256");
			Assert.Equal(new[] { Status.DetectStart, Status.DetectComplete, Status.ConfigurationSet, Status.InvalidConfigParameter }, Statuses());
		}
	}
}
