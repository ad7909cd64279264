namespace GalriVio.Client.FoundationLibrary.UI.MAUI.Services;

/// <summary>
/// Kiosk metin girisinde tuslarin yakalanip yakalanmadigini tutar.
/// </summary>
public static class KioskTextEntry
{
    /// <summary>
    /// Volatile lets a write on one thread be seen by reads on other threads without a lock.
    /// </summary>
    private static volatile bool _isCapturingKeys;

    public static bool IsCapturingKeys
    {
        get => _isCapturingKeys;
        set => _isCapturingKeys = value;
    }
}
