namespace GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;

/// <summary>
/// Marks the result service of each AI media transformer (effects, face swap, motion video, word portrait, background removal).
/// </summary>
public interface IMediaTransformerResultService
{
}
