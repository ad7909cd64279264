using GalriVio.Client.InAppLibrary.Interfaces;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;

/// <summary>
/// Guest-flow texts of the capture pages; the host registers one instance for this and for
/// IGuestTexts, so a key resolves the same through both.
/// </summary>
public interface IGuestContentTexts : IGuestTexts
{
}
