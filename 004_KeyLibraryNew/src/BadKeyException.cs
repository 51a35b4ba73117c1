/*
 * Thrown for a refused license key; Reason keeps the cause without the prefix.
 */
using System;

namespace KeyLibrary.New {
	public class BadKeyException : Exception {
		public BadKeyException(string reason) : base("not a valid license key: " + reason) {
			Reason = reason;
		}

		public string Reason { get; }
	}
}
