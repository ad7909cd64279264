/*
 * Turns on offline badge scanning for an event and checks the server has the provider setting. It
 * then scans an unknown code, which fails with BadgeNotFound. A full caret-separated badge
 * follows, which resolves to a display name and, once a session is started from the welcome
 * screen, becomes that session's submitted lead rows.
 */
using GalriVio.Client.LeadCaptureBadgeLibrary.Models;
using GalriVio.Client.LeadCaptureBadgeLibrary.Services;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Services;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.LeadCaptureBadgeLibrary.Core.Enums;
using GalriVio.LicensingLibrary.Core;
using GalriVio.Tests.Auth;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Tests.LeadBadge;

[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class LeadBadgeTests
{
    [Fact]
    public async Task A_scanned_offline_badge_becomes_the_new_session_s_lead_rows_and_an_unknown_code_is_not_found()
    {
        await using var api = await ApiStandInServer.StartAsync();
        var op = await Operator.SignInAsync(api);
        // The start is given the LeadCaptureSurveys license feature key.
        var sp = await op.StartAsync(ProgramServices.NewFolder(), LicenseFeatureKeys.LeadCaptureSurveys);
        var ev = await op.NewEventAsync(sp, "Expo");
        // As the badge-scanning page saves them.
        await sp.GetRequiredService<ISettingsService>().SaveSettingAsync("LeadBadgeScanningEnabled", true);
        var badge = sp.GetRequiredService<LeadBadgeService>();
        await badge.SetProviderAsync(BadgeApiProviderType.RegularOffline);
        // The provider is stored as its integer value, so the server poll compares against that
        // number as text.
        await op.UntilEventSettingAsync(ev.CloudId, "LeadBadgeProvider", ((int)BadgeApiProviderType.RegularOffline).ToString());
        Assert.True(badge.IsScanningEnabled);

        var unknown = await badge.ScanAsync("B4040");
        Assert.Equal(LeadBadgeScanError.BadgeNotFound, unknown!.Error);
        // A failed lookup also leaves the service status at Failed.
        Assert.Equal(LeadBadgeScanState.Failed, badge.Status.State);

        // The welcome screen's scan panel resolves the code, then starts the session (auto start is on by default).
        var scanned = await badge.ScanAsync("B1024^Ada^^Lovelace^PhD^Acme Ltd^Engineer^CA^Los Angeles^90001^US^ada@acme.com^+15550100");
        // The code is split on carets into badge fields, whose values are checked in the lead rows
        // below.
        Assert.True(scanned!.Success);
        Assert.Equal("Ada Lovelace", badge.Status.DisplayName);
        var launcher = sp.GetRequiredService<SessionStartLauncher>();
        // Marking the welcome screen active lets StartFirstEnabled start a session, with
        // "badge_scan" as its source.
        launcher.IsWelcomeActive = true;
        launcher.StartFirstEnabled("badge_scan");

        var lead = sp.GetRequiredService<SessionManagerService>().CurrentResult!.LeadFormResults;
        // Badge rows have ElementIds prefixed with "badge:", and nested fields such as the work
        // address city use a dotted path.
        var rows = lead.LeadFormElements.Rows.ToDictionary(r => r.ElementId!, r => r.Value);
        Assert.Equal("Ada", rows["badge:FirstName"]);
        Assert.Equal("Acme Ltd", rows["badge:Company"]);
        Assert.Equal("Los Angeles", rows["badge:WorkAddress.City"]);
        Assert.Equal("B1024", rows["badge:BadgeId"]);
        // A badge-filled lead counts as already submitted.
        Assert.True(lead.LeadFormSubmitted);
    }
}
