/*
 * Classifies a referenced target as valid, missing or waiting, and pairs that state with the
 * target's cloud id.
 */
namespace GalriVio.Client.UserDataLibrary.Services
{
    /// <summary>
    /// 참조 대상의 상태 분류
    /// </summary>
    public enum ReferenceTargetState
    {
        Valid,
        Missing,
        Waiting,
    }

    public readonly record struct ReferenceTargetInfo(ReferenceTargetState State, string CloudId)
    {
        /// <summary>
        /// The shared Missing and Waiting values carry a null CloudId; a Valid value has to be
        /// built with its id.
        /// </summary>
        public static readonly ReferenceTargetInfo Missing = new ReferenceTargetInfo(ReferenceTargetState.Missing, null);
        public static readonly ReferenceTargetInfo Waiting = new ReferenceTargetInfo(ReferenceTargetState.Waiting, null);
    }
}
