/*
 * A license whose key is the string passed to the constructor; it holds no resources, so Dispose
 * does nothing.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RuntimeLicensing
{
	internal class RuntimeLicense : License
	{
		private string key;

		public override string LicenseKey
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return key;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Dispose()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public RuntimeLicense(string licenseKey)
		{
			key = licenseKey;
		}
	}
}
