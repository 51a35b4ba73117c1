using System;
using System.Collections.Generic;

namespace KeyLibrary.New {
	// A license key issued by the maker. Neither the key format nor the material to verify a key is part of
	// this code base, so no key can be verified here: every input is refused, and the licence check stays in force.
	public sealed class LicenseKey {
		public LicenseKey(string raw) {
			throw new BadKeyException(string.IsNullOrWhiteSpace(raw) ? "the key is empty" : "the key cannot be verified");
		}

		public string RawKey { get; }
		public IEnumerable<string> Products { get; }
		public DateTime? Expiration { get; }
		public bool IsTrial { get; }
		public bool IsSubscription { get; }
		public int NumUsers { get; }
		public bool IsActivated { get; }
		public bool CanOverwriteKey { get; }
	}
}
