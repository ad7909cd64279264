// Part of the API stand-in (ApiStandIn.cs): the account's defaults, e-mail and text messages (written to
// the outbox and the console), print records, payments, remote control, notifications (Notifications.cs),
// telemetry and lead badges (LeadBadges.cs). Payments are billing: a checkout is made and stays awaiting
// payment until it expires or is cancelled.
// Services outside the product's API (DNS checks of a domain, card readers) answer that none is here.
using System.Text.Json.Nodes;

namespace ApiServer;

internal static class ServiceEndpoints
{
    private const int UserDataOk = 2;
    // 101 EmailResultCode: the e-mail library reads a mail the API accepted (it sends it from its queue) as
    // EmailSuccessfullyQueued (027 EmailService's sent dialog) and MediaProcessingSuccess (066's test send), one
    // value; the envelope answers the same code.
    private const int EmailQueued = 4;
    private const int SmsOk = 1;
    private const int PrintOk = 1;
    private const int PrintResultNotFound = 9;
    private const int PaymentOk = 0;
    private const int PaymentNotFound = 4;
    private const int ReaderNotFound = 5;
    private const int InvalidRegistrationCode = 9;
    private const int NotSandbox = 10;
    private const int RemoteOk = 0;
    private const int FeatureDisabled = 4;
    private const int KioskNotFound = 5;
    private const int CaptureOk = 1;
    private const int AwaitingPayment = 0;
    private const int Paid = 2;
    private const int Expired = 3;
    private const int Canceled = 4;

