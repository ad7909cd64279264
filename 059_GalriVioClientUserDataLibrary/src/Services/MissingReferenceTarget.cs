namespace GalriVio.Client.UserDataLibrary.Services;

/// <summary>
/// Eksik hedef varken yabancı anahtarla ne yapılacağı.
/// </summary>
public enum MissingReferenceTarget
{
    /// <summary>Yabancı anahtarı temizle.</summary>
    Clear,
    /// <summary>Sahibi kaldır.</summary>
    RemoveOwner,
}
