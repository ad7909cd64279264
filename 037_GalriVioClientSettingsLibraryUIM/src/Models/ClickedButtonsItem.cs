using System.Collections.ObjectModel;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Enums;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Models;

/// <summary>A field of the lead-capture form, with its options when it is a choice field.</summary>
public class ClickedButtonsItem : FormItemBase
{
    public ClickedButtonsItem() => RowType = FormElementRowType.Field;

    FormFieldType _buttonType;
    public FormFieldType ButtonType { get => _buttonType; set => SetProperty(ref _buttonType, value); }

    public ObservableCollection<OptionItem> Options { get; } = new();
}
