/*
 * Stores and looks up the link records that join AI effects to events in a local collection,
 * searching by local integer ids or by cloud string ids. Each query runs inside
 * WithConnectionLock, skips records flagged Deleted, and passes every record it finds to
 * CacheEntity before returning it. Errors thrown inside a query are logged and turned into an
 * empty list, null or an unsuccessful response instead of being rethrown.
 */
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.Client.AiEffectLibrary.Models.Entities;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using Microsoft.Extensions.Logging;

namespace GalriVio.Client.AiEffectLibrary.Repositories;

public class AiEffectEventJunctionRepository : CloudSyncableVersionControlRepository<AiEffectEventJunctionLocalEntity, AiEffectEventJunctionDto>
{
	/// <summary>
	/// Collection name handed to the base repository, which owns the _collection used by every
	/// query below.
	/// </summary>
	private const string CollectionName = "AiEffectEventJunctions";
	private readonly ILogger<AiEffectEventJunctionRepository> _logger;
	public AiEffectEventJunctionRepository(ILogger<AiEffectEventJunctionRepository> logger, IAuthReadOnly auth) : base(CollectionName, auth)
	{
		_logger = logger;
	}

	protected override void EnsureIndexes()
	{
		// Calling the base first keeps its indexes in place; the four added here cover the id
		// fields that the Find filters below match on.
		base.EnsureIndexes();
		_collection.EnsureIndex(x => x.EffectLocalId);
		_collection.EnsureIndex(x => x.EventLocalId);
		_collection.EnsureIndex(x => x.EffectCloudId);
		_collection.EnsureIndex(x => x.EventCloudId);
	}

	internal List<AiEffectEventJunctionLocalEntity> GetListByEffectLocalId(int effectLocalId)
	{
		return WithConnectionLock(() =>
		{
			try
			{
				var results = _collection.Find(x => x.EffectLocalId == effectLocalId && !x.Deleted).ToList();
				foreach (var result in results)
				{
					CacheEntity(result);
				}
				return results;
			}
			catch (Exception ex)
			{
				// The logger is read with ?. so a null logger only skips logging and still returns
				// the empty list.
				_logger?.LogError(ex, "GetListByEffectLocalId failed for effectLocalId: {EffectLocalId}", effectLocalId);
				return new List<AiEffectEventJunctionLocalEntity>();
			}
		});
	}

	internal AiEffectEventJunctionLocalEntity? GetByEffectAndEventLocalId(int effectLocalId, int eventLocalId)
	{
		return WithConnectionLock(() =>
		{
			try
			{
				// FirstOrDefault means that if several live links share this effect and event
				// pair, only the first match is returned and cached.
				var result = _collection.Find(x => x.EffectLocalId == effectLocalId && x.EventLocalId == eventLocalId && !x.Deleted).FirstOrDefault();
				if (result != null)
				{
					CacheEntity(result);
				}
				return result;
			}
			catch (Exception ex)
			{
				_logger?.LogError(ex, "GetByEffectAndEventLocalId failed for effectLocalId: {EffectLocalId}, eventLocalId: {EventLocalId}", effectLocalId, eventLocalId);
				return null;
			}
		});
	}

	internal List<AiEffectEventJunctionLocalEntity> GetListByEventLocalId(int eventLocalId)
	{
		return WithConnectionLock(() =>
		{
			try
			{
				var results = _collection.Find(x => x.EventLocalId == eventLocalId && !x.Deleted).ToList();
				foreach (var result in results)
				{
					CacheEntity(result);
				}
				return results;
			}
			catch (Exception ex)
			{
				_logger?.LogError(ex, "GetListByEventLocalId failed for eventLocalId: {EventLocalId}. Table might not exist yet.", eventLocalId);
				return new List<AiEffectEventJunctionLocalEntity>();
			}
		});
	}

	internal List<AiEffectEventJunctionLocalEntity> GetListExceptEventLocalId(int eventLocalId)
	{
		return WithConnectionLock(() =>
		{
			try
			{
				// Returns every live link whose event is not the given one, across all effects;
				// for links to events 3, 5 and 5, passing 5 returns only the link to 3.
				var results = _collection.Find(x => x.EventLocalId != eventLocalId && !x.Deleted).ToList();
				foreach (var result in results)
				{
					CacheEntity(result);
				}
				return results;
			}
			catch (Exception ex)
			{
				_logger?.LogError(ex, "GetListExceptEventLocalId failed for eventLocalId: {EventLocalId}", eventLocalId);
				return new List<AiEffectEventJunctionLocalEntity>();
			}
		});
	}

	internal RepositoryResponse<AiEffectEventJunctionLocalEntity?> GetByAiEffectAndEventCloudId(string effectCloudId, string eventCloudId)
	{
		return WithConnectionLock(() =>
		{
			try
			{
				var result = _collection.Find(x => x.EffectCloudId == effectCloudId && x.EventCloudId == eventCloudId && !x.Deleted).FirstOrDefault();
				// A missing link and a failed query both yield a response built with false and no
				// ResponseObject, so callers see the same result for both.
				if (result == null)
				{
					return new RepositoryResponse<AiEffectEventJunctionLocalEntity?>(false);
				}
				
				CacheEntity(result);
				return new RepositoryResponse<AiEffectEventJunctionLocalEntity?>(true) { ResponseObject = result };
			}
			catch (Exception ex)
			{
				_logger?.LogError(ex, "GetByAiEffectAndEventCloudId failed for effectCloudId: {EffectCloudId}, eventCloudId: {EventCloudId}", effectCloudId, eventCloudId);
				return new RepositoryResponse<AiEffectEventJunctionLocalEntity?>(false);
			}
		});
	}
}
