/*
 * Adds server-version tracking, ownership and a staging slot to a syncable object for a specific
 * DTO type. Derived classes convert between themselves and the DTO. A pulled server DTO can be
 * staged, with its version and timestamp, without being applied to the current values.
 */
using System.Collections.Concurrent;
using System.Reflection;
using GalriVio.Client.UserDataLibrary.Interfaces;

namespace GalriVio.Client.UserDataLibrary.Models;

public abstract class CloudSyncableVersionControlObject<DtoModel> : CloudSyncableObject, IContentHashable, IOwnedSyncableEntity
{
    /// <summary>
    /// A generic class gets a separate static field for each DtoModel type, and within each one the
    /// reflected property list is cached per runtime type.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, PropertyInfo[]> _trackedPropsCache = new();
    public abstract void UpdateCurrentParameters(DtoModel dtoModel);
    public abstract DtoModel GetDtoModel();
    public bool NotReadyToUse { get; set; }
    public string? OwnerUserId { get; set; }
    public virtual bool IsSharedContent => false;

    public long ActiveServerVersion { get; set; }
    public DateTime ActiveServerUpdatedAtUtc { get; set; } = DateTime.MinValue;

    public DateTime LocalModifiedAtUtc { get; set; }
    public string? ContentHash { get; set; }

    /// <summary>
    /// Returns a readable string, not a digest. It joins the values of public properties marked
    /// TrackedContent, sorted by name, with "|", and writes null as "∅"; for example, A=null and
    /// B=5 give "∅|5". It returns null when no property is marked.
    /// </summary>
    public virtual string? ComputeContentHash()
    {
        var props = _trackedPropsCache.GetOrAdd(GetType(), t => t
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.GetCustomAttribute<TrackedContentAttribute>() != null)
            .OrderBy(p => p.Name)
            .ToArray());

        if (props.Length == 0) return null;

        return string.Join(
            "|",
            props.Select(p => p.GetValue(this)?.ToString() ?? "∅")
        );
    }

    public DtoModel? StagingSettings { get; set; }
    public long? StagingServerVersion { get; set; }
    public DateTime? StagingServerUpdatedAtUtc { get; set; }

    /// <summary>
    /// An empty or null OwnerUserId counts as owned by every user. Otherwise the comparison is an
    /// exact, case-sensitive match.
    /// </summary>
    public bool IsOwnedByUser(string userId)
        => string.IsNullOrEmpty(OwnerUserId) || OwnerUserId.Equals(userId);

    /// <summary>
    /// The staged DTO is stored but not applied. The status is set directly, so none of the sync
    /// events are raised.
    /// </summary>
    public void UpdateStagingParameters(DtoModel eventDto, long stagingServerVersion,
        DateTime dtStagingServerUpdatedAtUtc)
    {
        StagingSettings = eventDto;
        StagingServerVersion = stagingServerVersion;
        StagingServerUpdatedAtUtc = dtStagingServerUpdatedAtUtc;

        CurrentSyncStatus = SyncStatus.PullSyncing;
    }
}
