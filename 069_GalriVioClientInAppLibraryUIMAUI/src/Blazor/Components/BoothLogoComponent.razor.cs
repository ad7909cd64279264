/*
 * Shows the configured booth logo as a fixed image centred at the top of the screen, driven by the
 * "UIDefaultLogo" setting. Load reads that file setting and resolves the entry's local file
 * through the file processor for its type. It registers the file with the media service and keeps
 * the returned string as the image source. When the toggle is off, nothing is rendered. When it is
 * on but no usable file is found, the default image is used. A handler subscribed in OnInitialized
 * re-runs Load and re-renders on changes to that one key, and Dispose removes the handler.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;

namespace GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components;

/// <summary>Booth logosu. Ayardaki logo dosyasi <c>BlazorMediaHelperService</c> uzerinden kaydedilip
/// dogrudan Razor icinde basilir; dosya yoksa varsayilan logo gosterilir.</summary>
public class BoothLogoComponent : ComponentBase, IDisposable
{
    [Inject] private BlazorMediaHelperService MediaServer { get; set; } = default!;
    [Inject] private FileTypeMauiMapper FileTypeMapper { get; set; } = default!;
    [Inject] private ISettingsService SettingsService { get; set; } = default!;
    /// <summary>
    /// Distance in pixels from the top of the viewport to the logo container; defaults to 12.
    /// </summary>
    [Parameter] public int TopPx { get; set; } = 12;

    /// <summary>Logo yuksekligi (px).</summary>
    [Parameter] public int SizePx { get; set; } = 44;

    /// <summary>
    /// Gate for the whole render: while false, BuildRenderTree emits no frames at all.
    /// </summary>
    private bool _logoEnabled;

    /// <summary>
    /// An empty value makes BuildRenderTree fall back to img/defaultlogo.png instead of a
    /// registered file.
    /// </summary>
    private string _logoSrc = string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!_logoEnabled)
        {
            return;
        }

        builder.OpenElement(0, "div");
        // Centred horizontally with left:50% plus translateX(-50%). pointer-events:none lets taps
        // pass through the logo to whatever lies underneath.
        builder.AddAttribute(1, "style", $"position:fixed; top:{TopPx}px; left:50%; transform:translateX(-50%); z-index:50; display:flex; align-items:center; pointer-events:none;");
        builder.OpenElement(2, "img");
        builder.AddAttribute(3, "src", string.IsNullOrEmpty(_logoSrc) ? "img/defaultlogo.png" : _logoSrc);
        builder.AddAttribute(4, "alt", "Logo");
        builder.AddAttribute(5, "style", $"height:{SizePx}px; width:auto; max-width:40vw; object-fit:contain;");
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // The handler is attached before the first Load, so a change that arrives right after
        // initialisation still triggers a reload.
        SettingsService.AnyValueChanged += OnSettingChanged;
        Load();
    }

    /// <summary>
    /// Only "UIDefaultLogo" matters here; every other key is ignored. InvokeAsync is used because
    /// the event may fire off the renderer's thread.
    /// </summary>
    private void OnSettingChanged(object? sender, SettingValueChangedEventArgs e)
    {
        if (e.Key != "UIDefaultLogo")
        {
            return;
        }

        Load();
        _ = InvokeAsync(StateHasChanged);
    }

    private void Load()
    {
        try
        {
            // GetValue can yield null. Null and an untoggled entry both leave _logoEnabled false.
            FileSettingEntry? entry = SettingsService.GetValue<FileSettingEntry>("UIDefaultLogo");
            _logoEnabled = entry is not null && entry.IsToggled;

            // A negative LocalId is treated as having no file. The logo stays enabled, but it
            // shows the default image.
            if (!_logoEnabled || entry!.LocalId < 0)
            {
                _logoSrc = string.Empty;
                return;
            }
            // If no processor exists for entry.Type, the null-conditional makes file null, which
            // takes the same path as a missing file on disk.
            FileLocalEntity?      file                 = FileTypeMapper.GetFileProcessorService(entry.Type)?.GetFile(entry.LocalId);
            if (file is null || !FileHelper.Exists(file.LocalPath))
            {
                _logoSrc = string.Empty;
                return;
            }

            // When the stored file has no MIME type, it is served as image/png.
            string mimeType = file.MimeType ?? "image/png";
            _logoSrc = MediaServer.RegisterFile("logo_booth_shared", file.LocalPath, mimeType);
        }
        catch
        {
            // On any exception, the source is cleared. _logoEnabled keeps whatever value it last
            // received, so a failure can still render the default image.
            _logoSrc = string.Empty;
        }
    }

    public void Dispose()
    {
        SettingsService.AnyValueChanged -= OnSettingChanged;
    }
}
