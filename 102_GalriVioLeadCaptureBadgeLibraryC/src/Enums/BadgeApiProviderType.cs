namespace GalriVio.LeadCaptureBadgeLibrary.Core.Enums;

/// <summary>
/// Badge data source of an event. The number is what the settings store, so members keep their
/// place.
/// </summary>
public enum BadgeApiProviderType
{
    RetrieveMyLeads,
    XpressLeadPro,
    ExpoLeads,
    Maritz,
    RegularOffline,
    ExpoBadge,
    Cvent,
    EventCitadel,
    FieldDriveLeads,
    CompuLead
}
