/*
 * Names the states a feature add-on can be in.
 */
namespace GalriVio.Client.AuthLibrary.Services
{
    public enum FeatureAddOnStatus
    {
        /// <summary>
        /// Value zero, so an unset field of this enum reads None.
        /// </summary>
        None,
        Active,
        Ended,
        Unverified,
    }
}
