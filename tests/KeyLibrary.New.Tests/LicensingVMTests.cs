/*
 * Drives LicensingVM through startup, workflow entry, key and code submission and cancel against a
 * FakeHost, then checks screen, header, instruction and error text. xUnit makes a new instance per
 * test, so host, vm and the completion counter start fresh, and every test calls Init or
 * EnterWorkflow before reading screens or commands. assertNothingLicensed ties the checks
 * together: no active key, nothing written, no server call and no completion.
 */
using System;
using System.Text;
using Xunit;

namespace KeyLibrary.New.Tests {
	// No key or code can be verified here, so every test shows the workflow refusing and staying on its entry screens.
	public class LicensingVMTests {
		/// <summary>
		/// Whole messages shown for a refused key and a refused code; tests compare the full
		/// strings.
		/// </summary>
		private const string NotAKey = "We're sorry, that is not a valid license key or activation code. Please double check that you pasted the entire key into the box.";
		private const string NotACode = "We're sorry, that is not a valid activation code. Please double check that you pasted the entire code into the box.";
		private const string Welcome = "Welcome to Test Product!";
		private const string SomeKey = "ABCDE-FGHIJ-KLMNO-PQRST"; // shaped like a key; nothing can verify it
		private readonly FakeHost host = new FakeHost();
		private readonly LicensingVM vm;
		/// <summary>
		/// Number of times the completion callback passed to the constructor has run.
		/// </summary>
		private int completed;

		public LicensingVMTests() {
			// The logger is Serilog's no-op Logger.None; the callback only increments completed.
			vm = new LicensingVM(new ProductInfo { Product = "test", ProductDisplayName = "Test Product" }, host, Serilog.Core.Logger.None, first => completed++);
		}

