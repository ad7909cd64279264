namespace GalriVio.Client.SettingsLibrary.Interfaces;

/// <summary>Galeri öğesi: belirli kutucuğun devre dışı olduğunu işaretler.</summary>
public interface IGalleryItemBox : IGalleryItemBase
{
    /// <returns>En az bir değer değiştiyse true.</returns>
    bool SetBoxDisabled(int boxIndex, bool isDisabled);
}
