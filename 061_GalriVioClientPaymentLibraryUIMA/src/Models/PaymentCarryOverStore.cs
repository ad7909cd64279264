/*
 * Keeps at most one PaymentCarryOverRecord as JSON under a single Preferences key. Save overwrites
 * it and Clear removes it, and any storage or serialization error is swallowed.
 */
using System.Text.Json;
using Microsoft.Maui.Storage;

namespace GalriVio.Client.PaymentLibrary.UI.MAUI.Models;

/// <summary>
/// PaymentCarryOverRecord'un persistent storage'ı.
/// </summary>
public static class PaymentCarryOverStore
{
    private const string PrefKey = "PendingPaidCarryOver";
    public static PaymentCarryOverRecord? Get()
    {
        try
        {
            var json = Preferences.Default.Get<string?>(PrefKey, null);
            // Missing, empty and unreadable data all yield null, so callers cannot tell absence
            // from failure.
            return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<PaymentCarryOverRecord>(json);
        }
        catch { return null; }
    }

    public static void Save(PaymentCarryOverRecord record)
    {
        try { Preferences.Default.Set(PrefKey, JsonSerializer.Serialize(record)); }
        catch { }
    }

    public static void Clear()
    {
        try { Preferences.Default.Remove(PrefKey); }
        catch { }
    }
}
