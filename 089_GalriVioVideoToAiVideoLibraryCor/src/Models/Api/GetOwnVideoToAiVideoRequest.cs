using GalriVio.UserDataLibrary.Core.Models;

namespace GalriVio.VideoToAiVideoLibrary.Core.Models.Api;

/// <summary>
/// ExceptIds starts as an empty list, not null, when constructed.
/// </summary>
public class GetOwnVideoToAiVideoRequest
{
    /// <summary>
    /// Istemcide zaten bulunan, haric tutulacak kayitlar.
    /// </summary>
    public List<EntityVersionCheckModel> ExceptIds { get; set; } = new();
}
