/*
 * Keeps the ConfirmModal name as an empty, obsolete subclass of GalleryConfirmModal, adding no
 * behavior.
 */
namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Components
{
    [System.Obsolete("GalleryConfirmModal kullanin (GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.Components).")]
    public class ConfirmModal : GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.Components.GalleryConfirmModal
    {
    }
}
