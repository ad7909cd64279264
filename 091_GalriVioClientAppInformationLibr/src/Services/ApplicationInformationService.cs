/*
 * Keeps the current application information available, starting from the stored record or the
 * supplied default and refreshing from the server in the background. SetAppInitialValuesAsync
 * loops until one fetch succeeds, waiting for connectivity and backing off between failures. It
 * then checks the minimum supported version, stores the new record and raises
 * CurrentAppInfoChanged. A host-reported info version that differs from the current one triggers
 * another refresh, and an interlocked flag allows only one such check at a time. GetChangelogAsync
 * maps the server changelog into client models and returns an empty list on any failure.
 */
using GalriVio.AppInformationLibrary.Core.Models;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.AppInformationLibrary.Helpers;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AppInformationLibrary.Models;
using GalriVio.Client.AppInformationLibrary.Models.Entities;
using GalriVio.Client.AppInformationLibrary.Repositories;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Services;

namespace GalriVio.Client.AppInformationLibrary.Services;

public class ApplicationInformationService
{
    /// <summary>
    /// Passed as the timeout argument of both API requests in this class.
    /// </summary>
    private const int Timeout = 20;

    private readonly IApiClientService _apiClient;
    private readonly AppInfoLocalRepository _repository;
    private readonly ImageProcessorLocalService _imageService;
    private readonly IAppInfoHost? _host;
    private readonly IInternetConnectivityService? _connectivity;
    /// <summary>
    /// Holds 0 or 1; Interlocked.Exchange sets it to 1 while a version-triggered refresh runs.
    /// </summary>
    private int _isCheckingVersion;
    private readonly IAppIdentity _appIdentity;
    /// <summary>
    /// Never null: seeded from the default DTO, then replaced by the stored entity and by each
    /// successful fetch; written from background tasks and read through Current.
    /// </summary>
    private AppInfoLocalEntity current;

    public event EventHandler<AppInfoLocalEntity>? CurrentAppInfoChanged;

    public ApplicationInformationService(IApiClientService apiClient, AppInfoLocalRepository appInfoLocalRepository, ImageProcessorLocalService imageService, ApplicationInformationDTO defaultAppInfo, IAppIdentity appIdentity
        , IAppInfoHost? host = null, IInternetConnectivityService? connectivity = null)
    {
        _appIdentity = appIdentity;
        _apiClient = apiClient;
        _repository = appInfoLocalRepository;
        _imageService = imageService;
        _host = host;
        _connectivity = connectivity;
        // The default applies only when no stored record exists; a stored record wins at once,
        // even before the first fetch.
        current = new AppInfoLocalEntity(defaultAppInfo);
        var dbEntity = _repository.Get();
        if (dbEntity != null)
        {
            current = dbEntity;
        }
        // Fire-and-forget on the thread pool, so the constructor returns immediately and callers
        // learn of fresh data only through CurrentAppInfoChanged.
        _ = Task.Run(SetAppInitialValuesAsync);

        if (_host != null)
        {
            // The startup refresh does not take _isCheckingVersion, so a report that arrives while
            // it runs can start a second refresh alongside it.
            _host.AppInfoVersionReported += OnAppInfoVersionReported;
        }
    }

    private void OnAppInfoVersionReported(object? sender, string appInfoVersion)
    {
        // The task is discarded; CheckAppInfoVersionAsync catches refresh failures itself.
        _ = CheckAppInfoVersionAsync(appInfoVersion);
    }

    private async Task CheckAppInfoVersionAsync(string statusAppInfoVersion)
    {
        if (string.IsNullOrEmpty(statusAppInfoVersion))
        {
            return;
        }

        // Ordinal comparison, so "1.0" and "1.0 " count as different and trigger a refresh.
        if (string.Equals(current?.AppInfoVersion, statusAppInfoVersion, StringComparison.Ordinal))
        {
            return;
        }

        // Exchange returns the previous value; 1 means another check already holds the flag, so
        // this report is dropped, not queued.
        if (Interlocked.Exchange(ref _isCheckingVersion, 1) == 1)
        {
            return;
        }

        try
        {
            await SetAppInitialValuesAsync();
        }
        catch (Exception)
        {
            // keep last known AppInfo; the next ping will retry
        }
        finally
        {
            // Releasing the flag in finally lets the next report try again even after a failed
            // refresh.
            Interlocked.Exchange(ref _isCheckingVersion, 0);
        }
    }

