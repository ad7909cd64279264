/*
 * Contract for looking up a guest-facing text by its string key.
 */
namespace GalriVio.Client.InAppLibrary.Interfaces
{
    public interface IGuestTexts
    {
        string Get(string key);
    }
}
