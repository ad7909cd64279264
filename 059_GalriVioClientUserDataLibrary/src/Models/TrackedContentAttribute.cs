namespace GalriVio.Client.UserDataLibrary.Models;

/// <summary>
/// Marker attribute that can only go on properties and carries no data.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Property)]
public sealed class TrackedContentAttribute : System.Attribute;
