/*
 * Renders the screen shown after a successful payment: a card with the view model's success title,
 * subtitle and instruction text, themed through CSS variables and optional background media, plus
 * a short confetti burst. On initialization it plays a voice prompt, subscribes to the view
 * model's StateChanged event, builds the confetti and starts a 2-second timer that runs the view
 * model's success command. Two cancellation sources tie the confetti and auto-finish timers to the
 * component's lifetime, and Dispose cancels both and detaches the handler. A remote screen binding
 * receives callbacks that describe the screen as a KioskState and answer remote actions.
 */
using GalriVio.Client.AudioProcessorLibrary.Services;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Styles;
using GalriVio.Client.PaymentLibrary.UI.MAUI.Blazor.Styles;
using GalriVio.Client.PaymentLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.RemoteControlLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services.Audio;
using GalriVio.RemoteControlLibrary.Core.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Windows.Input;
using GalriVio.Client.CommonLibrary.Helpers;
namespace GalriVio.Client.PaymentLibrary.UI.MAUI.Blazor.Pages;

public class PaymentSuccessPage : ComponentBase, IDisposable
{
	[Inject]
	private PaymentBlazorViewModel ViewModel { get; set; } = null!;

	/// <summary>
	/// Wait before the success command runs by itself; if Dispose cancels the auto-finish token
	/// within this window, the command never runs.
	/// </summary>
	private const int AutoFinishDelayMs = 2000;

	private const string CardIconMarkup =
		"<div class=\"payment-icon\"><svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" width=\"36\" height=\"36\"><rect x=\"1\" y=\"4\" width=\"22\" height=\"16\" rx=\"2\"></rect>\r\n\t\t\t\t<line x1=\"1\" y1=\"10\" x2=\"23\" y2=\"10\"></line></svg></div>\r\n\r\n\t\t";

	private const string CheckmarkMarkup =
		"<div class=\"checkmark\"><svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"3\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><polyline points=\"20 6 9 17 4 12\"></polyline></svg></div>\r\n\t\t\t";

	/// <summary>
	/// Each source is replaced on every start and cancelled in Dispose, so a pending delay ends
	/// without touching the page afterwards.
	/// </summary>
	private CancellationTokenSource? _confettiCts;
	private CancellationTokenSource? _autoFinishCts;

	/// <summary>
	/// Gates RenderConfetti: set true by StartConfetti and back to false by HideConfettiLaterAsync
	/// after 4 seconds.
	/// </summary>
	private bool _showConfetti;
	private readonly List<ConfettiPieceModel> _confettiPieces = [];

	/// <summary>
	/// Sequence numbers are fixed per source position so Blazor's diff can match output between
	/// renders; the helpers use their own ranges (0–4 styles, 20–31 variables, 40–48 background,
	/// 50–54 confetti), which stay clear of the ones used here.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		RenderStyleSheets(builder);

		// The binding receives BuildRemoteState and ExecuteRemoteAsync as callbacks, along with
		// keys naming this screen and its background.
		builder.OpenComponent<RemoteScreenBinding>(10);
		builder.AddComponentParameter(11, "BackgroundKey", "PaymentScreenBackground");
		builder.AddComponentParameter(12, "ScreenKey", "paymentsuccess");
		builder.AddComponentParameter(13, "Build", new Func<KioskState>(BuildRemoteState));
		builder.AddComponentParameter(14, "Execute", new Func<string, IReadOnlyDictionary<string, string>?, Task<bool>>(ExecuteRemoteAsync));
		builder.CloseComponent();

		RenderRootVariables(builder);
		RenderBackground(builder);
		RenderConfetti(builder);

		builder.OpenComponent<BoothLogoComponent>(60);
		builder.CloseComponent();

		builder.OpenElement(61, "div");
		builder.AddAttribute(62, "class", "payment-screen");

		builder.OpenElement(63, "div");
		builder.AddAttribute(64, "class", "payment-card");
		builder.AddAttribute(65, "id", "paymentCard");
		builder.AddMarkupContent(66, CardIconMarkup);

		builder.OpenElement(67, "h2");
		builder.AddAttribute(68, "class", "payment-title");
		builder.AddContent(69, ViewModel.PaymentSuccessTitleText);
		builder.CloseElement();

		builder.OpenElement(70, "p");
		builder.AddAttribute(71, "class", "payment-subtitle");
		builder.AddContent(72, ViewModel.PaymentSuccessSubtitleText);
		builder.CloseElement();

		builder.OpenElement(73, "div");
		builder.AddAttribute(74, "class", "payment-success active");
		builder.AddAttribute(75, "id", "paymentSuccess");
		builder.AddMarkupContent(76, CheckmarkMarkup);
		builder.OpenElement(77, "span");
		builder.AddAttribute(78, "class", "success-text");
		builder.AddContent(79, ViewModel.PaymentSuccessInstructionText);
		builder.CloseElement();
		builder.CloseElement();

