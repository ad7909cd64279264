/*
 * Builds this device's identifier from a base id plus the sanitized device name, and passes
 * through the MAUI DeviceInfo values. GetDeviceIdentifier keeps the base id in device.id under
 * LocalApplicationData and checks it against a hardware fingerprint stored in device.fp. On a
 * fingerprint mismatch it switches to a new id. When the cache predates fingerprints, it moves to
 * the publisher system id and stores the old full identifier in device.prev, which
 * DeviceIdMigration reads and clears. With no cache it falls back through the publisher system id,
 * the EAS id, MachineGuid and a random GUID. One static lock covers all three files.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Helpers;
using Microsoft.Maui.Devices;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Services
{
    // Cihazın kimliğini tek kaynaktan üretir
    public class DeviceIdentity : IDeviceIdentity
    {
        /// <summary>
        /// This lock is static, so every instance in the process shares it. It keeps reads and
        /// writes of device.id, device.fp and device.prev from interleaving.
        /// </summary>
        private static readonly object _cacheLock = new object();

        public string DeviceUniqueIdentifier
        {
            // Recomputed on every read, which touches the registry and the cache files each time.
            // Example: base id "ABC123" and device name "Booth 2" give "ABC123Booth2".
            get => GetDeviceIdentifier() + SanitizeForId(DeviceName);
            // The assigned value is discarded. Every read recomputes the value from the device.
            set { }
        }

        public string DeviceName
        {
            get => DeviceInfo.Name;
            set { }
        }

        /// <summary>
        /// Keeps only ASCII letters, digits, '-' and '_'. Example: "Booth 1 (Ön)" becomes
        /// "Booth1n". A null or empty name gives an empty suffix, so the identifier is just the
        /// base id.
        /// </summary>
        private static string SanitizeForId(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            var builder = new System.Text.StringBuilder(value.Length);
            foreach (var ch in value)
            {
                if (ch is (>= 'a' and <= 'z') or (>= 'A' and <= 'Z') or (>= '0' and <= '9') or '-' or '_')
                {
                    builder.Append(ch);
                }
            }

            return builder.ToString();
        }

        public string DeviceLanguage
        {
            // Prefers the localization service's culture. It falls back to the current UI culture
            // when the service instance or its culture is null.
            get => GalriVio.Client.LocalizationLibrary.UI.MAUI.Services.LocalizationService.Instance?.Culture?.TwoLetterISOLanguageName
                        ?? System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            set { }
        }
        public string MacAddress
        {
            get => GetDeviceMacAddress();
            set { }
        }


        // Paketli (Store) build platformu "WindowsStore" olarak bildirir; sonuc bir kez
        // onbellege alinir.
        private const string StorePackageIdentityName = "GalriVio.AIPhotoBoothProEventApp";
        /// <summary>
        /// Null until the first platform query. After that the result is fixed for the life of the
        /// process.
        /// </summary>
        private static bool? _isStorePackage;

        public string Platform
        {
            get => GetPlatformString();
            set { }
        }

        private static string GetPlatformString()
        {
            if (!_isStorePackage.HasValue)
            {
                // Package.Current can throw, for example when the process has no package identity.
                // The catch then treats the app as not a Store package.
                try
                {
                    // Ordinal comparison, so a package name that differs even only in case counts
                    // as not the Store build.
                    _isStorePackage = string.Equals(
                        Windows.ApplicationModel.Package.Current?.Id?.Name,
                        StorePackageIdentityName,
                        StringComparison.Ordinal);
                }
                catch
                {
                    _isStorePackage = false;
                }
            }

            if (!_isStorePackage.Value)
            {
                // Non-Store builds report MAUI's platform name, for example "WinUI" on Windows.
                return DeviceInfo.Platform.ToString();
            }

            return "WindowsStore";
        }

        public string OsVersion
        {
            get => DeviceInfo.VersionString;
            set { }
        }

        public string DeviceModel
        {
            get => DeviceInfo.Model;
            set { }
        }

        public string Manufacturer
        {
            get => DeviceInfo.Manufacturer;
            set { }
        }

        // Kimlik onbellekten okunur; onbellekteki donanim parmak izi bu makinenin parmak
        // iziyle tutmuyorsa (klon imaj) yeni kimlik uretilir.
        public string GetDeviceIdentifier()
        {
            // All three sources are read up front, and each returns an empty string on failure.
            // The branches below choose a path by which of them are empty.
            string sistemkimligi = TryGetSystemIdentification();

            string parmakizi = TryGetHardwareFingerprint();

            string cachedId = TryReadCachedId();
            if (!string.IsNullOrWhiteSpace(cachedId))
            {
                // This machine has no readable fingerprint, so the cache can't be checked and is
                // returned unchanged.
                if (string.IsNullOrWhiteSpace(parmakizi))
                {
                    return cachedId;
                }

                string mevcutParmakIzi = TryReadFingerprint();
                if (!string.IsNullOrWhiteSpace(mevcutParmakIzi))
                {
                    // The comparison ignores case. A match means the cache was written under this
                    // hardware configuration.
                    if (string.Equals(mevcutParmakIzi, parmakizi, StringComparison.OrdinalIgnoreCase))
                    {
                        return cachedId;
                    }

                    // Mismatch path. The new id is the publisher system id, or a 32-digit random
                    // hex GUID when that is unavailable. If the candidate equals the cached id,
                    // for example when both machines report the same system id, a random GUID
                    // replaces it so the two copies do not share an identifier.
                    string catisiKimligi = !string.IsNullOrWhiteSpace(sistemkimligi) ? sistemkimligi : Guid.NewGuid().ToString("N");
                    if (string.Equals(catisiKimligi, cachedId, StringComparison.OrdinalIgnoreCase))
                    {
                        catisiKimligi = Guid.NewGuid().ToString("N");
                    }

                    System.Diagnostics.Trace.WriteLine(
                        "[DEVICEID] onbellek baska bir makinenin (klon imaj) - parmak izi tutmuyor, yeni kimlik");
                    // Overwrites device.id and device.fp, so the next call takes the
                    // matching-fingerprint path. No previous identifier is saved on this path.
                    return CacheAndReturn(catisiKimligi);
                }

                // Reached when a fingerprint is readable but device.fp is missing or blank, which
                // means the cache was written without a stored fingerprint.
                if (string.IsNullOrWhiteSpace(sistemkimligi))
                {
                    WriteFingerprint(parmakizi); // sistem kimligi yok — eski kimlik korunur
                    return cachedId;
                }

                // The cached id already equals the system id. CacheAndReturn below only needs to
                // add the fingerprint.
                if (string.Equals(sistemkimligi, cachedId, StringComparison.OrdinalIgnoreCase))
                {
                    System.Diagnostics.Trace.WriteLine(
                        "[DEVICEID] eski onbellek dogrulandi, parmak izi yazildi");
                }
                else
                {
                    // Stores the old full identifier, base id plus sanitized name, in the form
                    // DeviceUniqueIdentifier returned it. DeviceIdMigration can then report it
                    // after the base id switches to the system id.
                    WritePreviousIdentifier(cachedId + SanitizeForId(DeviceName));
                    System.Diagnostics.Trace.WriteLine(
                        "[DEVICEID] eski onbellek donanim kimligiyle tutmuyor - kimlik donanimdan yeniden uretildi, " +
                        "onceki kimlik tasima icin saklandi");
                }

                return CacheAndReturn(sistemkimligi);
            }

            // No usable cache: the publisher system id is the first choice for a new id.
            if (!string.IsNullOrWhiteSpace(sistemkimligi))
            {
                return CacheAndReturn(sistemkimligi);
            }

            // Yedek: sistem kimligi yoksa once EasClientDeviceInformation.Id, sonra MachineGuid,
            // sonra rastgele GUID.
            string easKimligi = TryGetEasId();
            if (!string.IsNullOrWhiteSpace(easKimligi))
            {
                return CacheAndReturn(easKimligi);
            }

            string machineGuid = TryGetMachineGuid();
            // The last fallback is a random GUID in "N" format: 32 hex digits, no hyphens. It
            // stays stable only while device.id persists.
            return CacheAndReturn(!string.IsNullOrWhiteSpace(machineGuid) ? machineGuid : Guid.NewGuid().ToString("N"));
        }

        // Kimligi onbellege ve donanim parmak izini birlikte yazar.
        private static string CacheAndReturn(string value)
        {
            // Write errors are swallowed and the value is still returned. A failed write leaves
            // the old device.id on disk, so the next call reads it again.
            try
            {
                lock (_cacheLock)
                {
                    string dosya = GetCacheFilePath();
                    // Creates the GalriVio\Identity folders if they are missing; existing folders
                    // are left alone.
                    Directory.CreateDirectory(Path.GetDirectoryName(dosya));
                    GalriVio.Client.FileManagementLibrary.Helpers.FileHelper.WriteAllText(dosya, value);
                }
            }
            catch { }

            // Re-reads the registry and writes the fingerprint after releasing the lock. An empty
            // fingerprint skips the write and leaves any older device.fp in place.
            WriteFingerprint(TryGetHardwareFingerprint());
            return value;
        }

        // Donanim parmak izi: HKLM\SYSTEM\HardwareConfig altindaki LastConfig degeri.
        private static string TryGetHardwareFingerprint()
        {
            try
            {
                // Opens the 64-bit registry view explicitly, so a 32-bit process reads the same
                // key as a 64-bit one. The key is opened read-only.
                using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                    .OpenSubKey(@"SYSTEM\HardwareConfig", false))
                {
                    // Trims whitespace and braces, so "{1A2B}" becomes "1A2B". A missing key or
                    // value yields an empty string.
                    string deger = key?.GetValue("LastConfig")?.ToString()?.Trim().Trim('{', '}');
                    return string.IsNullOrWhiteSpace(deger) ? string.Empty : deger;
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        private static string GetPreviousIdFilePath()
            => Path.Combine(Path.GetDirectoryName(GetCacheFilePath()), "device.prev");

        // Kimlik yeniden uretildiginde saklanan onceki cihaz kimligi.
        public static string PreviousDeviceUniqueIdentifier
        {
            get
            {
                // A missing file or a read error returns an empty string, which callers treat as
                // no previous identifier.
                try
                {
                    lock (_cacheLock)
                    {
                        string dosya = GetPreviousIdFilePath();
                        if (!FileHelper.Exists(dosya))
                        {
                            return string.Empty;
                        }

                        return FileHelper.ReadAllText(dosya)?.Trim() ?? string.Empty;
                    }
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        public static void ClearPreviousDeviceUniqueIdentifier()
        {
            try
            {
                // Delete errors are ignored, so a failed delete leaves the old identifier to be
                // reported again.
                lock (_cacheLock)
                {
                    string dosya = GetPreviousIdFilePath();
                    if (FileHelper.Exists(dosya))
                    {
                        FileHelper.Delete(dosya);
                    }
                }
            }
            catch { }
        }

        // ".prev" zaten varsa oldugu gibi birakilir.
        private static void WritePreviousIdentifier(string previous)
        {
            if (string.IsNullOrWhiteSpace(previous))
            {
                return;
            }

            try
            {
                // Keeping an existing file means the earliest replaced identifier survives later
                // regenerations until ClearPreviousDeviceUniqueIdentifier removes it.
                lock (_cacheLock)
                {
                    string dosya = GetPreviousIdFilePath();
                    if (FileHelper.Exists(dosya))
                    {
                        return;
                    }

                    Directory.CreateDirectory(Path.GetDirectoryName(dosya));
                    FileHelper.WriteAllText(dosya, previous);
                }
            }
            catch { }
        }

        private static string GetFingerprintFilePath()
            => Path.Combine(Path.GetDirectoryName(GetCacheFilePath()), "device.fp");

        private static string TryReadFingerprint()
        {
            try
            {
                lock (_cacheLock)
                {
                    string dosya = GetFingerprintFilePath();
                    if (FileHelper.Exists(dosya))
                    {
                        return FileHelper.ReadAllText(dosya)?.Trim() ?? string.Empty;
                    }
                }
            }
            catch { }

            return string.Empty;
        }

        private static void WriteFingerprint(string sysId)
        {
            // The parameter receives the hardware fingerprint. A blank value returns early, so an
            // unreadable registry does not erase the stored fingerprint.
            if (string.IsNullOrWhiteSpace(sysId))
            {
                return;
            }

            try
            {
                lock (_cacheLock)
                {
                    string dosya = GetFingerprintFilePath();
                    Directory.CreateDirectory(Path.GetDirectoryName(dosya));
                    FileHelper.WriteAllText(dosya, sysId);
                }
            }
            catch { }
        }

        private static string TryReadCachedId()
        {
            try
            {
                lock (_cacheLock)
                {
                    string dosya = GetCacheFilePath();
                    if (FileHelper.Exists(dosya))
                    {
                        string deger = FileHelper.ReadAllText(dosya)?.Trim();
                        // A file that is empty or only whitespace counts as no cache, so
                        // GetDeviceIdentifier builds a new id.
                        if (!string.IsNullOrWhiteSpace(deger))
                        {
                            return deger;
                        }
                    }
                }
            }
            catch { }

            return string.Empty;
        }

        // %LOCALAPPDATA% altinda, roaming degil.
        private static string GetCacheFilePath()
            => Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "GalriVio", "Identity", "device.id");

        private static string TryGetSystemIdentification()
        {
            try
            {
                // A null result, or any exception such as the API being unavailable, yields an
                // empty string.
                var info = Windows.System.Profile.SystemIdentification.GetSystemIdForPublisher();
                if (info == null)
                {
                    return string.Empty;
                }

                using (var reader = Windows.Storage.Streams.DataReader.FromBuffer(info.Id))
                {
                    var bytes = new byte[info.Id.Length];
                    reader.ReadBytes(bytes);
                    // Converts the bytes to uppercase hex with no separators, for example bytes
                    // 0x0A, 0xFF give "0AFF".
                    return BitConverter.ToString(bytes).Replace("-", "");
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        private static string TryGetEasId()
        {
            try
            {
                var id = new Windows.Security.ExchangeActiveSyncProvisioning.EasClientDeviceInformation().Id;
                // Guid.Empty is treated as unavailable. Any other id becomes 32 hex digits.
                return id == Guid.Empty ? string.Empty : id.ToString("N");
            }
            catch
            {
                return string.Empty;
            }
        }

        // MachineGuid: once 64-bit kayit gorunumu, sonra 32-bit.
        private static string TryGetMachineGuid()
        {
            try
            {
                using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                    .OpenSubKey(@"SOFTWARE\Microsoft\Cryptography", false))
                {
                    string deger = key?.GetValue("MachineGuid")?.ToString();
                    if (!string.IsNullOrWhiteSpace(deger))
                    {
                        return deger;
                    }
                }

                // Tried only when the 64-bit view has no usable value. A missing key or value
                // gives an empty string.
                using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                    .OpenSubKey(@"SOFTWARE\Microsoft\Cryptography", false))
                {
                    return key?.GetValue("MachineGuid")?.ToString() ?? string.Empty;
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        public string GetDeviceMacAddress()
        {
            // iOS and Mac Catalyst return fixed labels instead of reading a hardware address.
            if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
            {
                return "IOS";
            }

            if (DeviceInfo.Current.Platform == DevicePlatform.MacCatalyst)
            {
                return "MACOS";
            }

            try
            {
                // Takes the first interface that is up and not loopback, in enumeration order. Its
                // address is printed as hex without separators, for example "00155D01AB02". No
                // match, or an empty address, becomes "Unknown".
                string macAdresleri = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .Select(nic => nic.GetPhysicalAddress().ToString())
                    .FirstOrDefault();

                return string.IsNullOrEmpty(macAdresleri) ? "Unknown" : macAdresleri;
            }
            catch { return "Unknown"; }
        }
    }
}
