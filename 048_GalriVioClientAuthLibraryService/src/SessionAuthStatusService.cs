/*
 * Watches the signed-in session and ends it when the server or a local expiry says it is no longer
 * valid. The constructor starts a background loop that, while logged in, calls the auth service's
 * status check every five minutes. That loop logs out on token, package or user errors, and tries
 * a token refresh first when an extra seat expired and a base plan is required. Between polls, two
 * handlers react to the TemporaryCapacityLimit expiry and to rejected support sessions. Every path
 * logs out through IAuthService and then shows an error or info dialog through
 * IUserDialogNotifier.
 */
using System.Diagnostics;
using GalriVio.AuthLibrary.Core.Enums;
using GalriVio.AuthLibrary.Core.Models.Api;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.BaseClassLibrary.Core.Extensions;
using Microsoft.Extensions.Logging;

namespace GalriVio.Client.AuthLibrary.Services
{
    public class SessionAuthStatusService : ISessionAuthStatusService
    {
        private readonly ILogger<SessionAuthStatusService> _logger;
        private readonly IUserDialogNotifier _userDialogNotifier;
        private readonly TimeSpan _checkInterval = TimeSpan.FromMinutes(5);
        /// <summary>
        /// The login state seen on the previous pass; it starts false, so the first logged-in pass
        /// only records true and raises nothing.
        /// </summary>
        private bool _previousLoggedInStatus;

        public bool IsLoggedIn => _authService.IsLoggedin;
        public bool IsStartedWorking { get; private set; }
        public event EventHandler<bool>? SessionLoggedOut;
        private readonly IAuthService _authService;
        private CancellationTokenSource? _cts;
        /// <summary>
        /// Environment.TickCount64 value, in milliseconds, of the last info dialog; it is read and
        /// written with Interlocked because the handler can run on several threads.
        /// </summary>
        private long _lastSupportNoticeTicks;

        public SessionAuthStatusService(ILogger<SessionAuthStatusService> logger,
            IAuthService authService, IUserDialogNotifier userDialogNotifier)
        {
            _logger = logger;
            _authService = authService;
            _userDialogNotifier = userDialogNotifier;

            _cts = new CancellationTokenSource();
            // Polling begins as soon as the service is constructed, on a thread-pool thread, so no
            // separate start call is needed.
            _ = Task.Run(async () => await StartAsync(_cts.Token));

            // Ek koltuk süresi dolduğunda oturum kapatılır
            TemporaryCapacityLimit.Expired += OnSeatPassExpired;

            // Destek oturumu reddedildiğinde kullanıcı bilgilendirilir
            _authService.SupportSessionRejected += OnSupportSessionRejected;
        }

