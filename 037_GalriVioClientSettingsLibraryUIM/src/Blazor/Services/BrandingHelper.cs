using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Services;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.WhiteLabelingLibrary.Services;
using GalriVio.Client.WhiteLabelingLibrary.UI.MAUI.Services;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;

/// <summary>Eski tür: WhiteLabelingLibrary'deki BrandingHelper'a yönlendirir.</summary>
[Obsolete("WhiteLabelingLibrary.UI.MAUI.Services.BrandingHelper kullanın; kayıt AddWhiteLabelingUi() ile.")]
public class BrandingHelper(WhiteLabelService whiteLabel, IAuthReadOnly auth, ImageProcessorLocalService imageService, FoundationLibrary.UI.MAUI.Blazor.Services.BlazorMediaHelperService mediaServer, IAuthService authService = null)
    : GalriVio.Client.WhiteLabelingLibrary.UI.MAUI.Services.BrandingHelper(whiteLabel, auth, imageService, mediaServer, authService);
