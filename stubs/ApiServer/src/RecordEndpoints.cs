// Part of the API stand-in (ApiStandIn.cs): the version-controlled records (events, sessions, templates,
// AI effects, AI motion videos, video-to-AI videos, face-swap galleries and targets, white labelling,
// capture results and devices) and their junctions, kept per user. Every kind is the same store driven
// by the field names its client library sends and reads: a save with a stale expected version is a
// conflict (the current copy attached), an unknown id is not found, a deleted one is a tombstone.
using System.Text.Json.Nodes;

namespace ApiServer;

/// <summary>A record kind with its library's result codes (no conflict code: the library sends no expected version).</summary>
internal sealed record Family(string Kind, int Ok, int NotFound, int? Conflict = null, int? Deleted = null);

internal static class RecordEndpoints
{
    public static readonly Family Event = new("event", Ok: 2, Conflict: 12, NotFound: 15, Deleted: 16);
    public static readonly Family Session = new("session", Ok: 1, Conflict: 14, NotFound: 11);
    public static readonly Family Template = new("template", Ok: 19, Conflict: 38, NotFound: 22, Deleted: 40);
    public static readonly Family AiEffect = new("aieffect", Ok: 1, Conflict: 6, NotFound: 5, Deleted: 7);
    public static readonly Family AiMotion = new("aimotionvideo", Ok: 19, Conflict: 43, NotFound: 22, Deleted: 44);
    public static readonly Family AiVideo = new("videotoaivideo", Ok: 19, Conflict: 43, NotFound: 22, Deleted: 44);
    public static readonly Family Gallery = new("faceswapgallery", Ok: 0, Conflict: 36, NotFound: 22, Deleted: 37);
    public static readonly Family Target = new("faceswaptarget", Ok: 0, Conflict: 36, NotFound: 29, Deleted: 37);
    public static readonly Family WhiteLabel = new("whitelabel", Ok: 2, Conflict: 12, NotFound: 10);
    public static readonly Family Capture = new("capture", Ok: 1, NotFound: 7);
    public static readonly Family Device = new("capturedevice", Ok: 1, NotFound: 16);

