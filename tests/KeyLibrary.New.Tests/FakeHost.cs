/*
 * Implements ILicensingDependencies for the view-model tests: reads return public fields that a
 * test sets, licence writes are recorded in Written, and ExternalCalls and ServerCalls count calls
 * so a test can check what the view model touched. Clipboard writes and URL opening do nothing,
 * and both server posts go to a LicenceWebServices instance.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LicenceServer;

namespace KeyLibrary.New.Tests {
	// Test-only host: licence file, clipboard, browser and external key source in memory;
	// the two server calls go to the refusing licence server stand-in.
	class FakeHost : ILicensingDependencies {
		private readonly LicenceWebServices server = new LicenceWebServices();
		public string LicenceFile, Clipboard, External;
		public bool ExternalThrows;
		public int ExternalCalls, ServerCalls;
		public readonly List<string> Written = new List<string>();

		public DateTime NowUtc => DateTime.UtcNow;
		public ReadLicenseFileResult ReadLicenseFile() => new ReadLicenseFileResult { FileContents = LicenceFile };
		public void WriteLicenseFile(string base64Contents) => Written.Add(base64Contents);
		public string ReadClipboard() => Clipboard;
		public void WriteClipboard(string text) { }
		public void OpenUrl(string url) { }

		public string GetExternalLicenseKeyOrActivationCode() {
			ExternalCalls++;
			// The call is counted before throwing, so a test can see the failing source was
			// reached.
			return ExternalThrows ? throw new InvalidOperationException("no external source") : External;
		}

		public Task<WasKeyRenewedResult> PostToWasKeyRenewed(string rawKey, CancellationToken token) {
			ServerCalls++;
			return server.PostToWasKeyRenewed(rawKey, token);
		}

		public Task<ActivationKeysResult> PostToActivationKeys(string name, string email, string rawKey, CancellationToken token) {
			ServerCalls++;
			return server.PostToActivationKeys(name, email, rawKey, token);
		}
	}
}
