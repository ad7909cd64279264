using GalriVio.Client.FileManagementLibrary.Models;

namespace GalriVio.Client.VideoProcessorLibrary.Interfaces;

/// <summary>
/// Videonun yön (orientation) metadata'sını piksellere işler.
/// </summary>
public interface IOrientationNormalizer
{
    /// <summary>Videoda yön metadata'sı olup olmadığını döndürür.</summary>
    bool HasOrientationMetadata(string localPath);

    /// <summary>
    /// Yön bilgisini piksellere uygular ve sonucu <paramref name="outputPath"/> yoluna yazar.
    /// </summary>
    MediaData BakeOrientation(string inputPath, string outputPath);
}
