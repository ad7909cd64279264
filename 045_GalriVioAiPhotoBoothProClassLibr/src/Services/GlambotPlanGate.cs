using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.Extensions;
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.AuthLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Services;

/// <summary>
/// Single source of truth for "is this user allowed to use the GlamBot feature?".
/// The gate is the <c>glambotrobotarm</c> plan feature of the current license.
/// </summary>
public sealed class GlambotPlanGate
{
    private readonly IDeviceLicenseInfoManager _licenseManager;
    private readonly IPaywallService _paywallService;
    private readonly BlazorUserDialogService _userDialogs;
    private readonly SettingsL10n _l10n;
    private readonly IAppTelemetry _telemetry;

    public GlambotPlanGate(
        IDeviceLicenseInfoManager licenseManager,
        IPaywallService paywallService,
        BlazorUserDialogService userDialogs,
        SettingsL10n l10n,
        IAppTelemetry telemetry)
    {
        _licenseManager = licenseManager;
        _paywallService = paywallService;
        _userDialogs = userDialogs;
        _l10n = l10n;
        _telemetry = telemetry;
    }

    /// <summary>
    /// True when the current license's token carries the <c>glambotrobotarm</c>
    /// plan feature; null manager / license → false.
    /// </summary>
    public bool IsAllowed => _licenseManager?.Current?.LicenseData?.HasPlanFeature("glambotrobotarm") ?? false;

    /// <summary>
    /// Title of the upgrade dialog shown when the user is not entitled to the feature.
    /// </summary>
    public string LockedTitle => _l10n["GlambotUltimateRequired"];

    public string LockedSubtitle
    {
        get
        {
            // Pick the plan-display-name resource matching the token's plan
            // type. Falls through to "subscription" / "trial" when no plan
            // display name is known.
            var token = _licenseManager?.Current?.LicenseData;
            // The plan display name fills {0} in the subtitle. When it is null, the localized
            // trial or subscription label is used instead.
            var planName = token.GetPlanDisplayName()
                           ?? _l10n[token.IsTrialSubscription() ? "TrialSubscription" : "SubscriptionLabel"];
            // string.Format throws FormatException if a translation of GlambotUltimateRequiredSub
            // has unbalanced braces.
            return string.Format(_l10n["GlambotUltimateRequiredSub"], planName);
        }
    }

    public string UpgradeButtonText => _l10n["UpgradeToUltimate"];

    /// <summary>
    /// Shows a confirm dialog routing the user to the paywall. Fire-and-forget.
    /// </summary>
    public void ShowUpgradeDialog(string source)
    {
        // Both entry points log the same event name; only source tells them apart.
        _telemetry.Log("glambot_upgrade_clicked", ("source", source));
        // The dialog task is discarded, so this returns before the user answers, and faults from
        // the dialog are not observed here.
        _ = _userDialogs.ShowDialogMessageAsync(
            GalriVio.Client.CommonLibrary.Interfaces.UserDialogNotifierType.Warning,
            LockedSubtitle, LockedTitle, UpgradeButtonText,
            async () => { _ = _paywallService.ShowSubscriptionPaywallAsync(); await Task.CompletedTask; },
            _l10n["Cancel"]);
    }

    /// <summary>
    /// Opens the paywall directly, without a confirm dialog.
    /// </summary>
    public void OpenPaywall(string source)
    {
        // Same telemetry as ShowUpgradeDialog but skips the confirm step.
        _telemetry.Log("glambot_upgrade_clicked", ("source", source));
        _ = _paywallService.ShowSubscriptionPaywallAsync();
    }
}

/// <summary>
/// Shows a prompt when cloud sync rejects a video as invalid media and lets the
/// user hard-delete it from this device.
/// </summary>
public sealed class InvalidVideoRejectionHandler
{
    // Kind stamped on notifications created by hard delete.
    public const string NotificationKindDeleted = "invalid-video-deleted";

    private readonly IServiceProvider _services;
    /// <summary>
    /// Local ids of videos whose prompt is currently open. Guarded by _gate so one video never gets
    /// two prompts at the same time.
    /// </summary>
    private readonly HashSet<int> _openFor = new();
    private readonly object _gate = new();

    public InvalidVideoRejectionHandler(IServiceProvider services)
    {
        _services = services;
    }

    /// <summary>
    /// Services are resolved on each use; a missing registration yields null rather than failing
    /// construction.
    /// </summary>
    private T Get<T>() where T : class => _services.GetService(typeof(T)) as T;

