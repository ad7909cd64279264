/*
 * Runs one AI effect test from the effects tab against the ApiStandInServer's AI jobs.
 * AiAssetTestQueue raises Completed with the finished job, which is checked for its tab, state and
 * a result that matches the server's record. Saving the effect afterwards must put it among the
 * account's own effects on the server.
 */
using GalriVio.Client.AiEffectLibrary.Models.Entities;
using GalriVio.Client.AiEffectLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.LicensingLibrary.Core;
using GalriVio.Tests.Auth;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Tests.WhiteLabel;

/// <summary>The AI assets page's test runs (its effects tab) against the stand-in's AI jobs.</summary>
[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class AiAssetTestQueueTests
{
    [Fact]
    public async Task A_test_run_of_a_new_effect_completes_in_the_queue_with_the_server_s_result_and_the_saved_effect_is_on_the_server()
    {
        await using var api = await ApiStandInServer.StartAsync();
        var op = await Operator.SignInAsync(api);
        var sp = await op.StartAsync(ProgramServices.NewFolder(), LicenseFeatureKeys.AiFeatures);
        await op.NewEventAsync(sp, "Studio");
        var queue = sp.GetRequiredService<AiAssetTestQueue>();
        // Completed is subscribed before the run starts so the event cannot be missed.
        // TrySetResult keeps only the first job reported.
        var completed = new TaskCompletionSource<AiAssetTestJob>();
        queue.Completed += job => completed.TrySetResult(job);
        var page = sp.GetRequiredService<AiEffectsViewModel>();

        // The create form with the built-in sample photo as the test input.
        page.OpenCreateModal();
        page.NewEffectName = "Oil painting";
        page.NewEffectPrompt = "as an oil painting";
        // RunTestEffect is bounded at 90 seconds because it waits on the server's AI job.
        await page.RunTestEffect().WaitAsync(TimeSpan.FromSeconds(90));

        // The completion event may arrive after RunTestEffect returns, so it gets a short extra
        // wait.
        var job = await completed.Task.WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Equal(AiEffectsViewModel.AiAssetsTabId, job.TabId);
        Assert.Equal(AiAssetTestState.Done, job.State);
        var result = Assert.IsType<AiEffectGenerateResultLocalEntity>(job.Result);
        var onServer = await op.PostAsync("aieffect/getresult", new { resultEntityCloudId = result.CloudId });
        // The server's first result image cloud id must equal the local result's
        // ResultMediaCloudId.
        Assert.Equal((string)onServer["aiEffectResult"]!["resultImagesCloudIds"]![0]!, result.ResultMediaCloudId);
        // The page's own test state must also read "done".
        Assert.Equal("done", page.TestEffectState);

        // Saved, the effect is the account's on the server.
        Assert.True(await page.SaveEffect());
        // Polls the account's own effects, up to 30, with a message naming what was awaited, until
        // one is named "Oil painting".
        await Operator.Until(async () => (await op.PostAsync("aieffect/getowneffects", new { exceptIds = Array.Empty<object>() }))["effects"]!.AsArray()
            .Any(e => (string?)e!["name"] == "Oil painting"), 30, "the effect to reach the stand-in");
    }
}
