using System;

namespace KeyLibrary.New {
	// An activation code issued by the maker (a license key with its activation id and e-mail). Neither the code
	// format nor the material to verify a code is part of this code base, so every input is refused.
	public sealed class ActivationCode {
		public ActivationCode(string raw) {
			throw new BadCodeException(string.IsNullOrWhiteSpace(raw) ? "the code is empty" : "the code cannot be verified");
		}

		public string RawCode { get; }
		public LicenseKey LicenseKey { get; }
		public DateTime Expiration { get; }
		public string Email { get; }
		public string Id { get; }
	}
}
