/*
 * Holds the relative route paths of the AI motion video service as string constants, one per
 * operation, all sharing the aimotionvideo/ prefix.
 */
namespace GalriVio.AiMotionVideoLibrary.Core;

public class AiMotionVideoEndPoints
{
    /// <summary>
    /// Being const, each value is copied into calling assemblies at compile time, so changing a
    /// path needs those callers rebuilt too.
    /// </summary>
    public const string AiMotionVideoCreateNew = "aimotionvideo/createmotion";
    public const string AiMotionVideoUpdate = "aimotionvideo/updatemotion";
    public const string GetOwnMotions = "aimotionvideo/getownmotions";
    public const string GetEditorMotions = "aimotionvideo/geteditormotions";
    public const string AiMotionVideoDelete = "aimotionvideo/deletemotion";
    public const string GetAiMotionVideo = "aimotionvideo/getmotion";
    public const string AiMotionVideoConnectEvent = "aimotionvideo/connectmotionevent";
    public const string AiMotionVideoDisconnectEvent = "aimotionvideo/disconnectmotionevent";
    public const string AiMotionVideoUpdateEventJunc = "aimotionvideo/updatemotioneventjunc";
    public const string GetEventMotionJuncs = "aimotionvideo/getmotioneventjuncs";
    public const string GenerateResult = "aimotionvideo/generateresult";
    public const string GetResult = "aimotionvideo/getresult";
}
