/*
 * Lets the user push staged DSLR setting changes to the selected camera, change the capture
 * resolution, and ask an AI service for setting suggestions. RequestAiSuggestionAsync checks each
 * suggestion against the camera's descriptors and stages the ones that pass through
 * StageDslrChange. ApplyStagedDslrChangesAsync then writes every staged value in one camera call.
 * Before that call it saves the current values of AI-touched keys into _preAiSnapshot. The methods
 * share _stagedDslrChanges, _aiStagedKeys, _preAiSnapshot and _lastAiSuggestions. The busy flags
 * IsApplyingDslrSettings, IsAnalyzingWithAi and _captureFormatApplying are each set before the
 * work and cleared in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.Helpers;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Blazor.ViewModels;

public partial class EventSettingsCameraViewModel : ObservableObject, IDisposable
{
    public async Task ApplyStagedDslrChangesAsync(string? source = null)
    {
        // The outcome is kept in _lastDslrApplySucceeded. It is reset first, so an early return or
        // a thrown exception leaves it false.
        _lastDslrApplySucceeded = false;
        var dslr = _captureService?.SelectedCamera as IDslrAdvancedSettings;
        // Nothing happens when the camera lacks advanced settings or nothing is staged, and no
        // telemetry is logged.
        if (dslr is null || _stagedDslrChanges.Count == 0) return;
        // The telemetry values are captured now because staging is cleared after a successful
        // call, and the catch block still needs them.
        var cameraModelTel = _captureService?.SelectedCamera?.Id?.Name ?? "DSLR";
        var stagedCountTel = _stagedDslrChanges.Count;
        var stagedKeysTel = string.Join(",", _stagedDslrChanges.Keys);
        // AI geri al snapshot'i — uygulama oncesi (AI disi) degerleri sakla
        Dictionary<string, string>? preAiSnapshot = null;
        // A revert skips the snapshot, so the apply that writes the saved values back does not
        // record the AI values as new pre-AI values.
        if (source != "ai_revert")
        {
            // Sadece AI'in dokundugu anahtarlari sakla (manuel degisiklikleri ezmemek icin)
            foreach (var k in _stagedDslrChanges.Keys.Where(_aiStagedKeys.Contains))
            {
                // CurrentValue is read before the apply, so it still holds the camera's old value.
                // For example, with ISO and Aperture staged and only ISO marked as AI, the
                // snapshot holds only ISO. Keys with a null current value are not saved.
                var d = FindDslrDescriptor(dslr, k);
                if (d?.CurrentValue != null)
                    (preAiSnapshot ??= new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase))[k] = d.CurrentValue;
            }
        }
        // The busy flag is set before the try block, so the finally block always clears it.
        IsApplyingDslrSettings = true;
        try
        {
            // Copying the staged changes means that clearing _stagedDslrChanges later does not
            // alter the dictionary handed to the camera.
            var settings = new Dictionary<string, string>(_stagedDslrChanges);
            var result = await dslr.ApplyChangesAsync(settings, default, false);
            _aiStagedKeys.Clear();
            // The stored snapshot is replaced as a whole only when this apply included AI-touched
            // keys. An apply of manual changes alone keeps the previous snapshot.
            if (preAiSnapshot is not null)
            {
                _preAiSnapshot.Clear();
                foreach (var kv in preAiSnapshot)
                    _preAiSnapshot[kv.Key] = kv.Value;
                System.Diagnostics.Trace.WriteLine($"[DslrAi] AI oncesi degerler saklandi: {string.Join(", ", preAiSnapshot.Select(kv => $"{kv.Key}={kv.Value}"))}");
            }
            OnPropertyChanged(nameof(CanRevertAi));
            // Staging is cleared even when the result reports failure. Failed keys are not
            // retried, and the refresh below reloads what the camera actually holds.
            _lastDslrApplySucceeded = result.Success;
            _stagedDslrChanges.Clear();
            OnPropertyChanged(nameof(HasStagedChanges));
            OnPropertyChanged(nameof(PendingStagedCount));
            // The auto-read timer restarts, then an immediate read follows so the UI shows the
            // post-apply values.
            ResetAutoReadDslrTimer();
            await RefreshDslrSettingsNowAsync();
            // The finished event is logged on every completed call. The failed event below is
            // added only when Success is false.
            _telemetry?.Log("dslr_settings_apply_finished", ("camera_model", cameraModelTel), ("staged_count", stagedCountTel), ("source", source), ("success", result.Success), ("failed_count", result.Failed?.Count() ?? 0));
            if (!result.Success)
                _telemetry?.Log("dslr_settings_apply_failed", ("camera_model", cameraModelTel), ("staged_count", stagedCountTel), ("source", source), ("failed_count", result.Failed?.Count() ?? 0), ("failed_keys", result.Failed != null ? string.Join(",", result.Failed) : ""), ("staged_keys", stagedKeysTel), ("error_message", TrimTel(result.ErrorMessage)));
            // A success toast lasts one auto-read interval. On failure, the camera's error message
            // is preferred over a list of the failed keys.
            if (result.Success)
                _toast?.Show(_l10n?.Text("DslrApplySuccess", "Capture") ?? "Settings applied", null, ToastType.Info, AutoReadDslrIntervalMs);
            else if (result.ErrorMessage != null)
                _toast?.Show(result.ErrorMessage, null, ToastType.Error, 5000);
            else
            {
                // Kullaniciya hangi anahtarlarin basarisiz oldugunu goster
                var failMsg = _l10n?.Text("DslrApplyFailed", "Capture") ?? "Some settings could not be applied";
                _toast?.Show($"{failMsg}: {string.Join(", ", result.Failed!)}", null, ToastType.Error, 6000);
            }
        }
        catch (Exception ex)
        {
            // If ApplyChangesAsync itself throws, the staged changes, AI marks and snapshot stay
            // as they were, so the user can apply again. The failed count is logged as 0 because
            // no per-key result exists.
            _toast?.Show(ex.Message, null, ToastType.Error, 5000);
            _telemetry?.Log("dslr_settings_apply_finished", ("camera_model", cameraModelTel), ("staged_count", stagedCountTel), ("source", source), ("success", false), ("failed_count", 0));
            _telemetry?.Log("dslr_settings_apply_failed", ("camera_model", cameraModelTel), ("staged_count", stagedCountTel), ("source", source), ("staged_keys", stagedKeysTel), ("error", ex.GetType().Name), ("error_message", TrimTel(ex.Message)));
        }
        finally
        {
            IsApplyingDslrSettings = false;
        }
    }

    /// <summary>
    /// The call silently does nothing when there is no camera, when a format change is already
    /// running, or when the value cannot be parsed.
    /// </summary>
    private async Task SetCaptureResolutionAsync(string value)
    {
        var cam = _captureService?.SelectedCamera;
        if (cam is null || _captureFormatApplying)
        {
            return;
        }

        if (!CaptureResolutionMath.TryParse(value, out var preferred))
        {
            return;
        }

        // The flag blocks overlapping calls. It is cleared in the finally block, so a failed
        // change does not lock out later ones.
        SetCaptureFormatApplying(true);
        try
        {
            await cam.SetCaptureResolutionAsync(preferred);
        }
        catch (Exception ex)
        {
            // Errors are only traced and never shown to the user.
            System.Diagnostics.Trace.WriteLine($"[CAM-RES] seçim uygulanamadı {ex.GetType().Name}: {ex.Message}");
        }
        finally
        {
            SetCaptureFormatApplying(false);
        }
    }

    /// <summary>
    /// Secili DSLR modelinden AI onerisi ister. Oneriler _stagedDslrChanges'e
    /// uygulanir; kullanici normal akistaki "Apply" butonuna basinca donanima yazilir.
    /// </summary>
    public async Task RequestAiSuggestionAsync()
    {
        if (!CanRequestAiSuggestion || _aiService is null) return;
        var dslr = _captureService?.SelectedCamera as IDslrAdvancedSettings;
        // The last capture result is the image sent for analysis, so nothing is requested before a
        // first capture.
        if (dslr is null || _lastCaptureResult is null) return;
        var cameraModel = _captureService?.SelectedCamera?.Id?.Name ?? "DSLR";
        _telemetry?.Log("dslr_ai_suggestion_requested",
            ("camera_model", cameraModel),
            ("battery_level", DslrBatteryLevel ?? 0),
            ("power_source", DslrPowerSourceTag),
            ("staged_count", _stagedDslrChanges.Count),
            ("has_high_res_warning", !string.IsNullOrEmpty(HighResolutionWarning)));

        IsAnalyzingWithAi = true;
        // The property is raised right after the flag changes, so bindings re-read it while the
        // analysis runs.
        OnPropertyChanged(nameof(CanRequestAiSuggestion));

        // Any stage other than the two mapped ones clears the progress message.
        var aiProgress = new Progress<DslrAiProgressStage>(stage =>
        {
            AiProgressMessage = stage switch
            {
                DslrAiProgressStage.UploadingImage => _l10n?["AiUploadingImage"] ?? "Uploading...",
                DslrAiProgressStage.SendingRequest => _l10n?["AiAnalyzing"] ?? "Analyzing...",
                _ => null,
            };
        });

        try
        {
            // CancellationToken.None means the request cannot be cancelled from here.
            var result = await _aiService.AnalyzeAsync(
                _lastCaptureResult, dslr, cameraModel, aiProgress, CancellationToken.None);
            if (result.Success && result.Suggestions != null && result.Suggestions.Count > 0)
            {
                // Oneriler tum ayarlari icermeli: kendi listesi + mod
                var allDescriptors = AdvancedDescriptors
                    .Concat(dslr.Mode is not null ? new[] { dslr.Mode } : Array.Empty<DslrSettingDescriptor>())
                    .GroupBy(d => d.Key, StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
                // allDescriptors keeps the first descriptor per key, ignoring case. An advanced
                // descriptor therefore wins over dslr.Mode when they share a key.
                _lastAiSuggestions.Clear();
                LastAiOverallReasoning = result.OverallReasoning;
                int applied = 0, skipped = 0;
                foreach (var (key, suggestion) in result.Suggestions)
                {
                    // An empty suggested value counts as skipped.
                    if (string.IsNullOrEmpty(suggestion?.SuggestedValue))
                    {
                        skipped++;
                        continue;
                    }
                    // Keys that match no descriptor are skipped and not recorded.
                    if (!allDescriptors.TryGetValue(key, out var desc))
                    {
                        skipped++;
                        continue;
                    }
                    // The suggestion is recorded before the value and mode checks, so
                    // _lastAiSuggestions also holds suggestions that are rejected below. It is
                    // stored under the descriptor's casing.
                    _lastAiSuggestions[desc.Key] = suggestion;
                    // Donanim baglaminin gecerli degerleri disindaki onerileri ele (halusinasyon korumasi)
                    if (!desc.AvailableValues.Contains(suggestion.SuggestedValue, StringComparer.OrdinalIgnoreCase))
                    {
                        skipped++;
                        continue;
                    }
                    // Mod onerisi yaratici olmali; sahne/otomatik modlar onerilmez.
                    if (dslr.Mode != null
                        && string.Equals(desc.Key, dslr.Mode.Key, StringComparison.OrdinalIgnoreCase)
                        && !DslrModeNames.IsCreative(suggestion.SuggestedValue))
                    {
                        // A mode suggestion that is not a creative mode is skipped, and the
                        // rejection is traced.
                        System.Diagnostics.Trace.WriteLine($"[DslrAi] mod onerisi elendi (sahne/otomatik): '{suggestion.SuggestedValue}'");
                        skipped++;
                        continue;
                    }
                    // AI ile isaretle (geri al icin)
                    StageDslrChange(desc.Key, suggestion.SuggestedValue, true);
                    applied++;
                }
                OnPropertyChanged(nameof(HasAiReasoning));
                _telemetry?.Log("dslr_ai_suggestion_result",
                    ("camera_model", cameraModel), ("applied_count", applied), ("skipped_count", skipped), ("success", true), ("error", ""));
                // Kullaniciya ne oldugunu bildir: uygulandiysa bilgi, hicbiri gecerli degilse uyari
                if (applied > 0)
                {
                    // With 3 applied and 2 skipped, the default text reads "AI suggested 3
                    // change(s) — review and Apply (2 skipped)".
                    var msg = string.Format(_l10n?["AiSuggestionApplied"] ?? "AI suggested {0} change(s) — review and Apply", applied) +
                        (skipped > 0 ? $" ({skipped} skipped)" : "");
                    _toast?.Show(msg, null, ToastType.Info, 6000);
                }
                else
                {
                    _toast?.Show(_l10n?["AiNoApplicableSuggestion"] ?? "No applicable AI suggestions for this camera",
                        null, ToastType.Warning, 5000);
                }
                // The overall reasoning appears as its own longer toast, even when no suggestion
                // could be applied.
                if (!string.IsNullOrEmpty(result.OverallReasoning))
                    _toast?.Show(result.OverallReasoning, null, ToastType.Warning, 9000);
            }
            else if (result.Success)
            {
                // AI hicbir sey onermediyse "ayarlar iyi" bildir
                _telemetry?.Log("dslr_ai_suggestion_result",
                    ("camera_model", cameraModel), ("applied_count", 0), ("skipped_count", 0), ("success", true), ("error", ""));
                // This branch covers a successful result whose suggestion list is null or empty.
                _toast?.Show(_l10n?["AiNoSuggestion"] ?? "AI: settings look good — no changes needed",
                    null, ToastType.Warning, 5000);
            }
            else
            {
                // A failed result is handed to HandleAiError, and no result telemetry is logged
                // here.
                HandleAiError(result);
            }
        }
        catch (Exception)
        {
            // The exception is only reported by the error tag "exception", with no type or
            // message.
            _toast?.Show(_l10n?["AiAnalysisFailed"] ?? "AI analysis failed", null, ToastType.Success, 5000);
            _telemetry?.Log("dslr_ai_suggestion_result",
                ("camera_model", cameraModel), ("applied_count", 0), ("skipped_count", 0), ("success", false), ("error", "exception"));
        }
        finally
        {
            // The flags and progress text are reset on every path, so the request can be made
            // again.
            IsAnalyzingWithAi = false;
            AiProgressMessage = null;
            OnPropertyChanged(nameof(CanRequestAiSuggestion));
        }
    }
}
