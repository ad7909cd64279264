using GalriVio.Client.AuthLibrary.Enums;

namespace GalriVio.Client.AuthLibrary.Interfaces
{
    /// <summary>
    /// Install attribution: resolves this install against the acquisition service once, or
    /// exchanges a code the user pasted for a handoff token.
    /// </summary>
    public interface IAcquisitionResolverService
    {
        Task EnsureResolvedAsync();

        Task<ClaimCodeResult> TryClaimCodeAsync(string code);
    }
}
