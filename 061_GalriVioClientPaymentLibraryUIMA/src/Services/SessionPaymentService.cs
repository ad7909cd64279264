/*
 * Takes payment for a capture session in one of two ways: a QR checkout link or a card-reader
 * payment. Each runs either directly through Stripe or through the platform payment API, depending
 * on the PaymentProvider setting. Every flow saves PaymentQrGenerated as true before it waits.
 * After the wait it reloads the session by LocalId and applies the result to the reloaded copy.
 * The fields ctsPayment, _readerInFlight, _platformQrPaymentId, _platformQrCts and
 * _platformReaderPaymentId link a QR leg and a reader leg running side by side, so a paid leg
 * cancels the other and CancelPendingPayment or a timeout setting change can stop a wait. A paid
 * session leaves a carry-over marker that TryApplyPendingPaidCarryOver can later move onto a
 * replacement capture in the same event.
 */
using GalriVio.Client.AppInformationLibrary.Services;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.PaymentLibrary.Interfaces;
using GalriVio.Client.PaymentLibrary.Models;
using GalriVio.Client.PaymentLibrary.Services;
using GalriVio.Client.PaymentLibrary.UI.MAUI.Models;
using GalriVio.Client.PrintLibrary.Services;
using GalriVio.Client.SessionManagementLibrary.Data.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using System.Diagnostics;

namespace GalriVio.Client.PaymentLibrary.UI.MAUI.Services
{
    /// <summary>
    /// Holds one current token source and one reader in-flight record at a time; every payment
    /// start overwrites them, so the cancel paths always act on the latest payment.
    /// </summary>
    public class SessionPaymentService : ISessionPaymentProvider
    {
        private readonly IPaymentSession _session;
        private readonly ISettingsService _settingsService;
        private readonly IPaymentService _paymentService;
        private readonly IStripeTerminalService _terminalService;
        private readonly IUserDialogNotifier _userNotifier;
        private readonly EventManagementService _eventManagement;
        private readonly PrinterServiceBase _printerService;
        private readonly ApplicationInformationService _appInfo;

        // Per-event branding (the event's own name), resolved lazily on each payment.
        private readonly IBrandingHelper _branding;

        // Platform payment provider. Null when it is not registered in the app.
        private readonly GalriVio.PaymentLibrary.Core.Interfaces.IPlatformPaymentApiClient? _platformApi;
        /// <summary>
        /// Id of the platform QR checkout now being waited on. It is set after the checkout is
        /// created and cleared when its wait ends (if the id is still the same) or when a card
        /// payment takes it in order to cancel it.
        /// </summary>
        private string? _platformQrPaymentId;
        /// <summary>
        /// Token source of that QR wait, handed to CancelOtherPlatformPayment so that a card
        /// payment can stop the local QR wait as well as the server checkout.
        /// </summary>
        private CancellationTokenSource? _platformQrCts;

        // Platform terminal (reader) payment in flight - remembered so a paid
        // QR checkout can cancel the reader payment still open (double-charge guard).
        private string? _platformReaderPaymentId;

        /// <summary>
        /// PNG bytes of the QR image for the latest checkout URL. It is only set after a link was
        /// created, so a failed creation leaves the previous image in place.
        /// </summary>
        public byte[] QrData { get; private set; }
        /// <summary>
        /// The URL encoded in QrData, set at the same time as it.
        /// </summary>
        public string QrUrl { get; private set; }

        // Fallback brand name only - the live per-event name is built in PaymentProductName.
        private const string FallbackPaymentProductName = "Session";

        /// <summary>
        /// The printer and app-information services are forced non-null with "!", while branding
        /// and the platform API stay nullable and are checked where they are used.
        /// </summary>
        public SessionPaymentService(
            IPaymentSession session,
            ISettingsService settingsService,
            IPaymentService paymentService,
            IStripeTerminalService terminalService,
            IUserDialogNotifier userNotifier,
            EventManagementService eventManagement,
            IServiceProvider serviceProvider)
        {
            _session = session;
            _settingsService = settingsService;
            _paymentService = paymentService;
            _terminalService = terminalService;
            _userNotifier = userNotifier;
            _eventManagement = eventManagement;
            _printerService = (PrinterServiceBase?)serviceProvider.GetService(typeof(PrinterServiceBase))!;
            _appInfo = (ApplicationInformationService?)serviceProvider.GetService(typeof(ApplicationInformationService))!;
            _branding = (IBrandingHelper?)serviceProvider.GetService(typeof(IBrandingHelper));
            _platformApi = (GalriVio.PaymentLibrary.Core.Interfaces.IPlatformPaymentApiClient?)
                serviceProvider.GetService(typeof(GalriVio.PaymentLibrary.Core.Interfaces.IPlatformPaymentApiClient));
            // With this subscription, a change to QrPaymentTimeoutSeconds cancels whatever wait is
            // in progress; see OnSettingChanged.
            _settingsService.AnyValueChanged += OnSettingChanged;
        }

        // Reader payment currently running on the terminal, so an in-progress
        // payment can be aborted when the session is cancelled.
        private ReaderPaymentInFlight? _readerInFlight;

        /// <summary>
        /// Token source of the most recent payment wait, QR or reader. Each start replaces it, and
        /// CancelPendingPayment, CancelPaymentRequest and OnSettingChanged all cancel whichever one
        /// is current.
        /// </summary>
        private CancellationTokenSource? ctsPayment;

