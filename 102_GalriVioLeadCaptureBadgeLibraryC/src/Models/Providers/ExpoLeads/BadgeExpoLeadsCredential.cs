/*
 * One device's entry in the ExpoLeads Credentials list: a device id and a token.
 */
namespace GalriVio.LeadCaptureBadgeLibrary.Core.Models.Providers.ExpoLeads;

public class BadgeExpoLeadsCredential
{
    public string? DeviceId { get; set; }
    public string? Token { get; set; }
}
