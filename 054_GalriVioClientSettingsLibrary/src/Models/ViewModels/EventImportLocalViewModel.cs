/*
 * Observable row for a cloud event offered for local import.
 */
namespace GalriVio.Client.SettingsLibrary.Models.ViewModels;

using CommunityToolkit.Mvvm.ComponentModel;

/// <summary>
/// Represents an event that can be imported from cloud to local storage.
/// </summary>
public class EventImportLocalViewModel : ObservableObject
{
    public string Title { get; set; }
    public string CloudId { get; set; }

    public string LicenseId { get; set; }

    public string Date { get; set; }

    private bool _isImported;
    public bool IsImported
    {
        get => _isImported;
        set => SetProperty(ref _isImported, value);
    }

    private bool _isImporting;
    public bool IsImporting
    {
        get => _isImporting;
        set => SetProperty(ref _isImporting, value);
    }

    /// <summary>
    /// Title and Date are plain properties that notify nothing on set, so after changing them the
    /// caller invokes this to push all four displayed values to bindings; IsImported and
    /// IsImporting already notify through SetProperty, which skips equal values.
    /// </summary>
    public void SetVisualPropertiesChanged()
    {
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(Date));
        OnPropertyChanged(nameof(IsImported));
        OnPropertyChanged(nameof(IsImporting));
    }

}
