using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;

using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Services;

public class PopupService : IUserDialogNotifier
{
    private readonly BlazorUserDialogService _blazorUserDialog;
    /// <summary>
    /// The dialog service is optional. With null, ShowDialogMessageAsync still localizes its text
    /// but shows nothing.
    /// </summary>
    public PopupService(BlazorUserDialogService? blazorUserDialog = null)
    {
        _blazorUserDialog = blazorUserDialog;
    }

    /// <summary>
    /// Because of both Conditional attributes, calls to Log, including evaluation of their
    /// argument, are compiled in only when DEBUG or DEVICELOG is defined.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    [System.Diagnostics.Conditional("DEVICELOG")]
    private static void Log(string msg) => Trace.WriteLine(msg);

    /// <summary>
    /// Takes the top page of the first window's navigation stack. It falls back to the window's
    /// root page when the stack is empty or missing, and yields null when there is no current
    /// application.
    /// </summary>
    private static Page? GetCurrentPage() =>
        Application.Current?.Windows[0].Page?.Navigation?.NavigationStack?.LastOrDefault()
        ?? Application.Current?.Windows[0].Page;

    /// <summary>
    /// The direct Content check covers the common case without walking the whole visual tree. Any
    /// other page type counts as not hosting Blazor.
    /// </summary>
    private static bool CurrentPageHostsBlazorWebView()
    {
        if (GetCurrentPage() is not ContentPage contentPage)
            return false;

        if (contentPage.Content is BlazorWebView)
            return true;

        return contentPage.GetVisualTreeDescendants().OfType<BlazorWebView>().Any();
    }

    /// <summary>
    /// Static with a count of one, so callers on any instance wait their turn and dialog calls
    /// never overlap.
    /// </summary>
    private static readonly SemaphoreSlim _popupLock = new(1, 1);

    public async Task ShowDialogMessageAsync(
        UserDialogNotifierType type,
        string message,
        string title,
        string primaryButtonText = "OK",
        Func<Task>? onPrimary = null,
        string? secondaryButtonText = null,
        Func<Task>? onSecondary = null)
    {
        // The wait has no timeout or cancellation. It is released only in the finally block, after
        // the Blazor dialog call returns.
        await _popupLock.WaitAsync();
        try
        {
            var localizedTitle = LocalizationService.GetValue(title, "Settings");
            // Only the exact ordinal title "CameraError" selects the camera resolver. For example,
            // message "CAMERA_IN_USE" under that title yields the CameraInUseMessage text.
            var localizedMessage = string.Equals(title, "CameraError", StringComparison.Ordinal)
                ? ResolveCameraErrorMessage(message)
                : LocalizeWithOptionalDetail(message);
            // Null or empty button text is passed through unchanged, so a missing secondary button
            // stays null instead of being looked up.
            var localizedPrimary = string.IsNullOrEmpty(primaryButtonText) ? primaryButtonText : LocalizationService.GetValue(primaryButtonText, "Settings");
            var localizedSecondary = string.IsNullOrEmpty(secondaryButtonText) ? secondaryButtonText : LocalizationService.GetValue(secondaryButtonText, "Settings");

            // Without a BlazorWebView on the page, or without an injected dialog service, the
            // method returns without showing anything.
            if (CurrentPageHostsBlazorWebView() && _blazorUserDialog is not null)
                await _blazorUserDialog.ShowDialogMessageAsync(type, localizedMessage, localizedTitle, localizedPrimary, onPrimary, localizedSecondary, onSecondary).ConfigureAwait(false);
        }
        finally
        {
            // Released in finally so that a throwing lookup or dialog call cannot leave the lock
            // held for later callers.
            _popupLock.Release();
        }
    }

