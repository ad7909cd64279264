namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>
/// A picked option stored as a setting (JSON): the stored value and the text shown for it.
/// </summary>
public class PickerEntry
{
    public string Value { get; set; }

    public string DisplayText { get; set; }

    public PickerEntry()
    {
    }

    public PickerEntry(string value, string displayText)
    {
        Value = value;
        DisplayText = displayText;
    }
}
