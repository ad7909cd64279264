/*
 * XpressLeadPro provider settings: AuthKey, ExId and EventCode, each of them nullable.
 */
namespace GalriVio.LeadCaptureBadgeLibrary.Core.Models.Providers.XpressLeadPro;

public class XpressLeadProApiInfo
{
    public string? AuthKey { get; set; }
    public string? ExId { get; set; }
    public string? EventCode { get; set; }
}
