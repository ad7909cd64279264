/*
 * Shows ChildContent when the device license allows the named Feature. Otherwise it renders a
 * PlanLockedBanner and passes its own parameters through unchanged. The license is checked again
 * on every render. The component re-renders each time the auth service raises UserInfoRefreshed,
 * so the gate can open or close without new parameters.
 */
using GalriVio.Client.AuthLibrary.Extensions;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.Interfaces;
using Microsoft.AspNetCore.Components;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;

public class FeatureGate : ComponentBase, IDisposable
{
    [Inject] private IAuthService AuthService { get; set; } = null!;
    [Inject] private IDeviceLicenseInfoManager LicenseManager { get; set; } = null!;

    [Parameter, EditorRequired] public string Feature { get; set; } = string.Empty;
    [Parameter] public RenderFragment? ChildContent { get; set; }

    [Parameter] public string TitleKey { get; set; } = string.Empty;
    [Parameter] public string SubKey { get; set; } = string.Empty;
    [Parameter] public string ButtonKey { get; set; } = string.Empty;
    [Parameter] public string? Resource { get; set; }
    [Parameter] public string TelemetrySource { get; set; } = "feature_gate";
    [Parameter] public string? TargetPlan { get; set; }
    [Parameter] public PlanLockVariant Variant { get; set; }

    /// <summary>
    /// A null anywhere in the chain, such as no manager, no current license or no license data,
    /// gives false, so the banner is shown.
    /// </summary>
    private bool Allowed => LicenseManager?.Current?.LicenseData?.IsFeatureAllowed(Feature) == true;

    protected override void OnInitialized()
    {
        AuthService.UserInfoRefreshed += OnUserInfoRefreshed;
    }

    private void OnUserInfoRefreshed()
    {
        // InvokeAsync runs the render on the component's dispatcher whichever thread raised the
        // event; the returned task is not awaited.
        InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        // Unsubscribing here stops the auth service from holding a reference to a removed
        // component and rendering it.
        AuthService.UserInfoRefreshed -= OnUserInfoRefreshed;
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
    if (Allowed)
    {
        __builder.AddContent(0, ChildContent);
        // Returns so the banner is never rendered alongside allowed content.
        return;
    }
    __builder.OpenComponent<PlanLockedBanner>(1);
    __builder.AddComponentParameter(2, "RequiredFeature", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Feature));
    __builder.AddComponentParameter(3, "TitleKey", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(TitleKey));
    __builder.AddComponentParameter(4, "SubKey", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(SubKey));
    __builder.AddComponentParameter(5, "ButtonKey", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(ButtonKey));
    __builder.AddComponentParameter(6, "Resource", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Resource));
    __builder.AddComponentParameter(7, "TelemetrySource", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(TelemetrySource));
    __builder.AddComponentParameter(8, "TargetPlan", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(TargetPlan));
    __builder.AddComponentParameter(9, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<PlanLockVariant>(Variant));
    __builder.CloseComponent();
    }
}
