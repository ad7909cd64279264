namespace GalriVio.Client.AuthLibrary.Interfaces
{
    /// <summary>
    /// Per-install boolean flags that survive restarts.
    /// </summary>
    public interface IInstallFlagStore
    {
        bool Get(string key, bool defaultValue = false);

        void Set(string key, bool value);
    }
}
