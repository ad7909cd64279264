/*
 * Defines the string keys under which video-to-AI-video settings are stored. Each key carries an
 * attribute giving its value type, and most also give a group, a description and a minimum. One
 * key is an account setting that holds a video file; the rest are event settings. The keys are
 * compile-time constants, so code that uses them builds the string value in.
 */
using GalriVio.BaseClassLibrary.Core.Settings;
using GalriVio.UserDataLibrary.Core.Constants;
using GalriVio.UserDataLibrary.Core.Enums;

namespace GalriVio.VideoToAiVideoLibrary.Core.Constants;

public static class VideoToAiVideoSettingsKeys
{
    [AccountSetting(SettingValueType.File, Description = "Video to AI video: default test input video", FileKind = FileType.Video)]
    public const string DefaultTestInputVideo = "VideoToAiVideoDefaultTestInputVideo";

    /// <summary>
    /// Holds the same string as DefaultTestInputVideo, so both names read and write one stored
    /// setting.
    /// </summary>
    [Obsolete("Use DefaultTestInputVideo (the Video-to-AI test input is a video).")]
    public const string DefaultTestInputImage = DefaultTestInputVideo;

    [EventSetting(SettingValueType.Bool, ApiEditable = true, Group = "AI",
        Description = "Surprise mode for video-to-AI video: the kiosk picks the effect instead of the guest.")]
    public const string VideoToAiVideoSurpriseActive = "VideoToAiVideoSurpriseActive";

    [EventSetting(SettingValueType.String, ApiEditable = true, Group = "AI",
        Description = "Title of the video-to-AI video selection screen. Empty uses the default title.")]
    public const string VideoToAiVideoPageTitle = "VideoToAiVideoPageTitle";

    /// <summary>
    /// Gives only the value type; no ApiEditable, Group or Description is set, unlike the keys
    /// around it.
    /// </summary>
    [EventSetting(SettingValueType.String)]
    public const string VideoToAiVideoScreenBackground = "VideoToAiVideoScreenBackground";

    /// <summary>
    /// Per the three descriptions, a 10 s video with fade-in 2, fade-out 3 and duration 1 fades to
    /// the AI video from 2 s to 3 s, then back from 7 s to 8 s.
    /// </summary>
    [EventSetting(SettingValueType.Number, ApiEditable = true, Group = "AI", Min = 0,
        Description = "Second from the start of the video where the cross-fade from the original to the AI video begins.")]
    public const string VideoToAiVideoFadeInSeconds = "VideoToAiVideoFadeInSeconds";

    [EventSetting(SettingValueType.Number, ApiEditable = true, Group = "AI", Min = 0,
        Description = "Distance in seconds from the end of the video where the cross-fade back to the original begins.")]
    public const string VideoToAiVideoFadeOutSeconds = "VideoToAiVideoFadeOutSeconds";

    [EventSetting(SettingValueType.Number, ApiEditable = true, Group = "AI", Min = 0,
        Description = "Length of each cross-fade between the original and the AI video, in seconds.")]
    public const string VideoToAiVideoFadeDurationSeconds = "VideoToAiVideoFadeDurationSeconds";
}
