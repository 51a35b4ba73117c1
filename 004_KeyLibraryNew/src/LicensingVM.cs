/*
 * Runs a licensing dialog as a view model: it reads a base64, comma-separated license file through
 * ILicensingDependencies, decides which screen to show, and moves between screens as the user
 * triggers the bound Submit and Cancel commands. The stored key, activation id, name and email go
 * from the file into the routing in enterWorkflow. Each successful path writes the file back
 * through overwriteLicenseFile and then calls goToEndOfWorkflow, which reports to the caller and
 * shows the current license. Network steps (subscription lookup, auto-renewal, activation) are
 * async methods that park a CancellationTokenSource in activeCTS so Cancel can stop them. Init
 * only loads the active key quietly, while EnterWorkflow repeats the same file checks and also
 * picks a screen.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Serilog;

namespace KeyLibrary.New {
	/// <summary>
	/// Exposes bindable state through INotifyPropertyChanged. Every property setter goes through
	/// SetField, so the UI is notified on each assignment, and the setters of user-editable entries
	/// also re-query whether the commands can run.
	/// </summary>
	public class LicensingVM : INotifyPropertyChanged {
		private readonly ProductInfo productInfo;
		private readonly ILicensingDependencies dependencies;
		private readonly ILogger logger;
		/// <summary>
		/// Receives true only when oldKey is still null at the moment a workflow finishes
		/// successfully.
		/// </summary>
		private readonly Action<bool> onWorkflowCompleted;
		private LicenseKey activeLicenseKey;
		private LicensingScreens screen;
		/// <summary>
		/// Token source of the network operation now in flight, or null. A finishing operation
		/// clears it only if it still holds its own source.
		/// </summary>
		private CancellationTokenSource activeCTS;
		/// <summary>
		/// Set while a key supplied by GetExternalLicenseKeyOrActivationCode is being
		/// auto-submitted. If that submission leads back into goToEnterAKey, the flag makes that
		/// call skip the external lookup and reset the flag, which prevents a submit-and-return
		/// loop.
		/// </summary>
		private bool attemptingToEnterExternalKeyOrCode;
		private string currentLicenseKey;
		private bool currentLicenseIsTrial;
		private string currentLicenseExpiration;
		private string currentLicenseExpirationText;
		private string currentLicenseRenewUrl;
		private string currentLicenseRenewLinkText;
		private string currentLicenseActivationId;
		private string currentLicenseActivatedUser;
		private bool showSubscriptionLink;
		/// <summary>
		/// Cached reply of the renewal-check request, shared by autoRenew and
		/// goToViewCurrentLicense so one request can serve both. goToEnterAKey clears it so that a
		/// newly entered key gets a fresh lookup.
		/// </summary>
		private WasKeyRenewedResult getSubInfoResult;
		private string enterAKeyHeader;
		private string enterAKeyInstructions;
		private string enterAKeyError;
		private string keyOrCodeEntry;
		private string nameEntry;
		private string emailEntry;
		private string enterNameAndEmailError;
		private string webActivationUrl;
		private string enterACodeHeader;
		private string enterACodeInstructions;
		private string enterACodeError;
		private string codeEntry;
		private string validateActivatedEmailEntry;
		private string validateActivatedEmailError;
		private string pleaseContactBelrovelInstructions;
		/// <summary>
		/// Last key read from the file, or adopted from a renewal reply. It feeds RenewLicenseUrl,
		/// the trial-overwrite rule in submitKeyOrCode, and the flag passed to onWorkflowCompleted.
		/// </summary>
		private LicenseKey oldKey;
		/// <summary>
		/// Remembered so that Submit or Cancel on the AutoRenewalFailed screen can retry or
		/// describe the same renewal.
		/// </summary>
		private LicenseKey keyToAutoRenew;
		/// <summary>
		/// Key waiting for activation, reused by the EnterNameAndEmail and
		/// AutomaticActivationFailed screens.
		/// </summary>
		private LicenseKey keyToActivate;
		/// <summary>
		/// Activation code whose email the user must confirm in validateEmail.
		/// </summary>
		private ActivationCode codeToValidate;
		/// <summary>
		/// Name and email taken from the file; they are reused for auto-renewal and as prefill when
		/// a newly entered key needs activation.
		/// </summary>
		private string storedName;
		private string storedEmail;

		/// <summary>
		/// Wires the commands. Only Submit has a can-execute predicate, so Cancel, Copy, OpenUrl
		/// and GoToEnterACode always report themselves as runnable.
		/// </summary>
		public LicensingVM(ProductInfo productInfo, ILicensingDependencies dependencies, ILogger logger, Action<bool> onWorkflowCompleted) {
			this.productInfo = productInfo;
			this.dependencies = dependencies;
			this.logger = logger;
			this.onWorkflowCompleted = onWorkflowCompleted;
			// The text to copy or open arrives as the command parameter; a null or non-string
			// parameter becomes an empty string.
			CopyTextCommand = Command(arg => dependencies.WriteClipboard(arg as string ?? ""));
			OpenUrlCommand = Command(arg => dependencies.OpenUrl(arg as string ?? ""));
			SubmitCommand = Command(canSubmit, submit);
			CancelCommand = Command(cancel);
			// Switches to the code screen with the clipboard pre-fill enabled and no error shown.
			GoToEnterACodeCommand = Command(() => goToEnterACode("License Activation", "Please enter the activation code you received:", null, true));
		}

		public bool IsActiveLicense => ActiveLicenseKey != null;
		/// <summary>
		/// Account-page link that carries the raw old key as an id query parameter only when oldKey
		/// is set, and has no query string otherwise.
		/// </summary>
		public string RenewLicenseUrl => $"https://belrovel.com/my_belrovel.php{(oldKey == null ? "" : $"?id={oldKey.RawKey}")}";

		/// <summary>
		/// IsActiveLicense is computed from this property, so the setter also raises its change
		/// notification by hand.
		/// </summary>
		public LicenseKey ActiveLicenseKey {
			get => activeLicenseKey;
			private set {
				SetField(ref activeLicenseKey, value);
				SignalDerivedPropertyChanged(nameof(IsActiveLicense));
			}
		}

		/// <summary>
		/// canSubmit branches on the screen, so every screen change makes the commands re-evaluate.
		/// </summary>
		public LicensingScreens Screen {
			get => screen;
			private set {
				SetField(ref screen, value);
				updateCanExecuteCommands();
			}
		}

		public string CurrentLicenseKey {
			get => currentLicenseKey;
			private set => SetField(ref currentLicenseKey, value);
		}

		public bool CurrentLicenseIsTrial {
			get => currentLicenseIsTrial;
			private set => SetField(ref currentLicenseIsTrial, value);
		}

		/// <summary>
		/// The only display property with a public setter; goToViewCurrentLicense sets it last,
		/// from the staged field.
		/// </summary>
		public bool ShowSubscriptionLink {
			get => showSubscriptionLink;
			set => SetField(ref showSubscriptionLink, value);
		}

		public string CurrentLicenseExpiration {
			get => currentLicenseExpiration;
			private set => SetField(ref currentLicenseExpiration, value);
		}

		public string CurrentLicenseExpirationText {
			get => currentLicenseExpirationText;
			private set => SetField(ref currentLicenseExpirationText, value);
		}

		public string CurrentLicenseRenewUrl {
			get => currentLicenseRenewUrl;
			private set => SetField(ref currentLicenseRenewUrl, value);
		}

		public string CurrentLicenseRenewLinkText {
			get => currentLicenseRenewLinkText;
			private set => SetField(ref currentLicenseRenewLinkText, value);
		}

		public string CurrentLicenseActivationId {
			get => currentLicenseActivationId;
			private set => SetField(ref currentLicenseActivationId, value);
		}

		public string CurrentLicenseActivatedUser {
			get => currentLicenseActivatedUser;
			private set => SetField(ref currentLicenseActivatedUser, value);
		}

		public string EnterAKeyHeader {
			get => enterAKeyHeader;
			private set => SetField(ref enterAKeyHeader, value);
		}

		public string EnterAKeyInstructions {
			get => enterAKeyInstructions;
			private set => SetField(ref enterAKeyInstructions, value);
		}

		public string EnterAKeyError {
			get => enterAKeyError;
			private set => SetField(ref enterAKeyError, value);
		}

		/// <summary>
		/// Typing here re-evaluates Submit, which needs non-empty text on the EnterAKey screen.
		/// </summary>
		public string KeyOrCodeEntry {
			get => keyOrCodeEntry;
			set {
				SetField(ref keyOrCodeEntry, value);
				updateCanExecuteCommands();
			}
		}

		/// <summary>
		/// Name and email setters re-query Submit, which on EnterNameAndEmail needs both fields to
		/// be non-empty.
		/// </summary>
		public string NameEntry {
			get => nameEntry;
			set {
				SetField(ref nameEntry, value);
				updateCanExecuteCommands();
			}
		}

		public string EmailEntry {
			get => emailEntry;
			set {
				SetField(ref emailEntry, value);
				updateCanExecuteCommands();
			}
		}

		public string EnterNameAndEmailError {
			get => enterNameAndEmailError;
			private set => SetField(ref enterNameAndEmailError, value);
		}

		public string WebActivationUrl {
			get => webActivationUrl;
			private set => SetField(ref webActivationUrl, value);
		}

		public string EnterACodeHeader {
			get => enterACodeHeader;
			private set => SetField(ref enterACodeHeader, value);
		}

		public string EnterACodeInstructions {
			get => enterACodeInstructions;
			private set => SetField(ref enterACodeInstructions, value);
		}

		public string EnterACodeError {
			get => enterACodeError;
			private set => SetField(ref enterACodeError, value);
		}

		/// <summary>
		/// Drives Submit on the EnterACode screen.
		/// </summary>
		public string CodeEntry {
			get => codeEntry;
			set {
				SetField(ref codeEntry, value);
				updateCanExecuteCommands();
			}
		}

		/// <summary>
		/// Drives Submit on the ValidateActivatedEmail screen.
		/// </summary>
		public string ValidateActivatedEmailEntry {
			get => validateActivatedEmailEntry;
			set {
				SetField(ref validateActivatedEmailEntry, value);
				updateCanExecuteCommands();
			}
		}

		public string ValidateActivatedEmailError {
			get => validateActivatedEmailError;
			private set => SetField(ref validateActivatedEmailError, value);
		}

		public string PleaseContactBelrovelInstructions {
			get => pleaseContactBelrovelInstructions;
			private set => SetField(ref pleaseContactBelrovelInstructions, value);
		}

		/// <summary>
		/// Bound commands, created once in the constructor and never replaced.
		/// </summary>
		public DelegateCommand CopyTextCommand { get; }
		public DelegateCommand OpenUrlCommand { get; }
		public DelegateCommand SubmitCommand { get; }
		public DelegateCommand CancelCommand { get; }
		public DelegateCommand GoToEnterACodeCommand { get; }


		/// <summary>
		/// Loads the active key and the display fields from the file without changing Screen.
		/// </summary>
		public void Init() {
			refreshActiveLicenseKeyFromFile();
		}

		/// <summary>
		/// Public entry that chooses the first screen from the license file state.
		/// </summary>
		public void EnterWorkflow() {
			enterWorkflow();
		}

		/// <summary>
		/// Cancels and forgets the current operation. Cancellation then surfaces in the awaiting
		/// method's OperationCanceledException handler, which picks the next screen.
		/// </summary>
		private void cancelPendingOperations() {
			if (activeCTS != null) {
				activeCTS.Cancel();
				activeCTS = null;
			}
		}


		/// <summary>
		/// Runs the same read, decode, parse and product checks as enterWorkflow, but returns
		/// quietly on any failure. ActiveLicenseKey is set only for an unexpired key that is a
		/// trial, has an activation id, or has NumUsers of 0 or less.
		/// </summary>
		private void refreshActiveLicenseKeyFromFile() {
			var result = dependencies.ReadLicenseFile();
			if (result.FileContents == null) {
				if (result.ReadError == null) {
					logger.Verbose("key file does not exist");
				} else {
					logger.Error(result.ReadError, "error reading the key file");
				}
				return;
			}

			string fileText;
			try {
				// The file holds base64 text of UTF-8 bytes; malformed base64 throws and is caught
				// here, leaving no active key.
				fileText = Encoding.UTF8.GetString(Convert.FromBase64String(result.FileContents));
			} catch (Exception ex) {
				logger.Error(ex, "key file could not be base64 decoded");
				return;
			}

			// Field order is key, activation id, name, email. For example "K,A,N,E" gives four
			// parts, while a key alone gives one part.
			var lines = fileText.Split(',');
			if (lines.Length == 0) {
				logger.Error("key file has no lines");
				return;
			}

			LicenseKey key;
			try {
				key = new LicenseKey(lines[0]);
			} catch (BadKeyException ex) {
				logger.Error(ex, "first line of key file is not a license key because {badKeyReason}", ex.Reason);
				return;
			} catch (Exception ex) {
				logger.Error(ex, "first line of key file is not a license key");
				return;
			}
			// A parseable key for another product is ignored just like an unreadable file.
			if (!key.Products.Contains(productInfo.Product)) {
				logger.Error("the stored license key is for the wrong product");
				return;
			}
			// oldKey is set before the expiry and activation checks, so an expired or unactivated
			// key still counts as an existing key.
			oldKey = key;

			var now = dependencies.NowUtc;
			var storedActivationId = lines.Length >= 2 ? lines[1] : null;

			// A null Expiration means the key never expires; the lifted comparison is false in
			// that case.
			if (key.Expiration != null && key.Expiration < now) {
				logger.Debug($"license key expired on {key.Expiration}");
				return;
			}

			// A non-trial key for one or more users needs a stored activation id. For example a
			// key with NumUsers 3 and an empty second field is not made active.
			if (string.IsNullOrWhiteSpace(storedActivationId) && !key.IsTrial && key.NumUsers > 0) {
				logger.Debug("stored key is not a trial and also not activated");
				return;
			}
			ActiveLicenseKey = key;

			// The fourth field (email) is shown as the activated user; Expiration.ToString() on a
			// null nullable gives an empty string. autoRenew is false and the link is empty
			// because no subscription lookup happens here.
			buildLicenseExpirationText(key.RawKey, key.IsTrial, key.Expiration.ToString(), storedActivationId, lines.Length >= 4 ? lines[3] : null, false, "");
		}

		/// <summary>
		/// Routes to a screen: any read or parse failure goes to EnterAKey, an expired key to a
		/// purchase or auto-renew path, an unactivated key to activation, and otherwise to the
		/// current-license view.
		/// </summary>
		private void enterWorkflow() {
			// A fresh workflow may auto-submit an external key again.
			attemptingToEnterExternalKeyOrCode = false;
			string defaultHeader = $"Welcome to {productInfo.ProductDisplayName}!";
			string defaultInstructions = "Please enter your license key (or activation code):";

			var result = dependencies.ReadLicenseFile();
			if (result.FileContents == null) {
				if (result.ReadError == null) {
					logger.Verbose("key file does not exist");
				} else {
					logger.Error(result.ReadError, "error reading the key file");
				}
				// Every failure branch shows the default welcome text and allows a clipboard
				// pre-fill.
				goToEnterAKey(defaultHeader, defaultInstructions, null, true);
				return;
			}

			string fileText;
			try {
				fileText = Encoding.UTF8.GetString(Convert.FromBase64String(result.FileContents));
			} catch (Exception ex) {
				logger.Error(ex, "key file could not be base64 decoded");
				goToEnterAKey(defaultHeader, defaultInstructions, null, true);
				return;
			}

			var lines = fileText.Split(',');
			if (lines.Length == 0) {
				logger.Error("key file has no lines");
				goToEnterAKey(defaultHeader, defaultInstructions, null, true);
				return;
			}

			LicenseKey key;
			try {
				key = new LicenseKey(lines[0]);
			} catch (BadKeyException ex) {
				logger.Error(ex, "first line of key file is not a license key because {badKeyReason}", ex.Reason);
				goToEnterAKey(defaultHeader, defaultInstructions, null, true);
				return;
			} catch (Exception ex) {
				logger.Error(ex, "first line of key file is not a license key");
				goToEnterAKey(defaultHeader, defaultInstructions, null, true);
				return;
			}
			if (!key.Products.Contains(productInfo.Product)) {
				logger.Error("the stored license key is for the wrong product");
				goToEnterAKey(defaultHeader, defaultInstructions, null, true);
				return;
			}
			oldKey = key;

			var now = dependencies.NowUtc;
			var storedActivationId = lines.Length >= 2 ? lines[1] : null;
			// These locals shadow the fields; goToAutoRenewing and goToEnterNameAndEmail copy them
			// into the fields.
			var storedName = lines.Length >= 3 ? lines[2] : null;
			var storedEmail = lines.Length >= 4 ? lines[3] : null;

			// Expired keys split three ways: a trial asks the user to buy, a subscription tries
			// auto-renewal, and any other key asks for a new key.
			if (key.Expiration != null && key.Expiration < now) {
				logger.Debug($"license key expired on {key.Expiration}");
				if (key.IsTrial) {
					goToEnterAKey($"Please Purchase {productInfo.ProductDisplayName}.", $"We're sorry, your trial expired on {key.Expiration.Value.ToShortDateString()}. Please enter your new license key (or activation code):", null, true);
				} else if (key.IsSubscription) {
					goToAutoRenewing(key, storedName, storedEmail);
				} else {
					goToEnterAKey($"Please Purchase {productInfo.ProductDisplayName}.", $"We're sorry, your license has expired. Please enter your new license key (or activation code):", null, true);
				}
				return;
			}

			// goToActivating itself sends the user to the name and email form when the stored name
			// or email is missing or invalid.
			if (string.IsNullOrWhiteSpace(storedActivationId) && !key.IsTrial && key.NumUsers > 0) {
				logger.Debug("stored key is not a trial and also not activated");
				goToActivating(key, storedName, storedEmail);
				return;
			}
			ActiveLicenseKey = key;

			// Passes the renew URL staged by an earlier view, or empty on the first run.
			// goToViewCurrentLicense is async void, so this method returns before the view screen
			// is shown.
			goToViewCurrentLicense(key.RawKey, key.IsTrial, key.Expiration.ToString(), currentLicenseRenewUrl ?? "", storedActivationId, storedEmail);
		}

		/// <summary>
		/// Shows the AutoRenewing screen as a busy state while the renewal-check reply is fetched
		/// into getSubInfoResult. Cancel on that screen ends the lookup, and the caller then
		/// continues without a reply.
		/// </summary>
		private async Task goToGetSubscriptionInfo(string key) {
			logger.Verbose("attempting to get subscription info");
			Screen = LicensingScreens.AutoRenewing;
			using (var cts = new System.Threading.CancellationTokenSource()) {
				activeCTS = cts;
				try {
					await getSubInfo(cts.Token, key);
				} catch (System.OperationCanceledException) {
					logger.Verbose("the auto-renew process was canceled");
				}

				// Another operation may have replaced activeCTS meanwhile; clearing it only when
				// it is still ours keeps the newer one cancellable.
				if (cts == activeCTS) {
					activeCTS = null;
				}
			}
		}

		/// <summary>
		/// Stages the display text. The key, trial flag and renew URL go through their properties,
		/// while the rest are written to backing fields without notification;
		/// goToViewCurrentLicense later publishes them through the setters.
		/// </summary>
		void buildLicenseExpirationText(string key, bool isTrial, string expiration, string activationId, string activatedUser, bool autoRenew, string link) {
			CurrentLicenseKey = key;
			CurrentLicenseIsTrial = isTrial;
			CurrentLicenseRenewUrl = link ?? "";

			// A null expiration is shown as N/A; an empty string is kept as it is.
			currentLicenseExpiration = expiration ?? "N/A";

			// Subscriptions that renew automatically say so; all others are phrased as expiring
			// with a renew link.
			if (autoRenew) {
				currentLicenseExpirationText = "auto-renews";
				currentLicenseRenewLinkText = "manage subscription";
			} else {
				currentLicenseExpirationText = "expires";
				currentLicenseRenewLinkText = "renew subscription";
			}

			// A parseable date string is shortened with ToShortDateString, so autoRenew false
			// gives "expires on " followed by the short date. Unparseable text is appended
			// unchanged.
			if (DateTime.TryParse(expiration, out var date)) {
				expiration = date.ToShortDateString();
			}
			currentLicenseExpirationText = currentLicenseExpirationText + " on " + expiration;

			currentLicenseActivationId = activationId ?? "N/A";
			currentLicenseActivatedUser = activatedUser ?? "N/A";
		}

		/// <summary>
		/// Fetches subscription info if none is cached, then stages the text, swapping in a newer
		/// key from the reply when one is returned. It publishes all display properties and finally
		/// shows ViewCurrentLicense.
		/// </summary>
		private async void goToViewCurrentLicense(string licenseKey, bool isTrial, string expiration, string renewUrl, string activationId, string activatedUser) {
			if (getSubInfoResult == null) {
				await goToGetSubscriptionInfo(licenseKey);
			}

			// No reply, 500 or 404 hides the subscription link; otherwise it is shown only for
			// non-trial keys.
			if (getSubInfoResult == null || getSubInfoResult.ReturnCode == 500 || getSubInfoResult.ReturnCode == 404) {
				showSubscriptionLink = false;
			} else {
				showSubscriptionLink = !isTrial;
			}

			if (getSubInfoResult != null) {
				LicenseKey key;
				bool autorenew;
				string cancelDate = "";
				if (showSubscriptionLink) {
					autorenew = getSubInfoResult.AutoRenew == "yes";
					string newKey = getSubInfoResult.NewLicenseKey;
					// The replacement happens only if the returned key parses. A product mismatch
					// is only logged, and the new key still replaces the displayed one and oldKey.
					if (licenseKey != newKey) { // user has entered key for older subscription
						try {
							key = new LicenseKey(newKey);
						} catch (Exception ex) {
							key = null;
							logger.Error(ex, "new key from belrovel.com is not a license key because {badKeyReason}", ex.ToString());
						}
						if ((key != null) && !key.Products.Contains(productInfo.Product)) {
							logger.Error("the stored license key is for the wrong product");
						}
						if (key != null) {
							oldKey = key;
							licenseKey = newKey;
							isTrial = key.IsTrial;
							expiration = key.Expiration.ToString();
						}
					}
					// The renew URL comes from the reply and overrides the argument: the
					// subscription-management URL when auto-renewing, the account page otherwise.
					// The empty cancelDate given as the link is overwritten when
					// CurrentLicenseRenewUrl is set below.
					renewUrl = autorenew ? getSubInfoResult.StripeUrl : getSubInfoResult.MyBelrovelUrl;
					buildLicenseExpirationText(licenseKey, isTrial, expiration, activationId, activatedUser, autorenew, cancelDate);
				} else if (getSubInfoResult.ReturnCode == 500) {
					currentLicenseExpirationText = $"Could not connect to belrovel.com for subscription information.";
				} else {
					autorenew = getSubInfoResult.AutoRenew == "yes";
					buildLicenseExpirationText(licenseKey, isTrial, expiration, activationId, activatedUser, autorenew, cancelDate);
				}
			} else {
				currentLicenseExpirationText = $"Could not connect to belrovel.com for subscription information.";
			}

			// Every value goes through its setter so the bound view receives notifications; the
			// screen switch comes last, after the data is in place.
			CurrentLicenseKey = licenseKey;
			CurrentLicenseIsTrial = isTrial;
			CurrentLicenseExpiration = expiration ?? "N/A";
			CurrentLicenseExpirationText = currentLicenseExpirationText;
			CurrentLicenseRenewUrl = renewUrl;
			CurrentLicenseRenewLinkText = currentLicenseRenewLinkText;
			CurrentLicenseActivationId = activationId ?? "N/A";
			CurrentLicenseActivatedUser = activatedUser ?? "N/A";
			ShowSubscriptionLink = showSubscriptionLink;

			Screen = LicensingScreens.ViewCurrentLicense;
		}

		/// <summary>
		/// Sets the texts and optionally pre-fills the entry from the clipboard. It then clears the
		/// cached reply, shows the screen, and asks once for an externally supplied key or code,
		/// which it submits immediately.
		/// </summary>
		private void goToEnterAKey(string header, string instructions, string error, bool pullFromClipboard) {
			EnterAKeyHeader = header;
			EnterAKeyInstructions = instructions;
			EnterAKeyError = error;

			if (pullFromClipboard) {
				var clipboardText = dependencies.ReadClipboard()?.Trim();
				if (clipboardText != null) {
					var now = dependencies.NowUtc;

					try {
						var activationCode = new ActivationCode(clipboardText);
						// Throwing here sends an expired activation code into the same fallback as
						// unparseable text, where the clipboard is retried as a plain license key.
						if (activationCode.LicenseKey.Expiration != null && activationCode.LicenseKey.Expiration < now) {
							throw new System.Exception("activation code on clipboard is expired");
						}
						KeyOrCodeEntry = activationCode.RawCode;
					} catch {
						try {
							var licenseKey = new LicenseKey(clipboardText);
							// A pre-filled license key must match this product and be unexpired;
							// an activation code pre-fill is not checked for product.
							if (licenseKey.Products.Contains(productInfo.Product) && (licenseKey.Expiration == null || licenseKey.Expiration >= now)) {
								KeyOrCodeEntry = licenseKey.RawKey;
							}
						} catch {
						}
					}
				}
			}
			// Clearing the cache makes the next goToViewCurrentLicense query the service for
			// whatever key is entered.
			getSubInfoResult = null;
			Screen = LicensingScreens.EnterAKey;

			// This return is reached when an external submission led back here; it avoids fetching
			// and submitting the same value again.
			if (attemptingToEnterExternalKeyOrCode) {
				attemptingToEnterExternalKeyOrCode = false;
				return;
			}

			string externalKeyOrCode = null;
			try {
				// A throwing provider is logged and treated as having no key to offer.
				externalKeyOrCode = dependencies.GetExternalLicenseKeyOrActivationCode();
			} catch (Exception ex) {
				logger.Error(ex, "GetExternalLicenseKeyOrActivationCode failed");
			}
			if (externalKeyOrCode != null) {
				attemptingToEnterExternalKeyOrCode = true;
				KeyOrCodeEntry = externalKeyOrCode;
				// Any validation error from this submission appears as EnterAKeyError on the
				// screen just shown.
				submitKeyOrCode();
			}
		}

		/// <summary>
		/// Stores the key, name and email so that AutoRenewalFailed can retry. It then runs
		/// autoRenew under a new token source; cancelling falls back to EnterAKey with a renewal
		/// message.
		/// </summary>
		private async void goToAutoRenewing(LicenseKey expiredKey, string storedName, string storedEmail) {
			keyToAutoRenew = expiredKey;
			this.storedName = storedName;
			this.storedEmail = storedEmail;

			logger.Verbose("attempting to auto-renew license which expired on {expiration}", expiredKey.Expiration);

			Screen = LicensingScreens.AutoRenewing;
			using (var cts = new CancellationTokenSource()) {
				activeCTS = cts;
				try {
					await autoRenew(expiredKey, storedName, storedEmail, cts.Token);
				} catch (System.OperationCanceledException) {
					logger.Verbose("the auto-renew process was canceled");
					goToEnterAKey($"Please Renew {productInfo.ProductDisplayName}", $"We're sorry, your subscription expired on {expiredKey.Expiration.Value.ToShortDateString()}. Please re-attempt auto-renewal by restarting the application, or enter your new license key (or activation code):", null, true);
				}

				if (cts == activeCTS) {
					activeCTS = null;
				}
			}
		}

		/// <summary>
		/// Gets a renewed key from the service, or reuses the cached reply. It checks that the key
		/// parses, matches this product and is unexpired, then stores it directly when it needs no
		/// activation, or activates it with the stored name and email.
		/// </summary>
		private async Task autoRenew(LicenseKey expiredKey, string storedName, string storedEmail, CancellationToken token) {
			if (getSubInfoResult == null) {
				// A reply cached earlier by the subscription lookup is reused, so no second
				// request is sent.
				getSubInfoResult = await dependencies.PostToWasKeyRenewed(expiredKey.RawKey, token);
			}

			// With no new key, a transport error allows a retry from AutoRenewalFailed, while a
			// service answer without a key asks the user for a new one.
			if (getSubInfoResult.NewLicenseKey == null || getSubInfoResult.NewLicenseKey == "") {
				if (getSubInfoResult.RequestError != null) {
					logger.Error(getSubInfoResult.RequestError, "request to wasKeyRenewed failed");
					goToAutoRenewalFailed();
				} else {
					logger.Debug("request to wasKeyRenewed returned error code {returnCode}", getSubInfoResult.ReturnCode);
					goToEnterAKey($"Please Renew {productInfo.ProductDisplayName}", $"We're sorry, your subscription expired on {expiredKey.Expiration.Value.ToShortDateString()}, and could not be auto-renewed. Please enter your new license key (or activation code):", null, true);
				}
			} else {
				LicenseKey newLicenseKey;
				try {
					newLicenseKey = new LicenseKey(getSubInfoResult.NewLicenseKey);
				} catch (BadKeyException ex) {
					logger.Error(ex, "key returned from wasKeyRenewed is not valid because {badKeyReason}", ex.Reason);
					goToPleaseContactBelrovel("There was an unexpected error when attempting to auto-renew your license.");
					return;
				} catch (Exception ex) {
					logger.Error(ex, "key returned from wasKeyRenewed is not valid");
					goToPleaseContactBelrovel("There was an unexpected error when attempting to auto-renew your license.");
					return;
				}

				if (!newLicenseKey.Products.Contains(productInfo.Product)) {
					logger.Error("key returned from wasKeyRenewed is not for this product");
					goToPleaseContactBelrovel("There was an unexpected error when attempting to auto-renew your license.");
					return;
				}

				if (newLicenseKey.Expiration != null && newLicenseKey.Expiration < dependencies.NowUtc) {
					logger.Error("key returned from wasKeyRenewed is already expired");
					goToPleaseContactBelrovel("There was an unexpected error when attempting to auto-renew your license.");
					return;
				}

				// A key with NumUsers 0 needs no activation, so the file gets the raw key only.
				if (newLicenseKey.NumUsers == 0) {
					overwriteLicenseFile(newLicenseKey, null, null, null);
					logger.Verbose("automatic activation of EasyLicense succeeded after auto-renewal");
					ActiveLicenseKey = newLicenseKey;
					goToEndOfWorkflow(newLicenseKey, null, null);
					return;
				}

				// Automatic activation needs both values from the file; otherwise the user fills
				// in the form, with whichever value exists pre-filled.
				if (storedName == null || storedEmail == null) {
					goToEnterNameAndEmail(newLicenseKey, storedName, storedEmail, null);
					logger.Verbose("auto-renew successful, but manual activation required as either name or email is not currently stored");
					return;
				}

				// Uses the same token, so Cancel on the AutoRenewing screen also stops this
				// request.
				var activationResult = await dependencies.PostToActivationKeys(storedName, storedEmail, newLicenseKey.RawKey, token);

				if (string.IsNullOrWhiteSpace(activationResult.ActivationId)) {
					if (activationResult.RequestError != null) {
						logger.Error(activationResult.RequestError, "request to activationKeys failed");
						goToAutomaticActivationFailed(newLicenseKey, storedName, storedEmail);
					} else if (activationResult.ReturnCode == 400) {
						logger.Error("activationKeys service claims that there is an error in submitted name or email: {errorMsg}", activationResult.APIErrorMessage);
						goToEnterNameAndEmail(newLicenseKey, storedName, storedEmail, $"The license could not be activated due to a problem with the entered name or email: {activationResult.APIErrorMessage}");
					} else {
						if (activationResult.ReturnCode == 200) {
							logger.Error("activation of auto-renewed license returned 200 (success), but the activation id is missing (or empty) in the response");
						} else if (activationResult.ReturnCode == 403) {
							logger.Error("activation of auto-renewed license denied due to killswitch");
						} else if (activationResult.ReturnCode == 404) {
							logger.Error("activation failed because the license key is not in the remote system, even though auto-renewal just occurred");
						} else {
							logger.Error("after successful auto-renewal, activation failed with unknown return code {returnCode}", activationResult.ReturnCode);
						}
						goToPleaseContactBelrovel("There was an unexpected problem when attempting to activate your auto-renewed license.");
					}
					return;
				}

				// The file is written before ActiveLicenseKey is set and the workflow ends, so the
				// activated key persists even if the later steps are interrupted.
				overwriteLicenseFile(newLicenseKey, activationResult.ActivationId, storedName, storedEmail);
				logger.Verbose("automatic activation succeeded after auto-renewal");
				ActiveLicenseKey = newLicenseKey;
				goToEndOfWorkflow(newLicenseKey, activationResult.ActivationId, storedEmail);
			}
		}

		private void goToAutoRenewalFailed() {
			Screen = LicensingScreens.AutoRenewalFailed;
		}

		/// <summary>
		/// Records the key awaiting activation, pre-fills the form with the given name and email
		/// (which may be null), and shows the form with an optional error.
		/// </summary>
		private void goToEnterNameAndEmail(LicenseKey unactivatedKey, string storedName, string storedEmail, string error) {
			keyToActivate = unactivatedKey;
			this.storedName = storedName;
			this.storedEmail = storedEmail;
			NameEntry = storedName;
			EmailEntry = storedEmail;
			EnterNameAndEmailError = error;
			Screen = LicensingScreens.EnterNameAndEmail;
		}

		/// <summary>
		/// Checks the inputs in order: the name must be non-empty, and the email must be non-empty
		/// and contain '@'. For example, name "ann" with email "ann" gets "Please enter a valid
		/// email address." Only then does it call activate; Cancel returns to the form without an
		/// error.
		/// </summary>
		private async void goToActivating(LicenseKey unactivatedKey, string name, string email) {
			if (name == null || name == "") {
				goToEnterNameAndEmail(unactivatedKey, name, email, "Please enter your name.");
				return;
			}

			if (email == null || email == "") {
				goToEnterNameAndEmail(unactivatedKey, name, email, "Please enter your email.");
				return;
			}

			if (!email.Contains('@')) {
				goToEnterNameAndEmail(unactivatedKey, name, email, "Please enter a valid email address.");
				return;
			}

			keyToActivate = unactivatedKey;
			NameEntry = name;
			EmailEntry = email;
			logger.Verbose("attempting to activate license");
			Screen = LicensingScreens.Activating;
			using (var cts = new CancellationTokenSource()) {
				activeCTS = cts;
				try {
					await activate(unactivatedKey, name, email, cts.Token);
				} catch (System.OperationCanceledException) {
					logger.Verbose("the activation process was canceled");
					goToEnterNameAndEmail(unactivatedKey, name, email, null);
				}
				activeCTS = null;
			}
		}

		/// <summary>
		/// Posts the activation and maps the outcome. A transport error leads to the browser
		/// fallback, 400 to re-entering the name and email, and 404 to EnterAKey without a
		/// clipboard pre-fill; any other missing id leads to the contact screen.
		/// </summary>
		private async Task activate(LicenseKey unactivatedKey, string name, string email, CancellationToken token) {
			var activationResult = await dependencies.PostToActivationKeys(name, email, unactivatedKey.RawKey, token);

			if (string.IsNullOrWhiteSpace(activationResult.ActivationId)) {
				if (activationResult.RequestError != null) {
					logger.Error(activationResult.RequestError, "request to activationKeys failed");
					goToAutomaticActivationFailed(unactivatedKey, name, email);
				} else if (activationResult.ReturnCode == 400) {
					logger.Error("activationKeys service claims that there is an error in submitted name or email: {errorMsg}", activationResult.APIErrorMessage);
					goToEnterNameAndEmail(unactivatedKey, name, email, $"The license could not be activated due to a problem with the entered name or email: {activationResult.APIErrorMessage}");
				} else if (activationResult.ReturnCode == 200) {
					logger.Error("activation of license returned 200 (success), but the activation id is missing (or empty) in the response");
					goToPleaseContactBelrovel("There was an unexpected problem when attempting to activate your license.");
				} else if (activationResult.ReturnCode == 403) {
					logger.Error("activation of license denied due to killswitch");
					goToPleaseContactBelrovel("There was an unexpected problem when attempting to activate your license.");
				} else if (activationResult.ReturnCode == 404) {
					logger.Error("activation failed because the license key is not in the remote system");
					goToEnterAKey($"There was a problem activating...", $"We couldn't find the license key you entered in our system. Please enter a new key (or contact Belrovel if you need assistance):", null, false);
				} else {
					logger.Error("activation failed with unknown return code {returnCode}", activationResult.ReturnCode);
					goToPleaseContactBelrovel("There was an unexpected problem when attempting to activate your license.");
				}
				return;
			}

			// Stores key, id, name and email together, so the next file read treats the key as
			// activated.
			overwriteLicenseFile(unactivatedKey, activationResult.ActivationId, name, email);
			logger.Verbose("automatic activation succeeded");
			ActiveLicenseKey = unactivatedKey;
			goToEndOfWorkflow(unactivatedKey, activationResult.ActivationId, email);
		}

		/// <summary>
		/// Builds a browser activation link with URL-encoded key, name and email. On the resulting
		/// screen, Submit retries activation with the form values and Cancel returns to the form.
		/// </summary>
		private void goToAutomaticActivationFailed(LicenseKey keyToActivate, string name, string email) {
			var encodedKey = WebUtility.UrlEncode(keyToActivate.RawKey);
			var encodedName = WebUtility.UrlEncode(name);
			var encodedEmail = WebUtility.UrlEncode(email);
			WebActivationUrl = $"https://www.belrovel.com/activation.php?licenseKey={encodedKey}&name={encodedName}&email={encodedEmail}";
			Screen = LicensingScreens.AutomaticActivationFailed;
		}

		/// <summary>
		/// Sets the code screen texts and, when asked, pre-fills CodeEntry from the clipboard only
		/// with a parseable activation code whose key has not expired; no product check is made
		/// here.
		/// </summary>
		private void goToEnterACode(string header, string instructions, string error, bool pullFromClipboard) {
			EnterACodeHeader = header;
			EnterACodeInstructions = instructions;
			EnterACodeError = error;

			if (pullFromClipboard) {
				var clipboardText = dependencies.ReadClipboard()?.Trim();
				if (clipboardText != null) {
					var now = dependencies.NowUtc;

					try {
						var activationCode = new ActivationCode(clipboardText);
						if (activationCode.LicenseKey.Expiration == null || activationCode.LicenseKey.Expiration >= now) {
							CodeEntry = activationCode.RawCode;
						}
					} catch {
					}
				}
			}
			Screen = LicensingScreens.EnterACode;
		}

		/// <summary>
		/// Keeps the code so that validateEmail can compare the email and write the file.
		/// </summary>
		private void goToValidateActivatedEmail(ActivationCode code, string error) {
			codeToValidate = code;
			ValidateActivatedEmailError = error;
			Screen = LicensingScreens.ValidateActivatedEmail;
		}

		private void goToPleaseContactBelrovel(string instructions) {
			PleaseContactBelrovelInstructions = instructions;
			Screen = LicensingScreens.PleaseContactBelrovel;
		}

		/// <summary>
		/// Reports completion before the view loads, then shows the new license. The URL built here
		/// is replaced inside goToViewCurrentLicense whenever the subscription link is shown.
		/// </summary>
		private void goToEndOfWorkflow(LicenseKey key, string activationId, string email) {
			onWorkflowCompleted(oldKey == null);
			var renewUrl = $"https://belrovel.com/my_belrovel.php?id={key.RawKey}";
			goToViewCurrentLicense(key.RawKey, key.IsTrial, key.Expiration.ToString(), renewUrl, activationId, email);
		}

		/// <summary>
		/// Screens without input always allow Submit, input screens need non-empty text, and the
		/// busy screens AutoRenewing and Activating fall to the default and disallow it.
		/// </summary>
		private bool canSubmit(object param) {
			switch (Screen) {
			case LicensingScreens.ViewCurrentLicense:
				return true;
			case LicensingScreens.EnterAKey:
				return !string.IsNullOrEmpty(KeyOrCodeEntry);
			case LicensingScreens.AutoRenewalFailed:
				return true;
			case LicensingScreens.EnterNameAndEmail:
				return !string.IsNullOrEmpty(NameEntry) && !string.IsNullOrEmpty(EmailEntry);
			case LicensingScreens.AutomaticActivationFailed:
				return true;
			case LicensingScreens.EnterACode:
				return !string.IsNullOrEmpty(CodeEntry);
			case LicensingScreens.ValidateActivatedEmail:
				return !string.IsNullOrEmpty(ValidateActivatedEmailEntry);
			case LicensingScreens.PleaseContactBelrovel:
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// Dispatches Submit by screen; ViewCurrentLicense and PleaseContactBelrovel both lead to
		/// entering a new key.
		/// </summary>
		private void submit(object param) {
			switch (Screen) {
			case LicensingScreens.ViewCurrentLicense:
				goToEnterAKey($"Welcome back to {productInfo.ProductDisplayName}!", "Please enter your new license key (or activation code):", null, true);
				break;
			case LicensingScreens.EnterAKey:
				submitKeyOrCode();
				break;
			case LicensingScreens.AutoRenewalFailed:
				// This screen is reached only through goToAutoRenewing, which stores
				// keyToAutoRenew first.
				goToAutoRenewing(keyToAutoRenew ?? throw new System.Exception("keyToAutoRenew null"), storedName, storedEmail);
				break;
			case LicensingScreens.EnterNameAndEmail:
				goToActivating(keyToActivate ?? throw new System.Exception("keyToActivate null"), NameEntry, EmailEntry);
				break;
			case LicensingScreens.AutomaticActivationFailed:
				// Retries with the current form values rather than the ones originally passed to
				// activation.
				goToActivating(keyToActivate ?? throw new System.Exception("keyToActivate null"), NameEntry ?? throw new System.Exception("NameEntry null"), EmailEntry ?? throw new System.Exception("EmailEntry null"));
				break;
			case LicensingScreens.EnterACode:
				submitCode();
				break;
			case LicensingScreens.ValidateActivatedEmail:
				validateEmail();
				break;
			case LicensingScreens.PleaseContactBelrovel:
				goToEnterAKey($"Welcome back to {productInfo.ProductDisplayName}!", "Please enter your new license key (or activation code):", null, true);
				break;
			}
		}

		/// <summary>
		/// On busy screens this cancels the running operation and lets its catch handler choose the
		/// next screen. Screens that are not listed ignore Cancel.
		/// </summary>
		private void cancel() {
			switch (Screen) {
			case LicensingScreens.AutoRenewing:
				cancelPendingOperations();
				break;
			case LicensingScreens.AutoRenewalFailed:
				// Uses the expired key kept for retry to name the expiry date in the message.
				goToEnterAKey($"Please Renew {productInfo.ProductDisplayName}.", $"We're sorry, your subscription expired on {(keyToAutoRenew ?? throw new System.Exception("keyToAutoRenew null")).Expiration.Value.ToShortDateString()}, and could not be auto-renewed. Please enter your new license key (or activation code):", null, true);
				break;
			case LicensingScreens.Activating:
				cancelPendingOperations();
				break;
			case LicensingScreens.AutomaticActivationFailed:
				goToEnterNameAndEmail(keyToActivate ?? throw new System.Exception("keyToActivate null"), NameEntry ?? throw new System.Exception("NameEntry null"), EmailEntry ?? throw new System.Exception("EmailEntry null"), null);
				break;
			}
		}

		/// <summary>
		/// Tries the entry as an activation code first. A code that parses but fails a check sets
		/// an error and returns inside the try, while any exception, including a parse failure,
		/// falls through to treating the entry as a license key.
		/// </summary>
		private void submitKeyOrCode() {
			if (KeyOrCodeEntry == null || KeyOrCodeEntry == "") {
				EnterAKeyError = "Please enter a license key or activation code.";
				return;
			}

			try {
				var activationCode = new ActivationCode(KeyOrCodeEntry.Trim());
				// The code's own expiry is checked separately from the expiry of the key it
				// contains.
				if (activationCode.Expiration < dependencies.NowUtc) {
					logger.Debug("user attempted to enter an activation code after it expired on {expiration}", activationCode.Expiration);
					EnterAKeyError = "We're sorry, that activation code has expired. Please get a new activation code from Belrovel.";
					return;
				}

				if (!activationCode.LicenseKey.Products.Contains(productInfo.Product)) {
					logger.Error("user entered activation code for wrong product");
					EnterAKeyError = "We're sorry, that code is for a different Belrovel product. Please try another key.";
					return;
				}

				if (activationCode.LicenseKey.IsTrial) {
					logger.Error("user entered activation code containing a trial key");
					EnterAKeyError = "We're sorry, that activation code is invalid. Please contact Belrovel.";
					return;
				}

				if (activationCode.LicenseKey.Expiration != null && activationCode.LicenseKey.Expiration < dependencies.NowUtc) {
					logger.Error("user entered activation code containing an expired key");
					EnterAKeyError = "We're sorry, that activation code is invalid. Please contact Belrovel.";
					return;
				}

				goToValidateActivatedEmail(activationCode, null);
				return; // success
			} catch {
			}

			LicenseKey licenseKey = null;
			// Re-entering the displayed key while a license is active just returns to the view.
			// The comparison uses the untrimmed entry.
			if (CurrentLicenseKey == KeyOrCodeEntry && ActiveLicenseKey != null) {
				goToViewCurrentLicense(ActiveLicenseKey.RawKey, ActiveLicenseKey.IsTrial, ActiveLicenseKey.Expiration?.ToString(), RenewLicenseUrl, CurrentLicenseActivationId, CurrentLicenseActivatedUser);
				return;
			}

			try {
				licenseKey = new LicenseKey(KeyOrCodeEntry.Trim());
			} catch (BadKeyException ex) {
				logger.Error(ex, "key or code entry is not an activation code, and is not a license key because {badKeyReason}", ex.Reason);
			} catch (Exception ex) {
				logger.Error(ex, "key or code entry is neither a key nor a code");
			}

			if (licenseKey == null) {
				EnterAKeyError = "We're sorry, that is not a valid license key or activation code. Please double check that you pasted the entire key into the box.";
				return;
			}

			// Keys that report IsActivated are refused on this path.
			if (licenseKey.IsActivated) {
				logger.Error("user entered an already-activated license key");
				EnterAKeyError = "We're sorry, that is not a valid license key or activation code. Please contact Belrovel.";
				return;
			}

			if (!licenseKey.Products.Contains(productInfo.Product)) {
				logger.Error("user entered license key for wrong product");
				EnterAKeyError = "We're sorry, that license key is for a different Belrovel product. Please try another key.";
				return;
			}

			if (licenseKey.IsTrial) {
				if (licenseKey.Expiration != null && licenseKey.Expiration < dependencies.NowUtc) {
					logger.Error("user entered expired trial license key");
					EnterAKeyError = "We're sorry, that trial key is expired. Please purchase a license, or visit belrovel.com for subscription pricing.";
					return;
				}
				// With no earlier key, any unexpired trial is accepted; with one, the trial must
				// allow overwriting.
				if (oldKey != null && !licenseKey.CanOverwriteKey) {
					logger.Error("user entered trial key that cannot overwrite existing key");
					EnterAKeyError = "We're sorry, you cannot begin a new trial. Please purchase a license, or visit belrovel.com for subscription pricing.";
					return;
				}

				overwriteLicenseFile(licenseKey, null, null, null);
				ActiveLicenseKey = licenseKey;
				goToEndOfWorkflow(licenseKey, null, null);
				return; // success
			}

			// An expired non-trial key starts auto-renewal with the name and email read from the
			// file.
			if (licenseKey.Expiration != null && licenseKey.Expiration < dependencies.NowUtc) {
				logger.Error("user entered expired key - attempting auto-renew");
				goToAutoRenewing(licenseKey, storedName, storedEmail);
				return;
			}

			// Keys with NumUsers 0 are stored at once; other keys go to the name and email form
			// pre-filled from the file.
			if (licenseKey.NumUsers == 0) {
				overwriteLicenseFile(licenseKey, null, null, null);
				logger.Verbose("automatic activation of EasyLicense succeeded after auto-renewal");
				ActiveLicenseKey = licenseKey;
				goToEndOfWorkflow(licenseKey, null, null);
			} else {
				goToEnterNameAndEmail(licenseKey, storedName, storedEmail, null);
			}
		}

		/// <summary>
		/// Applies the same checks as the code branch of submitKeyOrCode, but a parse failure shows
		/// a code-specific error instead of trying a license key.
		/// </summary>
		private void submitCode() {
			if (CodeEntry == null || CodeEntry == "") {
				EnterACodeError = "Please enter an activation code.";
				return;
			}

			try {
				var activationCode = new ActivationCode(CodeEntry.Trim());
				if (activationCode.Expiration < dependencies.NowUtc) {
					logger.Debug("user attempted to enter an activation code after it expired on {expiration}", activationCode.Expiration);
					EnterACodeError = "We're sorry, that activation code has expired. Please get a new activation code from Belrovel.";
					return;
				}

				if (!activationCode.LicenseKey.Products.Contains(productInfo.Product)) {
					logger.Error("user entered activation code for wrong product");
					EnterACodeError = "We're sorry, that code is for a different Belrovel product. Please try another key.";
					return;
				}

				if (activationCode.LicenseKey.IsTrial) {
					logger.Error("user entered activation code containing a trial key");
					EnterACodeError = "We're sorry, that activation code is invalid. Please contact Belrovel.";
					return;
				}

				if (activationCode.LicenseKey.Expiration != null && activationCode.LicenseKey.Expiration < dependencies.NowUtc) {
					logger.Error("user entered activation code containing an expired key");
					EnterACodeError = "We're sorry, that activation code is invalid. Please contact Belrovel.";
					return;
				}

				goToValidateActivatedEmail(activationCode, null);
			} catch (BadCodeException ex) {
				logger.Error(ex, "user entered an invalid activation code for reason {reason}", ex.Reason);
				EnterACodeError = "We're sorry, that is not a valid activation code. Please double check that you pasted the entire code into the box.";
			} catch (Exception ex) {
				logger.Error(ex, "user entered an invalid activation code");
				EnterACodeError = "We're sorry, that is not a valid activation code. Please double check that you pasted the entire code into the box.";
			}
		}

		/// <summary>
		/// Requires the entered email to equal the code's email, ignoring case under the current
		/// culture. It then stores the code's key and id with the form name (empty if none) and the
		/// code's email, and ends the workflow.
		/// </summary>
		private void validateEmail() {
			if (string.IsNullOrEmpty(ValidateActivatedEmailEntry)) {
				ValidateActivatedEmailError = "Please enter a valid email address.";
				return;
			}

			if (!string.Equals(ValidateActivatedEmailEntry, codeToValidate?.Email, StringComparison.CurrentCultureIgnoreCase)) {
				logger.Error("email entered by user does not match the email in the activation code");
				ValidateActivatedEmailError = "The entered email does not match the email in the activation code.";
				return;
			}

			if (codeToValidate == null) {
				throw new Exception("codeToValidate null");
			}
			overwriteLicenseFile(codeToValidate.LicenseKey, codeToValidate.Id, NameEntry ?? "", codeToValidate.Email);
			logger.Verbose("manual activation succeeded");
			ActiveLicenseKey = codeToValidate.LicenseKey;
			goToEndOfWorkflow(codeToValidate.LicenseKey, codeToValidate.Id, codeToValidate.Email);
		}

		/// <summary>
		/// Chooses the layout from what is known: with name and email, four fields with the id
		/// possibly empty; with only an id, two fields; otherwise the raw key alone. For example,
		/// key K with a null id, name N and email E becomes "K,,N,E", whose empty second field
		/// means the reader applies the unactivated-key rule unless the key is a trial or has
		/// NumUsers 0 or less.
		/// </summary>
		private void overwriteLicenseFile(LicenseKey key, string activationId, string storedName, string storedEmail) {
			string keyFileContent = storedName != null && storedEmail != null ? string.Join(",", new string[] { key.RawKey, activationId ?? "", storedName, storedEmail }) :
				activationId != null ? string.Join(",", new string[] { key.RawKey, activationId }) :
				key.RawKey;
			// The encoding mirrors the readers, which decode base64 and then UTF-8.
			var base64EncodedKeyFileContent = Convert.ToBase64String(Encoding.UTF8.GetBytes(keyFileContent));
			dependencies.WriteLicenseFile(base64EncodedKeyFileContent);
		}

		/// <summary>
		/// Only these three commands are re-queried; Copy and OpenUrl never change their state.
		/// </summary>
		private void updateCanExecuteCommands() {
			SubmitCommand.SignalCanExecuteChanged();
			CancelCommand.SignalCanExecuteChanged();
			GoToEnterACodeCommand.SignalCanExecuteChanged();
		}

		#region INotifyPropertyChanged boilerplate
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Assigns and notifies even when the value is unchanged; CallerMemberName fills in the
		/// name of the calling property.
		/// </summary>
		private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null) {
			field = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private void SignalDerivedPropertyChanged(string propertyName) {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

		#region ICommand boilerplate
		/// <summary>
		/// A minimal ICommand: a missing can-execute handler means always runnable, and
		/// CanExecuteChanged fires only when SignalCanExecuteChanged is called.
		/// </summary>
		public class DelegateCommand : ICommand {
			public Func<object, bool> CanExecuteHandler { get; set; }
			public Action<object> ExecuteHandler { get; set; }
			public event EventHandler CanExecuteChanged;

			public bool CanExecute(object parameter) {
				return CanExecuteHandler == null ? true : CanExecuteHandler(parameter);
			}

			public void Execute(object parameter) {
				ExecuteHandler?.Invoke(parameter);
			}

			public void SignalCanExecuteChanged() {
				CanExecuteChanged?.Invoke(this, new EventArgs());
			}
		}

		/// <summary>
		/// Wraps a parameterless action and ignores the command parameter.
		/// </summary>
		private DelegateCommand Command(Action execute) {
			return new DelegateCommand {
				ExecuteHandler = _ => execute()
			};
		}

		/// <summary>
		/// Passes the command parameter straight to the action, as the copy and open-url commands
		/// need.
		/// </summary>
		private DelegateCommand Command(Action<object> execute) {
			return new DelegateCommand {
				ExecuteHandler = execute
			};
		}

		/// <summary>
		/// The only overload with a can-execute predicate; SubmitCommand uses it.
		/// </summary>
		private DelegateCommand Command(Func<object, bool> canExecute, Action<object> execute) {
			return new DelegateCommand {
				CanExecuteHandler = canExecute,
				ExecuteHandler = execute
			};
		}
		#endregion

		/// <summary>
		/// Stores the reply even when the request failed and only logs the error, so
		/// goToViewCurrentLicense decides from the reply's ReturnCode.
		/// </summary>
		private async Task getSubInfo(CancellationToken token, string key) {
			getSubInfoResult = await dependencies.PostToWasKeyRenewed(key, token);
			if (getSubInfoResult.RequestError != null) {
				logger.Error(getSubInfoResult.RequestError, "request to wasKeyRenewed failed");
			}
		}
	}
}
