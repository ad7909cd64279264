/*
 * Renders a lock icon, or an invisible tap hotspot, whose place and opacity come from two settings
 * keys, and puts operator navigation behind a PIN prompt. Icon clicks, five quick hotspot taps and
 * a TriggerDashboardMessage all go through TriggerDashboardAccess. It navigates at once when no
 * PIN is stored, or else opens the PinCodeModal, whose OnSuccess navigates. Before navigating, any
 * pending attention item's settings route is handed to SettingsLayout. OnInitialized subscribes to
 * attention changes and the messenger, and Dispose undoes both.
 */
using System;
using System.Threading.Tasks;
using GalriVio.Client.InAppLibrary.Interfaces;
using GalriVio.Client.InAppLibrary.Messages;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.Helpers;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.ApplicationModel;
using CommunityToolkit.Mvvm.Messaging;

namespace GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components;

public class DashboardButtonComponent : ComponentBase, IDisposable
{
	[Inject] private SettingsLayoutViewModel SettingsLayout { get; set; } = null!;
	[Inject] private IAppTelemetry Telemetry { get; set; } = null!;
	[Inject] private InAppL10n L10n { get; set; } = null!;
	[Inject] private ISettingsService SettingsService { get; set; } = null!;
	[Inject] private IInAppNavigator Navigator { get; set; } = null!;

	[Parameter] public string PosKey { get; set; } = "WelcomeDashPos";
	[Parameter] public string OpacityKey { get; set; } = "WelcomeDashOpacity";

	private bool _showPinModal;
	private int _tapCount;
	private System.DateTime _lastTapTime = System.DateTime.MinValue;
	private static readonly System.TimeSpan TapWindow = System.TimeSpan.FromSeconds(3);
	private const int RequiredTaps = 5;

	private OperatorAttentionItem? _attention;

	protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
	{
		// An unset position falls back to cell 7; a negative value means hidden.
		int pos = SettingsService.GetValue<int?>(PosKey) ?? 7;
		string opacityStr = SettingsService.GetValue<string>(OpacityKey) ?? "100";
		// Only "50" and "25" dim the icon; any other string, "100" or unknown text alike, gives
		// 1.0, and "0" takes the hotspot branch instead.
		double opacity = opacityStr == "50" ? 0.5 : (opacityStr == "25" ? 0.25 : 1.0);

		string style = pos >= 0 ? ScreenLayoutHelper.GetElementPositionStyle(pos, "2.5%", "3.5%", false) : "display:none;";

		// Special hidden state "-1" completely hides the visual icon and clicks 
		bool isMinus1 = pos < 0;
		// Opacity "0" replaces the icon with an invisible hotspot that needs 5 taps
		bool isZeroHotspot = !isMinus1 && opacityStr == "0";

		// A negative position is mapped to cell 0 only to keep the grid math below in range;
		// nothing is drawn for it.
		int p = isMinus1 ? 0 : pos;
		int col = p / 3;
		int row = p % 3;

		// Worked example: pos 7 gives col 2 and row 1, so hTop is 88.8889vh and hLeft 44.4445vw;
		// col picks the vertical offset and row the horizontal one, and any value other than 0 or
		// 1 takes the last offset.
		string hTop = col == 0 ? "0" : (col == 1 ? "44.4445" : "88.8889");
		string hLeft = row == 0 ? "0" : (row == 1 ? "44.4445" : "88.8889");

		__builder.OpenComponent<BoothLockStyles>(0);
		__builder.CloseComponent();

		if (!isMinus1)
		{
			if (isZeroHotspot)
			{
			                // Invisible bounding box sized 11.1111vw x 11.1111vh
			                __builder.OpenElement(1, "div");
			                __builder.AddAttribute(2, "style", $"position: fixed; top: {hTop}vh; left: {hLeft}vw; width: 11.1111vw; height: 11.1111vh; z-index: 200; background: transparent;");
			                __builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnHiddenHotspotClicked));
			                __builder.CloseElement();
			}
			else
			{
				__builder.OpenElement(4, "div");
				__builder.AddAttribute(5, "class", "booth-lock");
				// Invariant "F2" keeps a dot decimal in the CSS, e.g. "0.50", even where the
				// device culture writes a comma.
				__builder.AddAttribute(6, "style", $"{style} z-index: 200; opacity: {opacity.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)}; position: fixed; backdrop-filter: none;");
				__builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnVisibleIconClicked));

				__builder.AddMarkupContent(8, @"<svg viewBox=""0 0 24 24"" fill=""none"" stroke=""currentColor"" stroke-width=""2"" stroke-linecap=""round"" stroke-linejoin=""round""><rect x=""3"" y=""11"" width=""18"" height=""11"" rx=""2""></rect>
        <path d=""M7 11V7a5 5 0 0 1 10 0v4""></path></svg>");

				// Tiny 12x12 amber dot marking a pending operator attention item;
				// a visual hint only.
				if (_attention is not null)
				{
					__builder.OpenElement(9, "span");
					__builder.AddAttribute(10, "data-attention", _attention.Key);
					__builder.AddAttribute(11, "style", "position:absolute; top:-3px; right:-3px; width:12px; height:12px; border-radius:50%; background:#F59E0B; border:2px solid #FFFFFF; pointer-events:none;");
					__builder.CloseElement();
				}
				__builder.CloseElement();
			}
		}

		// The modal is rendered in every state, including pos < 0, so a TriggerDashboardMessage
		// can still open the prompt while the icon is hidden.
		__builder.OpenComponent<PinCodeModal>(12);
		__builder.AddComponentParameter(13, "Title", L10n["OperatorAccess"]);
		__builder.AddComponentParameter(14, "Description", L10n["EnterPinToExitBooth"]);
		__builder.AddComponentParameter(15, "OnSuccess", EventCallback.Factory.Create(this, OnDashboardPinSuccess));
		__builder.AddComponentParameter(16, "IsOpen", _showPinModal);
		// Writes the modal's own open and close back to _showPinModal; without it the field would
		// stay true and be passed back as IsOpen on later renders.
		__builder.AddComponentParameter(17, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, __value => _showPinModal = __value));
		__builder.CloseComponent();
	}

	protected override void OnInitialized()
	{
		_attention = OperatorAttention.Current;
		OperatorAttention.Changed += OnAttentionChanged;
		// A dashboard trigger message requests access the same way as the icon.
		WeakReferenceMessenger.Default.Register<TriggerDashboardMessage>(this, (_, _) =>
			MainThread.BeginInvokeOnMainThread(() =>
			{
				TriggerDashboardAccess("key");
				// A messenger callback is not a Blazor event, so no render follows by itself; this
				// one makes a newly set _showPinModal take effect.
				_ = InvokeAsync(StateHasChanged);
			}));
	}

	private void OnAttentionChanged(object? sender, EventArgs e)
	{
		_attention = OperatorAttention.Current;
		// InvokeAsync runs the re-render on the component's dispatcher whatever thread raised the
		// event.
		_ = InvokeAsync(StateHasChanged);
	}

	private void NavigateToDashboard()
	{
		// A pending attention item opens its own settings page.
		OperatorAttentionItem? attention = OperatorAttention.Current;
		if (attention is not null && !string.IsNullOrWhiteSpace(attention.SettingsRoute))
		{
			// Set before Navigator.NavigateToDashboard is called, so the route is already in place
			// when navigation runs.
			SettingsLayout.PendingStartupRoute = attention.SettingsRoute;
			System.Diagnostics.Trace.WriteLine($"[DashNav] attention={attention.Key} -> Settings route={attention.SettingsRoute}");
		}
		Navigator.NavigateToDashboard();
	}

	public void Dispose()
	{
		// Both unsubscriptions stop the event and the messenger from calling into a disposed
		// component.
		OperatorAttention.Changed -= OnAttentionChanged;
		WeakReferenceMessenger.Default.Unregister<TriggerDashboardMessage>(this);
	}

	private void OnVisibleIconClicked()
	{
		TriggerDashboardAccess("icon");
	}

	private void OnHiddenHotspotClicked()
	{
		System.DateTime now = System.DateTime.UtcNow;
		// A gap longer than 3 seconds since the previous tap starts the count over. Example: taps
		// at 0, 1, 2, 3 and 4 s reach 5 and trigger; a 3.5 s pause after the third tap resets, and
		// that tap counts as 1.
		if ((now - _lastTapTime) > TapWindow)
		{
			_tapCount = 0;
		}

		_lastTapTime = now;
		_tapCount++;

		if (_tapCount >= RequiredTaps)
		{
			// Reset before triggering so the next access needs a fresh series of five taps.
			_tapCount = 0;
			TriggerDashboardAccess("hidden_hotspot");
		}
	}

	private void TriggerDashboardAccess(string source)
	{
		// A missing PIN is coalesced to "", so missing and empty both skip the prompt.
		string pinCode = SettingsService.GetValue<string>("PinCode") ?? "";
		if (string.IsNullOrEmpty(pinCode))
		{
			System.Diagnostics.Trace.WriteLine($"[DashNav] source={source} pin=none -> Settings");
			NavigateToDashboard();
			return;
		}

		// Telemetry always records "dashboard_access"; the caller's source only reaches the trace
		// line.
		Telemetry.Log("kiosk_pin_prompt_opened", ("source", "dashboard_access"));
		System.Diagnostics.Trace.WriteLine($"[DashNav] source={source} pin=prompt");
		// Click paths re-render after their event callback, and the message path calls
		// StateHasChanged itself.
		_showPinModal = true;
	}

	private Task OnDashboardPinSuccess()
	{
		System.Diagnostics.Trace.WriteLine("[DashNav] pin=ok -> Settings");
		NavigateToDashboard();
		return Task.CompletedTask;
	}
}
