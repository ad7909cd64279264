/*
 * Renders the guest start screen for Glambot mode: the welcome styles, then the booth chrome
 * wrapping a centred touch-to-start heading and, while the robot is not connected, a status line.
 * A tap on the chrome comes to OnTapped and reaches the welcome view model only when Glambot is
 * allowed. Initialization marks the welcome screen active and subscribes to the Glambot view
 * model, so its changes re-render the screen; Dispose undoes both.
 */
using System.ComponentModel;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Styles;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Services;
using GalriVio.Client.RoboticsLibrary.UI.MAUI.Blazor.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Blazor.Pages;

/// <summary>
/// Guest start screen in Glambot booth mode (capture-flow step "welcomescreen.glambot"): the
/// touch-to-start call and the robot's connection state. A tap starts the session only while the
/// licence carries the Glambot plan feature.
/// </summary>
public class GlambotScreen : ComponentBase, IDisposable
{
    [Inject] private SessionStartLauncher StartLauncher { get; set; } = default!;
    [Inject] private WelcomeScreenViewModel ViewModel { get; set; } = default!;
    [Inject] private BoothChromeViewModel Chrome { get; set; } = default!;
    [Inject] private GlambotViewModel Glambot { get; set; } = default!;

    protected override void OnInitialized()
    {
        // Stays true for as long as this screen lives; Dispose sets it back to false.
        StartLauncher.IsWelcomeActive = true;
        Glambot.PropertyChanged += OnGlambotChanged;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<WelcomeStyles>(0);
        builder.CloseComponent();

        builder.OpenComponent<BoothScreenChrome>(1);
        builder.AddComponentParameter(2, "Source", Chrome);
        builder.AddComponentParameter(3, "OnScreenTapped", EventCallback.Factory.Create<string>(this, OnTapped));
        // The heading and status are handed in as the chrome's child content, so they render
        // inside the chrome, not beside it.
        builder.AddComponentParameter(4, "ChildContent", new RenderFragment(RenderContent));
        builder.CloseComponent();
    }

    private void RenderContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style",
            "position: absolute; left: 50%; top: 50%; transform: translate(-50%, -50%); z-index: 5; "
            + "display: flex; flex-direction: column; align-items: center; gap: 16px;");

        builder.OpenElement(2, "h1");
        builder.AddAttribute(3, "class", "welcome-cta");
        builder.AddAttribute(4, "style", ViewModel.CtaTextStyle);
        builder.AddContent(5, ViewModel.TouchToStartText);
        builder.CloseElement();

        // Once the robot is connected, only the call to action is left.
        if (!Glambot.IsConnected)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "glambot-status " + Glambot.ConnectionStatusCssClass);
            builder.AddContent(8, "Robot: " + Glambot.ConnectionStatusText);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void OnTapped(string source)
    {
        // Without the Glambot plan feature a tap does nothing, and no session starts.
        if (!Glambot.IsGlambotAllowed) return;
        ViewModel.HandleTouchToStart(source);
    }

    /// <summary>
    /// InvokeAsync moves the re-render onto the renderer's dispatcher, whatever thread raised
    /// PropertyChanged.
    /// </summary>
    private async void OnGlambotChanged(object? sender, PropertyChangedEventArgs e) =>
        await InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        // Without the unsubscribe, the view model would keep calling into this component after it
        // is gone.
        StartLauncher.IsWelcomeActive = false;
        Glambot.PropertyChanged -= OnGlambotChanged;
        Glambot.Dispose();
    }
}
