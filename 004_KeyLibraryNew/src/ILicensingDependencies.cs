using System;
using System.Threading;
using System.Threading.Tasks;

namespace KeyLibrary.New {
	// What the host program hands to LicensingVM: the licence file, the clipboard, the browser, the clock,
	// an external key source and the calls to the maker's licence web services.
	public interface ILicensingDependencies {
		DateTime NowUtc { get; }
		ReadLicenseFileResult ReadLicenseFile();
		void WriteLicenseFile(string base64Contents);
		string ReadClipboard();
		void WriteClipboard(string text);
		void OpenUrl(string url);
		string GetExternalLicenseKeyOrActivationCode();
		Task<WasKeyRenewedResult> PostToWasKeyRenewed(string rawKey, CancellationToken token);
		Task<ActivationKeysResult> PostToActivationKeys(string name, string email, string rawKey, CancellationToken token);
	}

	// FileContents null with ReadError null: the file does not exist.
	public class ReadLicenseFileResult {
		public string FileContents { get; set; }
		public Exception ReadError { get; set; }
	}

	public class WasKeyRenewedResult {
		public int ReturnCode { get; set; }
		public Exception RequestError { get; set; }
		public string NewLicenseKey { get; set; }
		public string AutoRenew { get; set; }
		public string StripeUrl { get; set; }
		public string MyBelrovelUrl { get; set; }
	}

	public class ActivationKeysResult {
		public int ReturnCode { get; set; }
		public Exception RequestError { get; set; }
		public string ActivationId { get; set; }
		public string APIErrorMessage { get; set; }
	}
}