    public static void Map(Routes r, Store store)
    {
        // Events and the account's defaults (059, 054).
        r.Add("userdata/saveevent", c => Save(store, c, Event, "event", "event", SaveMode.CreateOrUpdate));
        r.Add("userdata/getevent", c => Get(store, c, Event, "event"));
        r.Add("userdata/getownEvents", c => Answer.Ok(Event.Ok, new JsonObject
        {
            ["events"] = new JsonArray(store.All(c.User, Event.Kind).Where(e => !IsDeleted(e))
                .OrderByDescending(e => (string?)e["updatedAtUtc"])
                .Take((int?)c.Body["count"] is int n and > 0 ? n : int.MaxValue)
                .Select(e => (JsonNode)new JsonObject
                {
                    ["cloudId"] = (string?)e["cloudId"],
                    ["name"] = (string?)e["eventName"],
                    ["licenseId"] = c.User,
                    ["updatedTime"] = (string?)e["updatedAtUtc"],
                }).ToArray()),
        }));
        r.Add("userdata/events/byapp", c => Answer.Ok(Event.Ok, new JsonObject { ["events"] = Own(store, c, Event) }));
        // Nothing saved yet is server version 0 with no settings: the client then keeps its own.
        r.Add("userdata/getwhitelabeling", c => Answer.Ok(WhiteLabel.Ok, Single(store, c, WhiteLabel) is JsonObject w
            ? Versioned("whiteLabel", w)
            : new JsonObject { ["serverVersion"] = 0 }));
        r.Add("userdata/upsertwhitelabeling", c =>
        {
            // One white labelling per user, under the user's own id.
            if (c.Body["settings"] is JsonObject settings) settings["cloudId"] = c.User;
            return Save(store, c, WhiteLabel, "settings", "whiteLabel", SaveMode.CreateOrUpdate);
        });

        // Sessions (073).
        r.Add("session/createsession", c => Save(store, c, Session, "session", "session", SaveMode.Create));
        r.Add("session/updatesession", c => Save(store, c, Session, "session", "session", SaveMode.Update));
        r.Add("session/getsession", c => Get(store, c, Session, "session"));
        r.Add("session/geteventsessions", c =>
        {
            var ofEvent = store.All(c.User, Session.Kind).Where(s => (string?)s["eventCloudId"] == (string?)c.Body["eventCloudId"]).ToList();
            return Answer.Ok(Session.Ok, new JsonObject
            {
                ["sessions"] = Except(ofEvent.Where(s => !IsDeleted(s)), c.Body["exceptIds"]),
                ["deletedSessionCloudIds"] = new JsonArray(ofEvent.Where(IsDeleted).Select(s => (JsonNode)(string)s["cloudId"]!).ToArray()),
            });
        });

        r.Add("session/eventsessions/since", c => Answer.Ok(Session.Ok, new JsonObject
        {
            ["sessions"] = new JsonArray(store.All(c.User, Session.Kind).Where(s => !IsDeleted(s) && (string?)s["eventCloudId"] == (string?)c.Body["eventCloudId"]).Select(s => (JsonNode)s).ToArray()),
            ["covers"] = new JsonArray(),
            ["removedSessionCloudIds"] = new JsonArray(),
            ["hasMore"] = false,
        }));

        // Templates (024).
        Catalog(r, store, Template, "template/createtemplate", "template/updatetemplate", "template/gettemplate", "template/deletetemplate",
            inField: "templateDtoModel", outField: "template", getField: "template", deleteField: "template");
        r.Add("template/getowntemplates", c => Answer.Ok(Template.Ok, new JsonObject { ["templates"] = Own(store, c, Template), ["notAllowedForAppIds"] = new JsonArray() }));
        r.Add("template/geteditortemplates", c => Answer.Ok(Template.Ok, new JsonObject { ["templates"] = new JsonArray(), ["notAllowedForAppIds"] = new JsonArray() }));
        Junctions(r, store, Template, "templatejunc", "junc", "template/connecttemplateevent", "template/updatetemplateeventjunc", "template/disconnecttemplateevent");
        r.Add("template/geteventtemplates", c => Answer.Ok(Template.Ok, new JsonObject { ["eventTemplates"] = OfEvent(store, c, "templatejunc") }));

        // AI effects (087).
        Catalog(r, store, AiEffect, "aieffect/createeffect", "aieffect/updateeffect", "aieffect/geteffect", "aieffect/deleteeffect",
            inField: "aiEffectDtoModel", outField: "effect", getField: "effect", deleteField: "effect");
        r.Add("aieffect/getowneffects", c => Answer.Ok(AiEffect.Ok, new JsonObject { ["effects"] = Own(store, c, AiEffect) }));
        // The product's public and editor catalogs are its own content: the stand-in has none.
        r.Add("aieffect/geteditoreffects", c => Answer.Ok(AiEffect.Ok, new JsonObject { ["effects"] = new JsonArray(), ["notAllowedForAppIds"] = new JsonArray() }));
        r.Add("aieffect/getpubliceffects", c => Answer.Ok(AiEffect.Ok, new JsonObject { ["effects"] = new JsonArray(), ["notAllowedForAppIds"] = new JsonArray() }));
        r.Add("aieffect/getcontentrejections", c => Answer.Ok(AiEffect.Ok, new JsonObject { ["effects"] = new JsonArray(), ["days"] = (int?)c.Body["days"] ?? 0 }));
        Junctions(r, store, AiEffect, "aieffectjunc", "junc", "aieffect/connecteffectevent", "aieffect/updateeffecteventjunc", "aieffect/disconnecteffectevent");
        r.Add("aieffect/geteventeffects", c => Answer.Ok(AiEffect.Ok, new JsonObject { ["juncs"] = OfEvent(store, c, "aieffectjunc") }));

        // AI motion videos (062).
        Catalog(r, store, AiMotion, "aimotionvideo/createmotion", "aimotionvideo/updatemotion", "aimotionvideo/getmotion", "aimotionvideo/deletemotion",
            inField: "aiMotionVideoDtoModel", outField: "aiMotionVideo", getField: "motion", deleteField: "motion");
        r.Add("aimotionvideo/getownmotions", c => Answer.Ok(AiMotion.Ok, new JsonObject { ["motions"] = Own(store, c, AiMotion) }));
        r.Add("aimotionvideo/geteditormotions", c => Answer.Ok(AiMotion.Ok, new JsonObject { ["motions"] = new JsonArray() }));
        Junctions(r, store, AiMotion, "aimotionvideojunc", "junc", "aimotionvideo/connectmotionevent", "aimotionvideo/updatemotioneventjunc", "aimotionvideo/disconnectmotionevent");
        r.Add("aimotionvideo/getmotioneventjuncs", c => Answer.Ok(AiMotion.Ok, new JsonObject { ["junc"] = OfEvent(store, c, "aimotionvideojunc") }));

        // Video to AI video (051).
        Catalog(r, store, AiVideo, "videotoaivideo/createaivideo", "videotoaivideo/updateaivideo", "videotoaivideo/getaivideo", "videotoaivideo/deleteaivideo",
            inField: "videoToAiVideoDtoModel", outField: "videoToAiVideo", getField: "aiVideo", deleteField: "aiVideo");
        r.Add("videotoaivideo/getownaivideos", c => Answer.Ok(AiVideo.Ok, new JsonObject { ["aiVideos"] = Own(store, c, AiVideo) }));
        r.Add("videotoaivideo/geteditoraivideos", c => Answer.Ok(AiVideo.Ok, new JsonObject { ["aiVideos"] = new JsonArray() }));
        Junctions(r, store, AiVideo, "videotoaivideojunc", "junc", "videotoaivideo/connectaivideoevent", "videotoaivideo/updateaivideoeventjunc", "videotoaivideo/disconnectaivideoevent");
        r.Add("videotoaivideo/getaivideoeventjuncs", c => Answer.Ok(AiVideo.Ok, new JsonObject { ["junc"] = OfEvent(store, c, "videotoaivideojunc") }));

        // Face-swap galleries and targets (065).
        r.Add("faceswap/creategallery", c => Save(store, c, Gallery, "galleryDto", "gallery", SaveMode.Create));
        r.Add("faceswap/updategallery", c => Save(store, c, Gallery, "faceSwapGalleryUpdatedInfo", "faceSwapGalleryUpdatedInfo", SaveMode.Update));
        r.Add("faceswap/getgallery", c => Get(store, c, Gallery, "faceSwapGallery"));
        r.Add("faceswap/deletegallery", c => Delete(store, c, Gallery, "faceSwapGalleryUpdatedInfo", "faceSwapGalleryUpdatedInfo"));
        r.Add("faceswap/getowngalleries", c => Answer.Ok(Gallery.Ok, new JsonObject { ["faceSwapGalleries"] = Own(store, c, Gallery) }));
        r.Add("faceswap/restoredefaultgallery", c => store.Get(c.User, Gallery.Kind, (string?)c.Body["galleryCloudId"]) is JsonObject g
            // The product's default galleries are its own content: the stand-in has no targets to restore.
            ? Answer.Ok(Gallery.Ok, new JsonObject { ["gallery"] = g, ["targets"] = new JsonArray(), ["junctions"] = new JsonArray() })
            : Answer.Fail(404, Gallery.NotFound, "Gallery not found."));
        Junctions(r, store, Gallery, "galleryeventjunc", "galleryEvent", "faceswap/connectgalleryevent", "faceswap/updategalleryeventorder", "faceswap/disconnectgalleryevent");
        r.Add("faceswap/geteventgalleries", c => Answer.Ok(Gallery.Ok, new JsonObject { ["eventGalleryJuncs"] = OfEvent(store, c, "galleryeventjunc") }));
        r.Add("faceswap/createtarget", c =>
        {
            string? imageCloudId = (string?)c.Body["imageCloudId"];
            var image = MediaEndpoints.Dto(store, c.User, imageCloudId);
            if (image is null) return Answer.Fail(404, 23, "Image not found.");
            double width = (double?)image["width"] ?? 0, height = (double?)image["height"] ?? 0;
            // No face detection runs here: the target has no face details.
            var target = new JsonObject
            {
                ["imageCloudId"] = imageCloudId,
                ["aspectRatio"] = width > 0 && height > 0 ? width / height : 1.0,
                ["faceDetails"] = new JsonArray(),
                ["isDeleted"] = false,
            };
            return Answer.Ok(Target.Ok, new JsonObject { ["faceSwapTarget"] = Stamp(store, c.User, Target, target, null) });
        });
        r.Add("faceswap/getowntarget", c =>
        {
            var except = (c.Body["exceptCloudIds"] as JsonArray)?.Select(n => (string?)n).ToHashSet() ?? new HashSet<string?>();
            return Answer.Ok(Target.Ok, new JsonObject { ["faceSwapTargets"] = new JsonArray(store.All(c.User, Target.Kind).Where(t => !except.Contains((string?)t["cloudId"])).Select(t => (JsonNode)t).ToArray()) });
        });
        Junctions(r, store, Target, "targetgalleryjunc", "targetGallery", "faceswap/connecttargetgallery", "faceswap/updatetargetgallery", "faceswap/disconnecttargetgallery");
        r.Add("faceswap/getowntargetgalleries", c =>
        {
            var galleries = (c.Body["galleryCloudIds"] as JsonArray)?.Select(n => (string?)n).ToHashSet() ?? new HashSet<string?>();
            return Answer.Ok(Target.Ok, new JsonObject { ["faceSwapTargetGalleryJuncs"] = new JsonArray(store.All(c.User, "targetgalleryjunc").Where(j => galleries.Contains((string?)j["galleryCloudId"])).Select(j => (JsonNode)j).ToArray()) });
        });

        // Capture results and devices (011).
        r.Add("capture/create", c => Save(store, c, Capture, "capture", "capture", SaveMode.CreateOrUpdate));
        r.Add("capture/update", c => Save(store, c, Capture, "capture", "capture", SaveMode.CreateOrUpdate));
        r.Add("capture/device/upsert", c => Save(store, c, Device, "device", "device", SaveMode.CreateOrUpdate));
        r.Add("capture/device/create", c => Save(store, c, Device, "device", "device", SaveMode.CreateOrUpdate));
        r.Add("capture/device/update", c => Save(store, c, Device, "device", "device", SaveMode.CreateOrUpdate));
        r.Add("capture/device/getall", c => Answer.Ok(Device.Ok, new JsonObject { ["devices"] = new JsonArray(store.All(c.User, Device.Kind).Select(d => (JsonNode)d).ToArray()) }));
    }

