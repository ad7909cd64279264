namespace GalriVio.Client.UserDataLibrary.Services;

/// <summary>
/// Bir bulut kimliğini var olan bir hedefe çözme girişiminin sonucu.
/// </summary>
public enum ReferenceTargetState
{
    /// <summary>
    /// Implicit values start at zero, so Missing is the default value.
    /// </summary>
    Missing,
    Waiting,
    Ready,
    Failed,
}
