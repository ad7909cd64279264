namespace GalriVio.Client.FileManagementLibrary.UI.MAUI.Models;

/// <summary>
/// Galeriye / herkese açık dosyaya kaydetmenin sonucu.
/// Cancelled = kullanıcı platform diyaloğunu iptal etti (bir hata değil).
/// Success=false & Cancelled=false = platform iznini reddetti / yazma başarısız.
/// SavedLocation = dosyanın görüleceği yer (yol veya okunabilir ad).
/// </summary>
public sealed record MediaSaveResult(bool Success, string? ErrorMessage = null,
    bool Cancelled = false, string? SavedLocation = null);

/// <summary>
/// Çok dosyalı galeri kaydı sonucu.
/// Success yerine: kaç dosya kaydedildi, hangi dosyalar başarısız + neden (yol → hata mesajı).
/// Cancelled = izin diyaloğu reddedildi (hiçbiri yazılmadı).
/// </summary>
public sealed record MediaSaveManyResult(int Saved,
    IReadOnlyDictionary<string, string> Failed, bool Cancelled = false);
