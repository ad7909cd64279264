/*
 * Exposes the auth service as the app-information host. The app-info version from each completed
 * status check is raised as AppInfoVersionReported, as null when the status is null. Force-update
 * requests pass straight through to the auth service.
 */
using System;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AppInformationLibrary.Models;
using GalriVio.Client.AuthLibrary.Interfaces;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Services
{
    /// <summary>
    /// Adapts <see cref="IAuthService"/> → <see cref="IAppInfoHost"/> for AppInformationLibrary.
    /// </summary>
    public sealed class AuthAppInfoHostAdapter : IAppInfoHost
    {
        private readonly IAuthService _auth;

        public AuthAppInfoHostAdapter(IAuthService auth)
        {
            _auth = auth;
            _auth.StatusCheckCompleted += (_, status) =>
                AppInfoVersionReported?.Invoke(this, status?.AppInfoVersion);
        }

        public event EventHandler<string?>? AppInfoVersionReported;

        public void RequestForceUpdate() => _auth.RequestForceUpdate();
    }
}
