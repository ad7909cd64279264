/*
 * Looks up camera providers by CameraType; the default TryGet wraps Get and maps only
 * KeyNotFoundException to false with a null provider.
 */
using GalriVio.CaptureLibrary.Core.Models;

namespace GalriVio.Client.CaptureLibrary.Interfaces;

public interface ICameraProviderFactory
{
    ICameraProvider Get(CameraType type);
    bool TryGet(CameraType type, out ICameraProvider provider)
    {
        try
        {
            provider = Get(type);
            return true;
        }
        catch (KeyNotFoundException)
        {
            provider = null;
            return false;
        }
    }
}