        /// <summary>
        /// When Platform is true, the reader was started through the platform API and only ReaderId
        /// is needed to cancel it; AccessToken and AccountId are then empty strings.
        /// </summary>
        private record ReaderPaymentInFlight(
            string ReaderId,
            string AccessToken,
            string AccountId,
            CancellationTokenSource Cts,
            bool Platform = false);

        /// <summary>
        /// Read from the session store at each access; each payment flow takes one snapshot at its
        /// start and reloads by LocalId after waiting.
        /// </summary>
        private SessionResultEntity? CurrentSession => _session.CurrentResult;

        // The "<App> Session" name shown on the hosted payment page and the
        // reader display, built per payment from the event's branding.
        // Falls back to the fixed "Session" only when no app name can be resolved.
        private string PaymentProductName
        {
            get
            {
                // Branding first, then the application information, and the OS app
                // name only as the last fallback.
                string? appName = _branding?.GetAppName();
                if (string.IsNullOrWhiteSpace(appName))
                    appName = _appInfo?.Current?.DisplayName;
                if (string.IsNullOrWhiteSpace(appName))
                {
                    // Any exception from the platform app information is treated the same as
                    // having no name.
                    try { appName = AppInfo.Current.Name; }
                    catch (Exception) { appName = null; }
                }

                // Example: branding returns " Expo ", which gives "Expo Session"; if all three
                // sources are blank, the result is "Session".
                return string.IsNullOrWhiteSpace(appName)
                    ? FallbackPaymentProductName
                    : $"{appName.Trim()} Session";
            }
        }

        /// <summary>
        /// Builds a fresh options object from settings on each call. A null setting falls back to
        /// USD, "$" and a price of 5 for both print and download.
        /// </summary>
        public SessionPaymentOptions CreateOptions()
        {
            string currency = "USD";
            var currencyPicker = _settingsService.GetValue<PickerEntry>("PaymentCurrency");
            // An empty picker value keeps USD as well as a missing picker.
            if (currencyPicker is not null && !String.IsNullOrEmpty(currencyPicker.Value))
                currency = currencyPicker.Value;

            string currencySymbol = _settingsService.GetValue<string>("CurrencySymbol") ?? "$";

            // PaymentActive is true for any QR payment option except the enum's zero value. The
            // DownloadPrice setting feeds SessionPrice.
            return new SessionPaymentOptions
            {
                PaymentActive = _settingsService.GetValue<GalriVio.Client.PaymentLibrary.Enums.QrPaymentOption>("QrPaymentActive") is not 0,
                PrintPrice = _settingsService.GetValue<double?>("PrintPrice") ?? 5,
                SessionPrice = _settingsService.GetValue<double?>("DownloadPrice") ?? 5,
                PaymentTimingOption = _settingsService.GetValue<PageTimingOption>("PricingTimingOption"),
                FeaturePricingOption = _settingsService.GetValue<FeaturePricingOption>("FeaturePricingOption"),
                Currency = currency,
                CurrencySymbol = currencySymbol
            };
        }

        /// <summary>
        /// Called with a newly created session; returns true only when the pending marker's
        /// paidness was copied onto it.
        /// </summary>
        public bool ApplyCarryOver(SessionResultEntity newSession) =>
            TryApplyPendingPaidCarryOver(newSession);

        /// <summary>
        /// Makes the inserted session the carry-over source by overwriting the single stored
        /// marker.
        /// </summary>
        public void OnCarryOverSessionInserted(SessionResultEntity session) =>
            SavePaidCarryOverMarker(session);

        public void CancelPendingPayment()
        {
            // Abort any reader payment sitting at "collecting" so it doesn't block the
            // next session. The reader cancel runs fire-and-forget, then the token is
            // cancelled so the in-flight wait unwinds.
            if (_readerInFlight is { } inFlight)
            {
                // The provider cancel runs off the caller's thread, and its exceptions are
                // swallowed because nothing waits for it.
                _ = Task.Run(async () =>
                {
                    try { await CancelReaderActionAsync(inFlight); }
                    catch (Exception) { }
                });
                // Cancel throws if the source was already disposed, and that is ignored here as
                // well.
                try { inFlight.Cts.Cancel(); } catch { }
            }

            // In a reader flow ctsPayment is the same source as the reader token. In a QR flow
            // only this one exists, and cancelling it sends SetPaymentRequest into its cancelled
            // path.
            try { ctsPayment?.Cancel(); } catch { }
        }

        /// <summary>
        /// A missing marker returns false; otherwise the marker must name exactly this LocalId.
        /// </summary>
        public bool IsPaymentCarriedOver(int sessionLocalId)
        {
            var marker = PaymentCarryOverStore.Get();
            return marker != null && marker.SessionLocalId == sessionLocalId;
        }

        /// <summary>
        /// Only the timeout key is acted on. The running wait was started with the old value, so it
        /// is cancelled and the flow ends through its unpaid path.
        /// </summary>
        private void OnSettingChanged(object? sender, SettingValueChangedEventArgs e)
        {
            if (e.Key == "QrPaymentTimeoutSeconds")
            {
                if (ctsPayment != null)
                {
                    // A source that is already cancelled is left alone.
                    if (!ctsPayment.Token.IsCancellationRequested)
                    {
                        ctsPayment.Cancel();
                    }
                }
            }
        }

