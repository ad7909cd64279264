using System;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Models;

/// <summary>
/// Devices → Templates (TemplatesPage / Settings/Templates) sayfasındaki
/// hangi print-source butonlarının gösterileceğini belirler.
///
/// <para>
/// Default: 3 buton (Video Print, Video GIF, Photo) görünür.
/// </para>
///
/// <para>
/// Aşağıdaki gibi host uygulama DI'ında override edilir:
/// <code>
/// services.AddSingleton(new TemplatesPageOptions { ShowVideoGif = false });
/// </code>
/// Host DI'ında kayıt yoksa <c>Resolve</c> default instance üretir.
/// </para>
/// </summary>
public class TemplatesPageOptions
{
    /// <summary>Host DI'ındaki instance'ı, yoksa default görünürlüğü döner.</summary>
    public static TemplatesPageOptions Resolve(System.IServiceProvider services)
    {
        // GetService returns null when nothing is registered. The fallback then uses all-true
        // defaults, so an unconfigured host shows all three buttons.
        return services.GetService(typeof(TemplatesPageOptions)) as TemplatesPageOptions
               ?? new TemplatesPageOptions();
    }

    /// <summary>
    /// Init-only, so the values are fixed once the registered instance is built.
    /// </summary>
    public bool ShowVideoPrint { get; init; } = true;
    public bool ShowVideoGif { get; init; } = true;
    public bool ShowPhoto { get; init; } = true;
}
