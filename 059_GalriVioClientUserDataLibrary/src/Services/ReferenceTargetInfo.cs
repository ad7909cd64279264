namespace GalriVio.Client.UserDataLibrary.Services;

/// <summary>
/// The state of a reference target and, when it is Ready, its CloudId.
/// </summary>
public readonly record struct ReferenceTargetInfo(ReferenceTargetState State, string CloudId)
{
    /// <summary>
    /// The shared Missing and Waiting values carry no CloudId.
    /// </summary>
    public static readonly ReferenceTargetInfo Missing = new ReferenceTargetInfo(ReferenceTargetState.Missing, null);
    public static readonly ReferenceTargetInfo Waiting = new ReferenceTargetInfo(ReferenceTargetState.Waiting, null);
}