        /// <summary>
        /// Stores this session's ids, its session-price flag and its paid print count, stamped with
        /// the current UTC time, replacing any earlier marker; a store failure is swallowed.
        /// </summary>
        private void SavePaidCarryOverMarker(SessionResultEntity paidSession)
        {
            try
            {
                PaymentCarryOverStore.Save(new PaymentCarryOverRecord
                {
                    SessionLocalId = paidSession.LocalId,
                    EventLocalId = paidSession.EventLocalId,
                    SessionPricePaid = paidSession?.PaymentResults?.SessionPricePaid == true,
                    PrintPaidCount = paidSession?.PaymentResults?.PrintPaidCount ?? 0,
                    CreatedUtc = DateTime.UtcNow,
                });
            }
            catch { /* non-critical */ }
        }

        /// <summary>
        /// Result codes that make a stored session eligible to pass its payment on; a session saved
        /// with any other code keeps its payment.
        /// </summary>
        private static readonly SessionResultCode[] CarryOverErrorCodes =
        {
            SessionResultCode.ErrorOriginalFileNotFound,
            SessionResultCode.ErrorMediumFileNotFound,
        };

        // Moves the payment of an earlier, error-stamped capture onto its replacement.
        // The marker is cleared before anything is checked, so a stale or wrong marker
        // is consumed harmlessly and only paidness is set.
        private bool TryApplyPendingPaidCarryOver(SessionResultEntity newSession)
        {
            var marker = PaymentCarryOverStore.Get();
            // No marker means nothing to carry over.
            if (marker == null) return false;

            // Cleared up front, so a marker never survives past the one capture it was
            // intended for, whatever the outcome below.
            PaymentCarryOverStore.Clear();

            try
            {
                // The marker only ever moves paidness inside the event it was stamped in.
                if (marker.EventLocalId != (_eventManagement.CurrentEvent?.LocalId ?? -1))
                    return false;

                // Reloads the original from storage, so the check below uses the saved result code
                // rather than trusting the marker.
                var original = _session.Reload(marker.SessionLocalId);
                if (original is null) return false;

                // Only an original that was saved with one of the carry-over error values.
                if (!CarryOverErrorCodes.Contains(original.ResultCode)) return false;

                // Only what has not already been printed from the original.
                long printed = _printerService?.CountSessionPrint(original.LocalId) ?? 0;
                // Example: the marker says 3 prints were paid and 1 was printed from the original,
                // so 2 carry over; with 4 printed, Max clamps the value to 0.
                int unprintedPaid    = (int)Math.Max(0L, marker.PrintPaidCount - printed);

                // Returns false when neither the session price nor any unprinted print was paid;
                // the marker is already cleared either way.
                if (!marker.SessionPricePaid && unprintedPaid <= 0) return false;
                // Only reached when there is something to carry; every earlier return leaves
                // newSession unchanged.
                newSession.PaymentResults.SessionPricePaid   = marker.SessionPricePaid;
                newSession.PaymentResults.PrintPaidCount     = unprintedPaid;

                newSession.PaymentResults.FinishButtonClicked = true;

                return true;
            }
            catch (Exception)
            {
                // Any failure while reloading or counting prints means no carry-over, and the
                // marker stays cleared.
                return false;
            }
        }

        private bool IsPlatformProvider
        {
            get
            {
                // Read on every access, so a change to the PaymentProvider setting takes effect at
                // the next payment start.
                return GalriVio.Client.PaymentLibrary.Constants.PaymentProviders.IsGalriVio(
                    _settingsService.GetValue<string>("PaymentProvider"));
            }
        }

        // Cancels the reader action through the provider that started it.
        private async Task CancelReaderActionAsync(ReaderPaymentInFlight inFlight)
        {
            // A platform reader is cancelled by reader id alone. If no platform API is registered,
            // the cancel is skipped.
            if (inFlight.Platform)
            {
                if (_platformApi != null)
                {
                    await _platformApi.CancelReaderActionAsync(
                        new GalriVio.PaymentLibrary.Core.Models.Platform.PaymentTerminalCancelActionRequest
                        {
                            ReaderId = inFlight.ReaderId,
                        });
                }
                return;
            }
            // The direct path uses the Stripe credentials recorded when the reader payment
            // started.
            await _terminalService.CancelReaderActionAsync(
                inFlight.ReaderId, inFlight.AccessToken, inFlight.AccountId);
        }

        /// <summary>
        /// Prices come from the session's own options, converted to minor units for the currency. A
        /// line is added only when both its count and its unit price are positive, so the list can
        /// be empty.
        /// </summary>
        private static List<GalriVio.PaymentLibrary.Core.Models.Platform.PlatformPaymentItem> BuildPlatformItems(
            SessionResultEntity session, int printCount, int downloadCount, string currency)
        {
            var items = new List<GalriVio.PaymentLibrary.Core.Models.Platform.PlatformPaymentItem>();
            long printMinor = GalriVio.Client.PaymentLibrary.Helpers.StripeCurrencyHelper
                .ToMinorUnits((decimal)(session.PaymentOptions.PrintPrice ?? 0), currency);
            long downloadMinor = GalriVio.Client.PaymentLibrary.Helpers.StripeCurrencyHelper
                .ToMinorUnits((decimal)(session.PaymentOptions.SessionPrice ?? 0), currency);
            if (printCount > 0 && printMinor > 0)
                items.Add(new GalriVio.PaymentLibrary.Core.Models.Platform.PlatformPaymentItem
                {
                    Product = GalriVio.PaymentLibrary.Core.Enums.PlatformPaymentProduct.Print,
                    Quantity = printCount,
                    UnitAmountMinor = printMinor,
                });
            if (downloadCount > 0 && downloadMinor > 0)
                items.Add(new GalriVio.PaymentLibrary.Core.Models.Platform.PlatformPaymentItem
                {
                    Product = GalriVio.PaymentLibrary.Core.Enums.PlatformPaymentProduct.Download,
                    Quantity = downloadCount,
                    UnitAmountMinor = downloadMinor,
                });
            return items;
        }

