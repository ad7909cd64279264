// Part of the API stand-in (ApiStandIn.cs): the guest pages' uploads (remote/guest/upload/*). A guest
// holds a ticket (or the shared link's code) instead of an access token; the file becomes media of the
// kiosk's account, and the kiosk is told on the hub (GuestMediaReady) to pull it by its cloud id.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.SignalR;

namespace ApiServer;

internal static class GuestEndpoints
{
    private const int RemoteOk = 0;
    private const int InvalidRequest = 1;
    private const int KioskNotFound = 5;
    private const int TicketExpired = 6;
    private const int UploadNotFound = 11;
    private const int UploadIntegrityFailed = 12;

    public static void Map(Routes r, Store store, IHubContext<RemoteHub> hub)
    {
        r.Add("remote/guest/upload/start", c =>
        {
            var (owner, _, error) = Kiosk(store, c);
            if (error is not null) return error;
            long size = (long?)c.Body["fileSizeBytes"] ?? 0;
            if (size <= 0) return Answer.Fail(400, InvalidRequest, "The file size is missing.");
            var (uploadId, chunkSize, chunkCount) = MediaEndpoints.OpenUpload(store, owner!, size, new JsonObject
            {
                ["kind"] = (int?)c.Body["mediaType"] == 1 ? "video" : "image",
                ["dto"] = new JsonObject { ["fileExtension"] = (string?)c.Body["fileExtension"] },
                ["guest"] = c.Body.DeepClone(),
            });
            return Answer.Ok(RemoteOk, new JsonObject { ["uploadId"] = uploadId, ["chunkSizeBytes"] = chunkSize, ["chunkCount"] = chunkCount });
        }, anonymous: true);

        r.Add("remote/guest/upload/chunk", c =>
        {
            var (owner, _, error) = Kiosk(store, c);
            return error ?? MediaEndpoints.WriteChunk(store, owner!, c.Form, UploadNotFound, InvalidRequest, RemoteOk);
        }, anonymous: true);

        r.Add("remote/guest/upload/complete", c =>
        {
            var (owner, channel, error) = Kiosk(store, c);
            if (error is not null) return error;
            var upload = MediaEndpoints.OpenedUpload(store, owner!, (string?)c.Body["uploadId"]);
            if (upload?["guest"] is not JsonObject start) return Answer.Fail(404, UploadNotFound, "Upload not found or expired.");
            var media = MediaEndpoints.CompleteUpload(store, owner!, upload, c.BaseUrl);
            if (media is null) return Answer.Fail(400, InvalidRequest, "Upload is missing chunks.");
            string hex = Convert.ToHexString(Convert.FromBase64String((string)media["localSha256Hash"]!)).ToLowerInvariant();
            if ((string?)start["sha256Hash"] is { Length: > 0 } declared && !declared.Equals(hex, StringComparison.OrdinalIgnoreCase))
                return Answer.Fail(400, UploadIntegrityFailed, "The file does not match its hash.");

            int mediaType = (int?)start["mediaType"] ?? 0;
            _ = hub.Clients.Group(channel!).SendAsync("GuestMediaReady", new JsonObject
            {
                ["ticketId"] = (string?)c.Body["ticketId"] ?? "",
                ["cloudId"] = (string?)media["cloudId"],
                ["mediaType"] = mediaType,
                ["captureIndex"] = (int?)c.Body["captureIndex"] ?? 0,
                ["trimStartMs"] = (int?)c.Body["trimStartMs"],
                ["trimDurationMs"] = (int?)c.Body["trimDurationMs"],
                ["isSharedUpload"] = !string.IsNullOrEmpty((string?)c.Body["sharedCode"]),
                ["guestId"] = (string?)c.Body["guestId"],
            });
            return Answer.Ok(RemoteOk, new JsonObject { ["cloudId"] = (string?)media["cloudId"], ["mediaType"] = mediaType });
        }, anonymous: true);
    }

    /// <summary>
    /// The kiosk a guest call is for, and its account: by the ticket (body or form field), else by the
    /// shared link's or operator's code, which is the kiosk channel id in the links this stand-in hands out.
    /// </summary>
    private static (string? Owner, string? Channel, Answer? Error) Kiosk(Store store, Call c)
    {
        string? Field(string json, string form) => (string?)c.Body[json] ?? (c.Form?[form].ToString() is { Length: > 0 } f ? f : null);

        if (Field("ticketId", "ticket") is { Length: > 0 } ticketId)
        {
            if (store.Find("ticket", ticketId) is not { } ticket
                || DateTime.Parse((string)ticket.Record["expiresAtUtc"]!, null, System.Globalization.DateTimeStyles.AdjustToUniversal) < DateTime.UtcNow)
                return (null, null, Answer.Fail(410, TicketExpired, "The ticket has expired."));
            return (ticket.UserId, (string)ticket.Record["kioskChannelId"]!, null);
        }
        if ((Field("sharedCode", "shared") ?? Field("operatorCode", "operator")) is { Length: > 0 } code && store.Find("kiosk", code) is { } kiosk)
            return (kiosk.UserId, code, null);
        return (null, null, Answer.Fail(404, KioskNotFound, "Kiosk channel not found."));
    }
}
