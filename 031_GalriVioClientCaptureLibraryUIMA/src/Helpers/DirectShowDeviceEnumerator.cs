/*
 * Lists DirectShow video input devices through COM by walking the monikers of the video input
 * category and reading each one's FriendlyName and DevicePath from its property bag. Every COM
 * object obtained is released in a finally block, and failures at any stage yield an empty or
 * partial list instead of an exception. Indices are positions in enumeration order, so
 * ResolveIndexByDevicePath re-enumerates on each call to map a device path to the index current at
 * that moment.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Helpers
{
    /// <summary>
    /// A DirectShow video capture device as listed by the CLSID_VideoInputDeviceCategory enumerator,
    /// with its enumeration index, friendly name and device path.
    /// </summary>
    internal readonly record struct DShowVideoDevice(int Index, string FriendlyName, string DevicePath);

    internal static class DirectShowDeviceEnumerator
    {
        /// <summary>
        /// Class id used to create the device enumerator, and the category passed to
        /// CreateClassEnumerator.
        /// </summary>
        private static readonly Guid CLSID_SystemDeviceEnum = new("62BE5D10-60EB-11d0-BD3B-00A0C911CE86");
        private static readonly Guid CLSID_VideoInputDeviceCategory = new("860BB310-5D01-11d0-BD3B-00A0C911CE86");

        public static List<DShowVideoDevice> Enumerate()
        {
            var result = new List<DShowVideoDevice>();
            ICreateDevEnum? createDevEnum = null;
            IEnumMoniker? enumMoniker = null;
            try
            {
                var type = Type.GetTypeFromCLSID(CLSID_SystemDeviceEnum);
                if (type is null) return result;

                createDevEnum = Activator.CreateInstance(type) as ICreateDevEnum;
                if (createDevEnum is null) return result;

                var category = CLSID_VideoInputDeviceCategory;
                var hr = createDevEnum.CreateClassEnumerator(ref category, out enumMoniker, 0);
                // Any non-zero HRESULT, including S_FALSE for an empty category, ends with an
                // empty list.
                if (hr != 0 || enumMoniker is null) return result;

                var monikers = new IMoniker[1];
                int idx = 0;
                // Monikers are fetched one at a time until Next stops returning 0.
                while (enumMoniker.Next(1, monikers, IntPtr.Zero) == 0 && monikers[0] is not null)
                {
                    var moniker = monikers[0];
                    try
                    {
                        // Missing names fall back, e.g. the third device with no readable
                        // properties gets both FriendlyName and DevicePath "Camera 2".
                        var friendlyName = ReadProperty(moniker, "FriendlyName") ?? $"Camera {idx}";
                        var devicePath = ReadProperty(moniker, "DevicePath") ?? friendlyName;
                        result.Add(new DShowVideoDevice(idx, friendlyName, devicePath));
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(moniker);
                        // Clearing the slot means the loop's null check only sees what Next just
                        // wrote, never the released moniker.
                        monikers[0] = null!;
                    }
                    idx++;
                }
            }
            catch
            {
                // Best-effort enumeration; return whatever was found so far.
            }
            finally
            {
                if (enumMoniker is not null) Marshal.ReleaseComObject(enumMoniker);
                if (createDevEnum is not null) Marshal.ReleaseComObject(createDevEnum);
            }
            return result;
        }

        /// <summary>
        /// Returns the current DirectShow device index whose DevicePath matches (case-insensitive), or -1.
        /// </summary>
        public static int ResolveIndexByDevicePath(string devicePath)
        {
            foreach (var device in Enumerate())
            {
                if (string.Equals(device.DevicePath, devicePath, StringComparison.OrdinalIgnoreCase))
                    return device.Index;
            }
            return -1;
        }

        /// <summary>
        /// Binds the moniker to its IPropertyBag and returns the property only when Read succeeds
        /// with a non-blank string; otherwise null.
        /// </summary>
        private static string? ReadProperty(IMoniker moniker, string property)
        {
            object? bagObj = null;
            try
            {
                var iid = typeof(IPropertyBag).GUID;
                moniker.BindToStorage(null, null, ref iid, out bagObj);
                if (bagObj is IPropertyBag bag && bag.Read(property, out var value, IntPtr.Zero) == 0 && value is string s && !string.IsNullOrWhiteSpace(s))
                    return s;
            }
            catch
            {
                // property missing on this device, ignore
            }
            finally
            {
                if (bagObj is not null && Marshal.IsComObject(bagObj))
                    Marshal.ReleaseComObject(bagObj);
            }
            return null;
        }
    }
}
