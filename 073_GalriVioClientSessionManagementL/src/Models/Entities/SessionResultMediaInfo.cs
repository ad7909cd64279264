using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;

/// <summary>
/// Client-side model for session result media.
/// Converts to the core DTO for API transport.
/// </summary>
public class SessionResultMediaInfo
{
    /// <summary>Identifier of the media in cloud storage.</summary>
    public string CloudId { get; set; }

    /// <summary>Local database ID for the media asset.</summary>
    public int LocalId { get; set; }

    public MediaType MediaType { get; set; }

    /// <summary>Prevents this media from being included in print operations.</summary>
    public bool ExcludeFromPrint { get; set; } = false;

    /// <summary>Native width/height. Defaults to 1.33 (4:3).</summary>
    public double AspectRatio { get; set; } = 1.33;

    /// <summary>Convert to the DTO model for API transport.</summary>
    public SessionResultMediaInfoDtoModel ToDtoModel()
    {
        // Only CloudId, MediaType and AspectRatio reach the DTO; LocalId and ExcludeFromPrint are
        // dropped. CloudId passes through unchanged, null included. The 1.33 default is 4/3
        // (1.333...) cut to two places.
        return new SessionResultMediaInfoDtoModel
        {
            CloudId = CloudId,
            MediaType = MediaType,
            AspectRatio = AspectRatio
        };
    }
}
