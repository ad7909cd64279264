/*
 * Read-only view of login state, user id and TenantContext, plus change events whose arguments are
 * a bool and a TenantContext.
 */
using GalriVio.Client.CommonLibrary.Models;
using System;

namespace GalriVio.Client.CommonLibrary.Interfaces
{
    public interface IAuthReadOnly
    {
        bool IsLoggedIn { get; }

        string UserId { get; }

        event EventHandler<bool> LoginStatusChanged;

        TenantContext TenantContext { get; }

        event EventHandler<TenantContext> TenantChanged;
    }
}
