/*
 * Renders the booth screen where a guest picks an AI effect, or optionally the unretouched
 * original, from a masonry grid, and offers the same choices to a remote control screen.
 * BuildRenderTree assembles the style components, the themed background, a timeout bar and a
 * feature-gated grid, and the JavaScript MasonryGallery module lays the grid out after each
 * render. Taps on the grid and remote "choice" actions both end in SelectEffect or SelectOriginal,
 * which log telemetry and hand the choice to the shared session selection. When the view model's
 * effect collection changes, the page re-renders and rebuilds the layout, and Dispose removes
 * these subscriptions.
 */
using System.Globalization;
using System.Linq;
using System.Collections.Specialized;
using GalriVio.Client.AiEffectLibrary.Models.ViewModels;
using GalriVio.Client.AiEffectLibrary.Services;
using GalriVio.Client.AiEffectLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AudioProcessorLibrary.Services;
using GalriVio.Client.AuthLibrary.Extensions;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.InAppLibrary.Interfaces;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Styles;
using GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;
using GalriVio.Client.RemoteControlLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services.Audio;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.RemoteControlLibrary.Core.Enums;
using GalriVio.RemoteControlLibrary.Core.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Maui.Devices;
using BoothCompLayout = GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Styles.BoothLayout;

namespace GalriVio.Client.AiEffectLibrary.UI.MAUI.Blazor.Pages;

public class AIEffectPage : ComponentBase, IDisposable
{
	[Inject] private IDeviceLicenseInfoManager LicenseManager { get; set; } = default!;
	[Inject] private ISettingsService Settings { get; set; } = default!;
	[Inject] private IAppTelemetry Telemetry { get; set; } = default!;
	[Inject] private ICaptureFlowNavigator AppNav { get; set; } = default!;
	[Inject] private IGuestContentTexts Texts { get; set; } = default!;
	[Inject] private IJSRuntime JS { get; set; } = default!;
	[Inject] private BlazorMediaHelperService MediaHelper { get; set; } = default!;
	[Inject] private AiEffectSessionSelection Selection { get; set; } = default!;
	[Inject] private AIEffectBlazorViewModel ViewModel { get; set; } = default!;

	/// <summary>
	/// Element id of the grid. BuildEffectGrid strips the leading '#' to use it as the id
	/// attribute, while the JavaScript calls receive it whole as a selector.
	/// </summary>
	private const string MasonrySelector = "#aiEffectMasonry";
	private const string RemoteBack = "back";
	private const string RemoteOriginal = "original";
	/// <summary>
	/// Set after the first MasonryGallery.init call. Later renders call rebuild instead, and
	/// Dispose calls destroy only when this is set.
	/// </summary>
	private bool _masonryInitialized;
	/// <summary>
	/// Kept in a field so Dispose can unsubscribe the same delegate instance that OnInitialized
	/// attached.
	/// </summary>
	private NotifyCollectionChangedEventHandler? _effectsCollectionChanged;
	/// <summary>
	/// Evaluated once per process. On phones the grid uses narrower columns, smaller gaps and no
	/// animation.
	/// </summary>
	private static readonly bool _isMobile = DeviceInfo.Idiom == DeviceIdiom.Phone;
	private string _cloudImportSuccessText = string.Empty;
	/// <summary>
	/// Label of the original card. OnInitialized replaces it with the AIEffectOriginalCardText
	/// setting when that setting is not blank.
	/// </summary>
	private string _originalText = "Original";
	private bool _allowOriginal;
	/// <summary>
	/// _showSuccessOverlay keeps the overlay in the tree, _successActive adds its "active" class,
	/// and _successHandled makes the show-and-hide sequence in OnAfterRenderAsync run only once.
	/// </summary>
	private bool _showSuccessOverlay;
	private bool _successActive;
	private bool _successHandled;

