/*
 * Reports the device identifier that an identity regeneration replaced, so callers can move data
 * from it. Complete deletes that stored value.
 */
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Services
{
    public sealed class DeviceIdMigration : IDeviceIdMigration
    {
        private readonly IDeviceIdentity _identity;

        public DeviceIdMigration(IDeviceIdentity identity)
        {
            _identity = identity;
        }

        public string PreviousDeviceUniqueIdentifier
        {
            get
            {
                // Kimlik uretimini once tetikler; onceki kimlik gerekirse bu sirada saklanir.
                try { _ = _identity.DeviceUniqueIdentifier; }
                catch { }

                // The value is static and backed by a file, so it is the same across instances. It
                // is empty when nothing was saved or the read fails.
                return DeviceIdentity.PreviousDeviceUniqueIdentifier;
            }
        }

        public void Complete()
            => DeviceIdentity.ClearPreviousDeviceUniqueIdentifier();
    }
}