        /// <summary>
        /// Cihaz banlıysa oturum kapatılır ve hata gösterilir; diğer kodlarda
        /// bilgi mesajı gösterilir.
        /// </summary>
        private async void OnSupportSessionRejected(int code, string? message)
        {
            // The method is async void, so the raiser cannot await or observe its exceptions;
            // every failure is caught and only traced.
            try
            {
                var result = (AuthResultCode)code;

                if (result == AuthResultCode.SupportSessionDeviceBanned)
                {
                    // If the session is already gone, the ban produces neither a second logout nor
                    // a dialog.
                    if (!_authService.IsLoggedin) return;
                    await _authService.LogoutAsync();
                    await _userDialogNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Error,
                        string.IsNullOrWhiteSpace(message) ? result.DisplayName() : message, result.DisplayName());
                    return;
                }

                // Bilgi mesajı en fazla 15 saniyede bir gösterilir
                var now = Environment.TickCount64;
                // Example: the last notice was at tick 100000; a rejection at 110000 gives 10000 <
                // 15000 and is dropped, and one at 116000 is shown and becomes the new stamp.
                if (now - Interlocked.Read(ref _lastSupportNoticeTicks) < 15_000) return;
                Interlocked.Exchange(ref _lastSupportNoticeTicks, now);
                await _userDialogNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Info,
                    string.IsNullOrWhiteSpace(message) ? result.DisplayName() : message, result.DisplayName());
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"[SUPPORTSESSION] mesaj gosterilemedi: {ex.GetType().Name}");
            }
        }

        /// <summary>
        /// Ek koltuk süresi dolduğunda periyodik kontrolü beklemeden
        /// sunucuya sorar; oturum geçerli değilse çıkış yapar ve dialog gösterir.
        /// </summary>
        private async void OnSeatPassExpired()
        {
            // This runs on the thread that raised TemporaryCapacityLimit.Expired, which is a
            // thread-pool or timer thread, not the UI thread.
            try
            {
                if (!_authService.IsLoggedin) return;

                StatusCheckResponse? status = null;
                try
                {
                    // A throw leaves status null, which below counts as not valid, so an
                    // unreachable server still ends the session.
                    status = await _authService.StatusCheckAsync();
                }
                catch
                {
                    /* sunucuya ulaşılamazsa oturum yine kapatılır */
                }

                // Sunucu oturumu hâlâ geçerli sayıyorsa çıkış yapılmaz
                if (status?.Success == true) return;
                // The status await gives other paths, such as the periodic loop, time to log out
                // first; checking again avoids a second logout and a duplicate dialog.
                if (!_authService.IsLoggedin) return;

                await _authService.LogoutAsync();
                // Without a server answer, the dialog falls back to the AdditionalSeatExpired code
                // and its display name.
                var result = status?.ResultCode ?? AuthResultCode.AdditionalSeatExpired;
                await _userDialogNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Error,
                    string.IsNullOrWhiteSpace(status?.Message) ? AuthResultCode.AdditionalSeatExpired.DisplayName() : status.Message,
                    result.DisplayName());
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"[SEATPASS] cikis yapilamadi: {ex.GetType().Name}");
            }
        }

        /// <summary>
        /// Oturum durumunu periyodik olarak kontrol eder.
        /// </summary>
        private async Task StartAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("İnternet bağlantı kontrol servisi başlatıldı. Kontrol aralığı: {Interval}", _checkInterval);

            while (!stoppingToken.IsCancellationRequested)
            {
                if (_authService.IsLoggedin)
                {
                    try
                    {
                        var statusResponse = await _authService.StatusCheckAsync();
                        // Set only after a status response arrives, so it stays false while every
                        // check throws or while nobody is logged in.
                        IsStartedWorking = true;

                        switch (statusResponse.ResultCode)
                        {
                            case AuthResultCode.InvalidToken:
                            case AuthResultCode.PackageNotAuthorized:
                            case AuthResultCode.UserNotFound:
                                {
                                    if (_authService.IsLoggedin)
                                    {
                                        await _authService.LogoutAsync();
                                        await _userDialogNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Error, statusResponse.Message, statusResponse.ResultCode.DisplayName());
                                    }
                                    break;
                                }
                            case AuthResultCode.AdditionalSeatExpiredBasePlanRequired:
                                {
                                    // Logout follows only a refresh that failed for a
                                    // non-transient reason; a transient failure keeps the session,
                                    // and the next pass five minutes later checks again.
                                    if (!(await _authService.RefreshTokenAsync()).Success
                                        && !_authService.LastRefreshFailedTransiently)
                                    {
                                        await _authService.LogoutAsync();
                                        await _userDialogNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Error, statusResponse.Message, statusResponse.ResultCode.DisplayName());
                                    }
                                    break;
                                }
                        }

                        // SessionLoggedOut fires only on a true-to-false change seen inside this
                        // logged-in branch, for example right after one of the logouts above.
                        if (_previousLoggedInStatus != IsLoggedIn)
                        {
                            _previousLoggedInStatus = IsLoggedIn;
                            if (!IsLoggedIn && SessionLoggedOut is not null)
                            {
                                SessionLoggedOut(this, IsLoggedIn);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "İnternet bağlantısı kontrolü sırasında hata oluştu");
                    }
                }

                // Cancelling the token makes this delay throw outside the try block, which ends
                // the loop.
                await Task.Delay(_checkInterval, stoppingToken);
            }
        }
    }
}
