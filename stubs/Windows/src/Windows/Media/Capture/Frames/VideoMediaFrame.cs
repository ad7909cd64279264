// Stands in for Windows.Media.Capture.Frames.VideoMediaFrame of the Windows SDK projection: a video frame (here always a SoftwareBitmap; the host has no Direct3D).
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Graphics.Imaging;

namespace Windows.Media.Capture.Frames;

public sealed class VideoMediaFrame
{
    internal VideoMediaFrame(SoftwareBitmap softwareBitmap) => SoftwareBitmap = softwareBitmap;

    public SoftwareBitmap SoftwareBitmap { get; }

    public IDirect3DSurface? Direct3DSurface => null;
}
