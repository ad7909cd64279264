using GalriVio.BaseClassLibrary.Core.Responses;
using GalriVio.LeadCaptureBadgeLibrary.Core.Enums;

namespace GalriVio.LeadCaptureBadgeLibrary.Core.Models.Api;

public class LeadBadgeResolveResponse : ApiResponse
{
    public LeadBadgeResolveResultCode ResultCode { get; set; }

    /// <summary>
    /// The provider that resolved the badge.
    /// </summary>
    public BadgeApiProviderType Provider { get; set; }

    /// <summary>
    /// Null unless the badge was found.
    /// </summary>
    public Participant? Participant { get; set; }

    /// <summary>
    /// The provider's raw reply.
    /// </summary>
    public string? RawJson { get; set; }
}