    private enum SaveMode { Create, Update, CreateOrUpdate }

    /// <summary>Create, update, get and delete of a catalog kind, under its library's field names.</summary>
    private static void Catalog(Routes r, Store store, Family f, string create, string update, string get, string delete,
        string inField, string outField, string getField, string deleteField)
    {
        r.Add(create, c => Save(store, c, f, inField, outField, SaveMode.Create));
        r.Add(update, c => Save(store, c, f, inField, outField, SaveMode.Update));
        r.Add(get, c => Get(store, c, f, getField));
        r.Add(delete, c => Delete(store, c, f, null, deleteField));
    }

    /// <summary>
    /// Saves the record in <paramref name="inField"/>: new (no or unknown cloud id on a create) at
    /// version 1, else at the next version when the expected server version is the stored one.
    /// </summary>
    private static Answer Save(Store store, Call c, Family f, string inField, string outField, SaveMode mode)
    {
        if (c.Body[inField] is not JsonObject dto)
            return Answer.Fail(400, null, $"The request has no {inField}.");
        string? cloudId = (string?)dto["cloudId"];
        var stored = store.Get(c.User, f.Kind, cloudId);

        if (stored is null && !string.IsNullOrEmpty(cloudId) && mode == SaveMode.Update)
            return Answer.Fail(404, f.NotFound, "Record not found.");
        if (stored is not null && mode == SaveMode.Create)
            return Answer.Ok(f.Ok, Versioned(outField, stored)); // a create sent again
        if (stored is not null)
        {
            if (IsDeleted(stored) && f.Deleted is int deleted)
                return Answer.Fail(410, deleted, "The record was deleted.", Versioned(outField, stored));
            long expected = (long?)c.Body["expectedServerVersion"] ?? (long?)stored["versionNumber"] ?? 0;
            if (f.Conflict is int conflict && expected != ((long?)stored["versionNumber"] ?? 0))
                return Answer.Fail(409, conflict, "The record was changed on the server.", Versioned(outField, stored));
        }

        var saved = Stamp(store, c.User, f, (JsonObject)dto.DeepClone(), stored);
        var payload = Versioned(outField, saved);
        payload["conflicts"] = new JsonArray();
        return Answer.Ok(f.Ok, payload);
    }

