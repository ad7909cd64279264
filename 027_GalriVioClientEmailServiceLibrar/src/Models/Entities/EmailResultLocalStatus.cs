/*
 * Lifecycle stages of a local email result, ending at Completed.
 */
namespace GalriVio.Client.EmailServiceLibrary.Models.Entities
{
    public enum EmailResultLocalStatus
    {
        Initialized,
        SessionResultSet,
        ReadyToStart,
        Completed
    }
}
