namespace GalriVio.RemoteControlLibrary.Core.Models;

/// <summary>Kiosk mode toggle shape for remote guest UI.</summary>
public enum RemoteModeButtonShape
{
	/// <summary>
	/// The first values, Circle and Outline, are the RemoteTheme defaults.
	/// </summary>
	Circle,
	Square,
	Pill
}

/// <summary>Kiosk mode toggle chrome for remote guest UI.</summary>
public enum RemoteModeButtonStyle
{
	Outline,
	Fill,
	IconOnly
}
