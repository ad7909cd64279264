/*
 * Runs the booth's QR payment against ApiStandInServer. A shared helper signs in, creates a priced
 * event, opens the webcam, saves the payment settings and starts run mode, so that a touch start
 * lands the guest on photopayment. One test pays through the server and follows the route to
 * shooting. The other lets a three-second timeout expire and checks that the server cancels the
 * checkout and the guest returns to photopayment.
 */
using GalriVio.Client.PaymentLibrary.Enums;
using GalriVio.Client.PaymentLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.PaymentLibrary.UI.MAUI.Services;
using GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Services;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using GalriVio.Tests.Auth;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;

namespace GalriVio.Tests.Payment;

/// <summary>The booth's QR payment through the platform (the product's payment API, the stand-in's billing: unpaid
/// unless the test pays).</summary>
[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class PlatformPaymentTests
{
    /// <summary>A priced event paid through the platform, the booth started as the settings' run button starts it,
    /// and a guest's session started at the welcome screen: the flow stands at the payment step.</summary>
    private static async Task<(IServiceProvider Sp, Operator Op, ICaptureFlowNavigator Flow)> AtThePaymentStepAsync(ApiStandInServer api, int timeoutSeconds)
    {
        // The webcam reads its frames from a teal picture folder.
        Environment.SetEnvironmentVariable("STUB_WEBCAM_FOLDER", ProgramServices.PictureFolder(SKColors.Teal));
        var op = await Operator.SignInAsync(api);
        var sp = await op.StartAsync(ProgramServices.NewFolder());
        await op.NewEventAsync(sp, "Gala");
        // The booth runs with a camera: the webcam stand-in's.
        await Operator.OpenWebcamAsync(sp);
        // As the session settings' payments tab saves them.
        var settings = sp.GetRequiredService<ISettingsService>();
        await settings.SaveSettingAsync("QrPaymentActive", QrPaymentOption.Enabled);
        await settings.SaveSettingAsync("PaymentProvider", "GalriVio");
        await settings.SaveSettingAsync("FeaturePricingOption", FeaturePricingOption.DownloadOnly);
        await settings.SaveSettingAsync("PricingTimingOption", PageTimingOption.AtStartScreen);
        // The explicit type argument saves the price as double? rather than int.
        await settings.SaveSettingAsync<double?>("DownloadPrice", 8);
        await settings.SaveSettingAsync("QrPaymentTimeoutSeconds", timeoutSeconds);
        // Run mode is started only after every payment setting is saved.
        await Operator.StartRunModeAsync(sp, "RunAsPhotoBooth");
        var flow = sp.GetRequiredService<ICaptureFlowNavigator>();
        Assert.Equal("welcomescreen", flow.CurrentRoute);

        sp.GetRequiredService<SessionStartLauncher>().StartFirstEnabled("touch");
        // With pricing at the start screen, a touch start leads first to the payment step.
        Assert.Equal("photopayment", flow.CurrentRoute);
        return (sp, op, flow);
    }

    [Fact]
    public async Task The_session_waits_at_the_checkout_QR_until_the_guest_pays_then_goes_on_to_capture()
    {
        await using var api = await ApiStandInServer.StartAsync();
        // A 120-second timeout cannot expire during the five-second unpaid wait below.
        var (sp, op, flow) = await AtThePaymentStepAsync(api, timeoutSeconds: 120);
        var page = sp.GetRequiredService<PaymentBlazorViewModel>();
        var payment = sp.GetRequiredService<SessionPaymentService>();

        page.PayButtonCommand.Execute(null);
        await Operator.Until(() => flow.CurrentRoute == "paymentqr");
        Assert.NotNull(payment.QrData);
        // The payment id is the last path segment of QrUrl; for example, ".../pages/checkout/abc"
        // gives "abc".
        string paymentId = payment.QrUrl[(payment.QrUrl.LastIndexOf('/') + 1)..];
        Assert.StartsWith(api.Url + "pages/checkout/", payment.QrUrl);

        // Unpaid, the booth keeps asking and the guest stays at the QR.
        await Task.Delay(TimeSpan.FromSeconds(5));
        var status = await op.PostAsync("payments/status", new { paymentId });
        // After five seconds the server still reports status 0, and the route has not moved.
        Assert.Equal(0, (int)status["payments"]![0]!["status"]!);
        Assert.Equal("paymentqr", flow.CurrentRoute);

        // Paying on the server is enough; the booth itself moves on to paymentsuccess and records
        // the price as paid.
        api.MarkPaymentPaid(paymentId);
        await Operator.Until(() => flow.CurrentRoute == "paymentsuccess");
        Assert.True(sp.GetRequiredService<SessionManagerService>().CurrentResult!.PaymentResults.SessionPricePaid);
        page.SuccesQrTappedCommand.Execute(null);
        // Tapping the success screen moves the guest on to shooting.
        Assert.Equal("shooting", flow.CurrentRoute);
    }

    [Fact]
    public async Task An_unpaid_checkout_ends_at_the_booth_s_timeout_cancelled_on_the_server_and_the_guest_back_at_the_payment_step()
    {
        await using var api = await ApiStandInServer.StartAsync();
        // The three-second timeout is meant to expire well inside the 20 allowed below.
        var (sp, op, flow) = await AtThePaymentStepAsync(api, timeoutSeconds: 3);
        var payment = sp.GetRequiredService<SessionPaymentService>();

        sp.GetRequiredService<PaymentBlazorViewModel>().PayButtonCommand.Execute(null);
        await Operator.Until(() => flow.CurrentRoute == "paymentqr");
        string paymentId = payment.QrUrl[(payment.QrUrl.LastIndexOf('/') + 1)..];

        await Operator.Until(() => flow.CurrentRoute == "photopayment", 20);
        // The server's status must reach 4, which the check's own message names as the checkout
        // being cancelled, within 10.
        await Operator.Until(async () => (int)(await op.PostAsync("payments/status", new { paymentId }))["payments"]![0]!["status"]! == 4, 10, "the checkout to be cancelled");
        // A cancelled checkout leaves the session price unpaid.
        Assert.False(sp.GetRequiredService<SessionManagerService>().CurrentResult!.PaymentResults.SessionPricePaid);
    }
}
