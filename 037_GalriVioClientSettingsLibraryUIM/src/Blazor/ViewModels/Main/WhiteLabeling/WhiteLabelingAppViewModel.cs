/*
 * View model for the app-level white-label settings: the app name, the enabled flag, the two logos
 * and promo hiding. Most getters read live from the white-label service's current active settings,
 * while AppName is held in _appName and seeded by LoadSettings. Every edit goes through
 * PersistToWhiteLabel, which loads the current entity, turns it into a DTO, applies one change and
 * saves it. A WhiteLabelChanged event from the service re-notifies all bound properties. Dispose
 * unsubscribes from that event and cancels any pending app-name telemetry.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.WhiteLabelingLibrary.Services;
using GalriVio.UserDataLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Main.WhiteLabeling;

public class WhiteLabelingAppViewModel : ObservableObject, IDisposable
{
    private readonly WhiteLabelService? _whiteLabelService;
    private readonly ImageProcessorLocalService? _imageService;
    private readonly IAppTelemetry _telemetry;

    private string _appName = "";
    /// <summary>
    /// Replaced on each app name change so that only the latest pending telemetry task can still
    /// fire.
    /// </summary>
    private CancellationTokenSource? _appNameTelemetryDebounceCts;

    public WhiteLabelingAppViewModel(
        IAppTelemetry telemetry,
        WhiteLabelService? whiteLabelService = null,
        ImageProcessorLocalService? imageService = null)
    {
        _telemetry = telemetry;
        _whiteLabelService = whiteLabelService;
        _imageService = imageService;
        // Both services are optional; without the white-label service every getter returns its
        // default and every edit is a no-op.
        if (_whiteLabelService is not null)
            _whiteLabelService.WhiteLabelChanged += OnWhiteLabelChanged;
    }

    private void OnWhiteLabelChanged(object? sender, WhiteLabelingDtoModel e)
    {
        NotifyAll();
    }

    private void NotifyAll()
    {
        OnPropertyChanged(nameof(AppName));
        OnPropertyChanged(nameof(WhiteLabelEnabled));
        OnPropertyChanged(nameof(AppLogoLocalId));
        OnPropertyChanged(nameof(AppLogoToggled));
        OnPropertyChanged(nameof(AppSquareLogoLocalId));
        OnPropertyChanged(nameof(AppSquareLogoToggled));
        OnPropertyChanged(nameof(HidePromoSections));
    }

    public void Dispose()
    {
        _appNameTelemetryDebounceCts?.Cancel();
        _appNameTelemetryDebounceCts?.Dispose();
        if (_whiteLabelService is not null)
            _whiteLabelService.WhiteLabelChanged -= OnWhiteLabelChanged;
    }

    public void LoadSettings()
    {
        // Call this before binding, since AppName is the only property not read live from the
        // service.
        _appName = ActiveSettings?.AppName ?? string.Empty;
        NotifyAll();
    }

    public int AppLogoLocalId => ResolveLocalId(ActiveSettings?.AppLogo);
    public bool AppLogoToggled => ActiveSettings?.AppLogo?.IsToggled == true;

    public int AppSquareLogoLocalId => ResolveLocalId(ActiveSettings?.AppSquareLogo);
    public bool AppSquareLogoToggled => ActiveSettings?.AppSquareLogo?.IsToggled == true;

    /// <summary>
    /// Returns -1 when there is no media, no CloudId or no image service, when the lookup fails or
    /// finds nothing, or when it throws. For example, a logo with CloudId "x" that has no local
    /// image row gives -1.
    /// </summary>
    private int ResolveLocalId(MediaInfoDtoModel? media)
    {
        if (media is null || string.IsNullOrEmpty(media.CloudId) || _imageService is null)
            return -1;
        try
        {
            var resp = _imageService.Repository.GetByCloudId(media.CloudId);
            return resp?.Success == true && resp.ResponseObject is not null ? resp.ResponseObject.LocalId : -1;
        }
        catch { return -1; }
    }

    private WhiteLabelParameters? ActiveSettings => _whiteLabelService?.GetCurrent()?.ResponseObject?.ActiveSettings;

    public string AppName
    {
        get => _appName;
        set
        {
            // SetProperty returns false for an unchanged value, so re-entering the same name
            // neither saves nor logs.
            if (SetProperty(ref _appName, value))
            {
                PersistToWhiteLabel(dto => dto.AppName = value);
                ScheduleAppNameTelemetry();
            }
        }
    }

    /// <summary>
    /// Debounces telemetry: each call cancels the previous delay, so typing three characters within
    /// 500 ms logs one event. It reads _appName when the delay ends and records only the name's
    /// length.
    /// </summary>
    private void ScheduleAppNameTelemetry()
    {
        _appNameTelemetryDebounceCts?.Cancel();
        _appNameTelemetryDebounceCts = new CancellationTokenSource();
        var token = _appNameTelemetryDebounceCts.Token;
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(500, token);
                // Catches a cancellation that arrives after the delay has already completed.
                if (token.IsCancellationRequested) return;
                _telemetry.Log("whitelabel_app_name_changed", ("app_name_length", _appName.Length));
            }
            catch (OperationCanceledException) { }
        });
    }

    public bool HidePromoSections
    {
        get => ActiveSettings?.HidePromoSections ?? false;
        // Unlike AppName, this setter has no equality check, so it logs, saves and notifies on
        // every assignment; the getter then reflects what was saved.
        set
        {
            _telemetry.Log("whitelabel_hide_promo_sections_toggled", ("hidden", value));
            PersistToWhiteLabel(dto => dto.HidePromoSections = value);
            OnPropertyChanged();
        }
    }

    public bool WhiteLabelEnabled
    {
        get => ActiveSettings?.Enabled ?? false;
        // Same pattern as HidePromoSections: it always logs and saves, even if the value is
        // unchanged.
        set
        {
            _telemetry.Log("whitelabel_enabled_toggled", ("enabled", value));
            PersistToWhiteLabel(dto => dto.Enabled = value);
            OnPropertyChanged();
        }
    }

    public Task OnAppLogoChangedAsync(FileSettingEntry? entry)
    {
        _telemetry.Log("whitelabel_app_logo_changed", ("is_toggled", entry?.IsToggled ?? false));
        return BridgeMediaAsync(entry, (dto, m) => dto.AppLogo = m);
    }

    public Task OnAppSquareLogoChangedAsync(FileSettingEntry? entry)
    {
        _telemetry.Log("whitelabel_app_square_logo_changed", ("is_toggled", entry?.IsToggled ?? false));
        return BridgeMediaAsync(entry, (dto, m) => dto.AppSquareLogo = m);
    }

    /// <summary>
    /// When the entry has a local id but no CloudId yet, the method polls the image repository once
    /// a second for up to 30 seconds, waiting for a CloudId to be assigned. If none arrives, it
    /// still saves the media with an empty CloudId and logs success as false.
    /// </summary>
    private async Task BridgeMediaAsync(FileSettingEntry? entry, Action<WhiteLabelingDtoModel, MediaInfoDtoModel> apply)
    {
        if (entry is null || _whiteLabelService is null)
            return;

        var cloudId = entry.CloudId ?? string.Empty;
        if (string.IsNullOrEmpty(cloudId) && entry.LocalId >= 0 && _imageService is not null)
        {
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (DateTime.UtcNow < deadline)
            {
                var imageEntity = _imageService.Repository.GetById(entry.LocalId);
                if (imageEntity is not null && !string.IsNullOrEmpty(imageEntity.CloudId))
                {
                    cloudId = imageEntity.CloudId;
                    break;
                }
                await Task.Delay(1000);
            }
        }

        _telemetry.Log(
            "whitelabel_media_upload_result",
            ("surface", "app"),
            ("success", !string.IsNullOrEmpty(cloudId)),
            ("media_type", entry.Type.ToString()),
            ("is_toggled", entry.IsToggled));

        // The media type is always Image, whatever the entry's own Type is; that Type is only
        // logged.
        var media = new MediaInfoDtoModel
        {
            CloudId = cloudId,
            IsToggled = entry.IsToggled,
            MediaType = MediaType.Image
        };
        PersistToWhiteLabel(dto => apply(dto, media));
    }

    /// <summary>
    /// Read-modify-save on the current entity. It returns silently when there is no service, entity
    /// or DTO, and any exception is swallowed, so callers get no signal that a save failed.
    /// </summary>
    private void PersistToWhiteLabel(Action<WhiteLabelingDtoModel> mutator)
    {
        if (_whiteLabelService is null)
            return;
        try
        {
            var entity = _whiteLabelService.GetCurrent()?.ResponseObject;
            if (entity is null)
                return;
            var dto = entity.GetDtoModel();
            if (dto is null)
                return;
            mutator(dto);
            _whiteLabelService.Save(dto);
        }
        catch { }
    }
}