    /// <summary>
    /// Kamera mesaji cozumleyici. Kullaniciya dil dosyasindan cevrilmis metin gosterilir, kod bilgisi parantezle eklenir.
    /// </summary>
    public static string ResolveCameraErrorMessage(string? message)
    {
        // Null, empty or whitespace input falls back to the general camera error description.
        if (string.IsNullOrWhiteSpace(message)) return LocalizationService.GetValue("CameraErrorDesc", "Settings");

        // Bosluksuz mesaj dogrudan bir dil anahtari olabilir.
        if (message.IndexOf(' ') < 0)
        {
            // A result that differs from the input counts as a hit. An identical result is treated
            // as no entry, and resolution continues.
            var direct = LocalizationService.GetValue(message, "Settings");
            if (!string.Equals(direct, message, StringComparison.Ordinal))
                return direct;
        }

        // These fixed tokens are reached only when the direct lookup above found no entry for
        // them.
        switch (message)
        {
            case "CAMERA_PERMISSION_DENIED": return LocalizationService.GetValue("CameraPermissionDenied", "Settings");
            case "CAMERA_IN_USE": return LocalizationService.GetValue("CameraInUseMessage", "Settings");
            case "CAMERA_UNAVAILABLE": return LocalizationService.GetValue("CameraUnavailableMessage", "Settings");
            case "CAMERA_RESOURCE_EXHAUSTED": return LocalizationService.GetValue("CameraResourceExhaustedMessage", "Settings");
            case "VIRTUAL_CAMERA_NOT_STREAMING": return LocalizationService.GetValue("VirtualCameraNotStreamingMessage", "Settings");
        }
        if (message.IndexOf("SD Card Missing", StringComparison.OrdinalIgnoreCase) >= 0)
            return LocalizationService.GetValue("CameraErrorNoCard", "Settings");

        // The code is taken from text after "error code:" or "ptp error:". For example, "PTP
        // error: 0x8d07 - full" gives "8D07", which maps to CameraErrorCardFull.
        var ptpCode = ExtractCameraErrorCode(message);
        string? key = ptpCode switch
        {
            "8D01" => "CameraErrorAutoFocus",
            "8D06" or "87" => "CameraErrorNoCard",
            "8D07" or "84" or "2A" => "CameraErrorCardFull",
            "8D08" or "88" => "CameraErrorCardProtect",
            "8D0B" => "CameraErrorNoLens",
            "8D0A" => "CameraErrorFlashCharging",
            "8D0C" => "CameraErrorMovieDial",
            "8D09" or "8D0D" => "CameraErrorShootingBlocked",
            "A101" => "CameraErrorBattery",
            "A006" => "CameraErrorLensCover",
            "C1" or "80" => "CameraErrorDisconnected",
            "8D03" or "8D04" or "8D05" or "81" => "CameraErrorBusy",
            "2019" => "CameraErrorBusy",
            "2013" => "CameraErrorNoCard",
            "200C" => "CameraErrorCardFull",
            _ => null
        };

        // Bilinmeyen 8Dxx kodlari cekim engeli olarak gosterilir.
        if (key is null && ptpCode is { Length: 4 } && ptpCode.StartsWith("8D", StringComparison.OrdinalIgnoreCase))
            key = "CameraErrorShootingBlocked";

        // Text matching runs only when neither the code table nor the 8Dxx fallback produced a
        // key.
        key ??= MapCameraErrorByText(message);

        // Cancellation and timeout wording is checked after every mapping has failed, and it
        // returns with no code suffix.
        if (key is null && (message.IndexOf("canceled", StringComparison.OrdinalIgnoreCase) >= 0
            || message.IndexOf("cancelled", StringComparison.OrdinalIgnoreCase) >= 0
            || message.IndexOf("timed out", StringComparison.OrdinalIgnoreCase) >= 0
            || message.IndexOf("timeout", StringComparison.OrdinalIgnoreCase) >= 0))
            return LocalizationService.GetValue("CameraErrorTimeout", "Settings");

        if (key is not null)
        {
            var localized = LocalizationService.GetValue(key, "Settings");
            // A code-derived key gets the code appended, for example the card-full text followed
            // by " (kod: 8D07)". Text-only matches get no suffix.
            return ptpCode is null ? localized : $"{localized} (kod: {ptpCode})";
        }

        // A code that maps to no key is still shown, appended to the generic text.
        if (ptpCode is not null)
            return $"{LocalizationService.GetValue("CameraErrorGeneric", "Settings")} (kod: {ptpCode})";

        // A message with spaces and no entry becomes the generic text. A single word with no entry
        // is returned unchanged.
        var mapped = LocalizationService.GetValue(message, "Settings");
        if (mapped == message && message.IndexOf(' ') >= 0)
            return LocalizationService.GetValue("CameraErrorGeneric", "Settings");
        return mapped;
    }

    /// <summary>
    /// Dil dosyasinda karsiligi olmayan ham cihaz hata mesajlari (ornegin "Storage is full",
    /// "Unable to focus") metin icerigine gore uygun dil anahtarina eslenir.
    /// </summary>
    private static string? MapCameraErrorByText(string message)
    {
        // Every check is a case-insensitive substring test on the whole message, and the first
        // matching line decides the key.
        bool Has(string s) => message.IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0;

        if (Has("no new image") || Has("did not produce a new image") || Has("did not produce a new file")) return "CameraErrorNoImage";
        if (Has("Storage is full")) return "CameraErrorCardFull";
        if (Has("Storage is read only") || Has("read only")) return "CameraErrorCardProtect";
        if (Has("card cannot be accessed") || Has("cannot be accessed")) return "CameraErrorCardProtect";
        if (Has("Unable to focus") || Has("No focus")) return "CameraErrorAutoFocus";
        if (Has("busy") || Has("HUNG") || Has("locked")) return "CameraErrorBusy";
        if (Has("communication") || Has("offline") || Has("disconnected")) return "CameraErrorDisconnected";

        return null;
    }

    private static string LocalizeWithOptionalDetail(string? message)
    {
        // Empty input and messages without the separator are looked up whole.
        if (string.IsNullOrEmpty(message)) return LocalizationService.GetValue(message, "Settings");
        if (message.IndexOf('\u0001') < 0) return LocalizationService.GetValue(message, "Settings");

        var parts = message.Split('\u0001');
        var localized = LocalizationService.GetValue(parts[0], "Settings");

        var details = parts.Skip(1)
            .Select(p => p.Trim())
            .Where(p => p.Length > 0)
            .Select(p => $"({LocalizationService.GetValue(p, "Settings")})")
            .ToList();

        // Each detail goes on its own line below a blank line. If every piece was blank, only the
        // main text remains.
        return details.Count == 0 ? localized : $"{localized}\n\n{string.Join("\n", details)}";
    }

    /// <summary>
    /// Tries "error code:" before "ptp error:", and the first locator that yields a non-empty token
    /// wins.
    /// </summary>
    private static string? ExtractCameraErrorCode(string message)
    {
        foreach (var locator in new[] { "error code:", "ptp error:" })
        {
            var idx = message.IndexOf(locator, StringComparison.OrdinalIgnoreCase);
            if (idx < 0) continue;

            // The token ends at the first space, hyphen or tab, loses a leading "0x" and is
            // upper-cased. For example, "error code: 0x2a-foo" gives "2A".
            var rest = message[(idx + locator.Length)..].Trim();
            var endIdx = rest.IndexOfAny(new[] { ' ', '-', '\t' });
            var code = (endIdx < 0 ? rest : rest[..endIdx]).Trim();
            if (code.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) code = code[2..];

            // An empty token, such as a locator at the end of the message, falls through to the
            // next locator.
            if (!string.IsNullOrEmpty(code))
                return code.ToUpperInvariant();
        }

        return null;
    }
}
