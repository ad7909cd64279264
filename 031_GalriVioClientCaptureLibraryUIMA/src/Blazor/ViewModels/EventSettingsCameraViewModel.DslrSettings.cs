/*
 * Handles GoPro connection and scan events, labels cameras by type, and collects DSLR setting
 * edits in `_stagedDslrChanges` until they are applied as a batch. It also restores saved settings
 * after a camera swap and re-reads DSLR state on a timer. `StageDslrChange` is the single entry
 * point for staged values. Each call to `ApplyStagedDslrChangesAsync` is followed by a read of
 * `_lastDslrApplySucceeded`, which decides whether the revert snapshot is cleared and whether a
 * mismatch is resolved or rechecked. `RefreshDslrSettingsNowAsync` serialises camera reads through
 * `_refreshGate` and removes staged entries that the camera already reports, so page entry and
 * timer ticks can both call it without overlapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.UI.MAUI;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Services;
using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.Helpers;
using GalriVio.Client.CaptureLibrary.Models;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Services;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.AspNetCore.Components;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Newtonsoft.Json;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Blazor.ViewModels;

public partial class EventSettingsCameraViewModel : ObservableObject, IDisposable
{
    private void OnGoProConnectionInfoChanged(object sender, GoProConnectionInfo info)
    {
        // Every bound GoPro property is set inside the main-thread callback, because the event may
        // be raised from another thread.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            GoProStatusText = info.StatusText;
            GoProStatusCss = info.StatusCssClass;
            IsGoProConnecting = info.IsConnecting;
            ShowGoProReconnect = info.ShowReconnect;

            // The state is read from the service rather than from `info`, and counts as
            // `Disconnected` when there is no service. Only the `Connected` and `Error` outcomes
            // are logged, so intermediate states produce no telemetry.
            var state = _goProService?.CurrentConnectionState ?? GoProConnectionState.Disconnected;
            if (state is GoProConnectionState.Connected or GoProConnectionState.Error)
            {
                _telemetry?.Log("gopro_connection_result", new[]
                {
                    ("state", (object)state.ToString()),
                    ("connected", (object)(state == GoProConnectionState.Connected)),
                    ("status_css", (object)(info.StatusCssClass ?? "")),
                    ("show_reconnect", (object)info.ShowReconnect)
                });
            }
        });
    }

    public async Task ScanGoProBluetoothAsync()
    {
        // Without a GoPro service, scanning and reconnecting are no-ops, and `HasGoProService`
        // reports false.
        if (_goProService is null) return;
        _telemetry?.Log("gopro_scan_started", new[]
        {
            ("gopro_count", (object)GoProCameras.Count),
            ("gopro_status_css", (object)GoProStatusCss),
            ("is_connecting", (object)IsGoProConnecting)
        });
        await _goProService.ScanBluetoothAsync(forceScan: false);
        // The add-camera modal opener runs again only when the modal is already open and the scan
        // just found at least one camera.
        if (IsAddCameraModalOpen && _goProService.LastScanCount > 0)
            await OpenAddCameraModalAsync();
    }

    public async Task ReconnectGoProAsync()
    {
        if (_goProService is null) return;
        _telemetry?.Log("gopro_reconnect_clicked", new[]
        {
            ("gopro_status_css", (object)GoProStatusCss),
            ("is_connecting", (object)IsGoProConnecting)
        });
        // Reconnect goes straight to the Wi-Fi retry and does not scan Bluetooth again.
        await _goProService.RetryWifiAsync();
    }

    public bool HasGoProService => _goProService != null;

    private static bool IsBuiltInCamera(string name, string? uniqueId = null)
    {
        // The unique id is checked first, then case-insensitive keywords in the name. For example,
        // the name "FaceTime HD Camera" with no id returns true.
        if (!string.IsNullOrEmpty(uniqueId) &&
            uniqueId.Contains("built-in", StringComparison.OrdinalIgnoreCase))
            return true;
        var lower = name.ToLowerInvariant();
        if (lower.Contains("facetime") || lower.Contains("isight") ||
            lower.Contains("built-in") || lower.Contains("integrated"))
            return true;
        return false;
    }

    private static bool IsVirtualCamera(string uniqueId)
        => GalriVio.Client.CaptureLibrary.UI.MAUI.Services.CaptureServiceBase.IsVirtualCamera(uniqueId);

    /// <summary>
    /// The DSLR and GoPro type values take priority; otherwise the built-in check chooses between
    /// the two webcam labels. Each label falls back to English text when `_l10n` is null or returns
    /// null.
    /// </summary>
    private string GetCameraDetail(string typeValue, string name, string? uniqueId = null) =>
        typeValue switch
        {
            "DSLR" => _l10n?["UsbCameraDslr"] ?? "USB Camera (DSLR)",
            "GoPro" => _l10n?["GoProBluetooth"] ?? "GoPro · Bluetooth",
            _ when IsBuiltInCamera(name, uniqueId) => _l10n?["BuiltInCamera"] ?? "Built-in Camera",
            _ => _l10n?["UsbWebcam"] ?? "USB Webcam"
        };

    public string ConnectedCameraTypeTag => CameraTypeTag(ConnectedCamera);

    private static string CameraTypeTag(CameraModel? cam)
    {
        if (cam == null) return "None";
        var t = cam.Type?.Value?.ToString();
        // The type's string is used unless it is empty or contains "CameraType", which would be a
        // type-name string rather than a value. After that, `IsDslr` and then the name are tried.
        // For example, a camera with a null Type, `IsDslr` false and the name "GoPro HERO" yields
        // "GoPro".
        if (!string.IsNullOrEmpty(t) && !t.Contains("CameraType", StringComparison.Ordinal)) return t;
        if (cam.IsDslr) return "DSLR";
        if (!string.IsNullOrEmpty(cam.Name) && cam.Name.Contains("GoPro", StringComparison.OrdinalIgnoreCase)) return "GoPro";
        return "Webcam";
    }

    // ================= Staged DSLR Settings Handlers =================

    public void StageDslrChange(string key, string newValue, bool fromAi = false)
    {
        // An empty key is ignored, and a null value is stored as an empty string. Staging the same
        // key again overwrites the earlier value, so only the latest choice per key gets applied.
        if (string.IsNullOrEmpty(key)) return;
        _stagedDslrChanges[key] = newValue ?? string.Empty;
        // AI-origin marker travels with the staged value.
        if (fromAi) _aiStagedKeys.Add(key);
        else _aiStagedKeys.Remove(key);
        // These computed properties all read staged values, so each one is re-announced after any
        // change.
        OnPropertyChanged(nameof(HasStagedChanges));
        OnPropertyChanged(nameof(PendingStagedCount));
        OnPropertyChanged(nameof(AdvancedDescriptors));
        OnPropertyChanged(nameof(AdvancedModeDescriptor));
        OnPropertyChanged(nameof(HighResolutionWarning));
        OnPropertyChanged(nameof(BasicZoneDialWarning));
        OnPropertyChanged(nameof(CardFallbackNotice));
        OnPropertyChanged(nameof(LiveViewBlockNotice));

        _telemetry?.Log("dslr_setting_staged", new[]
        {
            ("setting_key", (object)key),
            ("new_value", (object)(newValue ?? "")),
            ("camera_model", (object)(_captureService?.SelectedCamera?.Id?.Name ?? "")),
            ("staged_count", (object)_stagedDslrChanges.Count),
            ("from_ai", (object)fromAi)
        });
    }

    public IReadOnlyList<string> GetSelectableValues(DslrSettingDescriptor d)
    {
        // An empty or null value list returns an empty array rather than null, so callers can
        // enumerate it directly.
        var source = d.AvailableValues;
        if (source == null || source.Count == 0) return Array.Empty<string>();

        // Staged/current selection must always stay visible even if it's a
        // flagged format (so the operator sees what's selected); otherwise
        // drop WB-unprocessed (RAW) values for the JPEG-style pickers.
        var selected = GetStagedOrCurrent(d);
        // Ordinal comparison means the selected RAW entry is kept only on an exact string match.
        // For example, with [RAW, JPEG L]: if RAW is selected, both remain; if JPEG L is selected,
        // only [JPEG L] remains; and a list of just [RAW] with JPEG selected falls through to the
        // full list.
        var selectable = source
            .Where(v => !DslrImageQualityPolicy.IsRawValue(v) ||
                        string.Equals(v, selected, StringComparison.Ordinal))
            .ToList();

        // Raw-only list: show the full list instead of an empty picker.
        if (selectable.Count <= 0) return source;
        return selectable;
    }

    /// <summary>
    /// A staged value always wins over the value the camera last reported.
    /// </summary>
    public string GetStagedOrCurrent(DslrSettingDescriptor d) =>
        _stagedDslrChanges.TryGetValue(d.Key, out var v) ? v : d.CurrentValue;

    public string? GetSelectValue(DslrSettingDescriptor d, IReadOnlyList<string> options)
    {
        var current = GetStagedOrCurrent(d);
        // If the staged or current value is not among the options, the first option is returned
        // instead, or null when there are no options.
        return options.Contains(current) ? current : options.FirstOrDefault();
    }

    public bool HasStagedChanges => _stagedDslrChanges.Count > 0;
    public int PendingStagedCount => _stagedDslrChanges.Count;

    public bool IsStagedDifferent(DslrSettingDescriptor d)
    {
        // A key staged with the same value the camera reports does not count as different, so no
        // pending-change marker is shown for it.
        return _stagedDslrChanges.TryGetValue(d.Key, out var staged) && 
               !string.Equals(staged, d.CurrentValue, StringComparison.Ordinal);
    }

    public string? GetActualValueIfStagedDiffers(DslrSettingDescriptor d)
    {
        // Returns null unless a differing value is staged; otherwise returns the camera's value to
        // show next to the staged one.
        return IsStagedDifferent(d) ? d.CurrentValue : null;
    }

    private DslrSettingDescriptor? FindDslrDescriptor(IDslrAdvancedSettings dslr, string key)
    {
        // The mode descriptor is checked separately because it is not looked up through
        // `AdvancedDescriptors`. Keys match case-insensitively here, and the method returns null
        // when no descriptor matches.
        if (dslr.Mode != null && string.Equals(dslr.Mode.Key, key, StringComparison.OrdinalIgnoreCase))
            return dslr.Mode;
        return AdvancedDescriptors.FirstOrDefault(d => string.Equals(d.Key, key, StringComparison.OrdinalIgnoreCase));
    }

    public async Task RevertAiChangesAsync()
    {
        // `_preAiSnapshot` holds the values to restore. Each is restaged with `fromAi` false,
        // which also removes its AI marker. The apply call then pushes these values together with
        // any other operator edits already staged.
        if (_preAiSnapshot.Count == 0) return;
        var restore = new Dictionary<string, string>(_preAiSnapshot, StringComparer.OrdinalIgnoreCase);
        _telemetry?.Log("dslr_ai_reverted", new[]
        {
            ("camera_model", (object)(_captureService?.SelectedCamera?.Id?.Name ?? "")),
            ("setting_count", (object)restore.Count),
            ("setting_keys", (object)string.Join(",", restore.Keys))
        });
        foreach (var kv in restore)
            StageDslrChange(kv.Key, kv.Value);
        await ApplyStagedDslrChangesAsync("ai_revert");
        // The snapshot is kept when the apply fails, so the revert can be tried again.
        if (_lastDslrApplySucceeded)
        {
            _preAiSnapshot.Clear();
            OnPropertyChanged(nameof(CanRevertAi));
        }
    }

    private static string TrimTel(string? msg)
    {
        // Whitespace-only input becomes an empty string; other input is trimmed and cut to at most
        // 160 characters.
        if (string.IsNullOrWhiteSpace(msg)) return "";
        msg = msg.Trim();
        return msg.Length <= 160 ? msg : msg.Substring(0, 160);
    }

    private string BuildDslrSnapshot(IDslrAdvancedSettings dslr)
    {
        try
        {
            // Builds "label=value" pairs joined by ";", with the mode first and "-" for an empty
            // value. For example: "Mode=M;Iso=-".
            var parts = new List<string>();
            void add(DslrSettingDescriptor? d)
            {
                if (d?.Key == null) return;
                var label = string.IsNullOrEmpty(d.DisplayNameKey) ? d.Key : d.DisplayNameKey;
                var val = string.IsNullOrEmpty(d.CurrentValue) ? "-" : d.CurrentValue;
                parts.Add($"{label}={val}");
            }
            add(dslr.Mode);
            foreach (var d in AdvancedDescriptors) add(d);
            var s = string.Join(";", parts);
            // The result is capped at 400 characters. Any exception returns an empty string, which
            // the refresh path treats as "do not log".
            return s.Length <= 400 ? s : s.Substring(0, 400);
        }
        catch { return ""; }
    }

    // ================= Restore Camera Settings Modal (on camera swap) =================

    /// <summary>Satır ızgarası referansı.</summary>
    public IReadOnlyList<CameraSettingDifference> RestoreSettingsRows =>
        _pendingMismatch?.Differences ?? Array.Empty<CameraSettingDifference>();

    /// <summary>Pill'de gösterilen kamera adı.</summary>
    public string RestoreSettingsCameraName => _pendingMismatch?.CameraName ?? string.Empty;

    /// <summary>Satır ızgarasını aç/kapat.</summary>
    public void ToggleRestoreDiff()
    {
        // Telemetry is recorded only when the grid is expanded, not when it is collapsed.
        IsRestoreDiffExpanded = !IsRestoreDiffExpanded;
        if (IsRestoreDiffExpanded)
        {
            _telemetry?.Log("camera_settings_restore_diff_viewed", new[]
            {
                ("camera_model", (object)(_pendingMismatch?.CameraName ?? "")),
                ("diff_count", (object)(_pendingMismatch?.Differences.Count ?? 0))
            });
        }
    }

    private void OnCameraSettingsMismatchDetected(object sender, CameraSettingsMismatch mismatch)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            ShowRestoreSettingsPrompt(mismatch);
        });
    }

    private void ShowRestoreSettingsPrompt(CameraSettingsMismatch mismatch)
    {
        // A null mismatch or one with no differences never opens the modal, so the grid is never
        // shown empty.
        if (mismatch is null || mismatch.Differences.Count == 0) return;

        // The mismatch is stored before the row properties are announced, because those getters
        // read `_pendingMismatch`. The diff grid starts collapsed for every new prompt.
        _pendingMismatch = mismatch;
        OnPropertyChanged(nameof(RestoreSettingsRows));
        OnPropertyChanged(nameof(RestoreSettingsCameraName));
        IsRestoreDiffExpanded = false;
        IsRestoreSettingsModalOpen = true;
        _telemetry?.Log("camera_settings_restore_prompted", new[]
        {
            ("camera_model", (object)mismatch.CameraName),
            ("diff_count", (object)mismatch.Differences.Count),
            ("diff_keys", (object)string.Join(",", mismatch.Differences.Select(d => d.Key)))
        });
    }

    /// <summary>
    /// Operatör kararı: eski kamera ayarları geri yüklenir. Önce mod,
    /// sonra diğer ayarlar staged olarak verilip uygulanır.
    /// </summary>
    public async Task RestoreOldCameraSettingsAsync()
    {
        // The mismatch is captured before the modal closes. The modal closes even when there is
        // nothing to restore.
        var mismatch = _pendingMismatch;
        IsRestoreSettingsModalOpen = false;
        if (mismatch is null || _captureService is null) return;

        _telemetry?.Log("camera_settings_restore_decision", new[]
        {
            ("camera_model", (object)mismatch.CameraName),
            ("diff_count", (object)mismatch.Differences.Count),
            ("restored", (object)true)
        });

        // Operatörün bekleyen (uygulanmamış) staged seçimleri restore'dan
        // sonra geri konur.
        var operatorPending = new Dictionary<string, string>(_stagedDslrChanges);
        // The operator's unapplied edits are set aside so the restore applies only the saved
        // values. They are put back in the `finally` block.
        _stagedDslrChanges.Clear();
        var allApplied = true; // track so resolve() knows whether mismatch still stands
        try
        {
            // Mod ayarı, bağımlı ayarlardan önce uygulanır.
            var modeKey = (_captureService.SelectedCamera as IDslrAdvancedSettings)?.Mode?.Key;
            var modeDiff = string.IsNullOrEmpty(modeKey)
                ? null
                : mismatch.Differences.FirstOrDefault(d => d.Key == modeKey);
            if (modeDiff is not null)
            {
                StageDslrChange(modeDiff.Key, modeDiff.SavedValue);
                await ApplyStagedDslrChangesAsync("restore_mode");
                // `&=` keeps `allApplied` false once any apply reports failure.
                allApplied &= _lastDslrApplySucceeded;
            }
            foreach (var diff in mismatch.Differences)
            {
                // The mode is skipped here because it was already applied. If the mode was the
                // only difference, nothing is staged and the second apply is skipped.
                if (modeDiff is not null && diff.Key == modeDiff.Key) continue;
                StageDslrChange(diff.Key, diff.SavedValue);
            }
            if (HasStagedChanges)
            {
                // Restore staged set → single apply.
                await ApplyStagedDslrChangesAsync("restore");
                allApplied &= _lastDslrApplySucceeded;
            }
        }
        catch
        {
            // The flag is cleared before rethrowing so that the `finally` block asks for a recheck
            // instead of resolving the mismatch.
            allApplied = false;
            throw;
        }
        finally
        {
            // Whatever the restore left staged is dropped, and the operator's set-aside edits are
            // put back, whether the restore succeeded or failed.
            _stagedDslrChanges.Clear();
            foreach (var kv in operatorPending)
                _stagedDslrChanges[kv.Key] = kv.Value;
            OnPropertyChanged(nameof(HasStagedChanges));
            OnPropertyChanged(nameof(PendingStagedCount));
            OnPropertyChanged(nameof(AdvancedDescriptors));
            OnPropertyChanged(nameof(AdvancedModeDescriptor));
            _pendingMismatch = null;
            // Only resolve the mismatch when the staged restore actually
            // landed; otherwise request a recheck.
            if (allApplied)
            {
                _captureService.ResolveSettingsMismatch(true);
            }
            else
            {
                _captureService.RequestDslrImageQualityRecheck("eski ayarlar kısmen geri yüklendi");
            }
        }
    }

    /// <summary>Operatör kararı: mevcut ayarlarla devam et.</summary>
    public void KeepCurrentCameraSettings()
    {
        // This also works with no pending mismatch; telemetry then logs an empty name and a count
        // of zero.
        var mismatch = _pendingMismatch;
        IsRestoreSettingsModalOpen = false;
        _pendingMismatch = null;

        _telemetry?.Log("camera_settings_restore_decision", new[]
        {
            ("camera_model", (object)(mismatch?.CameraName ?? "")),
            ("diff_count", (object)(mismatch?.Differences.Count ?? 0)),
            ("restored", (object)false)
        });
        _captureService?.ResolveSettingsMismatch(false);
    }

    // ================= Page Auto-Read =================

    public bool RequiresDslrManualRefresh =>
        (_captureService?.SelectedCamera as IDslrAdvancedSettings)?.RequiresLiveViewPauseForRefresh == true;

    public async Task RefreshDslrSettingsNowAsync()
    {
        var selected = _captureService?.SelectedCamera;
        // Cameras without advanced DSLR settings are never refreshed.
        if (selected is not IDslrAdvancedSettings dslr)
            return;

        // Bir yenileme zaten sürüyorsa yeni bir okumayı sıraya koymak yerine atla.
        if (!await _refreshGate.WaitAsync(0))
            return;

        try
        {
            // The overlay message is shown only for cameras that must pause live view to refresh;
            // it is cleared again in `finally`.
            if (dslr.RequiresLiveViewPauseForRefresh)
            {
                PreviewOverlayMessage = _l10n?.Text("DslrReadingStatus", "Capture") ?? "Reading status...";
            }

            await dslr.RefreshAsync(CancellationToken.None);

            // Kamera gerçek durumu okuduktan sonra, staged değeri kamera
            // durumuyla artık aynı olan ayarlar staged listesinden silinir.
            AutoClearMatchingStagedChanges(dslr);

            OnPropertyChanged(nameof(AdvancedModeDescriptor));
            OnPropertyChanged(nameof(AdvancedDescriptors));
            OnPropertyChanged(nameof(HasStagedChanges));
            OnPropertyChanged(nameof(PendingStagedCount));
            OnPropertyChanged(nameof(HighResolutionWarning));
            OnPropertyChanged(nameof(BasicZoneDialWarning));
            OnPropertyChanged(nameof(CardFallbackNotice));
            OnPropertyChanged(nameof(LiveViewBlockNotice));

            // Ayar imzası değişince tam ayar anlık görüntüsünü logla.
            try
            {
                // The signature adds the raw mode and dial values, using -1 when they are null, so
                // a dial change with an identical snapshot still logs. An empty snapshot is never
                // logged.
                var snapshot = BuildDslrSnapshot(dslr);
                var modeRaw = dslr.RawModeValue ?? -1;
                var dialRaw = dslr.RawDialPositionValue ?? -1;
                var sig = $"{snapshot}|{modeRaw}|{dialRaw}";
                if (!string.IsNullOrEmpty(snapshot) && sig != _lastDslrSnapshotSig)
                {
                    _lastDslrSnapshotSig = sig;
                    var camName = _captureService?.SelectedCamera?.Id?.Name ?? "DSLR";
                    _telemetry?.Log("dslr_settings_snapshot", new[]
                    {
                        ("camera_model", (object)camName),
                        ("mode", (object)(dslr.Mode?.CurrentValue ?? "")),
                        ("ae_mode_raw", (object)modeRaw),
                        ("dial_position_raw", (object)dialRaw),
                        ("battery", (object)(dslr.BatteryLevel ?? -1)),
                        ("setting_count", (object)AdvancedDescriptors.Count),
                        ("settings", (object)snapshot)
                    });
                }
            }
            catch { /* diagnostik — ölçüm yolunu asla bozmasın */ }
        }
        catch (Exception)
        {
        }
        finally
        {
            PreviewOverlayMessage = null;
            _refreshGate.Release();
        }
    }

    /// <summary>
    /// Removes staged entries whose value now equals what the camera reports, using ordinal
    /// comparison. For example, staged ISO=400 with the camera at 400 is removed, while a staged
    /// 800 stays. Keys with no matching descriptor are never removed.
    /// </summary>
    private void AutoClearMatchingStagedChanges(IDslrAdvancedSettings dslr)
    {
        if (_stagedDslrChanges.Count == 0) return;
        List<string>? matched = null;
        foreach (var kv in _stagedDslrChanges)
        {
            var desc = FindDslrDescriptor(dslr, kv.Key);
            if (desc is not null && string.Equals(desc.CurrentValue, kv.Value, StringComparison.Ordinal))
            {
                // Matching keys are collected first and removed after the loop, because removing
                // from the dictionary while enumerating it would throw.
                matched ??= [];
                matched.Add(kv.Key);
            }
        }
        if (matched is not null)
        {
            foreach (var key in matched)
            {
                _stagedDslrChanges.Remove(key);
            }
        }
    }

    private void StartAutoReadDslrTimer()
    {
        // Any previous timer is disposed first, so at most one auto-read timer runs at a time.
        _autoReadDslrTimer?.Dispose();
        // The callback runs on a pool thread and posts the refresh to the main thread without
        // awaiting it; overlapping ticks are dropped by the refresh gate. The first tick comes
        // after one full interval.
        _autoReadDslrTimer = new System.Threading.Timer(_ =>
        {
            MainThread.BeginInvokeOnMainThread(() => _ = RefreshDslrSettingsNowAsync());
        }, null, AutoReadDslrIntervalMs, AutoReadDslrIntervalMs);
    }

    private void StopAutoReadDslrTimer()
    {
        _autoReadDslrTimer?.Dispose();
        // The field is cleared so that later null-conditional disposals do nothing.
        _autoReadDslrTimer = null;
    }

    private void ResetAutoReadDslrTimer()
    {
        // When auto-read is enabled, calling this restarts the timer, so the next tick comes a
        // full interval from now.
        if (AutoReadDslrEnabled)
            StartAutoReadDslrTimer();
    }

    // Ayar sayfasına girişte tek-seferlik okuma.
    public Task OnPageEnteredAsync() => RefreshDslrSettingsNowAsync();
}