    private string Text(string key, string fallback)
    {
        var resolved = Get<GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services.SettingsL10n>()?[key];
        // A null, empty or key-echoing lookup result is treated as a missing translation and the
        // English fallback is used.
        return !string.IsNullOrEmpty(resolved) && resolved != key ? resolved : fallback;
    }

    /// <summary>Wire the cloud-sync rejection callback to the modal. Call once at startup.</summary>
    public void Attach(GalriVio.Client.VideoProcessorLibrary.Services.VideoCloudSyncService syncService)
    {
        // Each call adds one more handler, and the modal task is discarded. Exceptions are caught
        // inside ShowRejectedModalAsync.
        syncService.VideoRejectedAsInvalidMedia += (video, reason) => _ = ShowRejectedModalAsync(video, reason);
    }

    private async Task ShowRejectedModalAsync(
        GalriVio.Client.VideoProcessorLibrary.Models.Entities.VideoLocalEntity video,
        string reason)
    {
        var videoLocalId = video.LocalId;

        lock (_gate)
        {
            // A repeat rejection for a video whose prompt is open is dropped, not queued.
            if (!_openFor.Add(videoLocalId)) return; // already being displayed
        }

        try
        {
            var userDialogs = Get<GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Services.BlazorUserDialogService>();
            if (userDialogs == null)
            {
                System.Diagnostics.Trace.WriteLine($"[VIDREJECT] BlazorUserDialogService cozulemedi -> modal GOSTERILEMEDI localId={videoLocalId}");
                return;
            }

            var title = Text("InvalidVideoRejectedTitle", "Video can't be used");
            var bodyTemplate = Text("InvalidVideoRejectedBody", "\"{0}\" is not a valid video and will not be uploaded. Delete it to remove it from this device.");
            // The file name fills {0}. A translation with stray braces throws and ends in the
            // catch below.
            var body = string.Format(bodyTemplate, video.FileName);

            // Awaited so the id stays in _openFor until the dialog call finishes.
            await userDialogs.ShowDialogMessageAsync(
                GalriVio.Client.CommonLibrary.Interfaces.UserDialogNotifierType.Warning,
                body,
                title,
                Text("Delete", "Delete"),
                () => DeleteAsync(videoLocalId),
                Text("Cancel", "Cancel"));
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"[VIDREJECT] modal hata localId={videoLocalId}: {ex.GetType().Name} {ex.Message}");
        }
        finally
        {
            // Runs after the dialog, an error, or the missing-service return above, so the same
            // video can prompt again later.
            lock (_gate) { _openFor.Remove(videoLocalId); }
        }
    }

    private async Task DeleteAsync(int videoLocalId)
    {
        var sessionManager = Get<GalriVio.Client.SessionManagementLibrary.Services.SessionManagerService>();
        // A missing session manager or a failed delete ends here without any notification; a
        // failed delete leaves only a trace line.
        if (sessionManager == null) return;

        var result = await sessionManager.HardDeleteRejectedVideoAsync(videoLocalId);
        if (!result.Success)
        {
            System.Diagnostics.Trace.WriteLine($"[MEDIADELETE] Delete basarisiz localId={videoLocalId}: {result.Error}");
            return;
        }

        // Success — log a notification so the activity feed shows the cleanup.
        var notificationService = Get<GalriVio.Client.NotificationLibrary.Interfaces.INotificationService>();
        if (notificationService == null) return;

        // Anonymous-type property names are serialized exactly as written here. The payload
        // records what the hard delete cleared.
        var notificationData = System.Text.Json.JsonSerializer.Serialize(new
        {
            kind = "hard-delete",
            source = "rejected-video-modal",
            videoLocalId = result.VideoLocalId,
            fileName = result.FileName,
            fileBytesSize = result.FileBytesSize,
            sha256 = result.Sha256,
            rejectionReason = result.RejectionReason,
            clearedCaptureLocalIds = result.ClearedCaptureLocalIds,
            clearedSessionLocalIds = result.ClearedSessionLocalIds,
            clearedSettingKeys = result.ClearedSettingKeys,
            timestampUtc = DateTime.UtcNow
        });

        var title = Text("InvalidVideoDeletedTitle", "Broken video deleted");
        var bodyTemplate = Text("InvalidVideoDeletedBody", "\"{0}\" was removed from this device and from the sessions that used it.");
        var body = string.Format(bodyTemplate, result.FileName);
        // Tagged with NotificationKindDeleted so consumers can pick out these entries.
        await notificationService.AddLocalAsync(
            NotificationKindDeleted,
            title,
            body,
            "info",
            iconKey: "",
            deepLinkUri: "",
            metadataJson: notificationData);
    }
}
