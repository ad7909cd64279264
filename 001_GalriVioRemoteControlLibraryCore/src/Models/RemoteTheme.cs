#region

using GalriVio.RemoteControlLibrary.Core.Enums;

#endregion

namespace GalriVio.RemoteControlLibrary.Core.Models;

/// <summary>
/// Theme summary sent with KioskState; remote clients use it to style their UI.
/// Extra colors are additive and omittable, so unknown strings are ignored.
/// </summary>
public class RemoteTheme
{
	public string? BackgroundCss { get; set; }

	public string? ButtonBackgroundCss { get; set; }

	public string? ButtonTextColor { get; set; }

	public string? PrimaryColor { get; set; }

	public string? SecondaryColor { get; set; }

	public string? TextColor { get; set; }

	/// <summary>Logo CloudId for the guest header, or null / empty for the default photoshare mark.</summary>
	public string? LogoCloudId { get; set; } = null;

	public string? BackgroundMediaCloudId { get; set; } = null;

	/// <summary>
	/// Only matters when BackgroundMediaCloudId is set. It tells the remote whether to treat that
	/// media as a video.
	/// </summary>
	public RemoteMediaType BackgroundMediaType { get; set; } = RemoteMediaType.Image;

	/// <summary>
	/// Null leaves the opacity to the remote.
	/// </summary>
	public double? BackgroundOpacity { get; set; } = null;

	public bool BackgroundIsSample { get; set; } = false;

	public string? TitleCss { get; set; } = null;

	public RemoteModeButtonShape ModeButtonShape { get; set; } = RemoteModeButtonShape.Circle;

	public RemoteModeButtonStyle ModeButtonStyle { get; set; } = RemoteModeButtonStyle.Outline;

	public string? ModeButtonBackgroundCss { get; set; } = null;

	public string? ModeButtonBorderColor { get; set; } = null;

	public string? ModeButtonIconColor { get; set; } = null;

	public string? ModeButtonLabelColor { get; set; } = null;

	/// <summary>
	/// Nullable so unset can be told apart from an explicit false.
	/// </summary>
	public bool? ModeButtonShowLabels { get; set; } = null;
}
