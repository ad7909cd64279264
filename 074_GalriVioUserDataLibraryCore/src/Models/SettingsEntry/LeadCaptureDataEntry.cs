namespace GalriVio.UserDataLibrary.Core.Models.SettingsEntry;

/// <summary>
/// A lead form: its fields, and once filled in, the guest's answers.
/// </summary>
public class LeadCaptureDataEntry
{
    public List<LeadCaptureDataRow> Rows { get; set; } = new();
}
