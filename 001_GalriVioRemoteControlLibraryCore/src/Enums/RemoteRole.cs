namespace GalriVio.RemoteControlLibrary.Core.Enums;

/// <summary>Who may execute an action: a guest on their own phone, or the operator.</summary>
public enum RemoteRole
{
	/// <summary>
	/// Value 0, so a role left unset reads as Guest.
	/// </summary>
	Guest,

	Operator
}