        // Payment attempt number per session. The idempotency key holds the session,
        // the method, the counts and this number, so a retried start reuses its key
        // while a closed payment gets a fresh one.
        private readonly Dictionary<int, int> _platformAttempts = new();

        /// <summary>
        /// Example: cloud id "abc", QR, 2 prints, 1 download and no ended attempt give
        /// "abc:qr:2:1:0". A session with no cloud id uses "local", its LocalId and its
        /// generated-time ticks instead.
        /// </summary>
        private string PlatformIdempotencyKey(SessionResultEntity session, string method,
            int printCount, int downloadCount)
        {
            // A session with no entry starts at attempt 0, because TryGetValue leaves the out
            // value at its default.
            _platformAttempts.TryGetValue(session.LocalId, out int attempt);
            string sessionKey = !string.IsNullOrEmpty(session.CloudId)
                ? session.CloudId
                : $"local{session.LocalId}-{session.GeneratedTime.Ticks}";
            return $"{sessionKey}:{method}:{printCount}:{downloadCount}:{attempt}";
        }

        // Bumps the payment attempt number once a payment has ended unpaid.
        private void MarkPlatformAttemptEnded(SessionResultEntity session)
        {
            // After an unpaid end at attempt 0, the next start for the same counts builds a key
            // ending in ":1" instead of reusing the closed one.
            _platformAttempts.TryGetValue(session.LocalId, out int attempt);
            _platformAttempts[session.LocalId] = attempt + 1;
        }

        // Cancels a payment the other method left open after this one was paid,
        // so the session is not charged twice.
        private void CancelOtherPlatformPayment(string? paymentId, CancellationTokenSource? waiterCts, string reason)
        {
            // The local waiter is cancelled first, so its wait stops right away, even when no
            // server cancel follows.
            try { waiterCts?.Cancel(); } catch { }
            // With no platform API or no payment id there is nothing to cancel on the server.
            if (_platformApi == null || string.IsNullOrEmpty(paymentId)) return;
            Trace.WriteLine($"[PLATFORMPAY] {reason}: acik odeme {paymentId} iptal ediliyor (cift tahsilat korumasi)");
            // The server cancel runs in the background; a failure is only written to the trace.
            _ = Task.Run(async () =>
            {
                try
                {
                    await _platformApi.CancelPaymentAsync(
                        new GalriVio.PaymentLibrary.Core.Models.Platform.PaymentCancelRequest { PaymentId = paymentId });
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"[PLATFORMPAY] iptal edilemedi ({ex.GetType().Name})");
                }
            });
        }

        /// <summary>
        /// Known result codes map to fixed user texts. Any other code shows the server message, or
        /// a generic text when that message is blank.
        /// </summary>
        private static string PlatformErrorText(GalriVio.PaymentLibrary.Core.Models.Platform.PaymentResponseBase resp)
            => resp.ResultCode switch
            {
                GalriVio.PaymentLibrary.Core.Enums.PaymentResultCode.NotConfigured =>
                    "GalriVio payments are not active yet.",
                GalriVio.PaymentLibrary.Core.Enums.PaymentResultCode.UnsupportedCurrency =>
                    "This currency is not supported by GalriVio payments.",
                GalriVio.PaymentLibrary.Core.Enums.PaymentResultCode.InvalidAmount =>
                    "The payment amount is below the minimum for this currency.",
                GalriVio.PaymentLibrary.Core.Enums.PaymentResultCode.ReaderNotFound =>
                    "The card reader was not found. Please check the payment settings.",
                GalriVio.PaymentLibrary.Core.Enums.PaymentResultCode.ReaderOffline =>
                    "The card reader is offline.",
                _ => string.IsNullOrWhiteSpace(resp.Message) ? "The payment could not be started." : resp.Message,
            };

        // Counts only the features the session's pricing option charges for.
        private (int PrintCount, int DownloadCount) NormalizePaymentCounts(PaymentRequest request)
        {
            // With no current session or options the enum default is used. Example: PrintOnly
            // turns a request for 2 prints and 1 download into (2, 0).
            var option = CurrentSession?.PaymentOptions?.FeaturePricingOption ?? default;
            bool printActive = option == FeaturePricingOption.PrintOnly
                               || option == FeaturePricingOption.PrintDownload;
            bool downloadActive = option == FeaturePricingOption.DownloadOnly
                                  || option == FeaturePricingOption.PrintDownload;
            return (printActive ? request.PrintCount : 0, downloadActive ? request.DownloadCount : 0);
        }

