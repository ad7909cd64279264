namespace GalriVio.LeadCaptureBadgeLibrary.Core.Models.Providers.ExpoLeads;

/// <summary>
/// Credentials holds one entry per device. DeviceId and Token are the older single-device fields
/// and mirror the first entry.
/// </summary>
public class BadgeExpoLeadsApiInfo
{
    public string? DeviceId { get; set; }
    public string? Token { get; set; }
    public List<BadgeExpoLeadsCredential>? Credentials { get; set; }
}
