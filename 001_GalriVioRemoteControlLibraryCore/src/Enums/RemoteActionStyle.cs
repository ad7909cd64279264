namespace GalriVio.RemoteControlLibrary.Core.Enums;

/// <summary>Visual weight of an action button.</summary>
public enum RemoteActionStyle
{
	Primary,
	Secondary,
	/// <summary>
	/// Explicit 2 matches the implicit numbering after Primary 0 and Secondary 1.
	/// </summary>
	Danger = 2,
	Ghost,
	Flow,
	Host,
	Outline,
	Tile,
	Default
}
