using System;

namespace GalriVio.Client.FoundationLibrary.UI.MAUI.Models;

/// <summary>
/// The product theme in use; setting another one raises Changed so TokenStyles rebuilds the brand CSS.
/// </summary>
public class ProductThemeState
{
    private ProductTheme _current = ProductTheme.Default;

    public event EventHandler? Changed;

    public ProductTheme Current
    {
        get => _current;
        set
        {
            var theme = value ?? ProductTheme.Default;
            if (ReferenceEquals(theme, _current))
                return;
            _current = theme;
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