		builder.CloseElement();
		builder.CloseElement();

		builder.OpenComponent<DashboardButtonComponent>(80);
		builder.CloseComponent();
	}

	private static void RenderStyleSheets(RenderTreeBuilder builder)
	{
		builder.OpenComponent<BoothVariables>(0);
		builder.CloseComponent();
		builder.OpenComponent<BoothBase>(1);
		builder.CloseComponent();
		builder.OpenComponent<BoothComponents>(2);
		builder.CloseComponent();
		builder.OpenComponent<BoothLayout>(3);
		builder.CloseComponent();
		builder.OpenComponent<PaymentStyles>(4);
		builder.CloseComponent();
	}

	private void RenderRootVariables(RenderTreeBuilder builder)
	{
		builder.OpenElement(20, "style");
		// The literal CSS fragments go in as raw markup, while each view model value is added as
		// text between them, giving one :root block of custom properties.
		builder.AddMarkupContent(21, "\r\n\t:root {\r\n\t\t--booth-bg: ");
		builder.AddContent(22, ViewModel.BackgroundColorStyle);
		builder.AddMarkupContent(23, ";\r\n\t\t--ak-bg: ");
		builder.AddContent(24, ViewModel.BackgroundColor);
		builder.AddMarkupContent(25, ";\r\n\t\t--ak-primary: ");
		builder.AddContent(26, ViewModel.PrimaryColor);
		builder.AddMarkupContent(27, ";\r\n\t\t--ak-secondary: ");
		builder.AddContent(28, ViewModel.SecondaryColor);
		builder.AddMarkupContent(29, ";\r\n\t\t--ak-btn-text: ");
		builder.AddContent(30, ViewModel.ButtonTextColor);
		builder.AddMarkupContent(31, ";\r\n\t}\r\n");
		builder.CloseElement();
	}

	private void RenderBackground(RenderTreeBuilder builder)
	{
		if (!ViewModel.HasBackgroundMedia)
		{
			return;
		}

		builder.OpenElement(40, "div");
		builder.AddAttribute(41, "class", "booth-bg");
		// InvariantCulture keeps a dot as the decimal separator, so 0.456 becomes "opacity: 0.46;"
		// even under a culture that would write 0,46, which CSS would not parse.
		builder.AddAttribute(42, "style", "opacity: " + ViewModel.BgOpacity.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + ";");
		if (ViewModel.IsBackgroundVideo)
		{
			builder.OpenComponent<BoothBackgroundVideo>(43);
			builder.AddComponentParameter(44, "Src", ViewModel.BackgroundMediaSrc);
			builder.CloseComponent();
		}
		else
		{
			builder.OpenElement(45, "img");
			builder.AddAttribute(46, "src", ViewModel.BackgroundMediaSrc);
			builder.AddAttribute(47, "alt");
			builder.AddAttribute(48, "style", "opacity:1;");
			builder.CloseElement();
		}
		builder.CloseElement();
	}

	private void RenderConfetti(RenderTreeBuilder builder)
	{
		if (!_showConfetti)
		{
			return;
		}

		builder.OpenElement(50, "div");
		builder.AddAttribute(51, "class", "confetti-container");
		// Each piece's look comes entirely from the inline style precomputed in StartConfetti, so
		// rerenders reuse the same random values.
		foreach (var piece in _confettiPieces)
		{
			builder.OpenElement(52, "div");
			builder.AddAttribute(53, "class", "confetti-piece");
			builder.AddAttribute(54, "style", piece.Style);
			builder.CloseElement();
		}
		builder.CloseElement();
	}

	protected override void OnInitialized()
	{
		// The voice prompt comes first; the helper is given the settings and audio services
		// resolved through ServiceHelper and the prompt key.
		GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services.Audio.VoiceGuidanceHelper.PlayVoiceIfEnabled(ServiceHelper.GetService<GalriVio.Client.SettingsLibrary.Interfaces.ISettingsService>(), GalriVio.Client.CommonLibrary.Helpers.ServiceHelper.GetService<GalriVio.Client.AudioProcessorLibrary.Services.AudioProcessorLocalService>(), "VoicePaymentSuccessful");
		ViewModel.StateChanged += OnStateChanged;
		StartConfetti();
		StartAutoFinish();
	}

	private void StartAutoFinish()
	{
		// Cancelling any earlier timer before replacing its source keeps at most one auto-finish
		// pending.
		_autoFinishCts?.Cancel();
		_autoFinishCts = new CancellationTokenSource();
		// The task is discarded; its cancellation is handled inside AutoFinishAsync.
		_ = AutoFinishAsync(_autoFinishCts.Token);
	}

	private async Task AutoFinishAsync(CancellationToken cancellationToken)
	{
		try
		{
			// A cancel from Dispose makes the delay throw TaskCanceledException, which the empty
			// catch absorbs so FinishAsync never runs.
			await Task.Delay(AutoFinishDelayMs, cancellationToken);
			await FinishAsync();
		}
		catch (TaskCanceledException)
		{
		}
	}

	private void StartConfetti()
	{
		_confettiCts?.Cancel();
		_confettiCts = new CancellationTokenSource();

		// Clearing first means a restart yields exactly 60 fresh pieces instead of adding to the
		// old ones.
		_confettiPieces.Clear();

		var colors = new[]
		{
			"#FF6B81",
			"#F43F5E",
			"#9E77ED",
			"#B692F6",
			"#53B1FD",
			"#2ED3B7",
			"#F79009",
			"#FBBF24"
		};

		// Per piece: left 0–100%, square size 6–14 px, fall duration 2–4 s, start delay 0–0.5 s,
		// round or 2px-cornered with even odds, one of the eight colors. E.g. draws 0.25, 0.5,
		// 0.5, 0.2 give left:25%, 10px, 3s and 0.1s.
		for (var i = 0; i < 60; i++)
		{
			var left = (Random.Shared.NextDouble() * 100).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
			var size = (Random.Shared.NextDouble() * 8 + 6).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
			var duration = (Random.Shared.NextDouble() * 2 + 2).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
			var delay = (Random.Shared.NextDouble() * 0.5).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
			var radius = Random.Shared.NextDouble() > 0.5 ? "50%" : "2px";
			var color = colors[Random.Shared.Next(colors.Length)];

			_confettiPieces.Add(new ConfettiPieceModel
			{
				Style = $"left:{left}%;background:{color};width:{size}px;height:{size}px;border-radius:{radius};animation-duration:{duration}s;animation-delay:{delay}s;"
			});
		}

		_showConfetti = true;
		// The hide timer uses the confetti token, so Dispose or a later StartConfetti cancels it.
		_ = HideConfettiLaterAsync(_confettiCts.Token);
	}

	private async Task HideConfettiLaterAsync(CancellationToken cancellationToken)
	{
		try
		{
			await Task.Delay(4000, cancellationToken);
			_showConfetti = false;
			// The flag changes outside any Blazor event, so the rerender has to be requested
			// explicitly through the dispatcher.
			await InvokeAsync(StateHasChanged);
		}
		catch (TaskCanceledException)
		{
		}
	}

	private async Task FinishAsync()
	{
		// Reached from the auto-finish timer; InvokeAsync puts the rerender on the component's
		// dispatcher whatever thread the delay resumed on.
		ExecuteCommand(ViewModel.SuccesQrTappedCommand);
		await InvokeAsync(StateHasChanged);
	}

	private async Task GoBackAsync()
	{
		ExecuteCommand(ViewModel.GoToBackCommand);
		await InvokeAsync(StateHasChanged);
	}

	/// <summary>
	/// A null command, or one whose CanExecute(null) is false, is skipped without error; both calls
	/// pass a null parameter.
	/// </summary>
	private static void ExecuteCommand(ICommand? command)
	{
		if (command != null && command.CanExecute(null))
		{
			command.Execute(null);
		}
	}

	private void OnStateChanged()
	{
		// InvokeAsync marshals the rerender onto the component's dispatcher, so the handler works
		// whichever thread raises the event; the returned task is discarded.
		_ = InvokeAsync(StateHasChanged);
	}

	public void Dispose()
	{
		// Cancelling before disposing lets pending delays end through their catch blocks; the
		// handler is detached before the view model is disposed.
		_confettiCts?.Cancel();
		_confettiCts?.Dispose();

		_autoFinishCts?.Cancel();
		_autoFinishCts?.Dispose();

		ViewModel.StateChanged -= OnStateChanged;
		ViewModel.Dispose();
	}

	/// <summary>
	/// Remote clients get the same three texts as the card, and no actions are added here.
	/// </summary>
	private KioskState BuildRemoteState() => new()
	{
		Title = ViewModel.PaymentSuccessTitleText,
		Subtitle = ViewModel.PaymentSuccessSubtitleText,
		Body = ViewModel.PaymentSuccessInstructionText,
	};

	private Task<bool> ExecuteRemoteAsync(string actionId, IReadOnlyDictionary<string, string>? args)
	{
		// Every action id is answered with false, matching a state that lists no actions.
		return Task.FromResult(false);
	}

	/// <summary>
	/// Holds only the precomputed inline style, so the random values stay fixed between renders.
	/// </summary>
	private sealed class ConfettiPieceModel
	{
		public string Style { get; init; } = string.Empty;
	}
}