		/// <summary>
		/// Base64 of the text's UTF-8 bytes, the form the licence file is read in.
		/// </summary>
		private static string file(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

		// Also the completion callback's test: it is never called without a verified licence.
		private void assertNothingLicensed() {
			Assert.False(vm.IsActiveLicense);
			Assert.Null(vm.ActiveLicenseKey);
			Assert.Empty(host.Written);
			Assert.Equal(0, host.ServerCalls);
			Assert.Equal(0, completed);
		}

		[Theory]
		[InlineData(null, false)] // no licence file
		[InlineData("%%% not base64", false)] // corrupt file
		[InlineData(SomeKey + ",A1,User,user@example.com", true)] // a key that can't be verified
		public void StartUpCheck_WithoutAVerifiedKey_FindsNoActiveLicence(string text, bool encode) {
			// With encode false the text is stored raw, which covers both the missing file (null)
			// and the non-base64 one.
			host.LicenceFile = encode ? file(text) : text;
			vm.Init();
			assertNothingLicensed();
			Assert.Null(vm.CurrentLicenseKey);
		}

		[Fact]
		public void WorkflowEntry_NoLicenceFile_AsksForAKey() {
			vm.EnterWorkflow();
			Assert.Equal(LicensingScreens.EnterAKey, vm.Screen);
			Assert.Equal(Welcome, vm.EnterAKeyHeader);
			Assert.Equal("Please enter your license key (or activation code):", vm.EnterAKeyInstructions);
			Assert.Null(vm.EnterAKeyError);
			// Submit stays disabled while the entry is empty.
			Assert.False(vm.SubmitCommand.CanExecute(null));
			assertNothingLicensed();
		}

		[Theory]
		[InlineData("", "Please enter a license key or activation code.")]
		[InlineData(null, null)]
		public void KeyOrCodeEntry_FromExternalSource_IsSubmittedOnce(string external, string error) {
			// The external value is placed in the entry once: an empty string is submitted and
			// draws the empty-entry message, while null leaves the entry empty with no error.
			host.External = external;
			vm.EnterWorkflow();
			Assert.Equal(1, host.ExternalCalls);
			Assert.Equal(LicensingScreens.EnterAKey, vm.Screen);
			Assert.Equal(external, vm.KeyOrCodeEntry);
			Assert.Equal(error, vm.EnterAKeyError);
			assertNothingLicensed();
		}

		[Fact]
		public void KeyOrCodeEntry_ExternalSourceFails_StillAsksForAKey() {
			host.ExternalThrows = true;
			vm.EnterWorkflow();
			Assert.Equal(LicensingScreens.EnterAKey, vm.Screen);
			Assert.Null(vm.EnterAKeyError);
		}

		[Fact]
		public void KeyOrCodeEntry_FromClipboard_JunkIsNotPreFilled() {
			// A key-shaped clipboard value, padded with whitespace, pre-fills neither the key
			// entry nor the code entry.
			host.Clipboard = "  " + SomeKey + "\n";
			vm.EnterWorkflow();
			Assert.Null(vm.KeyOrCodeEntry);
			vm.GoToEnterACodeCommand.Execute(null);
			Assert.Null(vm.CodeEntry);
		}

		[Fact]
		public void Trial_TypedKeyThatCannotBeVerified_StartsNoTrial() {
			vm.EnterWorkflow();
			vm.KeyOrCodeEntry = SomeKey;
			// Submit becomes available once the entry holds text, yet the unverifiable key leaves
			// the screen unchanged, shows NotAKey and asks for no name.
			Assert.True(vm.SubmitCommand.CanExecute(null));
			vm.SubmitCommand.Execute(null);
			Assert.Equal(LicensingScreens.EnterAKey, vm.Screen);
			Assert.Equal(NotAKey, vm.EnterAKeyError);
			Assert.Null(vm.NameEntry);
			assertNothingLicensed();
		}

		[Fact]
		public void OnlineActivationAutoRenewAndCurrentLicenceView_StoredKeyThatCannotBeVerified_IsNeitherActivatedRenewedNorShown() {
			// A stored key that cannot be verified does not take the workflow past the key screen
			// or show expiry text.
			host.LicenceFile = file(SomeKey + ",A1,User,user@example.com");
			vm.EnterWorkflow();
			Assert.Equal(LicensingScreens.EnterAKey, vm.Screen);
			Assert.Equal(Welcome, vm.EnterAKeyHeader);
			Assert.Null(vm.NameEntry);
			Assert.Null(vm.CurrentLicenseExpirationText);
			assertNothingLicensed();
		}

		[Fact]
		public void OfflineActivationCode_CodeThatCannotBeVerified_IsRefused() {
			vm.EnterWorkflow();
			vm.GoToEnterACodeCommand.Execute(null);
			Assert.Equal(LicensingScreens.EnterACode, vm.Screen);
			Assert.Equal("License Activation", vm.EnterACodeHeader);
			Assert.Equal("Please enter the activation code you received:", vm.EnterACodeInstructions);
			Assert.False(vm.SubmitCommand.CanExecute(null));
			vm.CodeEntry = SomeKey;
			vm.SubmitCommand.Execute(null);
			Assert.Equal(LicensingScreens.EnterACode, vm.Screen);
			Assert.Equal(NotACode, vm.EnterACodeError);
			assertNothingLicensed();
		}

		[Fact]
		public void Cancel_OnTheEntryScreens_KeepsTheScreenAndTheEntry() {
			vm.EnterWorkflow();
			vm.KeyOrCodeEntry = SomeKey;
			// Cancel on an entry screen neither clears the typed key nor changes the screen.
			vm.CancelCommand.Execute(null);
			Assert.Equal(LicensingScreens.EnterAKey, vm.Screen);
			Assert.Equal(SomeKey, vm.KeyOrCodeEntry);
			vm.GoToEnterACodeCommand.Execute(null);
			vm.CancelCommand.Execute(null);
			Assert.Equal(LicensingScreens.EnterACode, vm.Screen);
		}

		[Fact]
		public void Submit_EmptyEntry_AsksForIt() {
			vm.EnterWorkflow();
			// The key screen and the code screen give different empty-entry messages.
			vm.SubmitCommand.Execute(null);
			Assert.Equal("Please enter a license key or activation code.", vm.EnterAKeyError);
			vm.GoToEnterACodeCommand.Execute(null);
			vm.SubmitCommand.Execute(null);
			Assert.Equal("Please enter an activation code.", vm.EnterACodeError);
		}
	}
}
