/*
 * Registered as a MAUI initialize service that covers products whose navigation ignores
 * force-update. It subscribes to the auth service's ForceUpdateRequired event and replays it if an
 * update is already pending. When the registered navigation service is not a
 * SecureNavigationServiceBase, it replaces the first window's page with AuthShell in update mode.
 * An Interlocked flag lets only the first event per instance schedule the page. A background loop
 * polls until a window exists.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.UI.MAUI.Pages;
using GalriVio.Client.CommonLibrary.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Services
{
    // Urunun gezinmesi guncelleme zorlamasini dinlemiyorsa AuthShell(forceUpdate) sayfasini acar.
    internal sealed class ForceUpdateFallback : IMauiInitializeService
    {
        /// <summary>
        /// Set in Initialize. The handler does nothing while this is still null.
        /// </summary>
        private IServiceProvider _services;
        /// <summary>
        /// 0 until the page is scheduled, then 1. It is changed only through Interlocked.Exchange.
        /// </summary>
        private int _shown;

        public void Initialize(IServiceProvider services)
        {
            _services = services;

            var auth = services.GetService<IAuthService>();
            if (auth == null)
            {
                return;
            }

            auth.ForceUpdateRequired += OnForceUpdateRequired;

            // The event may have fired before the subscription, so a pending update is handled
            // right away.
            if (auth.IsForceUpdatePending)
            {
                OnForceUpdateRequired();
            }
        }

        private void OnForceUpdateRequired()
        {
            var services = _services;
            if (services == null)
            {
                return;
            }

            // A SecureNavigationServiceBase is treated as handling the event itself, so the
            // fallback does nothing.
            if (services.GetService<ISecureNavigationService>() is SecureNavigationServiceBase)
            {
                return;
            }

            // Exchange returns the previous value, so every event after the first returns here.
            if (Interlocked.Exchange(ref _shown, 1) == 1)
            {
                return;
            }

            Trace.WriteLine("[ForceUpdate] fallback — urunun gezinmesi olayi dinlemiyor, AuthShell(forceUpdate) aciliyor");
            // Fire-and-forget: the returned task is discarded and nothing observes its exceptions.
            _ = ShowWhenWindowReadyAsync();
        }

        // Pencere olusana kadar en fazla 60 saniye, saniyede bir dener.
        private static async Task ShowWhenWindowReadyAsync()
        {
            for (int attempt = 0; attempt < 60; attempt++)
            {
                // The window check and page swap run on the UI thread, as MAUI UI objects require.
                // Example: a window that appears about 3 seconds in is found on the fourth
                // attempt.
                bool ready = await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    var window = Application.Current?.Windows?.FirstOrDefault();
                    if (window == null)
                    {
                        return false;
                    }

                    window.Page = new AuthShell(forceUpdate: true);
                    return true;
                });

                if (ready)
                {
                    return;
                }

                await Task.Delay(TimeSpan.FromSeconds(1));
            }

            Trace.WriteLine("[ForceUpdate] fallback — 60 sn icinde pencere olusmadi, guncelleme sayfasi acilamadi");
        }
    }
}