        public async Task SetPaymentRequest(PaymentRequest paymentRequest)
        {
            // A non-empty manual secret key switches to manual mode: it becomes the access token
            // and no account id is passed. Otherwise the Connect token and the provider id are
            // used.
            var secretKey = _settingsService.GetValue<string>("StripeManual_SecretKey");
            bool isManual = !string.IsNullOrEmpty(secretKey);
            var accessToken = isManual ? secretKey : _settingsService.GetValue<string>("StripeConnect_AccessToken");
            var accountId = isManual ? null : _settingsService.GetValue<string>("PaymentProviderId");

            var session = CurrentSession;
            Stripe.Checkout.Session? paymentSession = null;
            string? platformPaymentId = null;
            string qrUrl;

            // The provider and the counts are fixed here, before any await, so a setting change
            // during the payment does not change its path.
            bool platform = IsPlatformProvider;
            var (printCount, downloadCount) = NormalizePaymentCounts(paymentRequest);

            try
            {
                // This check sits inside the try, so a missing session is reported through the
                // same error dialog and the method returns without throwing.
                if (session is null)
                {
                    throw new InvalidOperationException("Cannot set payment request: No active session. Please start a session first.");
                }

                // Example: a print price of 2.5 with 2 prints, plus a session price of 5 with 1
                // download, gives 10.0 before conversion to minor units. Only the direct path uses
                // amount; the platform path prices per item.
                decimal actualPrintTotalPrice = (decimal)(session.PaymentOptions.PrintPrice ?? 0) * printCount;
                decimal actualDownloadTotalPrice = (decimal)(session.PaymentOptions.SessionPrice ?? 0) * downloadCount;

                // Lowercase goes to the currency helper and the Stripe call; the platform requests
                // get it uppercased.
                string lowerCurrency = session.PaymentOptions.Currency?.ToLowerInvariant() ?? "usd";

                long amount = Client.PaymentLibrary.Helpers.StripeCurrencyHelper.ToMinorUnits(actualPrintTotalPrice + actualDownloadTotalPrice, lowerCurrency);

                if (platform)
                {
                    if (_platformApi is null)
                    {
                        throw new InvalidOperationException("GalriVio payments are not available in this app version");
                    }
                    // The session's own event cloud id is preferred, with the current event's id
                    // as the fallback. If both are empty the payment stops, because the checkout
                    // needs an event id.
                    var platformEventCloudId = session.EventCloudId;
                    if (string.IsNullOrEmpty(platformEventCloudId))
                    {
                        platformEventCloudId = _eventManagement.CurrentEvent?.CloudId ?? string.Empty;
                    }
                    if (string.IsNullOrEmpty(platformEventCloudId))
                    {
                        throw new InvalidOperationException("The event is not synced to the cloud yet");
                    }
                    // The "qr" method in the key keeps this checkout apart from a terminal payment
                    // with the same counts.
                    var createResponse = await _platformApi.CreateCheckoutAsync(
                        new GalriVio.PaymentLibrary.Core.Models.Platform.PaymentCheckoutCreateRequest
                        {
                            EventCloudId = platformEventCloudId,
                            SessionCloudId = session.CloudId ?? string.Empty,
                            Items = BuildPlatformItems(session, printCount, downloadCount, lowerCurrency),
                            Currency = lowerCurrency.ToUpperInvariant(),
                            IdempotencyKey = PlatformIdempotencyKey(session, "qr", printCount, downloadCount),
                        });
                    // A response missing either the QR URL or the payment id counts as a failure,
                    // even when Success is true.
                    if (!createResponse.Success || string.IsNullOrEmpty(createResponse.QrUrl)
                        || string.IsNullOrEmpty(createResponse.PaymentId))
                    {
                        throw new InvalidOperationException(PlatformErrorText(createResponse));
                    }
                    platformPaymentId = createResponse.PaymentId;
                    qrUrl = createResponse.QrUrl;
                    // Published so that a card payment paid in the meantime can find this checkout
                    // and cancel it.
                    _platformQrPaymentId = createResponse.PaymentId;
                    Trace.WriteLine($"[PLATFORMPAY] checkout acildi id={createResponse.PaymentId} tutar={createResponse.AmountMinor} {createResponse.Currency} qr={createResponse.QrUrl}");
                }
                else
                {
                    // Direct path: a Stripe Checkout session for the minor-unit amount, named by
                    // PaymentProductName, whose URL becomes the QR target.
                    paymentSession = _paymentService.CreatePaymentSession(amount, PaymentProductName, accessToken, accountId, lowerCurrency);
                    qrUrl = paymentSession.Url;
                }
            }
            catch (Exception ex)
            {
                // The dialog is not awaited. The method returns with no QR data, no flag change
                // and no new token.
                _ = _userNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Error,
                    $"{ex.Message}. Do you want to go to settings?", "Payment Link Create Error", "OK", null);
                return;
            }
            // Created only after a link exists, so a failed creation leaves the previous token in
            // ctsPayment.
            ctsPayment = new CancellationTokenSource();

            // Generate QR code
            QrData = GalriVio.Client.BarcodeLibrary.Services.BarcodeGenerator.GenerateQrPng(qrUrl, System.Drawing.Color.Black, System.Drawing.Color.White);
            QrUrl = qrUrl;

            // Saved before the wait. Every later exit except a vanished session clears this flag
            // again.
            session.PaymentResults.PaymentQrGenerated = true;
            _session.SavePaymentState(session, true);

            int timeoutSeconds = _settingsService.GetValue<int>("QrPaymentTimeoutSeconds");
            // A zero or negative timeout setting falls back to 60 seconds.
            if (timeoutSeconds <= 0)
            {
                timeoutSeconds = 60;
            }

