/*
 * Observable sidebar button model with two text keys, a literal text, an icon source and a click
 * command. Each setter stores the value and raises PropertyChanged only when the value differs, so
 * re-assigning the same value triggers no UI refresh.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows.Input;

namespace GalriVio.Client.SettingsLibrary.Models;

public class SideBarCustomButtonInfo : ObservableObject
{
    private string _textKey;
    /// <summary>"TextKey" düğüm adıyla kaydedilmiş string ResourceKey.Id (örn: "PrintReward"), varsa tercih edilir.</summary>
    public string TextKey
    {
        get => _textKey;
        set { if (_textKey != value) { _textKey = value; OnPropertyChanged(nameof(TextKey)); } }
    }

    private string _translateResource;
    /// <summary>ResourceKey.Id veya JSON'daki "TranslateResource" string'i. TextKey'den sonra düşülür.</summary>
    public string TranslateResource
    {
        get => _translateResource;
        set { if (_translateResource != value) { _translateResource = value; OnPropertyChanged(nameof(TranslateResource)); } }
    }

    private string _text;
    public string Text
    {
        get => _text;
        set { if (_text != value) { _text = value; OnPropertyChanged(nameof(Text)); } }
    }

    private string _iconSource;
    public string IconSource
    {
        get => _iconSource;
        set { if (_iconSource != value) { _iconSource = value; OnPropertyChanged(nameof(IconSource)); } }
    }

    // Bind the command
    private ICommand _onClick;
    /// <summary>
    /// Commands are compared by reference, so a new command instance with the same behaviour still
    /// raises a change, while strings compare by value.
    /// </summary>
    public ICommand OnClick
    {
        get => _onClick;
        set { if (_onClick != value) { _onClick = value; OnPropertyChanged(nameof(OnClick)); } }
    }
}
