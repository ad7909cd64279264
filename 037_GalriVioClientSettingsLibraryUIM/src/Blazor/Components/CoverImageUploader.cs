/*
 * Lets the user pick one image as a cover, reads it fully into memory and hands it to the parent
 * as a base64 data URL through CoverUrlChanged. The parent owns CoverUrl and passes it back in,
 * and the preview, label and remove button all follow that value. Clicking the preview box starts
 * the picker. The remove button sends an empty string, which the render code treats as no cover.
 * The _picking flag makes clicks return at once while a pick is already running.
 */
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Models;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.UserDataLibrary.Core.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.Storage;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;

public class CoverImageUploader : ComponentBase
{
    [Parameter] public string CoverUrl { get; set; } = "";
    [Parameter] public EventCallback<string> CoverUrlChanged { get; set; }
    [Parameter] public string InputId { get; set; } = "";

    [Inject] private FilePickerService FilePickerService { get; set; } = null!;
    [Inject] private SettingsL10n L10n { get; set; } = null!;

    /// <summary>
    /// True from the start of TriggerCoverUpload until its finally block, so repeated clicks on the
    /// preview do not open a second picker.
    /// </summary>
    private bool _picking;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
    __builder.OpenElement(0, "div");
    __builder.AddAttribute(1, "class", "form-group");
    __builder.OpenElement(2, "label");
    __builder.AddAttribute(3, "class", "form-label");
    __builder.AddContent(4, L10n["CoverImage"]);
    __builder.CloseElement();
    __builder.AddMarkupContent(5, "\r\n    ");
    __builder.OpenElement(6, "div");
    __builder.AddAttribute(7, "class", "newgallery-cover-upload");
    __builder.OpenElement(8, "div");
    __builder.AddAttribute(9, "class", "newgallery-cover-preview");
    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(10, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, new Func<Task>(async () => await TriggerCoverUpload())));
    __builder.AddAttribute(11, "style", "cursor:pointer;");
    // Any non-empty CoverUrl is shown as an image, whether it is a data URL or an ordinary URL;
    // null or empty shows the placeholder icon instead.
    if (!string.IsNullOrEmpty(CoverUrl))
    {
        __builder.OpenElement(12, "img");
        __builder.AddAttribute(13, "src", CoverUrl);
        __builder.AddAttribute(14, "alt", "Cover");
        __builder.AddAttribute(15, "style", "width:100%;height:100%;object-fit:cover;border-radius:8px;");
        __builder.CloseElement();
    }
    else
    {
        __builder.AddMarkupContent(16, "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><rect x=\"3\" y=\"3\" width=\"18\" height=\"18\" rx=\"2\" ry=\"2\"></rect><circle cx=\"8.5\" cy=\"8.5\" r=\"1.5\"></circle><polyline points=\"21 15 16 10 5 21\"></polyline></svg>");
    }
    __builder.CloseElement();
    __builder.AddMarkupContent(17, "\r\n        ");
    __builder.OpenElement(18, "div");
    __builder.AddAttribute(19, "class", "newgallery-cover-info");
    __builder.OpenElement(20, "div");
    __builder.AddAttribute(21, "class", "cover-label");
    __builder.AddContent(22, string.IsNullOrEmpty(CoverUrl) ? L10n["OptionalCoverPhoto"] : L10n["CoverImageSet"]);
    __builder.CloseElement();
    __builder.AddMarkupContent(23, "\r\n            ");
    __builder.OpenElement(24, "div");
    __builder.AddAttribute(25, "class", "cover-hint");
    __builder.AddContent(26, L10n["RecommendedSize640"]);
    __builder.CloseElement();
    if (!string.IsNullOrEmpty(CoverUrl))
    {
        __builder.OpenElement(27, "button");
        __builder.AddAttribute(28, "class", "edit-cover-change");
        __builder.AddAttribute(29, "style", "color:var(--error-500);");
        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(30, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, new Func<Task>(async () => await RemoveCover())));
        // Keeps the remove click from bubbling up to the click handlers of enclosing elements.
        Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__builder, 31, "onclick", true);
        __builder.AddContent(32, L10n["RemoveCover"]);
        __builder.CloseElement();
    }
    __builder.CloseElement();
    __builder.CloseElement();
    __builder.CloseElement();
    }

    /// <summary>
    /// Runs picker, then the first file, then all of its bytes, then a content type, then a data
    /// URL, then the parent callback. A 300 KB image becomes a data URL of about 400 KB, because
    /// base64 turns every 3 bytes into 4 characters.
    /// </summary>
    private async Task TriggerCoverUpload()
    {
        if (_picking) return;
        _picking = true;

        try
        {
            var response = await FilePickerService.PickAsync(FileType.Image, multipleAllowed: false);
            // A failed or cancelled pick, or one that returns no FileResult, leaves the cover
            // unchanged; the finally block still clears _picking.
            if (!response.Success || response.FileResults?.FirstOrDefault() is not FileResult file)
                return;

            byte[] bytes;
            using (var stream = await file.OpenReadAsync())
            using (var ms = new MemoryStream())
            {
                await stream.CopyToAsync(ms);
                bytes = ms.ToArray();
            }

            // An empty file is ignored rather than producing a data URL with no payload.
            if (bytes.Length == 0) return;

            // Falls back to the file name when the picker gives no content type, so "a.JPG" yields
            // "data:image/jpeg;base64,...".
            var contentType = !string.IsNullOrEmpty(file.ContentType)
                ? file.ContentType
                : GetMimeFromExtension(file.FileName);

            var base64 = Convert.ToBase64String(bytes);
            var dataUrl = $"data:{contentType};base64,{base64}";

            await CoverUrlChanged.InvokeAsync(dataUrl);
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception)
        {
        }
        finally
        {
            // Reset on every exit path, including early returns and caught exceptions, so the next
            // click can pick again.
            _picking = false;
        }
    }

    /// <summary>
    /// Sends an empty string, which the render code reads as no cover; whether the stored value
    /// changes is up to the parent's handler.
    /// </summary>
    private async Task RemoveCover()
    {
        await CoverUrlChanged.InvokeAsync("");
    }

    /// <summary>
    /// Matches the lower-cased extension without its dot, so "photo.HEIC" gives "image/heic". A
    /// missing, unknown or null extension falls to "image/png"; for example, "scan.xyz" or "scan"
    /// both give "image/png".
    /// </summary>
    private static string GetMimeFromExtension(string fileName)
    {
        var ext = System.IO.Path.GetExtension(fileName)?.TrimStart('.').ToLowerInvariant();
        return ext switch
        {
            "jpg" or "jpeg" => "image/jpeg",
            "gif" => "image/gif",
            "bmp" => "image/bmp",
            "webp" => "image/webp",
            "svg" => "image/svg+xml",
            "tif" or "tiff" => "image/tiff",
            "heic" => "image/heic",
            "heif" => "image/heif",
            "avif" => "image/avif",
            _ => "image/png"
        };
    }
}
