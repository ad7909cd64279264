/*
 * Data classes for a locally stored license token: the token itself, its user, an optional
 * subscription and trial, credits and a LicensePlan. DeviceLicenseInfo signs a subset of these
 * fields, so adding a field to its payload or renaming a signed one changes every checksum.
 */
using System;
using System.Collections.Generic;
using GalriVio.LicensingLibrary.Core;

namespace GalriVio.Client.CommonLibrary.Models;

public class LocalTokenInfo
{
    public bool Success { get; set; }
    public string AccessToken { get; set; } = string.Empty;
    public string? RefreshToken { get; set; }
    public DateTime ExpiresAt { get; set; }
    public LocalSubscriptionInfo? Subscription { get; set; }
    public LocalTrialInfo? Trial { get; set; }
    public int Credits { get; set; }
    /// <summary>
    /// Starts as an empty instance, so payload building can read User.Id without a null check
    /// unless User is set to null.
    /// </summary>
    public LocalUserInfo User { get; set; } = new();

    /// <summary>
    /// Lisansın plan-aware tanımı. Trial'da Subscription null olsa bile planın
    /// feature listesi burada gelir.
    /// </summary>
    public LicensePlan? Plan { get; set; }
}

public class LocalUserInfo
{
    /// <summary>
    /// Only Id and Email from this class enter the license checksum.
    /// </summary>
    public string Id { get; set; } = string.Empty;
    public string? Email { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? AvatarUrl { get; set; }
    public string? PreferredLanguage { get; set; }
}

public class LocalSubscriptionInfo
{
    public string Status { get; set; } = string.Empty;
    public string PlanIdentifier { get; set; } = string.Empty;
    public string? ProductName { get; set; }
    public DateTime CurrentPeriodEnd { get; set; }
    public DateTime? CanceledAt { get; set; }
    public bool IsTrial { get; set; }

    /// <summary>
    /// Kullanıcının subscription'ına atanmış ürün seviyesindeki özellikler.
    /// </summary>
    [Obsolete("LocalTokenInfo.Plan.AllowedFeaturesList kullanin. Trial'da Subscription null oldugu icin bu alan ozellik listesini tasiyamaz; gecis suresince ikisi birlikte doldurulur, sonra bu alan kaldirilacak.")]
    public List<string> PlanAllowedFeatures { get; set; } = [];
}

public class LocalTrialInfo
{
    /// <summary>
    /// Both trial fields are signed, with the end date taken as UTC ticks.
    /// </summary>
    public DateTime TrialEndsAt { get; set; }
    public int RemainingDays { get; set; }
}