    private async Task SetAppInitialValuesAsync()
    {
        bool success = true;
        // Doubles after each failure up to a cap: 1000, 2000, 4000, 8000, 16000, then 30000 ms
        // from then on.
        int backoffMs = 1000;
        bool offlineWaitLogged = false;

        do
        {
            // Reset on each pass, so only a failure in the current attempt keeps the loop going.
            success = true;

            // Skip API calls when offline — wait for connectivity first
            if (_connectivity != null && !_connectivity.IsConnected)
            {
                if (!offlineWaitLogged)
                {
                    offlineWaitLogged = true;
                }
                // Waits only when a connectivity service exists and reports offline; without one,
                // the fetch is tried straight away.
                await WaitForInternetConnectionAsync();
            }

            try
            {
                GetAppInfoResponse response = await GetAppInfoAsync();

                if (!response.Success)
                {
                    success = false;
                    await Task.Delay(backoffMs);
                    backoffMs = Math.Min(backoffMs * 2, 30_000);
                    // In a do-while, continue jumps to the condition, which sees success false and
                    // retries.
                    continue;
                }

                backoffMs = 1000; // reset backoff after success
                offlineWaitLogged = false;

                // compare only when the server answered with a valid version string
                var appVersion = _appIdentity.AppVersion.ToString();
                var minVersion = response.ApplicationInfo?.MinimumSupportedVersion;
                var latestVersion = response.ApplicationInfo?.LatestVersion;
                if (!string.IsNullOrWhiteSpace(minVersion) && !string.IsNullOrWhiteSpace(appVersion))
                {
                    AppVersionFormat.ToThreeOctets(appVersion);
                    AppVersionFormat.ToThreeOctets(minVersion);
                    // A running version below the minimum asks the host to force an update, but
                    // the new info is still stored afterwards.
                    if (AppVersionFormat.IsLowerThan(appVersion, minVersion))
                    {
                        _host?.RequestForceUpdate();
                    }
                }

                // A successful response without ApplicationInfo ends the loop and leaves current
                // unchanged.
                if (response.ApplicationInfo != null)
                {
                    List<PromotionalContentImages> promotionalContentImages = [];

                    if (success)
                    {
                        // The image list built above is empty, so records stored here carry no
                        // promotional image ids.
                        current = new AppInfoLocalEntity(response.ApplicationInfo, promotionalContentImages);
                        current.AppInfoVersion = response.AppInfoVersion;
                        _repository.Save(current, promotionalContentImages);
                        // Raised on whichever thread runs the refresh, after current has been
                        // replaced.
                        CurrentAppInfoChanged?.Invoke(this, current);
                    }
                }
            }
            catch (TaskCanceledException)
            {
                // Cancellations and timeouts from the API call are retried with the same backoff
                // as other failures.
                success = false;
                await Task.Delay(backoffMs);
                backoffMs = Math.Min(backoffMs * 2, 30_000);
            }
            catch (Exception ex)
            {
                _ = ex;
                success = false;
                await Task.Delay(backoffMs);
                backoffMs = Math.Min(backoffMs * 2, 30_000);
            }
        } while (!success);
    }

    /// <summary>
    /// Blocks until internet connectivity is available.
    /// Uses the IInternetConnectivityService's event-based notification.
    /// </summary>
    private async Task WaitForInternetConnectionAsync()
    {
        // Without a connectivity service there is nothing to wait for.
        if (_connectivity == null) return;

        // wait for the connectivity monitor to start watching
        while (!_connectivity.IsStartedWorking)
        {
            // Polls every 100 ms with no upper time limit.
            await Task.Delay(100);
        }

        // Rechecked once the monitor has started, so an already connected state does not wait for
        // a change event.
        if (_connectivity.IsConnected) return;

        var tcs = new TaskCompletionSource<bool>();

        void OnConnectivityChanged(object? sender, bool isConnected)
        {
            // False events are ignored, so only a reconnect completes the wait, and TrySetResult
            // tolerates repeated true events.
            if (isConnected)
            {
                tcs.TrySetResult(true);
            }
        }

        _connectivity.ConnectivityChanged += OnConnectivityChanged;
        try
        {
            await tcs.Task;
        }
        finally
        {
            // Unsubscribing in finally detaches the local handler from the connectivity service
            // once the wait ends.
            _connectivity.ConnectivityChanged -= OnConnectivityChanged;
        }
    }

    /// <summary>
    /// Returns the same instance until a refresh replaces it, so callers should read it again or
    /// listen for CurrentAppInfoChanged.
    /// </summary>
    public AppInfoLocalEntity Current => current;

    /// <summary>
    /// Unlike GetChangelogAsync, this lets exceptions from the API client reach the caller.
    /// </summary>
    public async Task<GetAppInfoResponse> GetAppInfoAsync() => await _apiClient.SendPostRequest<GetAppInfoResponse>(
        "app/getappinfo",
        Timeout);

    public async Task<List<ChangelogReleaseInfo>> GetChangelogAsync()
    {
        try
        {
            var response = await _apiClient.SendPostRequest<GalriVio.AppInformationLibrary.Core.Models.Changelog.GetChangelogResponse>(
                "app/getchangelog", Timeout);

            // A null response, a failure flag or missing releases all give an empty list, the same
            // result as a server with no releases.
            if (response == null || !response.Success || response.Releases == null)
            {
                return new List<ChangelogReleaseInfo>();
            }

            var result = new List<ChangelogReleaseInfo>();
            foreach (var release in response.Releases)
            {
                // Null version names become empty strings; the other fields are copied unchanged.
                var info = new ChangelogReleaseInfo
                {
                    VersionName = release.VersionName ?? "",
                    VersionCode = release.VersionCode,
                    ReleaseDateTime = release.ReleaseDateTime,
                    ShortDescription = release.ShortDescription
                };

                if (release.Notes != null)
                {
                    foreach (var note in release.Notes)
                    {
                        // NoteType is cast numerically to the client enum, so a value with no
                        // matching member passes through as an undefined enum value instead of
                        // failing.
                        info.Notes.Add(new ChangelogNoteInfo
                        {
                            Note = note.Note ?? "",
                            Kind = (Enums.ChangelogNoteKind)note.NoteType
                        });
                    }
                }

                result.Add(info);
            }

            return result;
        }
        catch
        {
            // Any exception, including timeouts, also gives an empty list.
            return new List<ChangelogReleaseInfo>();
        }
    }
}
