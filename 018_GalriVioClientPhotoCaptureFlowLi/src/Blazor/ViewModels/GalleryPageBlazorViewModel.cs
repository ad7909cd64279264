using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers;
using GalriVio.Client.InAppLibrary.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Data.Interfaces;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.ViewModels
{
    /// <summary>
    /// <para>
    /// Eski (legacy) paylaşım galerisi ViewModel'i.
    /// </para>
    /// <para>
    /// Davranışın tamamı <see cref="GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.ViewModels.EventGalleryPageViewModel"/>
    /// ana etkinlik galerisinden gelir; bu sınıf geriye uyumluluk için ayrı bir tip olarak sunulur.
    /// </para>
    /// </summary>
    [Obsolete("EventGalleryPageViewModel kullanin (GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.ViewModels).")]
    public class GalleryPageBlazorViewModel
        : GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.ViewModels.EventGalleryPageViewModel
    {
        /// <summary>Yeni bir <see cref="GalleryPageBlazorViewModel"/> oluşturur.</summary>
        public GalleryPageBlazorViewModel(
            BlazorMediaHelperService mediaHelper,
            ISettingsService settingsService,
            ISharingGallery gallery,
            EventManagementService eventManagementService,
            ISharingPolicy policy,
            IGuestTexts texts,
            IAppTelemetry telemetry,
            FileTypeMauiMapper? fileTypeMapper = null,
            BlazorMediaHelperService? mediaServer = null)
            : base(mediaHelper, settingsService, gallery, eventManagementService,
                policy, texts, telemetry, fileTypeMapper, mediaServer)
        {
        }
    }
}
