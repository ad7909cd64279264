using GalriVio.Client.SettingsLibrary.UI.MAUI.Enums;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Models;

/// <summary>An option of a choice field of the lead-capture form; ParentId is the field's id.</summary>
public class OptionItem : FormItemBase
{
    public OptionItem() => RowType = FormElementRowType.Option;

    bool _isSelected;
    public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }
}