	/// <summary>
	/// Starts with ";" and a closing brace because BuildThemeStyle appends it directly after the
	/// last custom property value. This ends the :root rule before the scrollbar and narrow-screen
	/// rules begin.
	/// </summary>
	private const string ScreenCss =
		";\n\t}\n\n\t/* Scrollbar: ince mor thumb; track şeffaf + html'de booth arka planı (yoksa sağda beyaz şerit görünür).\n\t   GalleryPage ile aynı görünüm; orada body scroll ediyor, burada .tpl-screen (fixed inset:0, overflow-y:auto). */\n\thtml {\n\t\tbackground: var(--booth-bg);\n\t}\n\t.tpl-screen {\n\t\tscrollbar-width: thin;\n\t\tscrollbar-color: rgba(182, 146, 246, 0.55) transparent;\n\t}\n\t.tpl-screen::-webkit-scrollbar {\n\t\twidth: 5px;\n\t}\n\t.tpl-screen::-webkit-scrollbar-track {\n\t\tbackground: transparent;\n\t}\n\t.tpl-screen::-webkit-scrollbar-thumb {\n\t\tbackground: rgba(182, 146, 246, 0.5);\n\t\tborder-radius: 999px;\n\t}\n\t.tpl-screen::-webkit-scrollbar-thumb:hover {\n\t\tbackground: rgba(182, 146, 246, 0.75);\n\t}\n\n\t@media (max-width: 768px) {\n\t\t.tpl-screen { padding: 16px 20px 20px; }\n\t\t.tpl-title { font-size: 36px !important; margin-top: 16px; margin-bottom: 16px; }\n\t}\n";

	private const string OriginalCardIcon =
		"<svg width=\"40\" height=\"40\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"rgba(255,255,255,0.85)\" stroke-width=\"1.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M23 19a2 2 0 0 1-2 2H3a2 2 0 0 1-2-2V8a2 2 0 0 1 2-2h4l2-3h6l2 3h4a2 2 0 0 1 2 2z\"></path>\n\t\t\t\t\t\t<circle cx=\"12\" cy=\"13\" r=\"4\"></circle></svg>";

	private const string EffectPlaceholderIcon =
		"<svg width=\"40\" height=\"40\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"rgba(255,255,255,0.55)\" stroke-width=\"1.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><rect x=\"3\" y=\"3\" width=\"18\" height=\"18\" rx=\"2\" ry=\"2\"></rect>\n\t\t\t\t\t\t\t<circle cx=\"8.5\" cy=\"8.5\" r=\"1.5\"></circle>\n\t\t\t\t\t\t\t<polyline points=\"21 15 16 10 5 21\"></polyline></svg>";

	private const string SuccessIcon =
		"<div class=\"success-icon\"><svg width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><polyline points=\"20 6 9 17 4 12\"></polyline></svg></div>\n\t\t";

	/// <summary>
	/// Gradient from the theme's primary color to its background color. Both the original card and
	/// effects without an image use it.
	/// </summary>
	private string PlaceholderStyle =>
		"background:linear-gradient(135deg, " + ViewModel.PrimaryColor + ", " + ViewModel.BackgroundColor + "); align-items:center; padding-bottom:0;";

	/// <summary>
	/// Sequence numbers are fixed per call site and stay unique across the helper methods: 16–35
	/// theme style, 36–44 background, 71–102 grid, 103–108 overlay. Reusing a number breaks the
	/// renderer's diffing.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<BoothVariables>(0);
		builder.CloseComponent();
		builder.AddMarkupContent(1, "\n");
		builder.OpenComponent<BoothBase>(2);
		builder.CloseComponent();
		builder.AddMarkupContent(3, "\n");
		builder.OpenComponent<BoothComponents>(4);
		builder.CloseComponent();
		builder.AddMarkupContent(5, "\n");
		builder.OpenComponent<BoothCompLayout>(6);
		builder.CloseComponent();
		builder.AddMarkupContent(7, "\n");
		builder.OpenComponent<BoothTemplatesStyles>(8);
		builder.CloseComponent();
		builder.AddMarkupContent(9, "\n\n");

		builder.OpenComponent<RemoteScreenBinding>(10);
		builder.AddComponentParameter(11, "BackgroundKey", "AIEffectScreenBackground");
		builder.AddComponentParameter(12, "ScreenKey", "aieffect");
		// The remote binding pulls its state through BuildRemoteState and forwards remote commands
		// to ExecuteRemoteAsync.
		builder.AddComponentParameter(13, "Build", (Func<KioskState>)BuildRemoteState);
		builder.AddComponentParameter(14, "Execute", (Func<string, IReadOnlyDictionary<string, string>?, Task<bool>>)ExecuteRemoteAsync);
		builder.CloseComponent();
		builder.AddMarkupContent(15, "\n\n");

		BuildThemeStyle(builder);

		// The background layer is emitted only when the view model reports media; its opacity
		// comes from BgOpacity.
		if (ViewModel.HasBackgroundMedia)
			BuildBackground(builder);

