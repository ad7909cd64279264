/*
 * Runs the registered IAuthService against ApiStandInServer, a local API started for each test and
 * disposed at its end, with a fresh data folder and no user. One test signs in with the code the
 * server recorded for the address; it expects the paywall, and the session stays signed out
 * because there is no plan. One sends a wrong code, and one starts the server with a minimum
 * version of 999.0.0.
 */
using GalriVio.Client.AuthLibrary.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Tests.Auth;

/// <summary>Sign-in by e-mail code and the start-up version check, against the API stand-in.</summary>
[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class SignInTests
{
    [Fact]
    public async Task The_code_mailed_to_an_address_signs_in_and_the_paywall_is_asked_for()
    {
        await using var api = await ApiStandInServer.StartAsync();
        var auth = ProgramServices.Build(ProgramServices.NewFolder(), userId: null).GetRequiredService<IAuthService>();
        bool paywallAsked = false;
        auth.PaywallNavigationRequired += _ => paywallAsked = true;

        Assert.True((await auth.SendOtpAsync("guest@example.com")).Success);
        var session = await auth.VerifyOtpAsync("guest@example.com", api.LastCodeSentTo("guest@example.com"));

        Assert.True(session.Success);
        // Both the result flag and the PaywallNavigationRequired handler must report the paywall.
        Assert.True(session.PaywallRequired && paywallAsked);
        // No plan: the account stays behind the paywall, also when the page asks again.
        Assert.False(await auth.CheckAndCompletePaywallAsync());
        Assert.False(auth.IsLoggedin);
    }

    [Fact]
    public async Task A_wrong_code_is_refused_with_the_attempts_left()
    {
        await using var api = await ApiStandInServer.StartAsync();
        var auth = ProgramServices.Build(ProgramServices.NewFolder(), userId: null).GetRequiredService<IAuthService>();
        await auth.SendOtpAsync("guest@example.com");
        // A code that differs from the one sent, so the refusal cannot come from a chance match.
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
        var sp = ProgramServices.Build(ProgramServices.NewFolder(), userId: null);
        var auth = sp.GetRequiredService<IAuthService>();
        // The event may fire before the handler is attached or after it, so both paths complete
        // the same TaskCompletionSource; TrySetResult makes a second call harmless.
        var forceUpdate = new TaskCompletionSource();
        auth.ForceUpdateRequired += () => forceUpdate.TrySetResult();
        // Made at start-up (InitSettingServices), it asked app/getappinfo at once.
        if (auth.IsForceUpdatePending) forceUpdate.TrySetResult();

        // Task.WhenAny returns the force-update task only if it finished first; the 30-second
        // delay bounds the wait, so a missing event fails the test instead of hanging it.
        Assert.Same(forceUpdate.Task, await Task.WhenAny(forceUpdate.Task, Task.Delay(TimeSpan.FromSeconds(30))));
        Assert.True(auth.IsForceUpdatePending);
    }
}