    public static void Map(Routes r, Store store)
    {
        // The account's defaults and credits (059).
        r.Add("userdata/defaultsettings/get", c =>
        {
            var defaults = Defaults(store, c);
            return Answer.Ok(UserDataOk, new JsonObject
            {
                ["settings"] = defaults["settings"]!.DeepClone(),
                ["accountSettings"] = defaults["accountSettings"]!.DeepClone(),
                ["versionNumber"] = (long?)defaults["versionNumber"] ?? 0,
            });
        });
        r.Add("userdata/defaultsettings/save", c =>
        {
            var defaults = Defaults(store, c);
            defaults["settings"] = c.Body["settings"]?.DeepClone() ?? new JsonArray();
            defaults["versionNumber"] = ((long?)defaults["versionNumber"] ?? 0) + 1;
            store.Put(c.User, "defaults", DefaultsId(c), defaults);
            return Answer.Ok(UserDataOk, new JsonObject { ["versionNumber"] = (long)defaults["versionNumber"]!, ["problems"] = new JsonArray() });
        });
        r.Add("userdata/defaultsettings/account/set", c =>
        {
            var defaults = Defaults(store, c);
            var settings = defaults["accountSettings"]!.AsArray();
            string? key = (string?)c.Body["key"];
            settings.Where(s => (string?)s?["key"] == key).ToList().ForEach(s => settings.Remove(s));
            settings.Add(new JsonObject { ["key"] = key, ["value"] = (string?)c.Body["value"] });
            store.Put(c.User, "defaults", DefaultsId(c), defaults);
            return Answer.Ok(UserDataOk);
        });
        r.Add("userdata/getaicredits", c => Answer.Ok(UserDataOk, new JsonObject { ["creditsCount"] = 0 }));
        r.Add("userdata/geteventcreditspend", c => Answer.Ok(UserDataOk, new JsonObject { ["items"] = new JsonObject() }));
        r.Add("userdata/versions", c => Answer.Ok(UserDataOk, new JsonObject { ["collections"] = new JsonObject() }));
        r.Add("userdata/putappcrashlog", c =>
        {
            store.Put(c.User, "crashlog", Store.NewId(), c.Body["appCrashLog"] as JsonObject ?? new JsonObject());
            return Answer.Ok(UserDataOk);
        });
        // Checking a domain's DNS and certificate is outside this machine: it is never verified here.
        r.Add("userdata/verifywhitelabeldomain", c => Answer.Ok(UserDataOk, new JsonObject
        {
            ["verificationStatus"] = 0,
            ["sslValidationRecords"] = new JsonArray(),
            ["lastCheckedAtUtc"] = Store.Date(DateTime.UtcNow),
        }));

        // E-mail and text messages the product's API would send (027, 049).
        r.Add("email/sendemail", c =>
        {
            var result = (JsonObject)c.Body.DeepClone();
            var request = c.Body["request"];
            // The template's tokens are filled as the product's API fills them: the media shown, and its link.
            string link = MediaLink(store, c, (string?)c.Body["selectedMediaCloudId"]);
            string html = ((string?)request?["htmlContent"] ?? "").Replace("{{media}}", $"<img src=\"{link}\">").Replace("{{cloud_link}}", link);
            store.Send("mail", (string?)request?["toEmailAddress"] ?? "", $"From: {(string?)request?["senderName"]} <{(string?)request?["senderEmailAddress"]}>\n"
                + $"Subject: {(string?)request?["emailSubject"]}\n{html}\n"
                + $"Media: {link}");
            if (string.IsNullOrEmpty((string?)result["cloudId"])) result["cloudId"] = Store.NewId();
            result["resultCode"] = EmailQueued;
            return Answer.Ok(EmailQueued, new JsonObject { ["result"] = result });
        });
        r.Add("sms/sendsms", c =>
        {
            var result = (JsonObject)c.Body.DeepClone();
            var request = c.Body["request"];
            // The text's link token becomes the link to the session's last media.
            var medias = store.Get(c.User, RecordEndpoints.Session.Kind, (string?)c.Body["sessionResultCloudId"])?["resultMedias"] as JsonArray;
            string link = MediaLink(store, c, (string?)medias?.LastOrDefault()?["cloudId"]);
            store.Send("sms", (string?)request?["toPhoneNumber"] ?? "", $"From: {(string?)request?["senderPhoneNumber"]} (account {(string?)request?["accountSid"]})\n"
                + ((string?)request?["message"] ?? "").Replace("{{cloud_link}}", link));
            if (string.IsNullOrEmpty((string?)result["cloudId"])) result["cloudId"] = Store.NewId();
            result["resultCode"] = SmsOk;
            return Answer.Ok(SmsOk, new JsonObject { ["result"] = result });
        });

        // Print records (046): kept per user; no other print station is online.
        r.Add("print/generateresult", c => SavePrint(store, c));
        r.Add("print/updateresult", c => SavePrint(store, c));
        r.Add("print/getresult", c => store.Get(c.User, "print", (string?)c.Body["printResultCloudId"]) is JsonObject print
            ? Answer.Ok(PrintOk, new JsonObject { ["result"] = print })
            : Answer.Fail(404, PrintResultNotFound, "Print result not found."));
        r.Add("print/getonlinestationlist", c => Answer.Ok(PrintOk, new JsonObject { ["printerDevices"] = new JsonArray() }));
        r.Add("print/getonlinejob", c => Answer.Ok(PrintOk, new JsonObject { ["printJobs"] = new JsonArray() }));

        // Payments (111): a checkout is made and stays awaiting payment; no card reader is here.
        r.Add("payments/config", c => Answer.Ok(PaymentOk, new JsonObject
        {
            ["enabled"] = true,
            ["currencies"] = new JsonArray(new JsonObject { ["code"] = "usd", ["minAmountMinor"] = 50 }, new JsonObject { ["code"] = "eur", ["minAmountMinor"] = 50 }),
            ["commissionPercent"] = 0,
        }));
        r.Add("payments/checkout/create", c =>
        {
            long amount = (c.Body["items"] as JsonArray ?? new JsonArray()).OfType<JsonObject>()
                .Sum(i => ((long?)i["unitAmountMinor"] ?? 0) * ((int?)i["quantity"] ?? 1));
            var payment = new JsonObject
            {
                ["paymentId"] = Store.NewId(),
                ["items"] = c.Body["items"]?.DeepClone() ?? new JsonArray(),
                ["currency"] = (string?)c.Body["currency"],
                ["sessionCloudId"] = (string?)c.Body["sessionCloudId"],
                ["status"] = AwaitingPayment,
                ["amountMinor"] = amount,
                ["expiresAtUtc"] = Store.Date(DateTime.UtcNow.AddMinutes(15)),
            };
            store.Put(c.User, "payment", (string)payment["paymentId"]!, payment);
            return Answer.Ok(PaymentOk, new JsonObject
            {
                ["paymentId"] = (string)payment["paymentId"]!,
                ["status"] = AwaitingPayment,
                ["qrUrl"] = c.BaseUrl + "pages/checkout/" + (string)payment["paymentId"]!,
                ["expiresAtUtc"] = (string?)payment["expiresAtUtc"],
                ["amountMinor"] = amount,
                ["currency"] = (string?)c.Body["currency"],
            });
        });
        r.Add("payments/status", c =>
        {
            var payments = store.All(c.User, "payment").Where(p => (string?)p["paymentId"] == (string?)c.Body["paymentId"]
                || (c.Body["paymentId"] is null && (string?)p["sessionCloudId"] == (string?)c.Body["sessionCloudId"]))
                .Select(p => Expire(store, c.User, p));
            return Answer.Ok(PaymentOk, new JsonObject { ["payments"] = new JsonArray(payments.Select(p => (JsonNode)p).ToArray()) });
        });
        r.Add("payments/cancel", c =>
        {
            if (store.Get(c.User, "payment", (string?)c.Body["paymentId"]) is not JsonObject payment)
                return Answer.Fail(404, PaymentNotFound, "Payment not found.");
            if ((int?)Expire(store, c.User, payment)["status"] == AwaitingPayment)
            {
                payment["status"] = Canceled;
                store.Put(c.User, "payment", (string)payment["paymentId"]!, payment);
            }
            return Answer.Ok(PaymentOk, new JsonObject { ["paymentId"] = (string?)payment["paymentId"], ["status"] = (int?)payment["status"] });
        });
        r.Add("payments/terminal/readers/list", c => Answer.Ok(PaymentOk, new JsonObject { ["readers"] = new JsonArray() }));
        r.Add("payments/terminal/readers/register", c => Answer.Fail(400, InvalidRegistrationCode, "No card reader can be registered here."));
        r.Add("payments/terminal/process", c => Answer.Fail(404, ReaderNotFound, "No card reader is here."));
        r.Add("payments/terminal/cancel-action", c => Answer.Fail(404, ReaderNotFound, "No card reader is here."));
        // This always fails with NotSandbox. Stripe's test helper for simulated readers, in test
        // mode, presents a test card to the reader so that the pending payment can go ahead. Here
        // no reader exists, so no card is ever presented, in test mode or otherwise.
        r.Add("payments/terminal/test/present", c => Answer.Fail(400, NotSandbox, "No card reader is here."));
        // Stripe Connect is the processor's own sign-in: its page says it is not here, and no code is valid.
        r.Add("stripe/connect/authorize-url", c => Answer.Ok(PaymentOk, new JsonObject { ["url"] = c.BaseUrl + "pages/stripe-connect" }));
        // This fails on every call and reads nothing from the body. In Stripe Connect's OAuth
        // flow, a valid authorization code is exchanged for the connected account's credentials,
        // which include its stripe_user_id. Here no account is ever connected.
        r.Add("stripe/connect/exchange-token", c => Answer.Fail(400, null, "Stripe Connect is not available here."));
        // The stripeUserId that was sent is echoed back and nothing else happens. Stripe's OAuth
        // deauthorize disconnects that account from the platform, and here no such link exists to
        // remove.
        r.Add("stripe/connect/deauthorize", c => Answer.Ok(PaymentOk, new JsonObject { ["stripeUserId"] = (string?)c.Body["stripeUserId"] }));
        r.Add("stripe/test-connection", c => Answer.Fail(400, null, "Stripe Connect is not available here."));

        // Remote control (040): kiosk channels, guest tickets and links to the pages of each role.
        r.Add("remote/kiosk/register", c =>
        {
            var channel = new JsonObject
            {
                ["kioskChannelId"] = Store.NewId(),
                ["eventCloudId"] = (string?)c.Body["eventCloudId"],
                ["operatorEnabled"] = (bool?)c.Body["operatorEnabled"] ?? false,
                ["guestEnabled"] = (bool?)c.Body["guestEnabled"] ?? false,
                ["sharedUploadEnabled"] = (bool?)c.Body["sharedUploadEnabled"] ?? false,
            };
            store.Put(c.User, "kiosk", (string)channel["kioskChannelId"]!, channel);
            var answer = (JsonObject)channel.DeepClone();
            answer["hubUrl"] = c.BaseUrl + "hubs/remote";
            return Answer.Ok(RemoteOk, answer);
        });
        r.Add("remote/kiosk/unregister", c =>
        {
            store.Remove(c.User, "kiosk", (string?)c.Body["kioskChannelId"] ?? "");
            return Answer.Ok(RemoteOk);
        });
        r.Add("remote/guest/ticket", c =>
        {
            if (store.Get(c.User, "kiosk", (string?)c.Body["kioskChannelId"]) is null)
                return Answer.Fail(404, KioskNotFound, "Kiosk channel not found.");
            var ticket = new JsonObject
            {
                ["ticketId"] = Store.NewId(),
                ["eventCloudId"] = (string?)c.Body["eventCloudId"],
                ["kioskChannelId"] = (string?)c.Body["kioskChannelId"],
                ["sessionCloudId"] = (string?)c.Body["sessionCloudId"],
                ["expiresAtUtc"] = Store.Date(DateTime.UtcNow.AddMinutes(30)),
                ["allowedMedia"] = 3,
                ["maxVideoSeconds"] = 30,
                ["maxPhotoBytes"] = 20L * 1024 * 1024,
                ["maxVideoBytes"] = 200L * 1024 * 1024,
                ["maxFiles"] = 10,
            };
            store.Put(c.User, "ticket", (string)ticket["ticketId"]!, ticket);
            var answer = (JsonObject)ticket.DeepClone();
            answer["guestUrl"] = c.BaseUrl + "pages/guest/" + (string)ticket["ticketId"]!;
            return Answer.Ok(RemoteOk, answer);
        });
        r.Add("remote/guest/ticket/revoke", c =>
        {
            store.Remove(c.User, "ticket", (string?)c.Body["ticketId"] ?? "");
            return Answer.Ok(RemoteOk);
        });
        // A channel registered without operator control has no operator link.
        r.Add("remote/operator/link", c => Channel(store, c) is not JsonObject channel
            ? Answer.Fail(404, KioskNotFound, "Kiosk channel not found.")
            : (bool?)channel["operatorEnabled"] != true
                ? Answer.Fail(400, FeatureDisabled, "Operator control is off for this kiosk.")
                : Answer.Ok(RemoteOk, new JsonObject { ["operatorUrl"] = c.BaseUrl + "pages/operator/" + (string)channel["kioskChannelId"]!, ["operatorEnabled"] = true }));
        r.Add("remote/shared/link", c => Channel(store, c) is JsonObject channel
            ? Answer.Ok(RemoteOk, new JsonObject
            {
                ["sharedUploadUrl"] = c.BaseUrl + "pages/shared/" + (string)channel["kioskChannelId"]!,
                ["expiresAtUtc"] = Store.Date(DateTime.UtcNow.AddHours(12)),
                ["refreshAfterUtc"] = Store.Date(DateTime.UtcNow.AddHours(6)),
                ["sharedUploadEnabled"] = (bool?)channel["sharedUploadEnabled"],
            })
            : Answer.Fail(404, KioskNotFound, "Kiosk channel not found."));
        r.Add("remote/shared/info", c => Channel(store, c) is JsonObject channel
            ? Answer.Ok(RemoteOk, new JsonObject { ["sharedUploadEnabled"] = (bool?)channel["sharedUploadEnabled"], ["kioskOnline"] = RemoteHub.IsOnline((string)channel["kioskChannelId"]!), ["allowedMedia"] = 3 })
            : Answer.Fail(404, KioskNotFound, "Kiosk channel not found."));

        Notifications.Map(r, store);

        r.Add("telemetry/funnelevent", c => Answer.Ok(0, new JsonObject { ["recorded"] = true }));
        r.Add("leadbadge/resolve", c => LeadBadges.Resolve(store, c));
        // Camera-setting suggestions come from a language model: none runs here, so there are no suggestions.
        r.Add("capture/analyze-settings", c => Answer.Ok(CaptureOk, new JsonObject { ["suggestions"] = new JsonObject(), ["overallReasoning"] = "" }));
    }

