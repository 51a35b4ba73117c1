/*
 * Lists the screens a licensing flow can show, from the current license onward.
 */
namespace KeyLibrary.New {
	public enum LicensingScreens {
		ViewCurrentLicense,
		EnterAKey,
		AutoRenewing,
		AutoRenewalFailed,
		EnterNameAndEmail,
		Activating,
		AutomaticActivationFailed,
		EnterACode,
		ValidateActivatedEmail,
		PleaseContactBelrovel
	}
}
