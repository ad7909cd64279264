/*
 * A XAML markup extension that turns a localization key into text through the shared
 * ContentLocalizationService, and gives XAML a Binding to its own TranslatedText property instead
 * of a fixed string. The constructor subscribes to the service's PropertyChanged event. Any
 * notification from the service is raised again as a TranslatedText change, and the binding then
 * reads the string again. Setting Key raises both Key and TranslatedText. A blank key or a failed
 * lookup gives an empty string rather than an exception.
 */
using System.ComponentModel;
using System.Diagnostics;
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Services;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Extensions;

/// <summary>
/// Markup extension for content translation.
/// Returns BindingBase so that ContentLocalizationService.PropertyChanged
/// automatically triggers UI refresh.
/// </summary>
[ContentProperty(nameof(Key))]
[AcceptEmptyServiceProvider]
public class ContentTranslateExtension : IMarkupExtension<BindingBase>, INotifyPropertyChanged
{
    private readonly ContentLocalizationService _service;
    private string _key;

    public ContentTranslateExtension()
    {
        // Every instance uses the same singleton service, so one notification from it reaches
        // every extension created from XAML.
        _service = ContentLocalizationService.Instance;
        _service.PropertyChanged += OnServicePropertyChanged;
    }

    /// <summary>
    /// Any service property change, whatever its name, is forwarded as a TranslatedText change so
    /// that bound targets fetch the string again.
    /// </summary>
    private void OnServicePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        OnPropertyChanged(nameof(TranslatedText));
    }

    public string Key
    {
        get => _key;
        set
        {
            if (_key != value)
            {
                _key = value;
                OnPropertyChanged(nameof(Key));
                OnPropertyChanged(nameof(TranslatedText));
            }
        }
    }

    public string TranslatedText
    {
        get
        {
            // Null, empty or whitespace keys return an empty string without calling the service.
            if (string.IsNullOrWhiteSpace(Key))
                return string.Empty;

            var sw = Stopwatch.StartNew();
            try
            {
                var result = _service.GetString(Key);
                sw.Stop();
                return result;
            }
            catch
            {
                sw.Stop();
                // Any exception from GetString is caught here and shown as empty text.
                return string.Empty;
            }
        }
        set { } // Read-only
    }

    /// <summary>
    /// Because the binding's source is this instance, no BindingContext is needed for it to resolve
    /// or update.
    /// </summary>
    public BindingBase ProvideValue(IServiceProvider serviceProvider)
    {
        // Return a Binding to TranslatedText with our context as a source
        return new Binding(nameof(TranslatedText), source: this);
    }

    /// <summary>
    /// The non-generic interface entry point used by the XAML loader; it forwards to the typed
    /// overload.
    /// </summary>
    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
    {
        return ProvideValue(serviceProvider);
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
