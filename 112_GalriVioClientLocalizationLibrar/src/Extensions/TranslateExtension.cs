using System.ComponentModel;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace GalriVio.Client.LocalizationLibrary.UI.MAUI.Extensions;

/// <summary>
/// Markup extension for UI texts: {localization:Translate Name=Key, Resource=Settings}.
/// Returns a binding to <see cref="TranslatedName"/>, which is announced again whenever the
/// culture changes, so the target follows the language.
/// </summary>
[ContentProperty(nameof(Name))]
[AcceptEmptyServiceProvider]
public class TranslateExtension : IMarkupExtension<BindingBase>, INotifyPropertyChanged
{
    private string? _name;
    private string? _resource;

    public TranslateExtension()
    {
        LocalizationService.CultureChanged += OnCultureChanged;
    }

    /// <summary>
    /// Resource key.
    /// </summary>
    public string? Name
    {
        get => _name;
        set
        {
            if (_name == value)
                return;
            _name = value;
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(TranslatedName));
        }
    }

    /// <summary>
    /// Name of the registered resource set; none means "Settings".
    /// </summary>
    public string? Resource
    {
        get => _resource;
        set
        {
            if (_resource == value)
                return;
            _resource = value;
            OnPropertyChanged(nameof(Resource));
            OnPropertyChanged(nameof(TranslatedName));
        }
    }

    /// <summary>
    /// The text for <see cref="Name"/> in the current culture; null while no key is set.
    /// </summary>
    public string? TranslatedName
        => string.IsNullOrEmpty(_name) ? null : LocalizationService.GetValue(_name, _resource);

    private void OnCultureChanged(object? sender, EventArgs e) => OnPropertyChanged(nameof(TranslatedName));

    public BindingBase ProvideValue(IServiceProvider serviceProvider)
        => new Binding(nameof(TranslatedName), BindingMode.OneWay, source: this);

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);

    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
