/*
 * Writes a :root style block of --booth-* colour tokens, which the other booth stylesheets read
 * through var(). It also writes --ak-guest-grid-scale, which comes from the guest screen zoom
 * percentage. In OnInitialized, a BoothPalette is built from the settings service, the initial
 * scale is computed and a change handler is attached, all before the first render reads them. When
 * the zoom setting changes, the scale is recomputed, the component re-renders and the JS masonry
 * galleries are asked to relayout. When one of the six colour keys changes, the palette reloads
 * its colours in place and the component re-renders. Any other key is ignored, and Dispose
 * detaches the handler.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.InAppLibrary.UI.MAUI.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;

namespace GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// Renders no visible markup, only a style element. Place it where its :root properties are in the
/// document before the components that read them.
/// </summary>
public class BoothVariables : ComponentBase, IDisposable
{
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private ISettingsService SettingsService { get; set; } = default!;
    /// <summary>
    /// Supplies the current guest zoom percentage that GridScale turns into a CSS multiplier.
    /// </summary>
    [Inject] private GuestScreenZoom GuestZoom { get; set; } = default!;

    // Misafir ekrani kart boyutu (cihaz ayari), --ak-guest-grid-scale token'i olarak verilir.
    private string _gridScale = "1";

    // Tema tokenlari ayarlardan turetilir, prefix= --booth-*.
    private BoothPalette _p = null!;

    /// <summary>
    /// Fixed markup frames alternate with AddContent frames that hold one palette value each, in
    /// strictly rising sequence numbers. On a palette change, the diff therefore updates only the
    /// text nodes whose values changed. Adding a new token means inserting a markup/content pair
    /// and keeping the sequence numbers in order.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "style");
        builder.AddMarkupContent(1, "\r\n/* ===== BOOTH CSS VARIABLES — settings'ten otomatik okunur ===== */\r\n:root {\r\n  /* RGB tuples for rgba().\r\n     accent-rgb ayardan TÜRETİLİR: --booth-accent settings-driven olduğu için tuple'ı da öyle\r\n     olmalı, yoksa operatör temayı değiştirince rgba(var(--booth-accent-rgb),…) eski renkte kalır.\r\n     Diğer üçü SABİT kalır çünkü karşılıkları (--booth-accent-alt/-error/-success) da sabit. */\r\n  --booth-accent-rgb: ");
        // The accent colour as an "r, g, b" tuple, so that rules can write
        // rgba(var(--booth-accent-rgb), alpha) and follow the configured accent.
        builder.AddContent(2, _p.AccentRgb);
        builder.AddMarkupContent(3, ";\r\n  --booth-accent-alt-rgb: 158, 119, 237;\r\n  --booth-error-rgb: 240, 68, 56;\r\n  --booth-success-rgb: 18, 183, 106;\r\n\r\n  /* YÜZEY — paleti izler (UIColorsBackground). Eskiden SABİT koyu mordu ve palet yalnız\r\n     YARIM izleniyordu: başlık/buton paletten, zemin sabitten geliyordu. Operatör aydınlık bir\r\n     palet seçince \"koyu üstüne koyu\" çıkıyor ve kiosk'tan çıkış kapısı okunmaz hale geliyordu.\r\n     Varsayılanla görünmüyordu çünkü PhotoBooth'un Background varsayılanı (#42307D) sabit\r\n     yüzeyle zaten yakındı. (matchinggame 2026-08-20) */\r\n  --booth-bg: ");
        builder.AddContent(4, _p.Bg);
        builder.AddMarkupContent(5, ";\r\n  --booth-bg-solid: ");
        builder.AddContent(6, _p.BgSolid);
        builder.AddMarkupContent(7, ";\r\n  --booth-pin-modal-bg: ");
        builder.AddContent(8, _p.PinModalBg);
        builder.AddMarkupContent(9, ";\r\n\r\n  /* Metin/cam/kenarlık tokenları YÜZEYİN AÇIKLIĞINA göre türetilir. Yüzey paleti izleyip\r\n     bunlar sabit beyaz kalsaydı, aydınlık palette beyaz üstüne beyaz olurdu — yani düzeltmeye\r\n     çalıştığımız hatanın aynısı, ters yönde. */\r\n  --booth-card-bg: ");
        builder.AddContent(10, _p.CardBg);
        builder.AddMarkupContent(11, ";\r\n  --booth-card-border: ");
        builder.AddContent(12, _p.CardBorder);
        builder.AddMarkupContent(13, ";\r\n  --booth-card-border-hover: ");
        builder.AddContent(14, _p.CardBorderHover);
        builder.AddMarkupContent(15, ";\r\n  --booth-glass: ");
        builder.AddContent(16, _p.Glass);
        builder.AddMarkupContent(17, ";\r\n  --booth-glass-strong: ");
        builder.AddContent(18, _p.GlassStrong);
        builder.AddMarkupContent(19, ";\r\n  --booth-text-primary: ");
        builder.AddContent(20, _p.TextPrimary);
        builder.AddMarkupContent(21, ";\r\n  --booth-text-secondary: ");
        builder.AddContent(22, _p.TextSecondary);
        builder.AddMarkupContent(23, ";\r\n  --booth-text-muted: ");
        builder.AddContent(24, _p.TextMuted);
        builder.AddMarkupContent(25, ";\r\n  --booth-overlay: ");
        builder.AddContent(26, _p.Overlay);
        builder.AddMarkupContent(27, ";\r\n  --booth-overlay-light: ");
        builder.AddContent(28, _p.OverlayLight);
        builder.AddMarkupContent(29, ";\r\n\r\n  /* Gerçekten sabit kalanlar: durum renkleri (basari/hata/uyari) ve marka alt tonu.\r\n     Bunlar palete bağlı değil; kirmizi her temada hatadir. */\r\n  --booth-accent-alt: #9E77ED;\r\n  --booth-btn-primary-hover: linear-gradient(135deg, #FF8093, #F6566E);\r\n  --booth-success: #12B76A;\r\n  --booth-error: #F04438;\r\n  --booth-warning: #F79009;\r\n\r\n  /* Tema renkleri (settings-driven) */\r\n  --booth-accent: ");
        builder.AddContent(30, _p.Primary);
        builder.AddMarkupContent(31, ";\r\n  --booth-secondary: ");
        builder.AddContent(32, _p.Secondary);
        builder.AddMarkupContent(33, ";\r\n  /* Gradient-farkında dolgu: primary/secondary SOLID ise hex, GRADIENT ise linear/radial-gradient.\r\n     background-clip:text ile başlık/yazılarda kullanılır (touch-to-start CtaTextStyle ile aynı mantık). */\r\n  --booth-primary-fill: ");
        builder.AddContent(34, _p.PrimaryFill);
        builder.AddMarkupContent(35, ";\r\n  --booth-secondary-fill: ");
        builder.AddContent(36, _p.SecondaryFill);
        builder.AddMarkupContent(37, ";\r\n  /* KENDİ anahtarından (UIColorsCountdown). Eskiden _secondary'ye bağlıydı — operatör geri\r\n     sayım rengini değiştirince değişmiyor, secondary'yi değiştirince değişiyordu. Kaynak artık\r\n     booth ShootingPage ve EventSettingsCamera ile aynı; niyet zaten oydu. */\r\n  --booth-countdown-stroke: ");
        builder.AddContent(38, _p.Countdown);
        builder.AddMarkupContent(39, ";\r\n  --booth-accent-gradient: ");
        builder.AddContent(40, _p.AccentGradient);
        builder.AddMarkupContent(41, ";\r\n  --booth-cta-gradient: ");
        builder.AddContent(42, _p.CtaGradient);
        builder.AddMarkupContent(43, ";\r\n  --booth-btn-primary: ");
        builder.AddContent(44, _p.ButtonBg);
        builder.AddMarkupContent(45, ";\r\n  --booth-btn-text: ");
        builder.AddContent(46, _p.ButtonText);
        builder.AddMarkupContent(47, ";\r\n\r\n  /* Misafir ekrani kart boyutu (cihaz ayari): masonry.js kolon genisligini bununla carpar, kolon sayisi duser.\r\n     Yalniz misafir ekranlarinda var; ayar ekranlarindaki masonry'ler etkilenmez. */\r\n  --ak-guest-grid-scale: ");
        // Dimensionless multiplier such as "1.25", written without a unit so it can be multiplied
        // directly inside CSS calc().
        builder.AddContent(48, _gridScale);
        builder.AddMarkupContent(49, ";\r\n}\r\n");
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // The palette is created first, because BuildRenderTree dereferences _p on the first
        // render. It is declared null! and is not set anywhere else.
        _p = new BoothPalette(SettingsService);
        SettingsService.AnyValueChanged += OnSettingChanged;
        _gridScale = GridScale();
    }

    private string GridScale()
    {
        // The local int named _p shadows the palette field within this method; here it is the zoom
        // percentage. When GuestZoom is null, 100% is assumed.
        int _p = GuestZoom?.CurrentPercent() ?? 100;
        // Worked values: 125 gives "1.25", 133 gives "1.33", 100 gives "1". InvariantCulture keeps
        // a dot as the decimal separator whatever the device culture, which a CSS number needs.
        return (_p / 100.0).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
    }

    private void OnSettingChanged(object? s, SettingValueChangedEventArgs e)
    {
        if (e.Key == "GuestScreenZoomPercent")
        {
            _gridScale = GridScale();
            // Re-render and relayout run on the renderer's context. A failure of the JS relayout
            // call is swallowed, so a page without masonry galleries is unaffected.
            _ = InvokeAsync(async () =>
            {
                StateHasChanged();
                // Yeni olcek token'iyla masonry kolonlarini yeniden diz.
                try { await JS.InvokeVoidAsync("MasonryGallery.relayoutAll"); } catch { }
            });
            // Returning here keeps a zoom change from also reloading the colour palette.
            return;
        }

        // Only these six colour keys feed the palette; any other setting change leaves the tokens
        // as they are.
        if (e.Key != "UIColorsPrimary" && e.Key != "UIColorsSecondary" &&
            e.Key != "UIColorsButtonBG" && e.Key != "UIColorsButtonText" && e.Key != "UIColorsBackground" && e.Key != "UIColorsCountdown")
        {
            return;
        }

        // LoadColors refreshes the same palette object in place rather than replacing it, so _p is
        // never null after initialisation.
        _p.LoadColors();
        _ = InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        SettingsService.AnyValueChanged -= OnSettingChanged;
    }
}
