/*
 * Trial part of a login reply, giving the trial days left.
 */
namespace GalriVio.AuthLibrary.Core.Models.OAuth;

public class OAuthTrialInfo
{
    public int RemainingDays { get; set; }
}
