// Stands in for Microsoft.AspNetCore.Components.WebView.Maui.RootComponent of the MAUI Blazor package: a component
// type shown at a CSS selector of the host page.
namespace Microsoft.AspNetCore.Components.WebView.Maui;

public class RootComponent
{
    /// <summary>CSS selector of the element the component is rendered into (for example "#app").</summary>
    public string? Selector { get; set; }

    /// <summary>Type of the component to render.</summary>
    public Type? ComponentType { get; set; }

    internal Task AddToWebViewManagerAsync(WebViewManager webViewManager)
    {
        if (ComponentType is null)
            throw new InvalidOperationException($"A {nameof(RootComponent)} needs a {nameof(ComponentType)} before it is added.");
        if (string.IsNullOrEmpty(Selector))
            throw new InvalidOperationException($"A {nameof(RootComponent)} needs a {nameof(Selector)} before it is added.");
        return webViewManager.AddRootComponentAsync(ComponentType, Selector, ParameterView.Empty);
    }

    internal Task RemoveFromWebViewManagerAsync(WebViewManager webViewManager) =>
        webViewManager.RemoveRootComponentAsync(Selector!);
}
