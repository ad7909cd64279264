/*
 * Plain mutable holders for items not yet saved: a target taken from another gallery, an attached
 * image kept as a data URL, and a media file whose upload is under way with processing and done
 * flags.
 */
namespace GalriVio.Client.FaceSwapLibrary.UI.MAUI.Blazor.ViewModels;

/// <summary>Başka bir galeriden eklenecek hedef.</summary>
public class PendingLibraryTarget
{
    public int TargetLocalId { get; set; }
    public int ImageLocalId { get; set; }
    public string Name { get; set; } = "";
}

/// <summary>Ekli (henüz kaydedilmemiş) hedef görseli.</summary>
public class PendingImage
{
    public string Name { get; set; } = "";
    public string DataUrl { get; set; } = "";
}

/// <summary>Yüklemesi süren medya dosyası.</summary>
public class PendingUpload
{
    /// <summary>
    /// Defaults to a new GUID in "N" format, 32 hex digits without hyphens, so each upload gets its
    /// own key.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public int MediaLocalId { get; set; }
    public string FileName { get; set; } = "";
    public bool IsProcessing { get; set; }
    public bool IsDone { get; set; }
}
