/*
 * Plain view-model shapes for the camera settings screen: CameraModel is one mutable camera entry
 * whose strings default to empty and whose type defaults to Webcam, and the records group pickable
 * cameras under a title with an optional note.
 */
using GalriVio.CaptureLibrary.Core.Models;
using System.Collections.Generic;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Blazor.ViewModels;

public class CameraModel
{
        public string Id { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Detail { get; set; } = string.Empty;
        public CameraType Type { get; set; } = CameraType.Webcam;
        public bool IsDefault { get; set; }
        public bool IsDslr { get; set; }
        public bool IsOffline { get; set; }
        public bool IsSearching { get; set; }
}

public record AvailableCameraGroup(
        string Title,
        List<AvailableCameraItem> Items,
        string? Note = null
);

/// <summary>
/// IsActive defaults to false, so callers that omit it get an inactive item.
/// </summary>
public record AvailableCameraItem(
        string Id,
        string Name,
        string Detail,
        string IconType,
        bool IsAdded,
        bool IsActive = false
);
