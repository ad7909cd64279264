/*
 * Resolves a camera provider for a requested camera type from the providers given at construction,
 * indexed by their type id. A null type picks whichever provider the dictionary enumerates first.
 * Get throws where TryGet returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.CaptureLibrary.Core.Models;

namespace GalriVio.Client.CaptureLibrary.Services;

/// <summary>
/// Registered camera providers keyed by <see cref="CameraTypeId.Id"/>; the current product defaults to the first registered provider.
/// </summary>
public class CameraProviderFactory : ICameraProviderFactory
{
    private readonly Dictionary<CameraTypeId, ICameraProvider> _map;

    /// <inheritdoc />
    public CameraProviderFactory(IEnumerable<ICameraProvider> providers)
    {
        // ToDictionary throws ArgumentException when two providers share a type id, so duplicates
        // fail here at construction, not at lookup.
        _map = providers.ToDictionary(p => p.Type.Id);
    }

    /// <inheritdoc />
    public ICameraProvider Get(CameraType type)
    {
        if (_map == null || _map.Count == 0)
            throw new InvalidOperationException("No camera registered.");
        if (type == null)
            return _map.Values.First();
        // An unknown id is an error, not a fallback to the default provider.
        if (!_map.TryGetValue(type.Id, out ICameraProvider v))
            throw new KeyNotFoundException($"Camera provider '{type.Id}' is not registered in this product.");
        return v;
    }

    /// <inheritdoc />
    public bool TryGet(CameraType type, out ICameraProvider provider)
    {
        provider = null;
        if (_map == null || _map.Count == 0)
            return false;
        if (type == null)
        {
            provider = _map.Values.First();
            return true;
        }

        return _map.TryGetValue(type.Id, out provider);
    }
}
