using GalriVio.AiPhotoBoothProClassLibrary.Settings;
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Blazor.EventSettings;

/// <summary>
/// The event's "BoothMode" setting for the event-mode tab. Glambot can only be chosen while the
/// licence carries the Glambot plan feature; otherwise choosing it offers the upgrade.
/// </summary>
public class EventSettingsModeViewModel : CommunityToolkit.Mvvm.ComponentModel.ObservableObject, IDisposable
{
    private const string BoothModeKey = "BoothMode";

    private readonly ISettingsService _settingsService;
    private readonly GlambotPlanGate? _glambotGate;

    public EventSettingsModeViewModel(ISettingsService settingsService, GlambotPlanGate? glambotGate = null)
    {
        _settingsService = settingsService;
        _glambotGate = glambotGate;
        _settingsService.AnyValueChanged += OnAnyValueChanged;
    }

    /// <summary>The modes offered, in display order.</summary>
    public IReadOnlyList<BoothMode> Modes { get; } =
        [BoothMode.Classic, BoothMode.AiPhotoBooth, BoothMode.Video360, BoothMode.Glambot];

    /// <summary>An unset setting reads as Classic, as elsewhere in the booth.</summary>
    public BoothMode SelectedMode => _settingsService.GetValue<BoothMode?>(BoothModeKey) ?? BoothMode.Classic;

    public bool IsEventSelected => _settingsService.IsEventSelected();

    public bool IsLocked(BoothMode mode) => mode == BoothMode.Glambot && !(_glambotGate?.IsAllowed ?? false);

    public static string Label(BoothMode mode) => mode switch
    {
        BoothMode.Classic => "Classic Photo",
        BoothMode.AiPhotoBooth => "AI Photo Booth",
        BoothMode.Video360 => "360 Video",
        BoothMode.Glambot => "Glambot",
        _ => mode.ToString()
    };

    /// <summary>
    /// Saves the mode as its name, the form the booth writes it in. A locked mode opens the upgrade
    /// dialog instead; without a selected event nothing is saved.
    /// </summary>
    public async Task SelectModeAsync(BoothMode mode)
    {
        if (IsLocked(mode))
        {
            _glambotGate?.ShowUpgradeDialog("event_settings_mode");
            return;
        }
        if (!IsEventSelected || mode == SelectedMode) return;
        await _settingsService.SaveSettingAsync(BoothModeKey, mode.ToString());
    }

    private void OnAnyValueChanged(object? sender, SettingValueChangedEventArgs e)
    {
        if (e.Key == BoothModeKey) OnPropertyChanged(nameof(SelectedMode));
    }

    public void Dispose() => _settingsService.AnyValueChanged -= OnAnyValueChanged;
}
