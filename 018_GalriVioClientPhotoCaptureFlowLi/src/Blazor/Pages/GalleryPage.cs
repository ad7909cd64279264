namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Pages;

/// <summary>
/// Ortak Blazor galeri — artık SharingLibrary.UI.MAUI üzerinden.
/// Eski DI kaydı <c>GalleryPageViewModel</c> yerine <c>EventGalleryPageViewModel</c> kullanılmalı.
/// </summary>
[Obsolete("EventGalleryPage kullanin (GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.Pages). ViewModel kaydi: EventGalleryPageViewModel.")]
public class GalleryPage : GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.Pages.EventGalleryPage;