    /// <summary>Marks a checkout paid (a test's own call; see ApiStandIn.MarkPaymentPaidForTest).</summary>
    public static void MarkPaid(Store store, string paymentId)
    {
        if (store.Find("payment", paymentId) is not { } found) return;
        var (userId, payment) = found;
        // Only a checkout still awaiting payment can be paid: not one that expired or was cancelled.
        if ((int?)Expire(store, userId, payment)["status"] != AwaitingPayment) return;
        payment["status"] = Paid;
        payment["paidAtUtc"] = Store.Date(DateTime.UtcNow);
        store.Put(userId, "payment", paymentId, payment);
    }

    /// <summary>A checkout still awaiting payment past its expiry time is expired (and stored so).</summary>
    private static JsonObject Expire(Store store, string userId, JsonObject payment)
    {
        if ((int?)payment["status"] == AwaitingPayment && DateTime.Parse((string)payment["expiresAtUtc"]!, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal) < DateTime.UtcNow)
        {
            payment["status"] = Expired;
            store.Put(userId, "payment", (string)payment["paymentId"]!, payment);
        }
        return payment;
    }

    private static string DefaultsId(Call c) => string.Concat(((string?)c.Body["appIdentifier"] ?? "app").Where(char.IsLetterOrDigit));

    private static JsonObject Defaults(Store store, Call c)
        => store.Get(c.User, "defaults", DefaultsId(c)) ?? new JsonObject { ["settings"] = new JsonArray(), ["accountSettings"] = new JsonArray(), ["versionNumber"] = 0L };

    private static JsonObject? Channel(Store store, Call c) => store.Get(c.User, "kiosk", (string?)c.Body["kioskChannelId"]);

    private static string MediaLink(Store store, Call c, string? cloudId)
        => MediaEndpoints.Dto(store, c.User, cloudId) is JsonObject media ? (string?)media["streamUrl"] ?? "" : "(none)";

    private static Answer SavePrint(Store store, Call c)
    {
        if (c.Body["printResultData"] is not JsonObject print)
            return Answer.Fail(400, 2, "The request has no printResultData.");
        print = (JsonObject)print.DeepClone();
        if (string.IsNullOrEmpty((string?)print["cloudId"])) print["cloudId"] = Store.NewId();
        store.Put(c.User, "print", (string)print["cloudId"]!, print);
        return Answer.Ok(PrintOk, new JsonObject { ["result"] = print });
    }
}
