/*
 * Fixed lowercase string values for a notification's Kind, so code that sets or compares kinds
 * uses shared constants rather than repeated literals.
 */
namespace GalriVio.Client.NotificationLibrary.Constants;

/// <summary>Notification kind constants — well-known values for the Kind column.</summary>
public static class NotificationKind
{
    public const string System = "system";
    public const string Update = "update";
    public const string Credit = "credit";
    public const string Event = "event";
    public const string Paywall = "paywall";
    public const string Trial = "trial";
    public const string Sync = "sync";
    public const string Print = "print";
}
