namespace GalriVio.RemoteControlLibrary.Core.Enums;

/// <summary>Which media flow applies: a still photo or a video clip.</summary>
public enum RemoteMediaType
{
	Image,
	Video
}

/// <summary>Which media guests/shared uploads may send: bitwise so control and shared events
/// use the same limit model (one file cap, shared routes additionally distinct-guest capped).</summary>
[Flags]
public enum RemoteMediaKinds
{
	/// <summary>
	/// Photo | Video is 3, meaning both are allowed; None allows nothing.
	/// </summary>
	None = 0,
	Photo = 1,
	Video = 2
}
