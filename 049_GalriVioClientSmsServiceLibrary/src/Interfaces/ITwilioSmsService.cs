using System;
using System.Threading.Tasks;
using GalriVio.SmsServiceLibrary.Core.Models;

namespace GalriVio.Client.SmsServiceLibrary.Interfaces;

/// <summary>
/// Account connection contract for the Twilio SMS service.
/// </summary>
public interface ITwilioSmsService
{
    // Whether a working credential set is connected.
    bool IsConnected { get; }

    // The connected credentials (null when not connected).
    string? ConnectedAccountSid { get; }
    string? ConnectedPhoneNumber { get; }
    string? ConnectedAuthToken { get; }

    event EventHandler ConnectionChanged;

    Task<bool> ConnectAsync(string accountSid, string authToken, string fromPhone);
    Task DisconnectAsync();
    Task TryLoadStoredCredentialsAsync();
    /// <summary>
    /// Credentials are passed in, not taken from the connected state.
    /// </summary>
    Task<(bool Success, string? PhoneNumber)> GetFirstSmsCapablePhoneNumberAsync(string accountSid, string authToken);
}
