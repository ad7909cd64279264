/*
 * Draws a full-screen trial watermark that pointer events pass straight through, but only while
 * TrialWatermarkService.ShowOnScreen is set; otherwise it draws nothing. The flag is read on every
 * render. The component subscribes to the auth service's login-status event in OnInitialized and
 * re-renders through its dispatcher each time the event fires. It unsubscribes in Dispose.
 */
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components;

// Full-screen, click-through trial watermark. It is shown only while
// Trial.ShowOnScreen is set, and it re-renders whenever the login status
// changes.
public class TrialWatermark : ComponentBase, IDisposable
{
    /// <summary>
    /// The same text is repeated in each of the three stacked spans.
    /// </summary>
    private const string WatermarkText = "TRIAL GALRIVIO TRIAL";

    [Inject] private IAuthService Auth { get; set; } = null!;
    [Inject] private TrialWatermarkService Trial { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Returning early produces an empty render, including no style element, so the CSS below
        // exists only while the watermark is shown.
        if (!Trial.ShowOnScreen) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ak-trial-watermark");
        builder.AddAttribute(2, "aria-hidden", "true");
        builder.OpenElement(3, "span");
        builder.AddContent(4, WatermarkText);
        builder.CloseElement();
        builder.AddMarkupContent(5, "\n        ");
        builder.OpenElement(6, "span");
        builder.AddContent(7, WatermarkText);
        builder.CloseElement();
        builder.AddMarkupContent(8, "\n        ");
        builder.OpenElement(9, "span");
        builder.AddContent(10, WatermarkText);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(11, "\n    ");

        // pointer-events: none lets taps reach the UI underneath, and z-index 250 keeps the text
        // above content at lower layers.
        builder.OpenElement(12, "style");
        builder.AddMarkupContent(13,
            "\n        .ak-trial-watermark {\n" +
            "            position: fixed;\n" +
            "            inset: 0;\n" +
            "            z-index: 250;\n" +
            "            display: flex;\n" +
            "            flex-direction: column;\n" +
            "            align-items: center;\n" +
            "            justify-content: center;\n" +
            "            gap: 4vmin;\n" +
            "            pointer-events: none;\n" +
            "            user-select: none;\n" +
            "            -webkit-user-select: none;\n" +
            "        }\n" +
            "        .ak-trial-watermark span {\n" +
            "            font-family: '");
        builder.AddContent(14, "Inter");
        builder.AddMarkupContent(15,
            "', sans-serif;\n" +
            "            font-weight: 700;\n" +
            "            font-size: clamp(20px, 5vmin, 64px);\n" +
            "            letter-spacing: 0.04em;\n" +
            "            color: ");
        builder.AddContent(16, "#FFFFFF");
        builder.AddMarkupContent(17,
            ";\n" +
            "            opacity: 0.55;\n" +
            "            text-shadow: 0 0 6px rgba(0, 0, 0, 0.35);\n" +
            "            white-space: nowrap;\n" +
            "        }\n" +
            "        .ak-trial-watermark span:nth-child(2) {\n" +
            "            color: ");
        // Only the middle span (nth-child(2)) gets this accent color and a higher opacity.
        builder.AddContent(18, "#7F56D9");
        builder.AddMarkupContent(19,
            ";\n" +
            "            opacity: 0.7;\n" +
            "        }\n    ");
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        Auth.LoginStatusChanged += OnLoginStatusChanged;
    }

    private void OnLoginStatusChanged(object? sender, bool loggedIn)
    {
        // marshal the render to the component's dispatcher
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Unsubscribing stops the auth service from holding this component and calling StateHasChanged
    /// after it has been disposed.
    /// </summary>
    public void Dispose() => Auth.LoginStatusChanged -= OnLoginStatusChanged;
}
