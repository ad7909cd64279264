namespace GalriVio.Client.UserDataLibrary.Services;

/// <summary>Bekleyen referanslarını kendisi çözen tip.</summary>
public interface IReferenceOwner
{
    string Name { get; }
    int ResolvePendingReferences();
}
