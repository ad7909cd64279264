/*
 * Signs a LocalTokenInfo with HMAC-SHA256 and later checks that the data still matches that
 * signature. SetLicenseData and GenerateCheckSum build a delimited text payload, hash it with the
 * given key and keep the Base64 result. Validate rebuilds the payload and compares the two. The
 * same key must be used on both sides, and any change to a signed field or to the payload layout
 * makes Validate return false.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace GalriVio.Client.CommonLibrary.Models;

public class DeviceLicenseInfo
{
    /// Yerel olarak saklanan aktif lisans bilgileri.
    public LocalTokenInfo LicenseData { get; private set; } = default!;


    /// Veri bütünlüğü doğrulaması için HMAC-SHA256 imzası.
    private string CheckSumValue { get; set; } = string.Empty;


    /// Lisans verisini atar ve checksum'ı yeniden hesaplar.
    public void SetLicenseData(LocalTokenInfo data, string key)
    {
        LicenseData = data ?? throw new ArgumentNullException(nameof(data));
        CheckSumValue = ComputeHmac(key, BuildPayload(LicenseData));
    }

    /// Mevcut lisans verisi için checksum üretir.
    public void GenerateCheckSum(string key)
    {
        // LicenseData is declared non-nullable but holds null until SetLicenseData runs, so this
        // check can be hit.
        if (LicenseData is null)
        {
            throw new InvalidOperationException(
                $"{nameof(LicenseData)} atanmadan checksum üretilemez.");
        }

        CheckSumValue = ComputeHmac(key, BuildPayload(LicenseData));
    }


    /// Saklanan checksum ile güncel veriden hesaplanan checksum'ı karşılaştırır.
    public bool Validate(string key)
    {
        // An empty checksum means neither setter has run yet, so an unsigned instance never
        // validates.
        if (LicenseData is null || string.IsNullOrEmpty(CheckSumValue))
        {
            return false;
        }

        var currentCheckSum = ComputeHmac(key, BuildPayload(LicenseData));
        return string.Equals(CheckSumValue, currentCheckSum, StringComparison.Ordinal);
    }

    /// <summary>
    /// Only the fields appended here are signed, so user names, PlanIdentifier and CanceledAt can
    /// change without affecting Validate.
    /// </summary>
    private static string BuildPayload(LocalTokenInfo data)
    {
        var sb = new StringBuilder();
        sb.Append(data.Success).Append('|');
        sb.Append(data.AccessToken).Append('|');
        sb.Append(data.RefreshToken ?? string.Empty).Append('|');
        sb.Append(data.ExpiresAt.ToUniversalTime().Ticks).Append('|');
        sb.Append(data.User.Id).Append('|');
        sb.Append(data.User.Email ?? string.Empty).Append('|');
        sb.Append(data.Credits);

        if (data.Subscription is not null)
        {
            sb.Append('|');
            sb.Append(data.Subscription.Status).Append('|');
            sb.Append(data.Subscription.ProductName ?? string.Empty).Append('|');
            sb.Append(data.Subscription.CurrentPeriodEnd.ToUniversalTime().Ticks).Append('|');
            sb.Append(data.Subscription.IsTrial);
        }

        if (data.Trial is not null)
        {
            sb.Append('|');
            sb.Append(data.Trial.TrialEndsAt.ToUniversalTime().Ticks).Append('|');
            sb.Append(data.Trial.RemainingDays);
        }

        // Plan HMAC input: yeni Plan modelindeki alanlar tamperlanmasın diye imzaya dahil.

        if (data.Plan is not null)
        {
            sb.Append("|plan|");
            sb.Append(data.Plan.Identifier ?? string.Empty).Append('|');
            var features = data.Plan.AllowedFeaturesList;

            // Writing -1 for a null list and 0 for an empty one keeps those two cases from
            // producing the same payload.
            sb.Append(features?.Count ?? -1);
            if (features is not null)
            {
                foreach (var f in features)
                {
                    // Each feature gets the 0x1F unit separator in front, so ["a","b"] adds 2,
                    // separator, a, separator, b, and a '|' inside a name cannot shift later
                    // fields.
                    sb.Append('\x1F');
                    sb.Append(f ?? string.Empty);
                }
            }
        }

        return sb.ToString();
    }

    private static string ComputeHmac(string key, string payload)
    {
        var keyBytes = Encoding.UTF8.GetBytes(key);
        var payloadBytes = Encoding.UTF8.GetBytes(payload);
        using var hmac = new HMACSHA256(keyBytes);
        // HMAC-SHA256 yields 32 bytes, which always encode to a 44-character Base64 string.
        return Convert.ToBase64String(hmac.ComputeHash(payloadBytes));
    }
}
