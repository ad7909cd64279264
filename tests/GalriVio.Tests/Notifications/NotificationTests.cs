/*
 * Creates a notification on the server before the app starts, waits for the notification service
 * to list it, then marks it read and dismisses it. After each change the test polls the server
 * copy until it shows the change.
 */
using System.Text.Json.Nodes;
using GalriVio.Client.NotificationLibrary.Interfaces;
using GalriVio.Tests.Auth;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Tests.Notifications;

[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class NotificationTests
{
    [Fact]
    public async Task The_account_s_notifications_are_listed_at_sign_in_and_reading_and_dismissing_one_reaches_the_server()
    {
        await using var api = await ApiStandInServer.StartAsync();
        var op = await Operator.SignInAsync(api);
        // The notification exists before the app starts, so it has to come in with the app's
        // start.
        string id = api.Notify(op.UserId, "Version 2 is out", "Update from the dashboard.");
        var sp = await op.StartAsync(ProgramServices.NewFolder());
        // The settings header's bell lists these.
        var notifications = sp.GetRequiredService<INotificationService>();

        await Operator.Until(() => notifications.Notifications.Any(n => n.ServerId == id));
        var shown = notifications.Notifications.Single(n => n.ServerId == id);
        Assert.Equal("Version 2 is out", shown.Title);
        Assert.Equal(1, notifications.UnreadCount);

        Assert.True(await notifications.MarkAsReadAsync(shown.LocalId));
        Assert.Equal(0, notifications.UnreadCount);
        // Reading it locally must also set readAtUtc on the server copy within 10.
        await Operator.Until(async () => (await ServerCopyAsync(op, id))?["readAtUtc"] is not null, 10);

        Assert.True(await notifications.DismissAsync(shown.LocalId));
        Assert.DoesNotContain(notifications.Notifications, n => n.ServerId == id);
        // Once dismissed, the notification is gone even from the list that includes read items.
        await Operator.Until(async () => await ServerCopyAsync(op, id) is null, 10);
    }

    /// <summary>The notification as the server lists it with the read ones; none once dismissed.</summary>
    private static async Task<JsonNode?> ServerCopyAsync(Operator op, string id)
        => (await op.PostAsync("me/notifications/list", new { includeRead = true }))["items"]!.AsArray().SingleOrDefault(n => (string?)n!["id"] == id);
}
