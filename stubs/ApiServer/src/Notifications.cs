// Part of the API stand-in (ApiStandIn.cs): the account's notifications (me/notifications/*). They are
// kept per user in the data folder (records/<user>/notification/<id>.json, the fields of the client's
// NotificationDto); ApiStandIn.Notify posts one (a test's own call). The kiosk lists them and sends
// back which it read, opened and dismissed, which is recorded on each.
using System.Text.Json.Nodes;

namespace ApiServer;

internal static class Notifications
{
    private const string Kind = "notification";
    private const int Ok = 0;

    public static void Map(Routes r, Store store)
    {
        r.Add("me/notifications/list", c =>
        {
            var shown = Active(store, c.User).Where(n => (bool?)c.Body["includeRead"] == true || n["readAtUtc"] is null)
                .OrderByDescending(n => (string?)n["visibleSinceUtc"]);
            return Answer.Ok(Ok, new JsonObject
            {
                ["unreadCount"] = Unread(store, c.User),
                ["items"] = new JsonArray(shown.Select(n => (JsonNode)n).ToArray()),
            });
        });
        r.Add("me/notifications/unread-count", c => Answer.Ok(Ok, new JsonObject { ["unreadCount"] = Unread(store, c.User) }));
        r.Add("me/notifications/read", c => Mark(store, c, n => n["readAtUtc"] ??= Store.Date(DateTime.UtcNow)));
        r.Add("me/notifications/opened", c => Mark(store, c, n =>
        {
            n["openedAtUtc"] = Store.Date(DateTime.UtcNow);
            n["actionClicked"] = (bool?)c.Body["actionClicked"] ?? false;
        }));
        r.Add("me/notifications/dismiss", c => Mark(store, c, n =>
        {
            n["readAtUtc"] ??= Store.Date(DateTime.UtcNow);
            n["dismissedAtUtc"] = Store.Date(DateTime.UtcNow);
        }));
    }

    /// <summary>A new notification for the user (an information, no action); returns its id.</summary>
    public static string Post(Store store, string userId, string title, string body)
    {
        string id = Store.NewId();
        store.Put(userId, Kind, id, new JsonObject
        {
            ["id"] = id,
            ["iconType"] = "Info",
            ["priority"] = "Normal",
            ["title"] = title,
            ["body"] = body,
            ["actionType"] = "None",
            ["visibleSinceUtc"] = Store.Date(DateTime.UtcNow),
        });
        return id;
    }

    private static IEnumerable<JsonObject> Active(Store store, string userId) => store.All(userId, Kind).Where(n => n["dismissedAtUtc"] is null);

    private static int Unread(Store store, string userId) => Active(store, userId).Count(n => n["readAtUtc"] is null);

    private static Answer Mark(Store store, Call c, Action<JsonObject> change)
    {
        if (store.Get(c.User, Kind, (string?)c.Body["notificationId"]) is not JsonObject notification)
            return Answer.Fail(404, null, "Notification not found.");
        change(notification);
        store.Put(c.User, Kind, (string)notification["id"]!, notification);
        return Answer.Ok(Ok);
    }
}
