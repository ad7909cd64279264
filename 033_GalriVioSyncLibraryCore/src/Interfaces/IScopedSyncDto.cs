using GalriVio.UserDataLibrary.Core.Interfaces;

namespace GalriVio.SyncLibrary.Core.Interfaces;

// A Dto whose owner is a scope rather than a user.
public interface IScopedSyncDto : IVersionControlDtoModel
{
    /// <summary>
    /// Read-only on the interface; implementers decide how it is set.
    /// </summary>
    string ScopeId { get; }
}
