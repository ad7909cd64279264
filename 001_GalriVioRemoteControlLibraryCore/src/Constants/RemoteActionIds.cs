using GalriVio.RemoteControlLibrary.Core.Enums;

namespace GalriVio.RemoteControlLibrary.Core.Constants;

/// <summary>
/// Well-known action-id CONVENTIONS — the contract between providers and the
/// universal remote client. A provider opts into remote control by emitting the
/// conventions below; unknown actions only ride along as generic buttons.
/// </summary>
public static class RemoteActionIds
{
	/// <summary>
	/// One option of the current list selection. Args[<see cref="ChoiceIdArg"/>]
	/// names the option id to select.
	/// </summary>
	public const string Choice = "choice";

	/// <summary>
	/// Data-form provider, primary action, enabled when the device-side fields are
	/// complete. Args are field values keyed by field Id, in the provider schema's
	/// field order.
	/// </summary>
	public const string SubmitFields = "submitFields";

	/// <summary>The <see cref="Choice"/> action's Args key naming the option id to select.</summary>
	public const string ChoiceIdArg = "id";
}
