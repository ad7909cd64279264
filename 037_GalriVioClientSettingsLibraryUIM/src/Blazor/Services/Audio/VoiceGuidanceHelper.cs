using GalriVio.Client.AudioProcessorLibrary.Interfaces;
using GalriVio.Client.AudioProcessorLibrary.Services;
using GalriVio.Client.AudioProcessorLibrary.UI.MAUI.Extensions;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using System;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services.Audio;

/// <summary>
/// Shared helper for playing a local screen voice file: toggle + stored local audio id →
/// <see cref="AudioLocalEntityExtensions.PlayAsync"/>.
/// Disabled, missing setting, or missing local audio → no-op.
/// </summary>
public static class VoiceGuidanceHelper
{
    /// <summary>Play the configured local voice file if the guidance toggle is on.</summary>
    public static void PlayVoiceIfEnabled(ISettingsService settingsService, AudioProcessorLocalService audioService, string voiceKey)
    {
        if (settingsService == null || audioService == null)
        {
            return;
        }

        // An unset value counts as off.
        var isEnabled = settingsService.GetValue<bool?>("VoiceGuidance");
        if (isEnabled != true)
        {
            return;
        }

        var fileSetting = settingsService.GetValue<FileSettingEntry>(voiceKey);
        // Needs a positive id and this file's own toggle, in addition to the global VoiceGuidance
        // toggle.
        if (fileSetting == null || fileSetting.LocalId <= 0 || !fileSetting.IsToggled)
        {
            return;
        }

        var audio = audioService.Repository.GetById(fileSetting.LocalId);
        if (audio == null)
        {
            return;
        }

        var bus = ServiceHelper.GetService<IAudioBus>();
        // The Effect channel is stopped first so a new voice line does not overlap the
        // previous one. Without a registered bus this step is skipped.
        bus?.StopAll(AudioProcessorLibrary.Enums.AudioChannel.Effect);
        try
        {
            // Not awaited, so only a synchronous throw is caught here.
            audio.PlayAsync();
        }
        catch (Exception)
        {
            // Non-fatal: UI SFX must not crash a page.
        }
    }
}
