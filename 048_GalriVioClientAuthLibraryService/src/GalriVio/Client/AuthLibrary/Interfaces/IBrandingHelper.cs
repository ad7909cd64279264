using GalriVio.Client.AuthLibrary.Enums;

namespace GalriVio.Client.AuthLibrary.Interfaces
{
    /// <summary>
    /// White-label branding as the screens use it: the logo to show and the brand's texts and
    /// colours, each null when the brand sets none.
    /// </summary>
    public interface IBrandingHelper
    {
        /// <summary>Raised when the branding changed and logos and colours should be read again.</summary>
        event EventHandler? BrandingChanged;

        string ResolveLogoSrc(LogoUsage usage, LogoOrientation orient, string? eventLogoSrc = null);

        string? GetAppName();

        string? GetPrimaryTextColor();

        string? GetButtonBackgroundColor();

        string? GetButtonTextColor();
    }
}