    /// <summary>Stores <paramref name="dto"/> as the next version of <paramref name="stored"/> (or the first).</summary>
    internal static JsonObject Stamp(Store store, string userId, Family f, JsonObject dto, JsonObject? stored)
    {
        // A new record keeps the id the client gave it, unless that id is taken.
        string? given = (string?)dto["cloudId"];
        string cloudId = (string?)stored?["cloudId"]
            ?? (!string.IsNullOrEmpty(given) && store.Get(userId, f.Kind, given) is null ? given : Store.NewId());
        dto["cloudId"] = cloudId;
        dto["userId"] = userId;
        dto["versionNumber"] = ((long?)stored?["versionNumber"] ?? 0) + 1;
        dto["updatedAtUtc"] = Store.Date(DateTime.UtcNow);
        store.Put(userId, f.Kind, cloudId, dto);
        return dto;
    }

    private static Answer Get(Store store, Call c, Family f, string outField)
    {
        var stored = store.Get(c.User, f.Kind, (string?)c.Body["cloudId"]);
        if (stored is null)
            return Answer.Fail(404, f.NotFound, "Record not found.");
        if (IsDeleted(stored) && f.Deleted is int deleted)
            return Answer.Fail(410, deleted, "The record was deleted.", Versioned(outField, stored));
        return Answer.Ok(f.Ok, Versioned(outField, stored));
    }

