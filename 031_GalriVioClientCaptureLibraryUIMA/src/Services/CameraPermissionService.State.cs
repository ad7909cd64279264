using GalriVio.Client.CommonLibrary.Interfaces;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Services
{
    /// <summary>
    /// State of <see cref="CameraPermissionService"/>: the dialog notifier it was given and the
    /// cached answer to "is this a packaged app".
    /// </summary>
    public sealed partial class CameraPermissionService
    {
        private readonly IUserDialogNotifier? _userDialogNotifier;
        private static bool? _isPackaged;
    }
}