            var paymentSessionResult = session;
            // A local copy, because another payment start can replace ctsPayment during the await;
            // this flow keeps checking its own token source.
            var paymentCts = ctsPayment;
            PaymentWaitResult paymentResult;
            if (platformPaymentId is not null)
            {
                // Registered so that a card payment paid during this wait can cancel it through
                // CancelOtherPlatformPayment.
                _platformQrCts = paymentCts;
                paymentResult = await PlatformPaymentWaiter.WaitAsync(_platformApi!, platformPaymentId,
                    TimeSpan.FromSeconds(timeoutSeconds), paymentCts.Token);
                // Cleared only if the id is still this checkout's, meaning neither a newer
                // checkout nor the card path has taken the field in the meantime.
                if (_platformQrPaymentId == platformPaymentId)
                {
                    _platformQrPaymentId = null;
                    _platformQrCts = null;
                }
                if (paymentResult.Paid)
                {
                    // The reader payment id is taken and the field cleared, then that payment is
                    // cancelled on the server with no local waiter to stop.
                    var pickedUpReaderId = _platformReaderPaymentId;
                    _platformReaderPaymentId = null;
                    CancelOtherPlatformPayment(pickedUpReaderId, null, "QR odendi");
                }
                if (!paymentResult.Paid)
                {
                    // Cancelled, timed out or expired: the checkout is cancelled on the
                    // server as well.
                    MarkPlatformAttemptEnded(session);
                    // Bumping the attempt makes the next start's key differ from this closed
                    // checkout. The id is copied for the background cancel, whose Paid reply is
                    // only logged.
                    var pid = platformPaymentId;
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            var cancelResp = await _platformApi!.CancelPaymentAsync(
                                new GalriVio.PaymentLibrary.Core.Models.Platform.PaymentCancelRequest { PaymentId = pid });
                            if (cancelResp.Status == GalriVio.PaymentLibrary.Core.Enums.PlatformPaymentStatus.Paid)
                            {
                                Trace.WriteLine($"[PLATFORMPAY] UYARI {pid} iptal edilemedi - odeme zaten alinmis (oturum kapanmisti)");
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine($"[PLATFORMPAY] iptal edilemedi ({ex.GetType().Name})");
                        }
                    });
                }
            }
            else
            {
                // The direct path waits on the Stripe checkout with the same token and timeout.
                paymentResult = await _paymentService.Payment(paymentSession!, paymentCts.Token, accessToken, accountId, timeoutSeconds);
            }
            // Reloaded so the result lands on the stored row as it is now, not on the snapshot
            // from before the wait. A session removed in the meantime ends the method with nothing
            // saved.
            paymentSessionResult = _session.Reload(paymentSessionResult.LocalId);
            if (paymentSessionResult is null)
            {
                return;
            }

            // Cancelled and unpaid: only the flag is cleared and saved, and ApplyPaymentResult is
            // skipped. An unpaid wait that ended without cancellation goes on and is applied as
            // unpaid.
            if (!paymentResult.Paid && paymentCts.IsCancellationRequested)
            {
                paymentSessionResult.PaymentResults.PaymentQrGenerated = false;
                _session.SavePaymentState(paymentSessionResult, false);
                return;
            }
            paymentSessionResult.PaymentResults.PaymentQrGenerated = false;

            if (paymentResult.Paid)
            {
                // A payment sets the session-price flag even when only prints were charged, and
                // adds the normalized print count to any prints already paid.
                paymentSessionResult.PaymentResults.SessionPricePaid = true;
                paymentSessionResult.PaymentResults.PrintPaidCount += printCount;
                SavePaidCarryOverMarker(paymentSessionResult);
                // A paid QR leg ends any reader payment still waiting, so the card is
                // not charged as well.
                if (_readerInFlight is { } inFlightQrCancel)
                {
                    // Here the reader cancel is awaited before the reader token is cancelled,
                    // unlike the fire-and-forget cancel in CancelPendingPayment.
                    try { await CancelReaderActionAsync(inFlightQrCancel); } catch (Exception) { }
                    try { inFlightQrCancel.Cts.Cancel(); } catch { }
                }
            }

            // Final store update with the paid flag, reached both for a payment and for an unpaid
            // wait that was not cancelled.
            _session.ApplyPaymentResult(paymentSessionResult, paymentResult.Paid);
        }

        /// <summary>
        /// Throws when no session is current, unlike SetPaymentRequest, which catches that case.
        /// Cancelling the token makes a running QR wait take its cancelled path.
        /// </summary>
        public void CancelPaymentRequest(PaymentRequest paymentRequest)
        {
            var session = CurrentSession;
            if (session is null)
            {
                throw new InvalidOperationException("Cannot cancel payment request: No active session.");
            }

            ctsPayment?.Cancel();
            session.PaymentResults.PaymentQrGenerated = false;
            _session.SavePaymentState(session, true);
        }

        public async Task SetReaderPaymentRequest(PaymentRequest paymentRequest)
        {
            // The platform provider is checked first. The rest of this method is the direct Stripe
            // Terminal path, which ignores the manual secret key.
            if (IsPlatformProvider)
            {
                await SetPlatformReaderPaymentRequest(paymentRequest);
                return;
            }

            var accessToken = _settingsService.GetValue<string>("StripeConnect_AccessToken");
            var accountId = _settingsService.GetValue<string>("PaymentProviderId");
            var readerId = _settingsService.GetValue<string>("StripeTerminalReaderId");

            var session = CurrentSession;
            if (session is null)
            {
                throw new InvalidOperationException("Cannot set payment request: No active session.");
            }

            // Missing configuration shows a dialog and returns before any token, in-flight record
            // or flag is set.
            if (string.IsNullOrEmpty(accessToken) || string.IsNullOrEmpty(accountId) || string.IsNullOrEmpty(readerId))
            {
                _ = _userNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Error,
                    "Card reader is not configured.", "Card Reader Payment Error", "OK", null);
                return;
            }

            var (printCount, downloadCount) = NormalizePaymentCounts(paymentRequest);
            decimal printTotalPrice = (decimal)(session.PaymentOptions.PrintPrice ?? 0) * printCount;
            decimal downloadTotalPrice = (decimal)(session.PaymentOptions.SessionPrice ?? 0) * downloadCount;
            string currency = session.PaymentOptions.Currency?.ToLowerInvariant() ?? "usd";
            long amount = Client.PaymentLibrary.Helpers.StripeCurrencyHelper.ToMinorUnits(printTotalPrice + downloadTotalPrice, currency);

            ctsPayment = new CancellationTokenSource();
            var readerCts = ctsPayment;               // captured before any await
            // Recorded before the intent is created, so CancelPendingPayment can abort the reader
            // at any point after this.
            _readerInFlight = new ReaderPaymentInFlight(readerId, accessToken, accountId, readerCts);

            int timeoutSeconds = _settingsService.GetValue<int>("QrPaymentTimeoutSeconds");
            if (timeoutSeconds <= 0)
            {
                timeoutSeconds = 60;
            }

            // The same pending flag as the QR flow marks a running reader payment.
            session.PaymentResults.PaymentQrGenerated = true;
            _session.SavePaymentState(session, true);

            Stripe.PaymentIntent paymentIntent;
            try
            {
                // The intent is created for the computed minor-unit amount and then sent to the
                // reader. If either step fails, the error is shown, the flag is cleared and the
                // method returns.
                paymentIntent = await _terminalService.CreateCardPresentPaymentIntentAsync(
                    amount, currency, PaymentProductName,
                    accessToken, accountId, readerCts.Token);

                await _terminalService.ProcessPaymentOnReaderAsync(
                    readerId, paymentIntent.Id, accessToken, accountId, readerCts.Token);
            }
            catch (Exception ex)
            {
                _ = _userNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Error,
                    $"{ex.Message}.", "Card Reader Payment Error", "OK", null);
                session.PaymentResults.PaymentQrGenerated = false;
                _session.SavePaymentState(session, true);
                return;
            }

            var paymentSessionResult = session;

            // Returns when the reader result arrives, when the timeout passes, or when readerCts
            // is cancelled by CancelPendingPayment, a paid QR leg or a timeout setting change.
            var paymentResult = await _terminalService.WaitForReaderPaymentAsync(
                readerId,
                paymentIntent.Id,
                TimeSpan.FromSeconds(timeoutSeconds),
                accessToken,
                accountId,
                readerCts.Token);

            // A declined or timed-out reader leg aborts the reader action so it does
            // not stay queued and block the next session.
            if (!paymentResult.Paid)
            {
                // Cancel failures are ignored; the status below decides only whether a dialog
                // appears.
                try { await _terminalService.CancelReaderActionAsync(readerId, accessToken, accountId); }
                catch (Exception) { }

                // A "canceled" result is an operator cancel and gets no dialog.
                if (paymentResult.Status != "canceled")
                {
                    // Example: status "timeout" shows the retry text, a null status shows the
                    // generic text, and any other status is shown as it is.
                    string message = paymentResult.Status == "timeout"
                        ? "Payment timed out. Please try again."
                        : paymentResult.Status ?? "Payment was not completed.";
                    _ = _userNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Error,
                        message, "Card Reader Payment Failed", "OK", null);
                }
            }

            // The same reload as the QR flow, but here a cancelled result is still applied as
            // unpaid, because there is no separate cancelled return.
            paymentSessionResult = _session.Reload(paymentSessionResult.LocalId);
            if (paymentSessionResult is null)
            {
                return;
            }
            paymentSessionResult.PaymentResults.PaymentQrGenerated = false;

            if (paymentResult.Paid)
            {
                paymentSessionResult.PaymentResults.SessionPricePaid = true;
                paymentSessionResult.PaymentResults.PrintPaidCount += printCount;
                SavePaidCarryOverMarker(paymentSessionResult);
            }

            _session.ApplyPaymentResult(paymentSessionResult, paymentResult.Paid);

            // Cleared only if no newer reader payment replaced the record during the waits.
            if (_readerInFlight?.Cts == readerCts)
            {
                _readerInFlight = null;
            }
        }

        /// <summary>
        /// Follows the direct reader flow, but one platform call creates and starts the payment.
        /// The reader is identified by id only, and the payment id is tracked in
        /// _platformReaderPaymentId for the double-charge guard.
        /// </summary>
        private async Task SetPlatformReaderPaymentRequest(PaymentRequest paymentRequest)
        {
            var readerId = _settingsService.GetValue<string>("StripeTerminalReaderId");
            var session = CurrentSession;
            if (session is null)
            {
                throw new InvalidOperationException("Cannot set payment request: No active session.");
            }
            if (_platformApi is null || string.IsNullOrEmpty(readerId))
            {
                _ = _userNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Error,
                    "Card reader is not configured.", "Card Reader Payment Error", "OK", null);
                return;
            }

            var (printCount, downloadCount) = NormalizePaymentCounts(paymentRequest);
            string currency = session.PaymentOptions.Currency?.ToLowerInvariant() ?? "usd";
            // Unlike the QR path, an empty event cloud id is not rejected here and is sent as it
            // is.
            string eventCloudId = !string.IsNullOrEmpty(session.EventCloudId)
                ? session.EventCloudId
                : _eventManagement.CurrentEvent?.CloudId ?? string.Empty;

            ctsPayment = new CancellationTokenSource();
            var readerCts = ctsPayment;
            // Empty token and account strings, since a platform reader cancel only uses ReaderId.
            _readerInFlight = new ReaderPaymentInFlight(readerId, string.Empty, string.Empty, readerCts, Platform: true);

            int timeoutSeconds = _settingsService.GetValue<int>("QrPaymentTimeoutSeconds");
            if (timeoutSeconds <= 0)
            {
                timeoutSeconds = 60;
            }

            session.PaymentResults.PaymentQrGenerated = true;
            _session.SavePaymentState(session, true);

            GalriVio.PaymentLibrary.Core.Models.Platform.PaymentTerminalProcessResponse resp;
            try
            {
                resp = await _platformApi.ProcessTerminalPaymentAsync(
                    new GalriVio.PaymentLibrary.Core.Models.Platform.PaymentTerminalProcessRequest
                    {
                        EventCloudId = eventCloudId,
                        SessionCloudId = session.CloudId ?? string.Empty,
                        Items = BuildPlatformItems(session, printCount, downloadCount, currency),
                        Currency = currency.ToUpperInvariant(),
                        ReaderId = readerId,
                        IdempotencyKey = PlatformIdempotencyKey(session, "terminal", printCount, downloadCount),
                    });
            }
            catch (Exception ex)
            {
                // A thrown exception becomes a response carrying only the message. Its empty
                // payment id sends it into the failure branch below.
                resp = new GalriVio.PaymentLibrary.Core.Models.Platform.PaymentTerminalProcessResponse { Message = ex.Message };
            }
            // Published only for a started payment, so a paid QR checkout can cancel it.
            if (resp.Success && !string.IsNullOrEmpty(resp.PaymentId))
            {
                _platformReaderPaymentId = resp.PaymentId;
            }

            // On failure the flag is cleared and the in-flight record is dropped if it is still
            // this one, so the reader is not seen as busy.
            if (!resp.Success || string.IsNullOrEmpty(resp.PaymentId))
            {
                Trace.WriteLine($"[PLATFORMPAY] okuyucu odemesi baslamadi: {resp.ResultCode} {resp.Message}");
                _ = _userNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Error,
                    PlatformErrorText(resp), "Card Reader Payment Error", "OK", null);
                session.PaymentResults.PaymentQrGenerated = false;
                _session.SavePaymentState(session, true);
                if (_readerInFlight?.Cts == readerCts) _readerInFlight = null;
                return;
            }

            var paymentResult = await PlatformPaymentWaiter.WaitAsync(
                _platformApi, resp.PaymentId, TimeSpan.FromSeconds(timeoutSeconds), readerCts.Token);
            // Cleared only if the QR flow has not already taken it.
            if (_platformReaderPaymentId == resp.PaymentId)
            {
                _platformReaderPaymentId = null;
            }

            // Paid by card: cancel the QR payment still open for this session.
            if (paymentResult.Paid)
            {
                // Taking both the id and the token lets the QR wait stop locally as well as on the
                // server.
                var pickedUpPaymentId = _platformQrPaymentId;
                var pickedUpCts = _platformQrCts;
                _platformQrPaymentId = null;
                _platformQrCts = null;
                CancelOtherPlatformPayment(pickedUpPaymentId, pickedUpCts, "kartla odendi");
            }

            if (!paymentResult.Paid)
            {
                // An unpaid end bumps the attempt and cancels this terminal payment on the server,
                // then also clears the reader action so it does not stay queued.
                MarkPlatformAttemptEnded(session);
                CancelOtherPlatformPayment(resp.PaymentId, null, "kart odemesi bitti");
                // Release the reader.
                try
                {
                    await _platformApi.CancelReaderActionAsync(
                        new GalriVio.PaymentLibrary.Core.Models.Platform.PaymentTerminalCancelActionRequest
                        {
                            ReaderId = readerId,
                        });
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"[PLATFORMPAY] okuyucu temizlenemedi ({ex.GetType().Name})");
                }
                // A "canceled" status gets no dialog, the same as in the direct reader path.
                if (paymentResult.Status != "canceled")
                {
                    string message = paymentResult.Status == "timeout"
                        ? "Payment timed out. Please try again."
                        : paymentResult.Status ?? "Payment was not completed.";
                    _ = _userNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Error,
                        message, "Card Reader Payment Failed", "OK", null);
                }
            }

            // Reloaded by the snapshot's LocalId, so a session removed during the wait ends the
            // method before anything is applied.
            var paymentSessionResult = _session.Reload(session.LocalId);
            if (paymentSessionResult is null)
            {
                return;
            }
            paymentSessionResult.PaymentResults.PaymentQrGenerated = false;

            if (paymentResult.Paid)
            {
                paymentSessionResult.PaymentResults.SessionPricePaid = true;
                paymentSessionResult.PaymentResults.PrintPaidCount += printCount;
                SavePaidCarryOverMarker(paymentSessionResult);
            }

            _session.ApplyPaymentResult(paymentSessionResult, paymentResult.Paid);

            // Cleared only if no newer reader payment replaced the record while this one was
            // waiting.
            if (_readerInFlight?.Cts == readerCts)
            {
                _readerInFlight = null;
            }
        }
    }
}