    /// <summary>Marks the record deleted (a tombstone at the next version) and answers it.</summary>
    private static Answer Delete(Store store, Call c, Family f, string? inField, string outField)
    {
        string? cloudId = inField is null ? (string?)c.Body["cloudId"] : (string?)c.Body[inField]?["cloudId"];
        var stored = store.Get(c.User, f.Kind, cloudId);
        if (stored is null)
            return Answer.Fail(404, f.NotFound, "Record not found.");
        stored["isDeleted"] = true;
        return Answer.Ok(f.Ok, Versioned(outField, Stamp(store, c.User, f, stored, stored)));
    }

    /// <summary>The record under its field, with the version and time the client reads beside it.</summary>
    private static JsonObject Versioned(string field, JsonObject record) => new()
    {
        [field] = record.DeepClone(),
        ["serverVersion"] = (long?)record["versionNumber"] ?? 0,
        ["serverUpdatedAtUtc"] = (string?)record["updatedAtUtc"],
    };

    private static JsonObject? Single(Store store, Call c, Family f) => store.Get(c.User, f.Kind, c.User);

    /// <summary>The user's records of a kind that the client does not already hold at their version; tombstones only of what it holds.</summary>
    private static JsonArray Own(Store store, Call c, Family f) => Except(store.All(c.User, f.Kind), c.Body["exceptIds"]);

    private static JsonArray Except(IEnumerable<JsonObject> records, JsonNode? exceptIds)
    {
        var held = new Dictionary<string, long>();
        foreach (var e in (exceptIds as JsonArray ?? new JsonArray()).OfType<JsonObject>())
            if ((string?)e["cloudId"] is { Length: > 0 } cloudId)
                held[cloudId] = (long?)e["versionNumber"] ?? 0;
        return new JsonArray(records
            .Where(r => held.TryGetValue((string?)r["cloudId"] ?? "", out long version)
                ? version != ((long?)r["versionNumber"] ?? 0)
                : !IsDeleted(r))
            .Select(r => (JsonNode)r.DeepClone()).ToArray());
    }

    /// <summary>Connect, update and disconnect of a junction kind, all under one field.</summary>
    private static void Junctions(Routes r, Store store, Family f, string kind, string field, string connect, string update, string disconnect)
    {
        Answer Upsert(Call c)
        {
            if (c.Body[field] is not JsonObject junc)
                return Answer.Fail(400, null, $"The request has no {field}.");
            junc = (JsonObject)junc.DeepClone();
            if (string.IsNullOrEmpty((string?)junc["cloudId"])) junc["cloudId"] = Store.NewId();
            junc["updatedTime"] = Store.Date(DateTime.UtcNow);
            store.Put(c.User, kind, (string)junc["cloudId"]!, junc);
            return Answer.Ok(f.Ok, new JsonObject { [field] = junc });
        }
        r.Add(connect, Upsert);
        r.Add(update, Upsert);
        r.Add(disconnect, c =>
        {
            if (c.Body[field] is not JsonObject junc || store.Get(c.User, kind, (string?)junc["cloudId"]) is null)
                return Answer.Fail(404, null, "Junction not found.");
            store.Remove(c.User, kind, (string)junc["cloudId"]!);
            return Answer.Ok(f.Ok, new JsonObject { [field] = junc.DeepClone() });
        });
    }

    private static JsonArray OfEvent(Store store, Call c, string kind)
        => new(store.All(c.User, kind).Where(j => (string?)j["eventCloudId"] == (string?)c.Body["eventCloudId"]).Select(j => (JsonNode)j).ToArray());

    private static bool IsDeleted(JsonObject record) => record["isDeleted"] is JsonValue v && v.TryGetValue(out bool deleted) && deleted;
}
