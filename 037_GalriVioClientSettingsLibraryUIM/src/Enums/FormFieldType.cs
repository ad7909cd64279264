namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Enums;

/// <summary>Kind of a lead-capture form field; the name is what the stored form records.</summary>
public enum FormFieldType
{
    /// <summary>Free text.</summary>
    Normal,
    /// <summary>Phone number.</summary>
    Phone,
    /// <summary>One choice among options.</summary>
    OptionsChoice,
    /// <summary>Several choices among options.</summary>
    MultipleChoice
}
