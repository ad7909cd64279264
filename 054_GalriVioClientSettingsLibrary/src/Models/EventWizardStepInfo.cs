namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>
/// A step another library adds to the new-event wizard, after the wizard's own steps. Steps are
/// shown by <see cref="Order"/>, which is also the step's number in the wizard.
/// </summary>
public sealed class EventWizardStepInfo
{
    public string Id { get; set; } = string.Empty;

    /// <summary>Localization key of the step title.</summary>
    public string TitleKey { get; set; } = string.Empty;

    public int Order { get; set; }

    /// <summary>Blazor component rendered while the step is shown.</summary>
    public Type? ComponentType { get; set; }

    /// <summary>Whether the step is shown in the wizard of the very first event.</summary>
    public bool ShowInFirstEventFlow { get; set; }

    /// <summary>
    /// Given the wizard's view model, whether Next is allowed; null always allows it.
    /// </summary>
    public Func<object, bool>? CanGoNext { get; set; }
}
