/*
 * Relative route strings for the AI effect API: effect create, update, delete and listing,
 * event-to-effect junctions, generation and result retrieval, and content rejection records. Every
 * route shares the aieffect/ prefix and has no leading or trailing slash.
 */
namespace GalriVio.AiEffectLibrary.Core;

public class AiEffectEndPoints
{
    /// <summary>
    /// Being const, these strings are compiled into each calling assembly, so a changed route
    /// reaches that assembly only after it is rebuilt.
    /// </summary>
    public const string AiEffectCreateNew = "aieffect/createeffect";
    public const string AiEffectUpdate = "aieffect/updateeffect";
    public const string AiEffectDelete = "aieffect/deleteeffect";
    public const string GetOwnEffects = "aieffect/getowneffects";
    public const string GetPublicEffects = "aieffect/getpubliceffects";
    public const string GetEditorEffects = "aieffect/geteditoreffects";
    public const string GetEffect = "aieffect/geteffect";

    public const string GetEventEffectJuncs = "aieffect/geteventeffects";
    public const string AiEffectConnectEvent = "aieffect/connecteffectevent";
    public const string AiEffectDisconnectEvent = "aieffect/disconnecteffectevent";
    public const string AiEffectUpdateEventJunc = "aieffect/updateeffecteventjunc";

    public const string GenerateResult = "aieffect/generateresult";
    public const string GetResult = "aieffect/getresult";

    // Sağlayıcı icerik-filtre ret kayitlari
    public const string GetContentRejections = "aieffect/getcontentrejections";
}
