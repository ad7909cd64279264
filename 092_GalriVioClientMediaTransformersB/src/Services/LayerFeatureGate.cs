using GalriVio.Client.AuthLibrary.Extensions;
using GalriVio.Client.CommonLibrary.Interfaces;
using System.Diagnostics;

namespace GalriVio.Client.MediaTransformersBaseLibrary.Services
{
    /// <summary>
    /// Katman lisans-ozellik izin kapisi: katmanin gerektirdigi ozellik lisansta yoksa katman secilemez.
    /// Katalog degismez, yalniz secilebilirlik filtrelenir. Lisans okunamazsa ozellik kapali sayilir.
    /// </summary>
    public static class LayerFeatureGate
    {
        public static string RequiredFeature(string layerType)
        {
            return LayerTypeCatalog.Get(layerType)?.RequiredFeature;
        }

        public static bool IsLayerAllowed(string layerType, IDeviceLicenseInfoManager license)
        {
            var feature = RequiredFeature(layerType);
            // An unknown layer type or an empty feature is allowed without reading the licence.
            return string.IsNullOrEmpty(feature) || IsFeatureAllowed(feature, license);
        }

        /// <summary>Katman dizisinde lisansin izin vermedigi ilk ozelligi doner; hepsi izinliyse null.</summary>
        public static string FirstMissingFeature(IEnumerable<string> layerTypes, IDeviceLicenseInfoManager license)
        {
            // Features are compared ignoring case, so "X" and "x" are checked once. The first
            // disallowed one in input order is returned.
            foreach (var feature in layerTypes.Select(RequiredFeature).Where(f => !string.IsNullOrEmpty(f)).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                if (!IsFeatureAllowed(feature, license))
                    return feature;
            }
            return null;
        }

        private static bool IsFeatureAllowed(string feature, IDeviceLicenseInfoManager license)
        {
            try
            {
                // A null licence, Current or LicenseData yields false, because == true turns null
                // into false.
                return license?.Current?.LicenseData?.IsFeatureAllowed(feature) == true;
            }
            catch (Exception ex)
            {
                // Fail-closed: premium katman lisans okunamiyorken acik kalamaz.
                Trace.WriteLine($"[FEATUREGATE] lisans okunamadi ({ex.GetType().Name}) - '{feature}' kapali sayildi");
                return false;
            }
        }
    }
}
