// Stands in for Windows.Media.Capture.Frames.MediaFrameSourceInfo of the Windows SDK projection: what a frame source is.
namespace Windows.Media.Capture.Frames;

public sealed class MediaFrameSourceInfo
{
    internal MediaFrameSourceInfo(string id, MediaFrameSourceKind sourceKind)
    {
        Id = id;
        SourceKind = sourceKind;
    }

    public string Id { get; }

    public MediaFrameSourceKind SourceKind { get; }
}
