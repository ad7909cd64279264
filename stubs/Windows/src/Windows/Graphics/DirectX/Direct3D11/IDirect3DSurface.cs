// Stands in for Windows.Graphics.DirectX.Direct3D11.IDirect3DSurface of the Windows SDK projection:
// a GPU surface. The stand-in host has no Direct3D, so nothing hands one out.
namespace Windows.Graphics.DirectX.Direct3D11;

public interface IDirect3DSurface : IDisposable
{
}
