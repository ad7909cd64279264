/*
 * Renders the video-to-AI-video effect picker as a kiosk booth screen: theme CSS variables,
 * optional background media, a timeout bar, a back button, a title and a masonry grid of effect
 * cards behind an "aifeatures" gate. It reads all visible state from the injected view model. It
 * re-renders when the view model raises StateChanged or its Effects collection changes. After each
 * render it asks the injected IJSRuntime to build or rebuild the MasonryGallery layout and to
 * track which card videos are in the viewport. A remote-control binding mirrors the screen as a
 * KioskState and routes remote back and choice commands to the same handlers as local clicks.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Maui.Devices;
using GalriVio.Client.AuthLibrary.Extensions;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.AudioProcessorLibrary.Services;
using GalriVio.Client.InAppLibrary.Interfaces;
using GalriVio.RemoteControlLibrary.Core.Enums;
using GalriVio.RemoteControlLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services.Audio;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Styles;
using GalriVio.Client.RemoteControlLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.VideoToAiVideoLibrary.UI.MAUI.Blazor.ViewModels;
using System.Collections.Specialized;
using GalriVio.Client.VideoToAiVideoLibrary.Services;
using System.Globalization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GalriVio.Client.VideoToAiVideoLibrary.UI.MAUI.Blazor.Pages;

public class VideoToAiVideoPage : ComponentBase, IDisposable
{
	/// <summary>
	/// Element id of the masonry container, with the leading '#' so it can be passed straight to
	/// the script functions; BuildEffectsMasonry trims the '#' when it writes the id attribute.
	/// </summary>
	private const string MasonrySelector = "#videoToAiVideoMasonry";
	/// <summary>
	/// Set after the first successful MasonryGallery.init call; it decides whether later renders
	/// call init or rebuild, and whether Dispose calls destroy.
	/// </summary>
	private bool _masonryInitialized;
	/// <summary>
	/// The Effects handler is kept in a field so Dispose can remove the same delegate instance it
	/// added.
	/// </summary>
	private NotifyCollectionChangedEventHandler? _effectsCollectionChanged;

	// ── Cloud-import başarı overlay'i ─────────────────
	private bool _showSuccessOverlay;
	/// <summary>
	/// While true, the overlay carries the "active" class; clearing it starts the fade before the
	/// overlay is removed.
	/// </summary>
	private bool _successActive;
	/// <summary>
	/// Makes the overlay sequence run only once, even though its own StateHasChanged calls trigger
	/// further OnAfterRenderAsync passes.
	/// </summary>
	private bool _successHandled;
	// ─── Remote Control ───────────────────────────────────────────────────────
	private const string RemoteBack = "back";
	[Inject]
	private IDeviceLicenseInfoManager RemoteLicense { get; set; } = null!;

	[Inject]
	private ICaptureFlowNavigator AppNav { get; set; } = null!;

	[Inject]
	private IGuestContentTexts Texts { get; set; } = null!;

	[Inject]
	private IJSRuntime JS { get; set; } = null!;

	[Inject]
	private BlazorMediaHelperService MediaHelper { get; set; } = null!;

	private string _cloudImportSuccessText = string.Empty;

	[Inject]
	private VideoToAiVideoSessionSelection Selection { get; set; } = null!;

	[Inject]
	private VideoToAiVideoBlazorViewModel ViewModel { get; set; } = null!;

    /// <summary>
    /// Read once, when the type is first used, and shared by every instance; it picks the phone or
    /// non-phone masonry settings in OnAfterRenderAsync.
    /// </summary>
    private static readonly bool _isMobile = DeviceInfo.Idiom == DeviceIdiom.Phone;

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<BoothVariables>(0);
		builder.CloseComponent();
		builder.AddMarkupContent(1, "\r\n");
		builder.OpenComponent<BoothBase>(2);
		builder.CloseComponent();
		builder.AddMarkupContent(3, "\r\n");
		builder.OpenComponent<BoothComponents>(4);
		builder.CloseComponent();
		builder.AddMarkupContent(5, "\r\n");
		builder.OpenComponent<BoothLayout>(6);
		builder.CloseComponent();
		builder.AddMarkupContent(7, "\r\n");
		builder.OpenComponent<BoothTemplatesStyles>(8);
		builder.CloseComponent();
		builder.AddMarkupContent(9, "\r\n\r\n");

		// Hands the remote binding two delegates: it calls BuildRemoteState to take a snapshot of
		// the screen and ExecuteRemoteAsync to run incoming commands.
		builder.OpenComponent<RemoteScreenBinding>(10);
		builder.AddComponentParameter(11, "BackgroundKey", "VideoToAiVideoScreenBackground");
		builder.AddComponentParameter(12, "ScreenKey", "videotoaivideo");
		builder.AddComponentParameter(13, "Build", new Func<KioskState>(BuildRemoteState));
		builder.AddComponentParameter(14, "Execute", new Func<string, IReadOnlyDictionary<string, string>, Task<bool>>(ExecuteRemoteAsync));
		builder.CloseComponent();
		builder.AddMarkupContent(15, "\r\n\r\n");

		// The :root custom properties are written again on every render from the view model, so
		// theme changes reach the shared booth styles without a reload.
		builder.OpenElement(16, "style");
		builder.AddMarkupContent(17, "\r\n\t:root {\r\n\t\t--booth-bg: ");
		builder.AddContent(18, ViewModel.BackgroundColorStyle);
		builder.AddMarkupContent(19, ";\r\n\t\t--ak-bg: ");
		builder.AddContent(20, ViewModel.BackgroundColor);
		builder.AddMarkupContent(21, ";\r\n\t\t--ak-primary: ");
		builder.AddContent(22, ViewModel.PrimaryColor);
		builder.AddMarkupContent(23, ";\r\n\t\t--ak-secondary: ");
		builder.AddContent(24, ViewModel.SecondaryColor);
		builder.AddMarkupContent(25, ";\r\n\t\t--ak-btn-text: ");
		builder.AddContent(26, ViewModel.ButtonTextColor);
		builder.AddMarkupContent(27, ";\r\n\t\t/* Başlık (.tpl-title) → Primary renk (solid veya gradient — ayara göre) */\r\n\t\t--booth-cta-gradient: ");
		builder.AddContent(28, ViewModel.PrimaryColorCss);
		builder.AddMarkupContent(29, ";\r\n\t\t/* Go Back (.cancel-btn) → Button BG rengi (ilk render'da da temaya bağlı) */\r\n\t\t--booth-btn-primary: ");
		builder.AddContent(30, ViewModel.ButtonBgCss);
		builder.AddMarkupContent(31, ";\r\n\t\t--booth-btn-text: ");
		builder.AddContent(32, ViewModel.ButtonTextColor);
		builder.AddMarkupContent(33, ";\r\n\t\t--booth-text-secondary: ");
		builder.AddContent(34, ViewModel.ButtonTextColor);
		builder.AddMarkupContent(35, ";\r\n\t}\r\n\r\n\t/* Scrollbar: AIVideoEffectPage ile aynı görünüm (ince mor thumb, şeffaf track). */\r\n\thtml {\r\n\t\tbackground: var(--booth-bg);\r\n\t}\r\n\t.tpl-screen {\r\n\t\tscrollbar-width: thin;\r\n\t\tscrollbar-color: rgba(182, 146, 246, 0.55) transparent;\r\n\t}\r\n\t.tpl-screen::-webkit-scrollbar {\r\n\t\twidth: 5px;\r\n\t}\r\n\t.tpl-screen::-webkit-scrollbar-track {\r\n\t\tbackground: transparent;\r\n\t}\r\n\t.tpl-screen::-webkit-scrollbar-thumb {\r\n\t\tbackground: rgba(182, 146, 246, 0.5);\r\n\t\tborder-radius: 999px;\r\n\t}\r\n\t.tpl-screen::-webkit-scrollbar-thumb:hover {\r\n\t\tbackground: rgba(182, 146, 246, 0.75);\r\n\t}\r\n\t\t/* Mobilde başlık + padding AI Effect sayfasıyla aynı (kopya). */\r\n\t\t@media (max-width: 768px) {\r\n\t\t\t.tpl-screen { padding: 16px 20px 20px; }\r\n\t\t\t.tpl-title { font-size: 36px !important; margin-top: 16px; margin-bottom: 16px; }\r\n\t\t}\r\n\r\n\t/* Kapak medyası kartı TAM doldursun (cover + crop) — default contain, video oranı kart\r\n\t   oranından (CoverAspectRatio) farklıysa letterbox bırakıyordu (Deniz 2026-07-14). */\r\n\t#videoToAiVideoMasonry .tpl-card { overflow: hidden; }\r\n\t#videoToAiVideoMasonry .tpl-card-img {\r\n\t\twidth: 100%;\r\n\t\theight: 100%;\r\n\t\tobject-fit: cover;\r\n\t}\r\n");
		builder.CloseElement();

		if (ViewModel.HasBackgroundMedia)
		{
			builder.OpenElement(36, "div");
			builder.AddAttribute(37, "class", "booth-bg");
			// "0.##" with invariant culture keeps a dot decimal and at most two places, so 0.456
			// becomes "opacity: 0.46;" and 1 becomes "opacity: 1;".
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

		// The bar always runs while the page is shown, and when it expires the user is sent back
		// to the home screen.
		builder.OpenComponent<TimeoutBar>(45);
		builder.AddComponentParameter(46, "IsRunning", true);
		builder.AddComponentParameter(47, "OnTimedOut", EventCallback.Factory.Create(this, OnTimeoutExpiredAsync));
		builder.CloseComponent();
		builder.AddMarkupContent(48, "\r\n\r\n");

		builder.OpenElement(49, "div");
		builder.AddAttribute(50, "class", "tpl-screen");
		builder.OpenComponent<BoothLogoComponent>(51);
		builder.CloseComponent();
		builder.AddMarkupContent(52, "\r\n\t");
		builder.OpenElement(53, "div");
		builder.AddAttribute(54, "style", "display:flex; align-items:center; position:relative; height:44px; margin-bottom:4px;");
		builder.OpenElement(55, "button");
		builder.AddAttribute(56, "class", "cancel-btn");
		builder.AddAttribute(57, "style", "position:relative; z-index:10; height:44px; display:flex; align-items:center;");
		builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBack));
		builder.AddContent(59, ViewModel.GoBackButtonText);
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(60, "\r\n\r\n\t");
		builder.OpenElement(61, "h1");
		builder.AddAttribute(62, "class", "tpl-title");
		builder.AddAttribute(63, "style", "margin-top:16px;");
		builder.AddContent(64, ViewModel.AIVideoTitleText);
		builder.CloseElement();
		builder.AddMarkupContent(65, "\r\n\r\n\t");
		// The grid is the gate's child content, and it uses the same "aifeatures" key that
		// RemoteAiAllowed checks for remote choices.
		builder.OpenComponent<FeatureGate>(66);
		builder.AddComponentParameter(67, "Feature", "aifeatures");
		builder.AddComponentParameter(68, "Variant", PlanLockVariant.Overlay);
		builder.AddComponentParameter(69, "TelemetrySource", "videotoai_booth");
		builder.AddAttribute(70, "ChildContent", new RenderFragment(BuildEffectsMasonry));
		builder.CloseComponent();
		builder.CloseElement();

		// Shown only when OnInitialized found that the session selection asked for a success
		// message; the "active" class is toggled by OnAfterRenderAsync.
		if (_showSuccessOverlay)
		{
			builder.OpenElement(97, "div");
			builder.AddAttribute(98, "class", "modal-success " + (_successActive ? "active" : ""));
			builder.AddMarkupContent(99, "<div class=\"success-icon\"><svg width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><polyline points=\"20 6 9 17 4 12\"></polyline></svg></div>\r\n\t\t");
			builder.OpenElement(100, "div");
			builder.AddAttribute(101, "class", "success-text");
			builder.AddContent(102, _cloudImportSuccessText);
			builder.CloseElement();
			builder.CloseElement();
		}

		builder.OpenComponent<DashboardButtonComponent>(103);
		builder.CloseComponent();
	}

	/// <summary>
	/// Sequence numbers here run from 71 to 96, and BuildRenderTree continues at 97 after this
	/// fragment.
	/// </summary>
	private void BuildEffectsMasonry(RenderTreeBuilder builder)
	{
		builder.OpenElement(71, "div");
		// The "masonry-loading" class is set on each render and left for the MasonryGallery script
		// to handle; positions come from the script, not from this markup.
		builder.AddAttribute(72, "class", "effects-masonry masonry-loading");
		builder.AddAttribute(73, "id", MasonrySelector.TrimStart('#'));
		foreach (var effect in ViewModel.Effects)
		{
			var isVideo = effect.MediaType == MediaType.Video;
			var coverSrc = isVideo
				? MediaHelper.GetVideoCoverSrc(effect.MediaLocalId)
				: MediaHelper.GetMediaSrcFullSize(effect.MediaLocalId);
			var streamSrc = isVideo ? MediaHelper.GetVideoStreamUrl(effect.MediaLocalId) : "";
			// A missing or non-positive ratio falls back to 1.33, so an effect with AspectRatio 0
			// gets data-aspect-ratio="1.33". Invariant culture keeps 1.7777 as "1.7777" and not
			// "1,7777" on comma-decimal systems.
			var aspectRatio = effect.AspectRatio > 0d ? effect.AspectRatio : 1.33;

			builder.OpenElement(74, "div");
			builder.AddAttribute(75, "class", "masonry-item tpl-card");
			builder.AddAttribute(76, "data-order-id", effect.OrderId);
			builder.AddAttribute(77, "data-aspect-ratio", aspectRatio.ToString(CultureInfo.InvariantCulture));
			// The lambda captures this iteration's effect, so each card selects its own LocalId.
			builder.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectEffect(effect.LocalId)));
			// A video card needs a non-empty stream URL. A video with no stream URL falls through
			// to its cover image, and any effect with neither gets the gradient placeholder.
			if (isVideo && streamSrc.Length > 0)
			{
				builder.OpenElement(79, "video");
				builder.AddAttribute(80, "class", "tpl-card-img");
				builder.AddAttribute(81, "src", streamSrc);
				builder.AddAttribute(82, "poster", coverSrc);
				// Looping, muted, inline playback lets the viewport observer start and pause card
				// previews with no sound and no full-screen takeover.
				builder.AddAttribute(83, "loop");
				builder.AddAttribute(84, "muted");
				builder.AddAttribute(85, "playsinline");
				builder.CloseElement();
			}
			else if (coverSrc.Length > 0)
			{
				builder.OpenElement(86, "img");
				builder.AddAttribute(87, "class", "tpl-card-img");
				builder.AddAttribute(88, "src", coverSrc);
				builder.AddAttribute(89, "alt", effect.Title);
				builder.CloseElement();
			}
			else
			{
				builder.OpenElement(90, "div");
				builder.AddAttribute(91, "class", "tpl-card-preview");
				builder.AddAttribute(92, "style", "background:linear-gradient(135deg, " + ViewModel.PrimaryColor + ", " + ViewModel.BackgroundColor + "); align-items:center; padding-bottom:0;");
				builder.AddMarkupContent(93, "<svg width=\"40\" height=\"40\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"rgba(255,255,255,0.55)\" stroke-width=\"1.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><rect x=\"2\" y=\"2\" width=\"20\" height=\"20\" rx=\"2.18\" ry=\"2.18\"></rect>\r\n\t\t\t\t\t\t\t<line x1=\"7\" y1=\"2\" x2=\"7\" y2=\"22\"></line>\r\n\t\t\t\t\t\t\t<line x1=\"17\" y1=\"2\" x2=\"17\" y2=\"22\"></line>\r\n\t\t\t\t\t\t\t<line x1=\"2\" y1=\"12\" x2=\"22\" y2=\"12\"></line>\r\n\t\t\t\t\t\t\t<line x1=\"2\" y1=\"7\" x2=\"7\" y2=\"7\"></line>\r\n\t\t\t\t\t\t\t<line x1=\"2\" y1=\"17\" x2=\"7\" y2=\"17\"></line>\r\n\t\t\t\t\t\t\t<line x1=\"17\" y1=\"17\" x2=\"22\" y2=\"17\"></line>\r\n\t\t\t\t\t\t\t<line x1=\"17\" y1=\"7\" x2=\"22\" y2=\"7\"></line></svg>");
				builder.CloseElement();
			}
			// When ShowTitle is false the card shows no name text; the title is still used as the
			// image alt text.
			if (effect.ShowTitle)
			{
				builder.OpenElement(94, "span");
				builder.AddAttribute(95, "class", "tpl-card-name");
				builder.AddContent(96, effect.Title);
				builder.CloseElement();
			}
			builder.CloseElement();
		}
		builder.CloseElement();
	}

    private async Task OnTimeoutExpiredAsync()
    {
        // Navigation happens before the re-render; the re-render goes through InvokeAsync because
        // the timeout callback is not guaranteed to run on the renderer's context.
        AppNav.NavigateToHome();
        await InvokeAsync(StateHasChanged);
    }

	protected override void OnInitialized()
	{
		// Plays the "VoiceSelectEffect" prompt through services resolved from the service helper,
		// not injected; the helper's name says it plays only when that option is on.
		VoiceGuidanceHelper.PlayVoiceIfEnabled(
			ServiceHelper.GetService<ISettingsService>(),
			ServiceHelper.GetService<AudioProcessorLocalService>(),
			"VoiceSelectEffect");
		// Only the flag and text are set here; the timed show-and-fade sequence runs after the
		// first render, in OnAfterRenderAsync.
		if (Selection.IsSuccessNeeded)
		{
			_showSuccessOverlay = true;
			_cloudImportSuccessText = Texts.Get("SelectNextVideoEffect");
		}
		ViewModel.StateChanged += OnStateChanged;
		// Effects koleksiyonu değişince masonry layout bozulmasın diye yeniden kur.
		// Event handler field'da — Dispose'da unsubscribe (memory leak önleme).
		_effectsCollectionChanged = async (_, _) =>
		{
			try
			{
				// Renders the changed card list first, then yields so the DOM has the new items
				// before the script rebuilds the columns.
				await InvokeAsync(StateHasChanged);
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
	/// Runs after every render, not only the first: the first pass initializes the gallery and
	/// every later pass rebuilds it, so new or removed cards are laid out again.
	/// </summary>
	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		// ─── Masonry init (first render) — MasonryGallery ───
		// Kart aspect'i data-aspect-ratio attr'ında.
		if (!_masonryInitialized)
		{
			// Phones get 130px default width, 12px gaps and at least 2 columns; other devices get
			// 250px, 24px gaps, at least 4 columns and a 250px minimum column width. autoRebuild
			// is off because this component triggers rebuilds itself.
			await JS.InvokeVoidAsync("MasonryGallery.init", MasonrySelector, new
			{
				itemSelector = ".masonry-item",
				defaultWidth = _isMobile ? 130 : 250,
				gap = _isMobile ? 12 : 24,
				minColumns = _isMobile ? 2 : 4,
				minColumnWidth = _isMobile ? 0 : 250,
				autoRebuild = false,
				fillHeight = false
			});
			_masonryInitialized = true;
		}
		else
		{
			await JS.InvokeVoidAsync("MasonryGallery.rebuild", MasonrySelector);
		}

		// Video kartlarını in-viewport oynat/out-viewport pause.
		await JS.InvokeVoidAsync("AiAssetsUtils.observeViewportVideos", MasonrySelector);
        // ─── Cloud-import başarı overlay'i ───
        // 1.5s sonra fadeOut, 550ms sonra overlay kaldır.
        if (_showSuccessOverlay && !_successHandled)
        {
            // Both flags are set before the first await, so a render that lands during the delays
            // does not start the sequence again.
            _successHandled = true;
            _successActive = true;
            await InvokeAsync(StateHasChanged);
            // The overlay stays active for 1500 ms, fades for 550 ms, and then leaves the render
            // tree, about 2050 ms in all; each StateHasChanged also leads to another masonry
            // rebuild pass.
            await Task.Delay(1500);
            _successActive = false;
            await InvokeAsync(StateHasChanged);
            await Task.Delay(550);
            _showSuccessOverlay = false;
            await InvokeAsync(StateHasChanged);
        }
	}

	private void SelectEffect(int localId)
	{
		// Local taps and remote choice commands both end here, with the effect's LocalId.
		Selection.SelectByJunction(localId);
	}

	private void GoBack()
	{
		ViewModel.GoBack();
	}

	private void OnStateChanged()
	{
		// Fire-and-forget: the view model's event may be raised off the renderer's context, and
		// the handler does not wait for the render.
		_ = InvokeAsync(StateHasChanged);
	}

	public void Dispose()
	{
		// Detaches both view model subscriptions so that, after disposal, neither one calls
		// StateHasChanged or runs the masonry script on this component.
		ViewModel.StateChanged -= OnStateChanged;
		if (_effectsCollectionChanged is not null)
		{
			ViewModel.Effects.CollectionChanged -= _effectsCollectionChanged;
		}
		// Masonry observer'ı yalnız init edilmişse destroy'u çağır.
		if (_masonryInitialized)
		{
			// The script call is not awaited. The empty catch only stops an exception thrown while
			// starting the call, for example when the JS runtime is no longer available during
			// teardown.
			try { _ = JS.InvokeVoidAsync("MasonryGallery.destroy", MasonrySelector); } catch { }
		}
		// Called whether or not the gallery was initialized, under the same swallow-on-throw guard
		// as destroy.
		try { _ = JS.InvokeVoidAsync("AiAssetsUtils.unobserveViewportVideos", MasonrySelector); } catch { }
		// The view model is disposed together with the page, after the page has removed its own
		// handlers.
		ViewModel.Dispose();
	}

	// ─── Remote Control ───────────────────────────────────────────────────────

	/// <summary>Uzaktan seçimler yalnız lisansta AI özelliği açıksa çalışsın.</summary>
	private bool RemoteAiAllowed
	{
		get
		{
			// If the license manager, its Current value or the license data is null, null is
			// passed on and the IsFeatureAllowed extension decides the result.
			return (RemoteLicense?.Current?.LicenseData).IsFeatureAllowed("aifeatures");
		}
	}

	/// <summary>
	/// Remote'a gönderilen ekran anlık görüntüsü: başlık, geri butonu ve effect listesi.
	/// </summary>
	private KioskState BuildRemoteState()
	{
		var state = new KioskState()
		{
			Title = ViewModel.AIVideoTitleText,
		};

		// The back action is always sent, so a remote can leave the screen even when AI features
		// are not licensed.
		state.Actions.Add(new RemoteAction
		{
			Id = RemoteBack,
			Label = ViewModel.GoBackButtonText,
			Style = RemoteActionStyle.Secondary,
		});

		// Without the AI license the snapshot has a title and a back action but no effect choices.
		if (!RemoteAiAllowed)
		{
			return state;
		}

		// Choice ids are the LocalId in invariant culture, which ExecuteRemoteAsync parses back.
		// An untitled effect gets an empty label, matching the card, which also hides its name.
		state.Choices = ViewModel.Effects.Select(e => new RemoteChoice
		{
			Id = e.LocalId.ToString(CultureInfo.InvariantCulture),
			Label = e.ShowTitle ? e.Title : string.Empty,
			ImageCloudId = e.VideoToAiVideo?.CoverMediaCloudId,
			ImageMediaType = e.MediaType == MediaType.Video
				? RemoteMediaType.Video
				: RemoteMediaType.Image,
		}).ToList();

		return state;
	}

	/// <summary>
	/// Remote'tan gelen komut: geri veya effect seçimi.
	/// </summary>
	private Task<bool> ExecuteRemoteAsync(string actionId, IReadOnlyDictionary<string, string>? args)
	{
		// The back command always succeeds, whatever the license state.
		if (actionId == RemoteBack)
		{
			GoBack();
			return Task.FromResult(true);
		}

		// Choice commands are accepted only while the license allows AI features, the same check
		// that decides whether choices are sent.
		if (actionId == "choice" && RemoteAiAllowed)
		{
			// The id must be present, parse as an invariant-culture integer and match an effect
			// now in the list. With {"id": "12"} and effect 12 present it selects 12 and returns
			// true. A missing id, "abc" or an id no longer in the list falls through to false.
			if (args is not null
				&& args.TryGetValue("id", out var raw)
				&& int.TryParse(raw, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var localId)
				&& ViewModel.Effects.Any(x => x.LocalId == localId))
			{
				SelectEffect(localId);
				return Task.FromResult(true);
			}
		}

		// Unknown action ids, and choices that are refused or invalid, return false to the remote
		// binding.
		return Task.FromResult(false);
	}
}
