using GalriVio.Client.AppInformationLibrary.Extensions;
using GalriVio.Client.AppInformationLibrary.Services;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.UI.MAUI.Extensions;
using GalriVio.Client.AuthLibrary.UI.MAUI.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.UI.MAUI.Extensions;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Tests.Auth;

/// <summary>Sign-in by e-mail code and the start-up version check, against the API stand-in.</summary>
[Collection(ProgramServices.Collection)]
public class SignInTests
{
    /// <summary>
    /// As the program's start class does before its services are made: this machine's MAUI Essentials,
    /// whose app and device info the API client's headers carry. There is no UI thread here, so they
    /// are installed once on a thread of their own.
    /// </summary>
    private static readonly Lazy<Task> EssentialsInstalled = new(() => Task.Factory.StartNew(
        Microsoft.Maui.Essentials.Windows.EssentialsPlatform.Install, TaskCreationOptions.LongRunning));

    /// <summary>
    /// The sign-in and app-info registrations as 045 makes them, the API hosts from the program's
    /// settings (pointed at the stand-in), signed out.
    /// </summary>
    private static ServiceProvider Build(string folder)
    {
        EssentialsInstalled.Value.Wait();
        var services = new ServiceCollection().AddLogging();
        services.AddAuthServices(folder, Environment.GetEnvironmentVariable("GALRIVIO_API_HOST")!, Environment.GetEnvironmentVariable("GALRIVIO_API_BACKUP_HOST")!);
        services.AddSingleton<IAppIdentity>(new AppIdentity("booth"));
        services.AddImageProcessorServices(folder);
        services.AddAppInfoServices(new() { Name = "booth" });
        return services.BuildServiceProvider();
    }

    [Fact]
    public async Task The_code_mailed_to_an_address_signs_in_and_the_paywall_is_asked_for()
    {
        await using var api = await ApiStandInServer.StartAsync();
        var auth = Build(ProgramServices.NewFolder()).GetRequiredService<IAuthService>();
        bool paywallAsked = false;
        auth.PaywallNavigationRequired += _ => paywallAsked = true;

        Assert.True((await auth.SendOtpAsync("guest@example.com")).Success);
        var session = await auth.VerifyOtpAsync("guest@example.com", api.LastCodeSentTo("guest@example.com"));

        Assert.True(session.Success);
        Assert.True(session.PaywallRequired && paywallAsked);
        // No plan: the account stays behind the paywall, also when the page asks again.
        Assert.False(await auth.CheckAndCompletePaywallAsync());
        Assert.False(auth.IsLoggedin);
    }

    [Fact]
    public async Task A_wrong_code_is_refused_with_the_attempts_left()
    {
        await using var api = await ApiStandInServer.StartAsync();
        var auth = Build(ProgramServices.NewFolder()).GetRequiredService<IAuthService>();
        await auth.SendOtpAsync("guest@example.com");
        string wrong = api.LastCodeSentTo("guest@example.com") == "000000" ? "111111" : "000000";

        var refused = await auth.VerifyOtpAsync("guest@example.com", wrong);

        Assert.False(refused.Success);
        Assert.Equal(4, refused.RemainingAttempts);
        Assert.False(auth.IsLoggedin);
    }

    [Fact]
    public async Task A_minimum_version_above_the_program_asks_for_the_force_update()
    {
        await using var api = await ApiStandInServer.StartAsync(minimumSupportedVersion: "999.0.0");
        var sp = Build(ProgramServices.NewFolder());
        var auth = sp.GetRequiredService<IAuthService>();
        var forceUpdate = new TaskCompletionSource();
        auth.ForceUpdateRequired += () => forceUpdate.TrySetResult();

        // Made at start-up (InitSettingServices), it asks app/getappinfo at once.
        sp.GetRequiredService<ApplicationInformationService>();

        Assert.Same(forceUpdate.Task, await Task.WhenAny(forceUpdate.Task, Task.Delay(TimeSpan.FromSeconds(30))));
        Assert.True(auth.IsForceUpdatePending);
    }
}
