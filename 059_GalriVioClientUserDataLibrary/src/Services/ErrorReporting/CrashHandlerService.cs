/*
 * Crash capture and delivery are split into two paths that meet only in the local crash
 * repository. HandleGlobalException builds an entity from the exception plus device and app
 * identity and inserts it, swallowing any failure. A login event, or a direct call, starts
 * SendStoredCrashesAsync, which takes a non-waiting semaphore so only one round runs at a time.
 * Each round reads every stored entry, passes the whole list to the error reporter once, then
 * posts the entries one by one. Only entries that the server answers with Success are deleted; any
 * others stay for a later round.
 */
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Interfaces.ErrorReporting;
using GalriVio.Client.UserDataLibrary.Models.Entities;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.UserDataLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.Api;
using GalriVio.UserDataLibrary.Core.Models.Api.AppCrashLog;
using System;
using System.Diagnostics;
using System.Text.Json;
using System.Threading.Tasks;
using Trace = System.Diagnostics.Trace;

namespace GalriVio.Client.UserDataLibrary.Services.ErrorReporting
{
    /// <summary>
    /// Yakalanan istisnalari yerel veritabanina yazar; giris yapilmis bir oturumda
    /// biriken kayitlari hata raporlayiciya iletir ve PutAppCrashLog ile sunucuya
    /// yukler. Sunucunun kabul ettigi kayitlar yerelden silinir.
    /// </summary>
    public class CrashHandlerService
    {
        private readonly AppCrashLogLocalRepository _appCrashLogLocalRepository;
        private readonly IDeviceIdentity _deviceIdentity;
        private readonly IAppIdentity _appIdentity;
        private readonly IErrorReporter _errorReporter;
        private readonly IApiClientService _apiClientService;
        private readonly IAuthReadOnly _auth;

        // Es zamanli gonderimleri serilestirir: ayni kayit iki kez yuklenmesin.
        private readonly System.Threading.SemaphoreSlim _sendGate = new(1, 1);

        public CrashHandlerService(AppCrashLogLocalRepository appCrashLogLocalRepository,
                                  IDeviceIdentity deviceIdentity, 
                                  IAppIdentity appIdentity,
                                  IErrorReporter errorReporter,
                                  IApiClientService apiClientService,
                                  IAuthReadOnly auth)
        {
            _appCrashLogLocalRepository = appCrashLogLocalRepository;
            _deviceIdentity = deviceIdentity;
            _appIdentity = appIdentity;
            _errorReporter = errorReporter;
            _apiClientService = apiClientService;
            _auth = auth;

            // Login sonrasi yerelde biriken hatalar hemen gonderilir.
            _auth.LoginStatusChanged += (_, loggedIn) =>
            {
                if (loggedIn)
                {
                    // Fire-and-forget on the thread pool so the login event handler returns at
                    // once; the returned task is discarded, so nothing observes its outcome.
                    _ = System.Threading.Tasks.Task.Run(SendStoredCrashesAsync);
                }
            };
        }

        public void HandleGlobalException(Exception ex, string source)
        {
            if (ex == null)
                return;

            try
            {
                // The whole table is read just to count its rows for the cap below.
                var all = _appCrashLogLocalRepository.GetAll();
                
                // Backpressure: Cap at 100 unsent entries to prevent memory/DB growth in crash loops
                if (all.Count >= 100) return;

                var entity = new AppCrashLogLocalEntity
                {
                    StackTrace = ex.StackTrace ?? ex.ToString() ?? string.Empty,
                    InnerExceptionType = (ex.InnerException?.GetType().FullName ?? "Unknown Error"),                    
                    ExceptionType = ex?.GetType().FullName ?? "Unknown Error",
                    Manufacturer = _deviceIdentity.Manufacturer,
                    Source = source,
                    OccurredAt = DateTime.UtcNow,
                    ErrorMessage = ex?.Message,
                    AppVersion = _appIdentity.AppVersion.ToString(),
                    DeviceModel = _deviceIdentity.DeviceModel,
                    Environment = "Release",
                    OsVersion = _deviceIdentity.OsVersion,
                    Platform = _deviceIdentity.Platform,
                    InnerExceptionMessage = ex?.InnerException?.Message ?? ""
                };

                _appCrashLogLocalRepository.Insert(entity);
            }
            catch
            {
                // Ignored Exception
            }
        }
        
        /// <summary>
        /// Reports locally stored crash logs and uploads them to the server.
        /// </summary>
        public async Task SendStoredCrashesAsync()
        {
            // Giris yoksa gonderilmez; yerel kayitlar sonraki tura kalir.
            if (!_auth.IsLoggedIn) return;

            // Bir gonderim turu surerken ikinci tur baslamaz.
            if (!await _sendGate.WaitAsync(0)) return;
            try
            {
                await SendStoredCrashesCoreAsync();
            }
            finally
            {
                // Released in finally, so an exception thrown from the core, including one from
                // the reporter, cannot leave the gate held and block every later round.
                _sendGate.Release();
            }
        }

        private async Task SendStoredCrashesCoreAsync()
        {
            // A snapshot: entries inserted while the round runs are left for the next round.
            var crashes = _appCrashLogLocalRepository.GetAll();

            // Biriken kayitlar tek bir raporla iletilir.
            if (crashes is { Count: > 0 })
            {
                // Sits outside the per-entry try, so an exception here ends the round before any
                // upload. Entries kept from earlier rounds are in this list again, so they are
                // reported again each round until the server accepts them.
                await _errorReporter.ReportExceptionAsync(crashes);
            }

            foreach (var appCrashLogLocalEntity in crashes)
            {
                try
                {
                    var dtoModel = appCrashLogLocalEntity.GetDtoModel();
                    var request = new PutAppCrashLogRequest { AppCrashLog = dtoModel };
                    
                    // The value 60 is passed as the request timeout argument; a thrown exception,
                    // such as one from a timeout, lands in the catch below and keeps the entry.
                    UserDataResponse response = await _apiClientService.SendPostRequest<PutAppCrashLogRequest, UserDataResponse>("/userdata/putappcrashlog", request, 60);

                    if (response.Success)
                    {
                        _appCrashLogLocalRepository.Delete(appCrashLogLocalEntity);
                    }
                    else
                    {
                        // Reddedilen kayit korunur; sonraki giriste tekrar denenir.
                        Trace.WriteLine("[CrashHandler] PutAppCrashLog reddedildi, kayit saklaniyor (sonraki giriste tekrar): " + response.Message);
                    }
                }
                catch (Exception)
                {
                    // Kayit silinmez; sonraki turda tekrar denenir.
                }
            }
        }
    }
}
