/*
 * Defines the in-app route strings that a NotificationDto's ActionRoute may hold, each a
 * lowercase, hyphenated token.
 */
namespace GalriVio.NotificationLibrary.Core;

public static class NotificationActionRoutes
{
    public const string Booth = "booth";
    public const string Paywall = "paywall";
    public const string Credits = "credits";
    public const string ManageSubStore = "manage-sub-store";
    public const string ManageSubWeb = "manage-sub-web";

    /// <summary>
    /// Gathers the same five constants in declaration order.
    /// </summary>
    public static readonly string[] All =
    [
        Booth,
        Paywall,
        Credits,
        ManageSubStore,
        ManageSubWeb,
    ];
}
