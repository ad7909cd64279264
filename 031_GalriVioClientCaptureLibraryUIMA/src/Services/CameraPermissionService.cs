/*
 * Works out camera and microphone access for a Windows app from the platform's capability status
 * and turns it into a CameraPermissionState. RequestCameraPermissionAsync reads a combined status
 * from CheckEffectiveAccess. If the status says a prompt is needed, it asks once on the main
 * thread and reads the status again. On success it clears the prompt suppression, and otherwise it
 * may show a denied warning through the optional notifier. The packaged-app check is cached in
 * shared static state, so it runs at most once per process.
 */
using System;
using System.Threading.Tasks;
using GalriVio.Client.CaptureLibrary.Diagnostics;
using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Helpers;
using GalriVio.Client.CommonLibrary.Interfaces;
using Microsoft.Maui.ApplicationModel;
using Windows.Security.Authorization.AppCapabilityAccess;
namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Services
{
    /// <summary>
    /// Windows-specific camera permission service
    /// </summary>
    public sealed partial class CameraPermissionService : ICameraPermissionService
    {
        /// <summary>
        /// Both names are checked one by one and also requested together in a single call.
        /// </summary>
        private static readonly string[] RequiredCapabilities =
        [
            "webcam",
            "microphone",
        ];

        public CameraPermissionService(IUserDialogNotifier? userDialogNotifier = null)
        {
            _userDialogNotifier = userDialogNotifier;
        }

        public Task<bool> EnsureCameraPermissionAsync()
        {
            return Task.FromResult(true);
        }

        public async Task<CameraPermissionState> RequestCameraPermissionAsync(bool showDeniedWarning = true, bool userInitiated = false)
        {
            // A null status means the app is unpackaged or no capability gave a usable answer, and
            // it counts as granted just like Allowed.
            var access = CheckEffectiveAccess();
            if (access is null or AppCapabilityAccessStatus.Allowed)
            {
                CameraPermissionPrompt.ResetSuppression();
                return CameraPermissionState.Granted;
            }

            if (access == AppCapabilityAccessStatus.UserPromptRequired)
            {
                await TryRequestAccessAsync();
                // The status is read again because the result of the request call is discarded.
                access = CheckEffectiveAccess();
                if (access is null or AppCapabilityAccessStatus.Allowed)
                {
                    CameraPermissionPrompt.ResetSuppression();
                    return CameraPermissionState.Granted;
                }
            }

            // A status still showing UserPromptRequired after the request counts as Denied, and
            // any other unexpected status maps to Unknown.
            var state = access is AppCapabilityAccessStatus.UserPromptRequired or AppCapabilityAccessStatus.DeniedBySystem or AppCapabilityAccessStatus.DeniedByUser
                ? CameraPermissionState.Denied
                : CameraPermissionState.Unknown;

            if (showDeniedWarning)
            {
                CameraPermissionPrompt.ShowDeniedWarning(_userDialogNotifier, state, userInitiated);
            }

            return state;
        }

        /// <summary>
        /// The most restrictive status wins. A system or user denial returns at once,
        /// UserPromptRequired replaces any earlier status, and any other status is kept only if
        /// nothing was recorded before. For example, webcam Allowed with microphone
        /// UserPromptRequired gives UserPromptRequired.
        /// </summary>
        private static AppCapabilityAccessStatus? CheckEffectiveAccess()
        {
            if (!IsPackagedApp())
                return null;

            AppCapabilityAccessStatus? deniedSeen = null;

            foreach (var name in RequiredCapabilities)
            {
                var status = CheckAccess(name);
                // Capabilities that fail to resolve or aren't declared in the manifest are
                // skipped, so they never block access.
                if (status is null || status == AppCapabilityAccessStatus.NotDeclaredByApp)
                    continue;

                if (status is AppCapabilityAccessStatus.DeniedBySystem or AppCapabilityAccessStatus.DeniedByUser)
                    return status;

                if (status == AppCapabilityAccessStatus.UserPromptRequired)
                    deniedSeen = status;
                else if (deniedSeen is null)
                    deniedSeen = status;
            }

            return deniedSeen;
        }

        private static bool IsPackagedApp()
        {
            if (_isPackaged.HasValue)
                return _isPackaged.Value;

            try
            {
                // Reading the package identity throws when the process has no package, and that
                // exception is the signal for false.
                _ = Windows.ApplicationModel.Package.Current.Id;
                _isPackaged = true;
            }
            catch
            {
                _isPackaged = false;
            }

            return _isPackaged.Value;
        }

        private static AppCapabilityAccessStatus? CheckAccess(string capabilityName)
        {
            try
            {
                var capability = AppCapability.Create(capabilityName);
                // Any failure in creating or checking the capability becomes null, which the
                // caller skips.
                return capability?.CheckAccess();
            }
            catch
            {
                return null;
            }
        }

        private static async Task TryRequestAccessAsync()
        {
            try
            {
                // Exceptions are logged and swallowed, and the caller's re-check decides the
                // outcome.
                await MainThread.InvokeOnMainThreadAsync(() =>
                    AppCapability.RequestAccessForCapabilitiesAsync(RequiredCapabilities).AsTask());
            }
            catch (Exception ex)
            {
                CameraLogHub.Log($"[CameraPermission] RequestAccessForCapabilitiesAsync failed: {ex.GetType().Name}: {ex.Message}");
            }
        }
    }
}
