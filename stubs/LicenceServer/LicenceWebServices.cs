// Stand-in for the maker's licence web services: the wasKeyRenewed and activationKeys services that a host
// program reaches through ILicensingDependencies.PostToWasKeyRenewed and PostToActivationKeys. Those services
// can't be had, so this stand-in always refuses: it answers as an unreachable server (ReturnCode 500 with a
// RequestError) and never with a license key or an activation id. A host forwards its two PostTo... calls here.
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using KeyLibrary.New;

namespace LicenceServer {
	public class LicenceWebServices {
		public Task<WasKeyRenewedResult> PostToWasKeyRenewed(string rawKey, CancellationToken token) {
			token.ThrowIfCancellationRequested();
			return Task.FromResult(new WasKeyRenewedResult { ReturnCode = 500, RequestError = unreachable("wasKeyRenewed") });
		}

		public Task<ActivationKeysResult> PostToActivationKeys(string name, string email, string rawKey, CancellationToken token) {
			token.ThrowIfCancellationRequested();
			return Task.FromResult(new ActivationKeysResult { ReturnCode = 500, RequestError = unreachable("activationKeys") });
		}

		private static Exception unreachable(string service) {
			return new HttpRequestException($"the licence web service {service} is not reachable", null, HttpStatusCode.InternalServerError);
		}
	}
}
