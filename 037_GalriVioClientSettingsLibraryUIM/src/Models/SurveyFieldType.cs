namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Models;

/// <summary>
/// Kind of a survey field. The name is stored as the row's field_type text and
/// names the label resource ("Field" + name).
/// </summary>
public enum SurveyFieldType
{
    None,
    Name,
    Email,
    Phone,
    Text,
    Multiple,
    Options
}
