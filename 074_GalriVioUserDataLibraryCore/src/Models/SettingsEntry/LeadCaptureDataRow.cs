namespace GalriVio.UserDataLibrary.Core.Models.SettingsEntry;

/// <summary>
/// One field of a lead form with what the guest entered in it.
/// </summary>
public class LeadCaptureDataRow
{
    public string? ElementId { get; set; }

    public string? Label { get; set; }

    // The form field type by name, for example "Normal".
    public string? FieldType { get; set; }

    public bool IsRequired { get; set; }

    public List<string>? AvailableOptions { get; set; }

    public string? Value { get; set; }

    public string? Answer { get; set; }

    // Choice fields: the picked values, and one flag per entry of AvailableOptions.
    public List<string>? MultipleValues { get; set; }

    public List<bool>? IsSelecteds { get; set; }
}
