/*
 * Editable survey field definitions raise change notices for UI binding, and plain row classes
 * hold the same data using strings.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Models;

public partial class SurveyFormField : ObservableObject
{
    [ObservableProperty]
    private string _label = string.Empty;

    /// <summary>
    /// Changing the field type also raises a notice for HasSubItems, because that value is computed
    /// from FieldType and would not refresh on its own.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSubItems))]
    private SurveyFieldType _fieldType = SurveyFieldType.None;

    [ObservableProperty]
    private bool _isRequired = false;

    /// <summary>
    /// Only Multiple and Options fields carry sub items.
    /// </summary>
    public bool HasSubItems => FieldType is SurveyFieldType.Multiple or SurveyFieldType.Options;

    public ObservableCollection<SurveySubItem> SubItems { get; set; } = [];
}

public partial class SurveySubItem : ObservableObject
{
    [ObservableProperty]
    private string _value = string.Empty;
}

public class SurveyDataEntry
{
    public List<SurveyDataRow> Rows { get; set; } = [];
}
public class SurveyDataRow
{
    public string Label { get; set; } = string.Empty;
    /// <summary>
    /// Unlike SurveyFormField, the field type here is a string and the options are plain strings
    /// rather than SubItems.
    /// </summary>
    public string FieldType { get; set; } = string.Empty;
    public bool IsRequired { get; set; }
    public List<string> Options { get; set; } = [];
}
