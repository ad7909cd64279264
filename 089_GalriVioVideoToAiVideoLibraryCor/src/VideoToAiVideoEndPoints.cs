/*
 * Relative route paths for the AI video API, all under the videotoaivideo/ prefix. Callers
 * reference these constants, so editing a value changes the route for all of them at once.
 */
namespace GalriVio.VideoToAiVideoLibrary.Core;

public class VideoToAiVideoEndPoints
{
    /// <summary>
    /// Paths are lowercase with no leading or trailing slash.
    /// </summary>
    public const string VideoToAiVideoCreateNew = "videotoaivideo/createaivideo";
    public const string VideoToAiVideoUpdate = "videotoaivideo/updateaivideo";
    public const string GetOwnAiVideos = "videotoaivideo/getownaivideos";
    public const string GetEditorAiVideos = "videotoaivideo/geteditoraivideos";
    public const string VideoToAiVideoDelete = "videotoaivideo/deleteaivideo";
    public const string GetVideoToAiVideo = "videotoaivideo/getaivideo";
    public const string VideoToAiVideoConnectEvent = "videotoaivideo/connectaivideoevent";
    public const string VideoToAiVideoDisconnectEvent = "videotoaivideo/disconnectaivideoevent";
    public const string VideoToAiVideoUpdateEventJunc = "videotoaivideo/updateaivideoeventjunc";
    public const string GetEventAiVideoJuncs = "videotoaivideo/getaivideoeventjuncs";

    public const string GenerateResult = "videotoaivideo/generateresult";
    public const string GetResult = "videotoaivideo/getresult";
}
