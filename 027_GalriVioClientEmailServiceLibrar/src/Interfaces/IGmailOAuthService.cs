/*
 * Contract for a Gmail OAuth connection: authorization state, the connected address, a change
 * event, authorize and revoke, access-token retrieval and loading a stored token.
 */
using System;
using System.Threading.Tasks;

namespace GalriVio.Client.EmailServiceLibrary.Interfaces
{
    public interface IGmailOAuthService
    {
        bool IsAuthorized { get; }
        string ConnectedEmail { get; }
        event EventHandler AuthorizationChanged;
        Task<bool> AuthorizeAsync();
        Task RevokeAsync();
        Task<string> GetAccessTokenAsync();
        Task TryLoadStoredTokenAsync();
    }
}
