/*
 * Keeps a single handoff token in MAUI SecureStorage under a fixed key. Each read failure becomes
 * null, and write or delete failures are silently ignored.
 */
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using System.Threading.Tasks;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Services
{
    public class HandoffTokenStore : IHandoffTokenStore
    {
        private const string HandoffTokenKey = "acq_handoff_token";

        public async Task<string> GetAsync()
        {
            try
            {
                var token = await SecureStorage.Default.GetAsync(HandoffTokenKey);
                // A blank stored value reads as null, the same as a missing or unreadable one.
                return string.IsNullOrWhiteSpace(token) ? null : token;
            }
            catch
            {
                return null;
            }
        }

        public async Task SetAsync(string token)
        {
            // Blank tokens are ignored, so passing an empty string does not clear a stored token;
            // DeleteAsync does that.
            if (string.IsNullOrWhiteSpace(token))
            {
                return;
            }

            try
            {
                await SecureStorage.Default.SetAsync(HandoffTokenKey, token);
            }
            catch { }
        }

        public Task DeleteAsync()
        {
            try
            {
                // Remove is synchronous, so the method returns an already-completed task.
                SecureStorage.Default.Remove(HandoffTokenKey);
            }
            catch { }

            return Task.CompletedTask;
        }
    }
}