		// The bar is always running, and when it expires OnTimeoutExpiredAsync navigates home.
		builder.OpenComponent<TimeoutBar>(45);
		builder.AddComponentParameter(46, "IsRunning", true);
		builder.AddComponentParameter(47, "OnTimedOut", EventCallback.Factory.Create(this, OnTimeoutExpiredAsync));
		builder.CloseComponent();
		builder.AddMarkupContent(48, "\n\n");

		builder.OpenElement(49, "div");
		builder.AddAttribute(50, "class", "tpl-screen");
		builder.OpenComponent<BoothLogoComponent>(51);
		builder.CloseComponent();
		builder.AddMarkupContent(52, "\n\t");

		builder.OpenElement(53, "div");
		builder.AddAttribute(54, "style", "display:flex; align-items:center; position:relative; height:44px; margin-bottom:4px;");
		builder.OpenElement(55, "button");
		builder.AddAttribute(56, "class", "cancel-btn");
		builder.AddAttribute(57, "style", "position:relative; z-index:10; height:44px; display:flex; align-items:center;");
		builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBack));
		builder.AddContent(59, ViewModel.GoBackButtonText);
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(60, "\n\n\t");

		builder.OpenElement(61, "h1");
		builder.AddAttribute(62, "class", "tpl-title");
		builder.AddAttribute(63, "style", "margin-top:16px;");
		builder.AddContent(64, ViewModel.AIEffectTitleText);
		builder.CloseElement();
		builder.AddMarkupContent(65, "\n\n\t");

		// The grid is passed as child content, so it renders only when the "aifeatures" plan is
		// available. Otherwise the gate shows its inline lock.
		builder.OpenComponent<FeatureGate>(66);
		builder.AddComponentParameter(67, "Feature", "aifeatures");
		builder.AddComponentParameter(68, "Variant", PlanLockVariant.Inline);
		builder.AddComponentParameter(69, "TelemetrySource", "aieffect_booth");
		builder.AddComponentParameter(70, "ChildContent", (RenderFragment)BuildEffectGrid);
		builder.CloseComponent();
		builder.CloseElement();

		// Rendered after the screen div so that it follows the grid in document order.
		if (_showSuccessOverlay)
			BuildSuccessOverlay(builder);

		builder.OpenComponent<DashboardButtonComponent>(109);
		builder.CloseComponent();
	}

	private void BuildThemeStyle(RenderTreeBuilder builder)
	{
		builder.OpenElement(16, "style");
		builder.AddMarkupContent(17, "\n\t:root {\n\t\t--booth-bg: ");
		builder.AddContent(18, ViewModel.BackgroundColorStyle);
		builder.AddMarkupContent(19, ";\n\t\t--ak-bg: ");
		builder.AddContent(20, ViewModel.BackgroundColor);
		builder.AddMarkupContent(21, ";\n\t\t--ak-primary: ");
		builder.AddContent(22, ViewModel.PrimaryColor);
		builder.AddMarkupContent(23, ";\n\t\t--ak-secondary: ");
		builder.AddContent(24, ViewModel.SecondaryColor);
		builder.AddMarkupContent(25, ";\n\t\t--ak-btn-text: ");
		builder.AddContent(26, ViewModel.ButtonTextColor);
		builder.AddMarkupContent(27, ";\n\t\t/* Başlık (.tpl-title) → Primary renk (solid veya gradient — ayara göre) */\n\t\t--booth-cta-gradient: ");
		builder.AddContent(28, ViewModel.PrimaryColorCss);
		builder.AddMarkupContent(29, ";\n\t\t/* Go Back (.cancel-btn) → Button BG rengi (ilk render'da da temaya bağlı) */\n\t\t--booth-btn-primary: ");
		builder.AddContent(30, ViewModel.ButtonBgCss);
		builder.AddMarkupContent(31, ";\n\t\t--booth-btn-text: ");
		builder.AddContent(32, ViewModel.ButtonTextColor);
		builder.AddMarkupContent(33, ";\n\t\t--booth-text-secondary: ");
		builder.AddContent(34, ViewModel.ButtonTextColor);
		builder.AddMarkupContent(35, ScreenCss);
		builder.CloseElement();
	}

	private void BuildBackground(RenderTreeBuilder builder)
	{
		builder.OpenElement(36, "div");
		builder.AddAttribute(37, "class", "booth-bg");
		// Invariant culture keeps a dot as the decimal point in the CSS. For example, 0.75 stays
		// "opacity: 0.75;" even on a locale that uses a comma for decimals.
		builder.AddAttribute(38, "style", "opacity: " + ViewModel.BgOpacity.ToString("0.##", CultureInfo.InvariantCulture) + ";");
		if (ViewModel.IsBackgroundVideo)
		{
			builder.OpenComponent<BoothBackgroundVideo>(39);
			builder.AddComponentParameter(40, "Src", ViewModel.BackgroundMediaSrc);
			builder.CloseComponent();
		}
		else
		{
			builder.OpenElement(41, "img");
			builder.AddAttribute(42, "src", ViewModel.BackgroundMediaSrc);
			builder.AddAttribute(43, "alt");
			builder.AddAttribute(44, "style", "opacity:1;");
			builder.CloseElement();
		}
		builder.CloseElement();
	}

	/// <summary>
	/// Each card carries data-order-id and data-aspect-ratio attributes for the masonry script. The
	/// "masonry-loading" class is written on every render.
	/// </summary>
	private void BuildEffectGrid(RenderTreeBuilder builder)
	{
		builder.OpenElement(71, "div");
		builder.AddAttribute(72, "class", "effects-masonry masonry-loading");
		builder.AddAttribute(73, "id", MasonrySelector.TrimStart('#'));

		if (_allowOriginal)
		{
			builder.OpenElement(74, "div");
			builder.AddAttribute(75, "class", "masonry-item tpl-card");
			// The original card uses order id -1 and the same 1.33 ratio that effects without a
			// known ratio fall back to.
			builder.AddAttribute(76, "data-order-id", "-1");
			builder.AddAttribute(77, "data-aspect-ratio", "1.33");
			builder.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectOriginal));
			builder.OpenElement(79, "div");
			builder.AddAttribute(80, "class", "tpl-card-preview");
			builder.AddAttribute(81, "style", PlaceholderStyle);
			builder.AddMarkupContent(82, OriginalCardIcon);
			builder.CloseElement();
			builder.AddMarkupContent(83, "\n\t\t\t\t");
			builder.OpenElement(84, "span");
			builder.AddAttribute(85, "class", "tpl-card-name");
			builder.AddContent(86, _originalText);
			builder.CloseElement();
			builder.CloseElement();
		}

		foreach (var effect in ViewModel.Effects)
		{
			// An empty string sends the card to the placeholder branch below instead of an img.
			var src = MediaHelper.GetMediaSrcFullSize(effect.MediaLocalId);
			// A non-positive ratio falls back to 1.33. For example, an effect with AspectRatio 0
			// gets data-aspect-ratio "1.33".
			var aspect = effect.AspectRatio > 0d ? effect.AspectRatio : 1.33;

			builder.OpenElement(87, "div");
			builder.AddAttribute(88, "class", "masonry-item tpl-card");
			builder.AddAttribute(89, "data-order-id", effect.OrderId);
			builder.AddAttribute(90, "data-aspect-ratio", aspect.ToString(CultureInfo.InvariantCulture));
			// Each iteration captures its own effect, so each card selects its own LocalId.
			builder.AddAttribute(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectEffect(effect.LocalId)));
			if (src.Length > 0)
			{
				builder.OpenElement(92, "img");
				builder.AddAttribute(93, "class", "tpl-card-img");
				builder.AddAttribute(94, "src", src);
				builder.AddAttribute(95, "alt", effect.Title);
				builder.CloseElement();
			}
			else
			{
				builder.OpenElement(96, "div");
				builder.AddAttribute(97, "class", "tpl-card-preview");
				builder.AddAttribute(98, "style", PlaceholderStyle);
				builder.AddMarkupContent(99, EffectPlaceholderIcon);
				builder.CloseElement();
			}
			if (effect.ShowTitle)
			{
				builder.OpenElement(100, "span");
				builder.AddAttribute(101, "class", "tpl-card-name");
				builder.AddContent(102, effect.Title);
				builder.CloseElement();
			}
			builder.CloseElement();
		}

		builder.CloseElement();
	}

	private void BuildSuccessOverlay(RenderTreeBuilder builder)
	{
		builder.OpenElement(103, "div");
		// The class list is rebuilt on each render. OnAfterRenderAsync drives the "active" toggle
		// by changing _successActive.
		builder.AddAttribute(104, "class", "modal-success " + (_successActive ? "active" : ""));
		builder.AddMarkupContent(105, SuccessIcon);
		builder.OpenElement(106, "div");
		builder.AddAttribute(107, "class", "success-text");
		builder.AddContent(108, _cloudImportSuccessText);
		builder.CloseElement();
		builder.CloseElement();
	}

	/// <summary>
	/// Voice guidance uses services resolved through ServiceHelper rather than the injected
	/// properties.
	/// </summary>
	protected override void OnInitialized()
	{
		VoiceGuidanceHelper.PlayVoiceIfEnabled(
			ServiceHelper.GetService<ISettingsService>(),
			ServiceHelper.GetService<AudioProcessorLocalService>(),
			"VoiceSelectEffect");
		// When the session selection asks for it, the overlay starts in the tree with the
		// "SelectNextEffect" text, and OnAfterRenderAsync then animates it.
		if (Selection.IsSuccessNeeded)
		{
			_showSuccessOverlay = true;
			_cloudImportSuccessText = Texts.Get("SelectNextEffect");
		}
		_allowOriginal = Settings.GetValue<bool>("AiEffectAllowOriginal");
		var orig = Settings.GetValue<string>("AIEffectOriginalCardText");
		if (!string.IsNullOrWhiteSpace(orig)) _originalText = orig;
		// Paired with the removal in Dispose.
		ViewModel.StateChanged += OnStateChanged;
		// The async lambda becomes an async void handler, so its exceptions could not reach
		// whoever raised the event. The catch keeps such failures inside the handler.
		_effectsCollectionChanged = async (_, _) =>
		{
			try
			{
				await InvokeAsync(StateHasChanged);
				// Yields after queuing the re-render, so the rebuild call goes out only after the
				// renderer has had a chance to apply the new cards.
				await Task.Yield();
				await JS.InvokeVoidAsync("MasonryGallery.rebuild", MasonrySelector);
			}
			catch
			{
				// Renderer gone or script call failed; a later render rebuilds the layout.
			}
		};
		ViewModel.Effects.CollectionChanged += _effectsCollectionChanged;
	}

	/// <summary>
	/// Runs after every render, including the renders that the success sequence below triggers
	/// itself.
	/// </summary>
	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		if (!_masonryInitialized)
		{
			// The options are serialized for the script. On a phone, columns are 130 wide with a
			// gap of 12 and at least 2 columns; elsewhere these values are 250, 24 and 4.
			await JS.InvokeVoidAsync("MasonryGallery.init", MasonrySelector, new
			{
				itemSelector = ".masonry-item",
				columnWidth = _isMobile ? 130 : 250,
				gap = _isMobile ? 12 : 24,
				minColumns = _isMobile ? 2 : 4,
				animationDuration = _isMobile ? 0 : 250,
				fitWidth = false,
				useAspectRatio = true
			});
			_masonryInitialized = true;
		}
		else
		{
			await JS.InvokeVoidAsync("MasonryGallery.rebuild", MasonrySelector);
		}

		// Shows the overlay with the active class for 1.5 s, leaves it 550 ms without the class,
		// and then removes it. Each step re-renders and re-enters this method, and _successHandled
		// stops the sequence from starting again.
		if (_showSuccessOverlay && !_successHandled)
		{
			_successHandled = true;
			_successActive = true;
			await InvokeAsync(StateHasChanged);
			await Task.Delay(1500);
			_successActive = false;
			await InvokeAsync(StateHasChanged);
			await Task.Delay(550);
			_showSuccessOverlay = false;
			await InvokeAsync(StateHasChanged);
		}
	}

	/// <summary>
	/// Both grid taps and remote choices call this, and the current effect count is logged with
	/// each selection.
	/// </summary>
	private void SelectEffect(int localId)
	{
		Telemetry.Event("ai_effect_selected");
		Telemetry.Log("ai_effect_selected", ("effect_count", ViewModel.Effects.Count));
		Selection.SelectByJunction(localId);
	}

	private void SelectOriginal()
	{
		Telemetry.Event("ai_effect_original_selected");
		Telemetry.Log("ai_effect_original_selected", ("effect_count", ViewModel.Effects.Count));
		Selection.SelectOriginal();
	}

	private void GoBack() => ViewModel.GoBack();

	// Uzak ekran — seçimler yalnız "aifeatures" planı varken uygulanır.
	private bool AiAllowed => (LicenseManager?.Current?.LicenseData).IsFeatureAllowed("aifeatures");

	/// <summary>
	/// The Back action is always present. Effect choices are added only when the plan allows AI
	/// features, so without the plan the remote sees just the title and Back.
	/// </summary>
	private KioskState BuildRemoteState()
	{
		var state = new KioskState { Title = ViewModel.AIEffectTitleText };
		state.Actions.Add(new RemoteAction { Id = RemoteBack, Label = ViewModel.GoBackButtonText, Style = RemoteActionStyle.Default });
		if (!AiAllowed) return state;

		var choices = new List<RemoteChoice>();
		// The original choice uses the fixed id "original", which ExecuteRemoteAsync matches.
		// Effects use their LocalId written in invariant digits.
		if (_allowOriginal) choices.Add(new RemoteChoice { Id = RemoteOriginal, Label = _originalText });
		foreach (var e in ViewModel.Effects)
		{
			choices.Add(new RemoteChoice
			{
				Id = e.LocalId.ToString(CultureInfo.InvariantCulture),
				Label = RemoteEffectLabel(e),
				ImageCloudId = e.AiEffect?.CoverImageCloudId
			});
		}
		state.Choices = choices;
		return state;
	}

	// Uzak kartı metni — sırayla: kullanıcı başlığı → AI kart adı (Name) → prompt'un kısa kırpılmış hali →
	// en son yerel kimlik (LocalId).
	private static string RemoteEffectLabel(AiEffectCurrentEventViewModel effect)
	{
		if (!string.IsNullOrWhiteSpace(effect.Title)) return effect.Title;
		if (!string.IsNullOrWhiteSpace(effect.AiEffect?.Name)) return effect.AiEffect!.Name!.Trim();
		var prompt = effect.AiEffect?.Prompt?.Trim();
		// A prompt longer than 60 characters is cut to 60, trailing spaces are removed, and an
		// ellipsis is added. A 75-character prompt therefore yields its first 60 characters
		// followed by "…".
		if (!string.IsNullOrEmpty(prompt)) return prompt.Length > 60 ? prompt[..60].TrimEnd() + "…" : prompt;
		return effect.LocalId.ToString(CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Returns true only when the command was acted on. Unknown action ids return false.
	/// </summary>
	private Task<bool> ExecuteRemoteAsync(string actionId, IReadOnlyDictionary<string, string>? args)
	{
		switch (actionId)
		{
			case RemoteBack:
				GoBack();
				return Task.FromResult(true);
			case "choice":
				// The plan is checked again here, separately from what BuildRemoteState offered. A
				// null args dictionary or a missing "id" key also returns false.
				if (!AiAllowed || args == null || !args.TryGetValue("id", out var raw)) return Task.FromResult(false);
				// When originals are disabled, "original" falls through to the integer parse,
				// fails it, and returns false.
				if (raw == RemoteOriginal && _allowOriginal) { SelectOriginal(); return Task.FromResult(true); }
				// The id must parse and match a current effect. For example, "12" selects the
				// effect with LocalId 12 if one exists, while "abc" or an unknown 99 returns
				// false.
				if (int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out var localId)
					&& ViewModel.Effects.Any(e => e.LocalId == localId))
				{
					SelectEffect(localId);
					return Task.FromResult(true);
				}
				return Task.FromResult(false);
			default:
				return Task.FromResult(false);
		}
	}

	private async Task OnTimeoutExpiredAsync()
	{
		AppNav.NavigateToHome();
		await InvokeAsync(StateHasChanged);
	}

	/// <summary>
	/// InvokeAsync runs the re-render on the renderer's dispatcher, so StateChanged can be raised
	/// from any thread. The returned task is not awaited.
	/// </summary>
	private void OnStateChanged() => InvokeAsync(StateHasChanged);

	/// <summary>
	/// Removes both subscriptions so the view model stops calling into this page, then disposes the
	/// injected view model.
	/// </summary>
	public void Dispose()
	{
		ViewModel.StateChanged -= OnStateChanged;
		if (_effectsCollectionChanged != null)
			ViewModel.Effects.CollectionChanged -= _effectsCollectionChanged;
		if (_masonryInitialized)
		{
			// The destroy call is not awaited, and any exception it throws synchronously is
			// ignored.
			try { JS.InvokeVoidAsync("MasonryGallery.destroy", MasonrySelector); } catch { }
		}
		ViewModel.Dispose();
	}
}
