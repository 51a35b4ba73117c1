/*
 * Thrown for a refused activation code; Reason keeps the cause without the prefix.
 */
using System;

namespace KeyLibrary.New {
	public class BadCodeException : Exception {
		public BadCodeException(string reason) : base("not a valid activation code: " + reason) {
			Reason = reason;
		}

		public string Reason { get; }
	}
}
