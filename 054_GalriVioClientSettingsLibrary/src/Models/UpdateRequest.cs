/*
 * Record carrying one ForceChangeId; two requests with equal ids are equal.
 */
namespace GalriVio.Client.SettingsLibrary.Models
{
    public record UpdateRequest(int ForceChangeId);
}
