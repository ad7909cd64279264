/*
 * Edits the name and description of the event that EventManagementService marks as current.
 * Initialize copies both fields from that event, and so do the service's CurrentEventChanged and
 * EventEdited events. Each change to either field restarts a 500 ms debounce, after which
 * SaveEventDetails validates the name and writes both values through EditEventInfo. Loading goes
 * through the same setters, so a loaded value that differs from the field also schedules a save.
 * Dispose must be called to cancel a pending save and to detach from the service's events.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Services;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.EventManagement;

public class EventSettingsMainViewModel : CommunityToolkit.Mvvm.ComponentModel.ObservableObject, IDisposable
{
    private readonly EventManagementService _eventManagementService;
    private readonly IAppTelemetry _telemetry;

    /// <summary>
    /// Belongs to the most recent DebounceSaveAsync call; each earlier token has been cancelled.
    /// </summary>
    private CancellationTokenSource? _debounceCts;
    private bool _isDisposed;
    private bool _showNameError;
    private bool _isBusy;

    private string _eventName = "";
    private string _eventDescription = "";

    public EventSettingsMainViewModel(
        EventManagementService eventManagementService,
        IAppTelemetry telemetry)
    {
        _eventManagementService = eventManagementService;
        _telemetry = telemetry;
        _eventManagementService.CurrentEventChanged += OnCurrentEventChanged;
        _eventManagementService.EventEdited += OnEventEdited;
    }

    public string EventName
    {
        get => _eventName;
        set
        {
            // SetProperty returns false when the value is equal, so reassigning the same text
            // neither notifies nor schedules a save.
            if (SetProperty(ref _eventName, value))
            {
                OnPropertyChanged(nameof(IsEventNameValid));
                // The task is discarded; a cancelled delay ends inside DebounceSaveAsync itself.
                _ = DebounceSaveAsync();
            }
        }
    }

    public string EventDescription
    {
        get => _eventDescription;
        set
        {
            if (SetProperty(ref _eventDescription, value))
                _ = DebounceSaveAsync();
        }
    }

    public bool IsEventNameValid => !string.IsNullOrWhiteSpace(EventName);

    public bool ShowNameError
    {
        get => _showNameError;
        set => SetProperty(ref _showNameError, value);
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set => SetProperty(ref _isBusy, value);
    }

    public void Initialize()
    {
        LoadFromCurrentEvent();
    }

    private void LoadFromCurrentEvent()
    {
        var evt = _eventManagementService.CurrentEvent;
        // With no current event the fields keep their values.
        if (evt is null) return;

        EventName = evt.EventName ?? "";
        EventDescription = evt.EventMotto ?? "";
    }

    /// <summary>
    /// Saves the event details once no further change has arrived for 500 ms.
    /// </summary>
    private async Task DebounceSaveAsync()
    {
        if (_isDisposed) return;

        // The new source is stored before the old one is cancelled, so only the latest call can
        // reach the save. For example, edits at 0 ms and 200 ms cancel the first delay, and one
        // save runs at about 700 ms.
        var oldCts = _debounceCts;
        _debounceCts = new CancellationTokenSource();
        var token = _debounceCts.Token;

        oldCts?.Cancel();
        oldCts?.Dispose();

        try
        {
            await Task.Delay(500, token);
            // Dispose may have run during the delay.
            if (!_isDisposed)
                SaveEventDetails();
        }
        catch (TaskCanceledException) { }
    }

    /// <summary>
    /// Persists event name + description.
    /// Guards against double-submit with <see cref="IsBusy"/>.
    /// </summary>
    public void SaveEventDetails()
    {
        // A name made only of whitespace fails here, and its raw length is logged, for example 2
        // for two spaces.
        if (!IsEventNameValid)
        {
            ShowNameError = true;
            _telemetry.Log("event_name_validation_failed", ("name_length", EventName?.Length ?? 0));
            return;
        }

        ShowNameError = false;

        var evt = _eventManagementService.CurrentEvent;
        // IsBusy skips a call while another save is still running.
        if (evt is null || IsBusy) return;

        IsBusy = true;
        try
        {
            // The stored text is trimmed. The creation time is copied from the event's
            // GeneratedTime, and the activity time uses local time.
            _eventManagementService.EditEventInfo(
                evt.LocalId,
                new GalriVio.Client.SettingsLibrary.Models.EventInfo
                {
                    EventName = EventName.Trim(),
                    EventMotto = EventDescription.Trim(),
                    CreatedTime = evt.GeneratedTime,
                    LastActivityTime = DateTime.Now
                });

            // The logged name length is the untrimmed length.
            _telemetry.Log("event_details_saved", ("name_length", EventName?.Length ?? 0), ("has_description", !string.IsNullOrWhiteSpace(EventDescription)), ("name_valid", true));
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void OnCurrentEventChanged(object? sender,
        GalriVio.Client.SettingsLibrary.Models.Entities.EventLocalEntity e) =>
        LoadFromCurrentEvent();

    private void OnEventEdited(object? sender,
        GalriVio.Client.SettingsLibrary.Models.Entities.EventLocalEntity e) =>
        LoadFromCurrentEvent();

    public void Dispose()
    {
        // The flag is set first, so a delay that finishes after this point does not save.
        _isDisposed = true;
        var cts = _debounceCts;
        _debounceCts = null;
        // Cancel is wrapped in case the source was already disposed.
        try { cts?.Cancel(); } catch (ObjectDisposedException) { }
        cts?.Dispose();
        _eventManagementService.CurrentEventChanged -= OnCurrentEventChanged;
        _eventManagementService.EventEdited -= OnEventEdited;
    }
}
