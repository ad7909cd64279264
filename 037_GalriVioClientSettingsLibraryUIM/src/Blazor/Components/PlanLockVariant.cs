namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;

/// <summary>How a plan-locked feature is shown.</summary>
public enum PlanLockVariant
{
    /// <summary>Striped card, as in the settings tabs (the default).</summary>
    Card,
    /// <summary>Centred card on the dark full-screen booth background.</summary>
    Booth,
    /// <summary>Inside the surrounding content.</summary>
    Inline,
    /// <summary>Over the locked content.</summary>
    Overlay
}
