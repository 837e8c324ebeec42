/*
 * Expects no licence for the view model when asked with no context or instance.
 */
using CertificateLicensing;
using Engine;
using Xunit;

namespace Security.Tests
{
	public class LicenceTests
	{
		[Fact]
		public void UnsignedHostGetsNoLicence()
		{
			Assert.Null(new CertificateLicenseProvider().GetLicense(null, typeof(ReflashViewModel), null, true));
		}
	}
}
