/*
 * Relative route paths for the user-data service, grouped by feature: events, default and account
 * settings, credits, image, video, document and audio transfers, white-labeling, crash logs and
 * version listing; each is a literal string beginning with /userdata/.
 */
namespace GalriVio.UserDataLibrary.Core;

public static class UserDataEndpoints
{
    public const string SaveEvent = "/userdata/saveevent";
    public const string GetEvent = "/userdata/getevent";
    /// <summary>
    /// The path keeps the mixed case "getownEvents", unlike the all-lower-case routes around it, so
    /// copy it unchanged.
    /// </summary>
    public const string GetOwnEvents = "/userdata/getownEvents";
    public const string GetOwnEventsByApp = "/userdata/events/byapp";

    public const string GetDefaultSettings = "/userdata/defaultsettings/get";
    public const string SaveDefaultSettings = "/userdata/defaultsettings/save";
    /// <summary>
    /// Account settings are set through a route nested under defaultsettings, not a separate
    /// account segment.
    /// </summary>
    public const string SetAccountSetting = "/userdata/defaultsettings/account/set";
    public const string GetAiCredits = "/userdata/getaicredits";
    public const string GetEventCreditSpend = "/userdata/geteventcreditspend";
    /// <summary>
    /// Each media kind has its own start and complete routes around the transfer, while update,
    /// pull and check routes exist per kind as well.
    /// </summary>
    public const string ImageUploadStart = "/userdata/imageupload/start";
    public const string ImageUploadComplete = "/userdata/imageupload/complete";
    public const string UpdateImage = "/userdata/updateimage";
    public const string PullImage = "/userdata/pullimage";
    public const string CheckImage = "/userdata/checkimage";

    public const string PullVideo = "/userdata/pullvideo";

    /// <summary>
    /// These two routes name no media kind, unlike the per-kind start and complete routes beside
    /// them.
    /// </summary>
    public const string UploadChunk = "/userdata/upload/chunk";
    public const string UploadStatus = "/userdata/upload/status";
    public const string VideoUploadStart = "/userdata/videoupload/start";
    public const string VideoUploadComplete = "/userdata/videoupload/complete";

    public const string DocumentUploadStart = "/userdata/documentupload/start";
    public const string DocumentUploadComplete = "/userdata/documentupload/complete";
    public const string PullDocument = "/userdata/pulldocument";
    public const string DeleteDocument = "/userdata/deletedocument";
    public const string UpdateVideo = "/userdata/updatevideo";
    public const string CheckVideo = "/userdata/checkvideo";
    public const string AudioUploadStart = "/userdata/audioupload/start";
    public const string AudioUploadComplete = "/userdata/audioupload/complete";
    public const string UpdateAudio = "/userdata/updateaudio";
    public const string PullAudio = "/userdata/pullaudio";
    public const string CheckAudio = "/userdata/checkaudio";

    public const string GetWhiteLabeling = "/userdata/getwhitelabeling";
    /// <summary>
    /// The constant is named Put but its path segment is upsertwhitelabeling, so search by path
    /// when tracing routes.
    /// </summary>
    public const string PutWhiteLabeling = "/userdata/upsertwhitelabeling";
    public const string VerifyWhiteLabelDomain = "/userdata/verifywhitelabeldomain";

    public const string PutAppCrashLog = "/userdata/putappcrashlog";

    public const string GetUserDataVersions = "/userdata/versions";
}
