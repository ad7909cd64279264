// Stands in for the product's API, the back end that the program reaches at its API hosts (045
// PhotoBoothServiceExtension's ApiHost and ApiBackupHost) and that can't be had here. It serves, at the
// root of a loopback address, the endpoints the program calls (shared/API.md): every call a POST of
// camelCase JSON with the AccessToken header, answered in the envelope the client reads (success,
// statusCode 200, the calling library's own success resultCode). Sign-in is by e-mail code; the
// account has no plan, no subscription, no trial and no add-ons, so the paywall is always required.
// Records are kept per user with version numbers, uploads as files served back at their streamUrl,
// AI jobs complete at once with their input media as the result (no model runs), and the mail and
// text messages it would send go to its outbox folder and its console. Payments stay unpaid. Twilio's
// API, which the SMS settings call for an account, stands in beside it (Twilio.cs).
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace ApiServer;

/// <summary>The stand-in server: <see cref="Create"/> builds it, the program's Main or a test starts it.</summary>
public static class ApiStandIn
{
    /// <summary>
    /// Builds the server for <paramref name="url"/> (a loopback address; port 0 takes a free one, read
    /// back from <c>app.Urls</c> once started), keeping its data under <paramref name="dataFolder"/>.
    /// <paramref name="minimumSupportedVersion"/> is what app/getappinfo answers as the minimum version.
    /// </summary>
    public static WebApplication Create(string url, string dataFolder, string? minimumSupportedVersion = null)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(url);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.AddSignalR();
        var store = new Store(dataFolder);
        builder.Services.AddSingleton(store);
        var app = builder.Build();

        var routes = new Routes();
        AuthEndpoints.Map(routes, store, minimumSupportedVersion ?? "");
        RecordEndpoints.Map(routes, store);
        MediaEndpoints.Map(routes, store);
        JobEndpoints.Map(routes, store);
        ServiceEndpoints.Map(routes, store);
        GuestEndpoints.Map(routes, store, app.Services.GetRequiredService<Microsoft.AspNetCore.SignalR.IHubContext<RemoteHub>>());

        app.MapGet("/", () => Results.Text("API stand-in: the product's API on this machine.\n"));
        MediaEndpoints.MapDownloads(app, store);
        Twilio.Map(app, store);
        app.MapGet("/pages/{**what}", (string what) => Results.Content(Pages.For(what), "text/html"));
        app.MapHub<RemoteHub>("/hubs/remote");
        app.MapPost("/{**path}", (HttpContext http, string path) => routes.DispatchAsync(http, path, store));
        return app;
    }

    /// <summary>Posts a notification to the user's account (Notifications.cs); returns its id.</summary>
    public static string Notify(WebApplication app, string userId, string title, string body)
        => Notifications.Post(app.Services.GetRequiredService<Store>(), userId, title, body);

    /// <summary>Marks a checkout paid. Billing stays unpaid otherwise: only a test's own call comes here.</summary>
    public static void MarkPaymentPaidForTest(WebApplication app, string paymentId)
        => ServiceEndpoints.MarkPaid(app.Services.GetRequiredService<Store>(), paymentId);
}

/// <summary>One call as a handler sees it.</summary>
internal sealed class Call
{
    public required JsonObject Body { get; init; }
    public required string? UserId { get; init; }
    /// <summary>The address this server was reached at, ending in '/': handed-out URLs start with it.</summary>
    public required string BaseUrl { get; init; }
    public required HttpRequest Request { get; init; }
    public IFormCollection? Form { get; init; }
    public string User => UserId!;
}

/// <summary>An answer: the HTTP status and the JSON body.</summary>
internal sealed record Answer(int Status, JsonObject Body)
{
    /// <summary>The success envelope the client reads: success, statusCode 200, the library's result code, the payload.</summary>
    public static Answer Ok(int resultCode, JsonObject? payload = null)
    {
        var body = new JsonObject { ["success"] = true, ["statusCode"] = 200, ["message"] = "", ["resultCode"] = resultCode };
        Merge(body, payload);
        return new Answer(200, body);
    }

    /// <summary>A refusal with its HTTP status; the client reads resultCode and message from the body.</summary>
    public static Answer Fail(int status, int? resultCode, string message, JsonObject? payload = null)
    {
        var body = new JsonObject { ["success"] = false, ["statusCode"] = status, ["message"] = message };
        if (resultCode is int code) body["resultCode"] = code;
        Merge(body, payload);
        return new Answer(status, body);
    }

    private static void Merge(JsonObject body, JsonObject? payload)
    {
        if (payload is null) return;
        foreach (var (key, value) in payload.ToList())
        {
            payload.Remove(key);
            body[key] = value;
        }
    }
}

/// <summary>The POST endpoints by path, with whether they need a signed-in user.</summary>
internal sealed class Routes
{
    private readonly Dictionary<string, (Func<Call, Answer> Handler, bool Anonymous)> _routes = new(StringComparer.OrdinalIgnoreCase);

    public void Add(string path, Func<Call, Answer> handler, bool anonymous = false)
        => _routes[path.TrimStart('/')] = (handler, anonymous);

    public async Task<IResult> DispatchAsync(HttpContext http, string path, Store store)
    {
        if (!_routes.TryGetValue(path, out var route))
            return Json(Answer.Fail(404, null, $"The stand-in has no endpoint {path}."));

        string? userId = store.UserOfToken(http.Request.Headers["AccessToken"].ToString());
        if (!route.Anonymous && userId is null)
            return Json(Answer.Fail(401, null, "Sign in first: the access token is missing or no longer valid."));

        IFormCollection? form = null;
        JsonObject body = new();
        if (http.Request.HasFormContentType)
            form = await http.Request.ReadFormAsync();
        else
        {
            string text = await new StreamReader(http.Request.Body).ReadToEndAsync();
            try
            {
                if (!string.IsNullOrWhiteSpace(text))
                    body = JsonNode.Parse(text, new JsonNodeOptions { PropertyNameCaseInsensitive = true }) as JsonObject ?? new JsonObject();
            }
            catch (System.Text.Json.JsonException)
            {
                return Json(Answer.Fail(400, null, "The body is not JSON."));
            }
        }

        var call = new Call
        {
            Body = body,
            UserId = userId,
            BaseUrl = $"{http.Request.Scheme}://{http.Request.Host}/",
            Request = http.Request,
            Form = form,
        };
        return Json(route.Handler(call));
    }

    private static IResult Json(Answer answer) => Results.Content(answer.Body.ToJsonString(), "application/json", statusCode: answer.Status);
}
