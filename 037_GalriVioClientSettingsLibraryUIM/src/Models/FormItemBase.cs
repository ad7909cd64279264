/*
 * Holds the observable state of one form element: identity, label, parent link, row kind, required
 * and delete-button flags, raw input, answer and validation error. Every setter goes through
 * SetProperty, so bound views are notified only when a value really changes. Assigning a new
 * answer also clears any pending validation error, so a corrected entry loses its stale message
 * without a separate call.
 */
using GalriVio.Client.SettingsLibrary.UI.MAUI.Enums;
using CommunityToolkit.Mvvm.ComponentModel;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Models;
public abstract class FormItemBase : ObservableObject
{
    /// <summary>
    /// Each instance starts with a fresh GUID string unless Id is assigned afterwards.
    /// </summary>
    string _id = Guid.NewGuid().ToString();
    public string Id { get => _id; set => SetProperty(ref _id, value); }

    string _label = string.Empty;
    public string Label { get => _label; set => SetProperty(ref _label, value); }

    string? _parentId;
    public string? ParentId
    {
        get => _parentId;
        set => SetProperty(ref _parentId, value);
    }
    FormElementRowType _rowType;
    public FormElementRowType RowType
    {
        get => _rowType;
        set => SetProperty(ref _rowType, value);
    }
    bool _isRequired;
    public bool IsRequired
    {
        get => _isRequired;
        set => SetProperty(ref _isRequired, value);
    }
    bool _isDeleteButtonEnabled = true;
    public bool IsDeleteButtonEnabled
    {
        get => _isDeleteButtonEnabled;
        set => SetProperty(ref _isDeleteButtonEnabled, value);
    }
    string _userInput = string.Empty;
    public string UserInput
    {
        get => _userInput;
        set => SetProperty(ref _userInput, value);
    }
    string _answer = string.Empty;
    public string Answer
    {
        get => _answer;
        set
        {
            // SetProperty returns true only on an actual change, so assigning the same answer
            // again leaves an existing error in place.
            if (SetProperty(ref _answer, value) && !string.IsNullOrEmpty(_validationError))
            {
                ValidationError = null;
            }
        }
    }
    string? _validationError;
    public string? ValidationError
    {
        get => _validationError;
        set => SetProperty(ref _validationError, value);
    }
}
