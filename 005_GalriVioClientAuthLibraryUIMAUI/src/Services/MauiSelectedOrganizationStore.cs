/*
 * Stores one organization id per user in MAUI Preferences, under a prefix plus the user id. A
 * blank user id makes reads return null and writes do nothing. Clearing the selection removes the
 * key.
 */
using GalriVio.Client.AuthLibrary.Interfaces;
using Microsoft.Maui.Storage;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Services
{
    // Kullanicinin secili organizasyonunu yerel tercihlerde, kullanici basina tutar.
    public class MauiSelectedOrganizationStore : ISelectedOrganizationStore
    {
        private const string KeyPrefix = "ak_selected_org_";

        public string Get(string userId)
        {
            if (string.IsNullOrWhiteSpace(userId))
            {
                return null;
            }

            // Example: user "u42" maps to the key "ak_selected_org_u42". A blank stored value
            // reads as null.
            var value = Preferences.Default.Get<string>(KeyPrefix + userId, null);
            return string.IsNullOrWhiteSpace(value) ? null : value;
        }

        public void Set(string userId, string organizationId)
        {
            if (string.IsNullOrWhiteSpace(userId))
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(organizationId))
            {
                // A blank organization id removes the key instead of storing an empty string, so a
                // later Get returns null.
                Preferences.Default.Remove(KeyPrefix + userId);
                return;
            }

            Preferences.Default.Set<string>(KeyPrefix + userId, organizationId);
        }
    }
}
