/*
 * Legacy set of AI video content kinds, each labelled with a display Description.
 */
using System.ComponentModel;

namespace GalriVio.TemplateManagementLibrary.Core.Enums;

/// <summary>
/// Obsolete without the error flag, so existing uses still compile but raise a warning.
/// </summary>
[Obsolete("4.0.0: AI video girdisi kaynak katman turunun metin anahtari (TemplateLayerTypes.AiContentFromLegacy).")]
public enum AiVideoContentType
{
    [Description("AI Effect")]
    AIEffect, 
    [Description("AI Face Swap")]
    FaceSwap,
    [Description("Photo")]
    Photo
}
