/*
 * Wires the payment screens into the capture flow through dependency injection.
 * AddPaymentCaptureFlowUi first registers the payment infrastructure. It then adds a
 * background-setting entry, a shared view model and four flow steps, and through
 * AddPaymentGuestTexts it adds four guest-text groups. Each step is a PaymentFlowStep singleton
 * whose IsNeeded predicate reads the current IPaymentSession every time it runs, so the answer
 * follows the session and not the moment of registration. Entries of the same type are added side
 * by side rather than replacing each other, so anything resolving them as a collection sees all of
 * them.
 */
using Microsoft.Extensions.DependencyInjection;
using GalriVio.Client.PaymentLibrary.Models;
using GalriVio.Client.PaymentLibrary.UI.MAUI.Blazor.Pages;
using GalriVio.Client.PaymentLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SessionManagementLibrary.Data.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;

namespace GalriVio.Client.PaymentLibrary.UI.MAUI.Extensions;

public static class PaymentCaptureFlowUiExtensions
{
    /// <summary>
    /// Returns the same collection so calls can be chained. AddSingleton does not check for
    /// existing registrations, so a second call adds the background info, view model, steps and
    /// text groups again.
    /// </summary>
    public static IServiceCollection AddPaymentCaptureFlowUi(this IServiceCollection services)
    {
        // Payment altyapı servisleri (PaymentService, SessionPaymentService, OAuth handler)
        PaymentServiceExtensions.AddPaymentServices(services);

        // "Ödeme Ekranı" arka plan ayarı
        services.AddSingleton(new ScreenBackgroundInfo
        {
            SettingKey = "PaymentScreenBackground",
            TitleKey = "Payment",
            DescriptionKey = "PaymentBgDesc",
            Order = 70
        });

        // Registered as a singleton, so everything that resolves it during the app's lifetime
        // shares one instance and its state.
        services.AddSingleton<PaymentBlazorViewModel>();

        // Each predicate picks one flag from the session. For example, photopayment is needed only
        // when a session exists and IsStartScreenPaymentNeeded is true. PhotoPaymentPage is
        // registered twice, here and at order 92, under distinct ids and flags.
        Step(services, "photopayment",       30, typeof(PhotoPaymentPage),   s => s.IsStartScreenPaymentNeeded);
        Step(services, "paymentqr",          40, typeof(PaymentQRPage),      s => s.IsStartScreenPaymentQrPageNeeded);
        Step(services, "paymentsuccess",     50, typeof(PaymentSuccessPage), s => s.IsStartScreenPaymentCompletedNeeded);
        // after-capture ödeme ekranı
        Step(services, "photopayment.aftercapture", 92, typeof(PhotoPaymentPage), s => s.IsAfterCapturePaymentNeeded);

        // Guest Settings "Ödeme" gruplarındaki guest text'ler
        services.AddPaymentGuestTexts();

        return services;
    }

    /// <summary>
    /// Registers a factory rather than an instance so the lambda can capture sp, the provider
    /// building the singleton. That provider is needed later, when IsNeeded runs, not at
    /// registration.
    /// </summary>
    private static void Step(IServiceCollection services, string id, int order, Type componentType, Func<IPaymentSession, bool> isNeeded)
        => services.AddSingleton(sp => new PaymentFlowStep
        {
            Id = id,
            Order = order,
            ComponentType = componentType,
            IsNeeded = () =>
            {
                // GetService, unlike GetRequiredService, returns null when no IPaymentSession is
                // registered, and the check below turns that into false instead of an exception.
                var session = sp.GetService<IPaymentSession>();
                return session is not null && isNeeded(session);
            }
        });
}

/// <summary>
/// Payment flow (PhotoPaymentPage/PaymentQRPage/PaymentSuccessPage) guest content key'lerini
/// Guest Settings grubu listesine kaydeder.
/// </summary>
internal static class PaymentGuestTextsExtensions
{
    /// <summary>
    /// Adds four GuestTextGroupInfo singletons with ids payment, payment.qr, payment.success and
    /// payment.products, at Order 35, 40, 45 and 80. Every text in them is built by t with all
    /// three flags true.
    /// </summary>
    internal static IServiceCollection AddPaymentGuestTexts(this IServiceCollection services)
    {
        // Local shorthand that passes its six arguments unchanged to GuestContentText.Of, which
        // keeps each entry below on one line.
        static GuestTextInfo t(string codeKey, string key, string description, bool showChip, bool placeholder, bool context)
            => GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services.GuestContentText.Of(codeKey, key, description, showChip, placeholder, context);

        services.AddSingleton(new GuestTextGroupInfo
        {
            Id = "payment",
            LabelKey = "PaymentScreen",
            DescriptionKey = "PaymentScreenDesc",
            Order = 35,
            Texts =
            [
                t("PaymentTitleText", "PaymentTitle", "PickYourFun", true, true, true),
                t("PaymentSubtitleText", "PaymentSubtitle", "PaymentSubtitle", true, true, true),
                t("PaymentPayPrefixText", "PayButtonPrefix", "LetsGoPay", true, true, true),
                t("PaymentFreeButtonText", "FreeButtonText", "LetsGo", true, true, true)
            ]
        });

        services.AddSingleton(new GuestTextGroupInfo
        {
            Id = "payment.qr",
            LabelKey = "PaymentQRScreen",
            DescriptionKey = "PaymentQRScreenDesc",
            Order = 40,
            Texts =
            [
                t("PaymentQRTitleText", "QRPageTitle", "AlmostThere", true, true, true),
                t("PaymentQRSubtitleText", "QRPageSubtitle", "QRPageSubtitle", true, true, true),
                t("PaymentQRInstructionText", "QRInstruction", "QRInstruction", true, true, true)
            ]
        });

        services.AddSingleton(new GuestTextGroupInfo
        {
            Id = "payment.success",
            LabelKey = "PaymentSuccessScreen",
            DescriptionKey = "PaymentSuccessScreenDesc",
            Order = 45,
            Texts =
            [
                t("PaymentSuccessTitleText", "SuccessTitle", "YouAreAllSet", true, true, true),
                t("PaymentSuccessSubtitleText", "SuccessSubtitle", "SuccessSubtitle", true, true, true),
                t("PaymentSuccessInstructionText", "SuccessInstruction", "SuccessInstruction", true, true, true)
            ]
        });

        // Ürün İsim/Alt Başlık
        services.AddSingleton(new GuestTextGroupInfo
        {
            Id = "payment.products",
            LabelKey = "PaymentPage",
            DescriptionKey = "PaymentPageDesc",
            Order = 80,
            Texts =
            [
                t("DownloadProductName", "DigitalDownloadTitle", "DigitalDownload", true, true, true),
                t("DownloadProductSubtitle", "DigitalDownloadDesc", "DigitalDownloadDesc", true, true, true),
                t("PrintProductName", "PrintTitle", "PaymentPrint", true, true, true),
                t("PrintProductSubtitle", "PrintDesc", "PaymentPrintDesc", true, true, true)
            ]
        });

        return services;
    }
}
