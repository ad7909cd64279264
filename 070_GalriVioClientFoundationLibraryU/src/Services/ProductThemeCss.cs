using System;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Models;

namespace GalriVio.Client.FoundationLibrary.UI.MAUI.Services;

/// <summary>
/// ProductTheme'dan :root CSS degisken blogu uretir.
/// Her adim icin brand-* degiskenleri ve brand-* → purple/coral eslemesi de verilir.
/// </summary>
public static class ProductThemeCss
{
    /// <summary>
    /// Scales are indexed in parallel with ProductTheme.Steps, so each scale needs at least
    /// Steps.Length entries. The surface scale needs at least 3.
    /// </summary>
    public static string Build(ProductTheme theme)
    {
        var primary = theme.GetPrimaryScale();
        var accent = theme.GetAccentScale();
        var surface = theme.GetSurfaceScale();
        var sb = new System.Text.StringBuilder(4096);
        sb.Append(":root{");
        for (var i = 0; i < ProductTheme.Steps.Length; i++)
        {
            var n = ProductTheme.Steps[i];
            // brand-* her zaman gecerli
            {
                // Each colour is also emitted as -rgb channels so CSS can add alpha, as
                // --brand-selected-bg does with 0.12.
                sb.Append($"--brand-primary-{n}:{primary[i]};--brand-primary-{n}-rgb:{ProductTheme.ToRgbChannels(primary[i])};");
                sb.Append($"--brand-accent-{n}:{accent[i]};--brand-accent-{n}-rgb:{ProductTheme.ToRgbChannels(accent[i])};");
            }
            // Eski varyantlarin tamami (purple/coral) brand-* degiskenlerine bagli, aninda gecerli
            sb.Append($"--purple-{n}:var(--brand-primary-{n});--coral-{n}:var(--brand-accent-{n});");
        }
        // Dogrudan Blazor/CSS token'lari: sidebar/buton/aktif durumu anında marka degiskeninden gelsin
        sb.Append($"--brand-surface:{surface[0]};--brand-surface-rgb:{ProductTheme.ToRgbChannels(surface[0])};");
        sb.Append($"--brand-surface-deep:{surface[1]};--brand-surface-deep-rgb:{ProductTheme.ToRgbChannels(surface[1])};");
        sb.Append($"--brand-surface-deepest:{surface[2]};--brand-surface-deepest-rgb:{ProductTheme.ToRgbChannels(surface[2])};");
        // Refers to accent steps 400, 500 and 600, which resolve only if Steps contains them.
        sb.Append("--brand-accent-gradient:linear-gradient(135deg, var(--brand-accent-400) 0%, var(--brand-accent-500) 50%, var(--brand-accent-600) 100%);");
        sb.Append("--sidebar-bg-start:var(--brand-surface);--sidebar-bg-end:var(--brand-surface-deep);");
        sb.Append("--sidebar-active-border:var(--brand-accent-400);--btn-gradient:var(--brand-accent-gradient);");
        // Secili satir/pill: secilen renk (metin marka vurgu renginde) veya urun accent'inin %12'si
        var selected = theme.Selected;
        if (selected is { Length: > 0 })
            sb.Append($"--brand-selected-bg:{ProductTheme.Normalize(selected)};--brand-selected-fg:{accent[5]};");
        else
            sb.Append("--brand-selected-bg:rgb(var(--brand-accent-400-rgb) / 0.12);--brand-selected-fg:#fff;");
        sb.Append($"--brand-on-accent:{theme.GetOnAccent()};");
        sb.Append('}');
        return sb.ToString();
    }
}
