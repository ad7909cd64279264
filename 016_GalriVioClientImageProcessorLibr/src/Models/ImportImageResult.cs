using System;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;

namespace GalriVio.Client.ImageProcessorLibrary.Models;

/// <summary>
/// Response wrapper for image imports. Carries the success flag and, on success,
/// the imported image entity.
/// </summary>
public class ImportImageResult : BasicResponse
{
    /// <summary>
    /// Leaves Image null.
    /// </summary>
    public ImportImageResult()
    {
    }

    public ImportImageResult(bool success) : base(success, "")
    {
    }

    /// <summary>
    /// A non-null image is required here. Every constructor passes an empty message.
    /// </summary>
    public ImportImageResult(bool success, ImageLocalEntity image) : base(success, "")
    {
        Image = image ?? throw new ArgumentNullException(nameof(image));
    }

    public ImageLocalEntity? Image { get; set; }
}
