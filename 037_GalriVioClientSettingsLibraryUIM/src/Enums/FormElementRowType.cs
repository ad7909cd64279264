namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Enums;

/// <summary>What a row of the form editor holds: a field, or an option of a choice field.</summary>
public enum FormElementRowType
{
    Field,
    Option
}
