/*
 * Caches the system's video capture device list once and maps a device id to its position in that
 * list. InitializeAsync must complete before GetOpenCvIndex, which otherwise throws; GetMap
 * instead returns an empty map.
 */
using Windows.Devices.Enumeration;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Helpers
{
    public static class CameraMapper
    {
        private static IReadOnlyList<DeviceInformation>? _cachedDevices;

        public static async Task InitializeAsync()
        {
            // Later calls keep the first list, so devices added afterwards get no index.
            if (_cachedDevices != null) return;

            var devices = await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture);
            _cachedDevices = devices;
        }

        public static int GetOpenCvIndex(string uniqueId)
        {
            if (_cachedDevices == null)
                throw new InvalidOperationException("CameraMapper.InitializeAsync() çağrılmadı!");

            for (int i = 0; i < _cachedDevices.Count; i++)
            {
                if (_cachedDevices[i].Id == uniqueId)
                    return i;
            }
            return -1; // Cam bulunamadi
        }

        public static Dictionary<string, int> GetMap()
        {
            var map = new Dictionary<string, int>();
            if (_cachedDevices == null) return map;
            // A duplicate id keeps its last index.
            for (int i = 0; i < _cachedDevices.Count; i++)
                map[_cachedDevices[i].Id] = i;
            return map;
        }
    }
}
