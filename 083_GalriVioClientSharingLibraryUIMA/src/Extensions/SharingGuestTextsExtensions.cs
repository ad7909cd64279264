/*
 * Registers the sharing screen's group of guest-facing text entries with the container as a single
 * ready-made instance under the id "sharing". Each entry is built with GuestContentText.Of from
 * three strings. The label and description are given as keys, not literal text.
 */
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.Models;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.SharingLibrary.UI.MAUI.Extensions;

/// <summary>
/// Holds one extension method that the host calls while setting up its services.
/// </summary>
public static class SharingGuestTextsExtensions
{
    /// <summary>
    /// Nothing here checks for an existing registration. Calling the method twice adds two
    /// identical groups.
    /// </summary>
    public static IServiceCollection AddSharingGuestTexts(this IServiceCollection services)
    {
        // AddSingleton with an instance registers this exact object. Consumers that resolve the
        // type get this same group, and consumers that resolve IEnumerable get it alongside any
        // other registered groups.
        return services.AddSingleton(new GuestTextGroupInfo
        {
            Id = "sharing",
            LabelKey = "SharingScreen",
            DescriptionKey = "SharingScreenDescTexts",
            Order = 30,
            Texts = [
                // Botones comunes
                GuestContentText.Of("SharingScreenPrint", "Print", "Print"),
                GuestContentText.Of("SharingButtonPrinting", "Printing", "Printing"),
                GuestContentText.Of("SharingScreenEmail", "Email", "Email"),
                GuestContentText.Of("SharingScreenSms", "SMS", "SMS"),
                GuestContentText.Of("SharingScreenWhatsapp", "WhatsApp", "WhatsApp"),
                GuestContentText.Of("SharingScreenQr", "QR", "QR"),
                GuestContentText.Of("SharingScreenDone", "Done", "Done"),
                GuestContentText.Of("SharingScreenUseAgain", "UseAgain", "UseAgain"),
                GuestContentText.Of("SharingScreenDraw", "DrawButton", "Draw"),
                GuestContentText.Of("SharingScreenDrawCancel", "DrawScreenCancel", "DrawCancel"),
                GuestContentText.Of("SharingScreenDrawSave", "DrawScreenSave", "DrawSave"),
                GuestContentText.Of("SharingScreenPhoneNumberTitle", "PhoneNumberTitle", "PhoneNumberTitle"),
                GuestContentText.Of("SharingScreenScanToDownload", "ScanDownload", "ScanToDownload"),
                GuestContentText.Of("OfflineText", "Offline", "Offline"),
                GuestContentText.Of("LimitExceededText", "LimitExceeded", "LimitExceeded"),
                GuestContentText.Of("SharingScreenNativeShare", "NativeShare", "NativeShare"),
                GuestContentText.Of("SharingScreenSaveToDevice", "SaveToDevice", "SaveToDevice"),
                GuestContentText.Of("SharingScreenSend", "Send", "Send")
            ]
        });
    }
}
