using System;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Services;

/// <summary>
/// Manager für den Pause-Modus der App
/// Ermöglicht die komplette Deaktivierung der App-Funktionalität
/// </summary>
public class AppPauseManager
{
    private bool _isPaused;
    
    /// <summary>
    /// Event, das ausgelöst wird, wenn der Pause-Modus geändert wird
    /// </summary>
    public event EventHandler<bool>? PauseStateChanged;
    
    /// <summary>
    /// Gibt an, ob die App im Pause-Modus ist
    /// </summary>
    public bool IsPaused
    {
        get => _isPaused;
        set
        {
            // Assigning the current value again does nothing; the event fires only on a real
            // change and carries the new state.
            if (_isPaused != value)
            {
                _isPaused = value;
                PauseStateChanged?.Invoke(this, _isPaused);
            }
        }
    }
}
