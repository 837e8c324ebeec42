using CureCore;
using Xunit;

namespace Security.Tests
{
	public class ToolInformationTests : ReflashTestBase
	{
		[Fact]
		public void ToolIdentityReachesTheCore()
		{
			// Expects 0x1234 to reach the core as the two bytes 0x12, 0x34, and the five-byte
			// version cut to its first four.
			viewModel.SetToolInformation(0x1234, new byte[] { 1, 2, 3, 4, 5 }, new byte[] { 6 }, 2, "X15", "");
			Assert.Equal(new byte[] { 0x12, 0x34 }, DownloadFactory.ToolId);
			Assert.Equal(new byte[] { 1, 2, 3, 4 }, DownloadFactory.ToolVersion);
		}
	}
}
