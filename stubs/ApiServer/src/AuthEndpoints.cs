// Part of the API stand-in (ApiStandIn.cs): sign-in (auth/*) and the application's information (app/*).
// The e-mail code is the way in; the browser sign-in is a sign-in service and stays a plain stand-in.
// The account has no plan, no subscription, no trial and no add-ons: every session answer says the
// paywall is required, and nothing here grants a plan.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace ApiServer;

internal static class AuthEndpoints
{
    /// <summary>
    /// AuthResultCode has no success member and its 0-6 ask the client to log out or refresh, so a
    /// success carries a code outside them.
    /// </summary>
    private const int AuthOk = -1;
    private const int AppInfoOk = 1;
    private const int CodeAttempts = 5;
    private static readonly TimeSpan CodeLifetime = TimeSpan.FromMinutes(10);

    private sealed class PendingCode
    {
        public required string Code { get; init; }
        public required DateTime ExpiresAt { get; init; }
        public int AttemptsLeft { get; set; } = CodeAttempts;
    }

    public static void Map(Routes routes, Store store, string minimumSupportedVersion)
    {
        var codes = new ConcurrentDictionary<string, PendingCode>(StringComparer.OrdinalIgnoreCase);

        routes.Add("auth/sendotp", c =>
        {
            string email = (string?)c.Body["email"] ?? "";
            if (!email.Contains('@'))
                return Answer.Fail(400, null, "Enter a valid e-mail address.");
            string code = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");
            codes[email.Trim()] = new PendingCode { Code = code, ExpiresAt = DateTime.UtcNow + CodeLifetime };
            store.Send("mail", email.Trim(), $"Subject: Your sign-in code\nYour sign-in code is {code}. It is valid for {CodeLifetime.TotalMinutes:0} minutes.");
            return Answer.Ok(AuthOk);
        }, anonymous: true);

        routes.Add("auth/verifyotp", c =>
        {
            string email = ((string?)c.Body["email"] ?? "").Trim();
            string code = ((string?)c.Body["code"] ?? "").Trim();
            if (!codes.TryGetValue(email, out var pending) || pending.ExpiresAt < DateTime.UtcNow || pending.AttemptsLeft <= 0)
                return Answer.Fail(400, null, "No valid code for this address: ask for a new one.", new JsonObject { ["remainingAttempts"] = 0 });
            if (!CryptographicOperations.FixedTimeEquals(System.Text.Encoding.ASCII.GetBytes(pending.Code), System.Text.Encoding.ASCII.GetBytes(code)))
            {
                pending.AttemptsLeft--;
                // No message: the page shows its own text with the attempts left.
                return Answer.Fail(400, null, "", new JsonObject { ["remainingAttempts"] = pending.AttemptsLeft });
            }
            codes.TryRemove(email, out _);
            var (userId, isNew) = store.UserOfEmail(email);
            return Answer.Ok(AuthOk, Session(store, userId, store.OpenSession(userId), isNew));
        }, anonymous: true);

        routes.Add("auth/refreshtoken", c =>
        {
            string? userId = store.CloseSession(refreshToken: (string?)c.Body["refreshToken"] ?? "");
            if (userId is null)
                return Answer.Fail(401, null, "The session has ended: sign in again.");
            return Answer.Ok(AuthOk, Session(store, userId, store.OpenSession(userId), isNew: false));
        }, anonymous: true);

        routes.Add("auth/userinfo", c => Answer.Ok(AuthOk, Session(store, c.User, null, isNew: false)));
        routes.Add("auth/statuscheck", c => Answer.Ok(AuthOk, new JsonObject { ["appInfoVersion"] = AppInfoVersion(minimumSupportedVersion) }));
        routes.Add("auth/logout", c =>
        {
            store.CloseSession(accessToken: c.Request.Headers["AccessToken"].ToString());
            return Answer.Ok(AuthOk);
        });
        routes.Add("auth/pushtoken", c => Answer.Ok(AuthOk));

        // Pages of the product's web site: the stand-in serves a page saying that nothing is sold here.
        routes.Add("auth/subscriptionpaywallurl", c => Answer.Ok(AuthOk, new JsonObject { ["paywallUrl"] = c.BaseUrl + "pages/paywall" }));
        routes.Add("auth/creditspaywallurl", c => Answer.Ok(AuthOk, new JsonObject { ["paywallUrl"] = c.BaseUrl + "pages/paywall" }));
        routes.Add("auth/managesubscriptionurl", c => Answer.Ok(AuthOk, new JsonObject { ["paywallUrl"] = c.BaseUrl + "pages/paywall" }));
        routes.Add("auth/signedlink", c => Answer.Ok(AuthOk, new JsonObject { ["url"] = c.BaseUrl + "pages/link/" + Uri.EscapeDataString((string?)c.Body["target"] ?? "") }));

        // The browser sign-in: its page says to use the e-mail code, and no browser code is ever valid.
        routes.Add("auth/oauthinit", c => Answer.Ok(AuthOk, new JsonObject { ["authorizeUrl"] = c.BaseUrl + "pages/sign-in" }), anonymous: true);
        routes.Add("auth/oauthtoken", c => Answer.Fail(400, null, "Browser sign-in is not available here: sign in with an e-mail code."), anonymous: true);

        routes.Add("app/getappinfo", c => Answer.Ok(AppInfoOk, new JsonObject
        {
            // ApplicationInformationDTO reads PascalCase names.
            ["applicationInfo"] = new JsonObject
            {
                ["Name"] = "GalriVio Photo Booth",
                ["DisplayName"] = "GalriVio Photo Booth",
                ["Description"] = "The photo booth (API stand-in)",
                ["LatestVersion"] = minimumSupportedVersion,
                ["MinimumSupportedVersion"] = minimumSupportedVersion,
                ["AppIconUrl"] = c.BaseUrl + "app-icon.png",
                ["ProductCards"] = new JsonArray(),
            },
            ["appInfoVersion"] = AppInfoVersion(minimumSupportedVersion),
        }), anonymous: true);
        routes.Add("app/getchangelog", c => Answer.Ok(AppInfoOk, new JsonObject
        {
            ["currentVersion"] = minimumSupportedVersion,
            ["latestVersion"] = minimumSupportedVersion,
            ["releases"] = new JsonArray(),
        }), anonymous: true);
    }

    private static string AppInfoVersion(string minimumSupportedVersion) => "1-" + minimumSupportedVersion;

    /// <summary>
    /// A session answer: the tokens when a session was opened (none on user info), the user, and the
    /// licence, which is none at all: no plan, no subscription, no trial, no add-ons, the paywall required.
    /// </summary>
    private static JsonObject Session(Store store, string userId, (string AccessToken, string RefreshToken, DateTime ExpiresAt)? session, bool isNew)
    {
        var answer = new JsonObject
        {
            ["user"] = new JsonObject { ["id"] = userId },
            ["email"] = store.EmailOfUser(userId),
            ["isNewUser"] = isNew,
            ["paywallRequired"] = true,
            ["credits"] = 0,
        };
        if (session is { } s)
        {
            answer["accessToken"] = s.AccessToken;
            answer["refreshToken"] = s.RefreshToken;
            answer["expiresAt"] = Store.Date(s.ExpiresAt);
        }
        return answer;
    }
}
