/*
 * Presents read-only login state, tenant context and the current user id by forwarding each to a
 * wrapped auth service or account manager. Nothing is cached here, so every read reflects the
 * wrapped objects at that moment.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
namespace GalriVio.Client.AuthLibrary.Services
{
    // Adapter: exposes only read-only auth state (IAuthReadOnly), never a login method.
    public sealed class AuthReadOnlyAdapter : IAuthReadOnly
    {
        private readonly Interfaces.IAuthService _auth;
        private readonly IAccountInfoManager _account;
        public AuthReadOnlyAdapter(Interfaces.IAuthService auth, IAccountInfoManager account)
        {
            _auth = auth;
            _account = account;
        }
        public bool IsLoggedIn => _auth.IsLoggedin;
        /// <summary>
        /// Null whenever the account manager has no current account.
        /// </summary>
        public string? UserId => _account.Current?.UserId;
        public event EventHandler<bool>? LoginStatusChanged
        {
            // Handlers are stored on the wrapped auth service itself, so the sender they receive
            // is whatever that service passes.
            add { _auth.LoginStatusChanged += value; }
            remove { _auth.LoginStatusChanged -= value; }
        }
        public TenantContext? TenantContext => _auth.CurrentTenantContext;
        public event EventHandler<TenantContext?>? TenantChanged
        {
            add { _auth.TenantChanged += value; }
            remove { _auth.TenantChanged -= value; }
        }
    }
}
