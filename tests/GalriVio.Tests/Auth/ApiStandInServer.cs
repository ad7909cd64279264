using ApiServer;
using Microsoft.AspNetCore.Builder;

namespace GalriVio.Tests.Auth;

/// <summary>
/// The API stand-in (stubs/ApiServer) started in this process on a free loopback port, with the
/// program's API host and connectivity settings pointed at it until it is disposed.
/// </summary>
internal sealed class ApiStandInServer : IAsyncDisposable
{
    private readonly WebApplication _app;

    private ApiStandInServer(WebApplication app, string folder, string url)
    {
        _app = app;
        Folder = folder;
        Url = url;
    }

    public string Folder { get; }

    public string Url { get; }

    public static async Task<ApiStandInServer> StartAsync(string? minimumSupportedVersion = null)
    {
        string folder = ProgramServices.NewFolder();
        var app = ApiStandIn.Create("http://127.0.0.1:0", folder, minimumSupportedVersion);
        await app.StartAsync();
        string url = app.Urls.Single().TrimEnd('/') + "/";
        foreach (string setting in new[] { "GALRIVIO_API_HOST", "GALRIVIO_API_BACKUP_HOST", "GALRIVIO_CONNECTIVITY_URL", "GALRIVIO_TWILIO_API_HOST" })
            Environment.SetEnvironmentVariable(setting, url);
        return new ApiStandInServer(app, folder, url);
    }

    /// <summary>The sign-in code in the last mail the stand-in sent to <paramref name="email"/>.</summary>
    public string LastCodeSentTo(string email)
    {
        string mail = File.ReadAllText(Directory.GetFiles(Path.Combine(Folder, "outbox"), "*-mail-*").Order()
            .Last(f => File.ReadAllText(f).StartsWith("To: " + email)));
        return System.Text.RegularExpressions.Regex.Match(mail, @"code is (\d{6})").Groups[1].Value;
    }

    /// <summary>The guest pays the checkout: the test's own call, the only one that marks a payment paid.</summary>
    public void MarkPaymentPaid(string paymentId) => ApiStandIn.MarkPaymentPaidForTest(_app, paymentId);

    /// <summary>Posts a notification to the user's account; returns its id.</summary>
    public string Notify(string userId, string title, string body) => ApiStandIn.Notify(_app, userId, title, body);

    public async ValueTask DisposeAsync()
    {
        LoopbackSettings.Set();
        await _app.DisposeAsync();
    }
}
