/*
 * Grants a RuntimeLicense only when the running executable carries a signing certificate that
 * passes two checks. The certificate's lowercased subject must contain the looked-up string, and
 * its chain must build. GetLicense reads the certificate from the main module file.
 * VerifySignature then loads every certificate in the store that CryptQueryObject opens on that
 * file into the chain's extra store. It retries without revocation checking when revocation status
 * is unknown. Any failure, including any exception, ends in a null license.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using RuntimeLicensing;
using CURE;

namespace CertificateLicensing
{
	internal class CertificateLicenseProvider : LicenseProvider
	{
		[DllImport("CRYPT32.DLL", EntryPoint = "CryptQueryObject", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool CryptQueryObject(int objectType, [MarshalAs(UnmanagedType.LPWStr)] string obj, int expectedContentTypeFlags, int expectedFormatTypeFlags, int flags, IntPtr msgAndCertEncodingType, IntPtr contentType, IntPtr formatType, ref IntPtr certStore, IntPtr msg, ref IntPtr context);

		[DllImport("CRYPT32.DLL", EntryPoint = "CertEnumCertificatesInStore", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern IntPtr CertEnumCertificatesInStore(IntPtr certStore, IntPtr previousCertContext);

		[DllImport("CRYPT32.DLL", EntryPoint = "CertFreeCertificateContext")]
		public static extern bool CertFreeCertificateContext(IntPtr certContext);

		[DllImport("CRYPT32.DLL", EntryPoint = "CertCloseStore", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool CertCloseStore(IntPtr certStore, int flags);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
		{
			RuntimeLicense licenseStatus = null;
			string fileName = Process.GetCurrentProcess().MainModule.FileName;
			try
			{
				// Loading the signer certificate from a file throws when the file carries none;
				// the empty catch below then leaves the result null.
				X509Certificate2 cert = new X509Certificate2(fileName);
				// The && short-circuits, so the chain check runs only for a certificate whose
				// subject already matches.
				if (cert.Subject.ToLowerInvariant().Contains(StringLookup.GetString(0)) && VerifySignature(cert, fileName))
				{
					licenseStatus = new RuntimeLicense(StringLookup.GetString(0));
				}
			}
			catch (Exception)
			{
			}
			return licenseStatus;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool VerifySignature(X509Certificate2 certificate, string fileName)
		{
			bool result = false;
			IntPtr store = IntPtr.Zero;
			IntPtr previousContext = IntPtr.Zero;
			IntPtr pCertContext = IntPtr.Zero;
			// Time validity is ignored, so an expired signing certificate can still pass;
			// revocation is first checked online.
			X509Chain objX509ChainCheck = new X509Chain();
			objX509ChainCheck.ChainPolicy.RevocationMode = X509RevocationMode.Online;
			objX509ChainCheck.ChainPolicy.VerificationFlags |= X509VerificationFlags.IgnoreNotTimeValid;
			try
			{
				if (CryptQueryObject(1, fileName, 1024, 2, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref store, IntPtr.Zero, ref previousContext))
				{
					// previousContext was also used as the query's output context, so it is reset
					// here to make the enumeration start at the store's first certificate.
					previousContext = IntPtr.Zero;
					while ((pCertContext = CertEnumCertificatesInStore(store, previousContext)) != IntPtr.Zero)
					{
						// Each certificate found is added to the extra store, so intermediates
						// shipped with the file can complete a chain the machine's own stores
						// cannot.
						objX509ChainCheck.ChainPolicy.ExtraStore.Add(new X509Certificate2(pCertContext));
						previousContext = pCertContext;
					}
					CertCloseStore(store, 0);
				}
				// If the query failed, the chain is still built, using only the system stores.
				if (objX509ChainCheck.Build(certificate))
				{
					result = true;
				}
				else
				{
					result = false;
					X509ChainStatus[] chainStatus = objX509ChainCheck.ChainStatus;
					foreach (X509ChainStatus status in chainStatus)
					{
						// The first status that reports unknown revocation triggers one rebuild
						// with NoCheck, and the loop stops either way. An offline machine, for
						// example, passes on that retry when nothing else is wrong. Any other
						// failure status leaves the result false.
						if (status.Status.HasFlag(X509ChainStatusFlags.RevocationStatusUnknown))
						{
							objX509ChainCheck.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
							if (objX509ChainCheck.Build(certificate))
							{
								result = true;
								break;
							}
							result = false;
							break;
						}
					}
				}
			}
			catch
			{
			}
			return result;
		}
	}
}
