/*
 * Gathers a one-off hardware profile and logs it as a single telemetry event. The constructor
 * hands the work to the thread pool, so construction returns at once and the event arrives later.
 * Snapshot builds the core attributes, adds encoder flags when an encoder service resolves, and
 * then lets AddPlatformDetails append CPU, display driver and disk entries. Each platform probe
 * has its own catch, so a failing probe only drops its own key. A failure anywhere else in
 * Snapshot drops the whole event silently.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Interfaces.Pipeline;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Services
{
    /// <summary>
    /// Reports this machine's hardware profile once per client run (telemetry event
    /// <c>device_hw</c>): core count, RAM, uptimes, OS, encoder capabilities, CPU and GPU names
    /// and free disk space.
    ///
    /// Collected OFF the UI thread. Best-effort: every probe is optional and a single failure
    /// never prevents the event.
    /// </summary>
    public sealed class DeviceHardwareTelemetry
    {
        public DeviceHardwareTelemetry(IAppTelemetry telemetry, System.IServiceProvider services)
        {
            // The task is discarded and never awaited, so each constructed instance emits at most
            // one event.
            _ = System.Threading.Tasks.Task.Run(() => Snapshot(telemetry, services));
        }

        /// <summary>
        /// Divides by 2^30 and keeps one decimal, e.g. 17_179_869_184 bytes gives 16.0 and
        /// 1_610_612_736 gives 1.5.
        /// </summary>
        private static double RoundGb(long bytes) => Math.Round(bytes / 1_073_741_824.0, 1);

        private static void Snapshot(IAppTelemetry telemetry, System.IServiceProvider services)
        {
            try
            {
                var attrs = new List<(string key, object? value)>
                {
                    ("cores", Environment.ProcessorCount),
                    ("ram_gb", RoundGb(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes)),
                    ("uptime_h", Uptime.SinceBootHours()),
                    ("proc_uptime_h", Uptime.ProcessHours()),
                    ("os", Environment.OSVersion.VersionString),
                    ("is_64bit", Environment.Is64BitProcess)
                };

                // GetService returns null when no encoder service is registered; the pattern then
                // fails and all enc_* keys are left out.
                if (services.GetService(typeof(IEncoderCapabilities)) is IEncoderCapabilities caps)
                {
                    attrs.Add(("enc_nvenc", caps.HasNvenc));
                    attrs.Add(("enc_qsv", caps.HasQsv));
                    attrs.Add(("enc_amf", caps.HasAmf));
                    attrs.Add(("enc_x264", caps.HasLibx264));
                    attrs.Add(("enc_x265", caps.HasLibx265));
                    attrs.Add(("enc_utvideo", caps.HasUtvideo));
                    // Only the three hardware encoders count here; the software ones (x264, x265,
                    // utvideo) never make this true.
                    attrs.Add(("enc_hw_available", caps.HasNvenc || caps.HasQsv || caps.HasAmf));
                }

                // Platform keys always come after the core and encoder keys in the logged order.
                AddPlatformDetails(attrs);
                telemetry.Log("device_hw", attrs.ToArray());
            }
            catch
            {
                // Never let diagnostics depend on hardware probing success.
            }
        }

        private static void AddPlatformDetails(List<(string key, object? value)> attrs)
        {
            try
            {
                using RegistryKey? key = Registry.LocalMachine.OpenSubKey(
                    @"HARDWARE\DESCRIPTION\System\CentralProcessor\0");
                // A missing subkey yields null through ?., so the pattern fails and no cpu key is
                // added.
                if (key?.GetValue("ProcessorNameString") is string cpu && !string.IsNullOrWhiteSpace(cpu))
                {
                    attrs.Add(("cpu", cpu.Trim()));
                }
            }
            catch
            {
            }

            try
            {
                using RegistryKey? displays = Registry.LocalMachine.OpenSubKey(
                    @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}");
                // Subkey names are scanned in enumeration order, and only those starting with "0"
                // are read.
                if (displays is not null)
                {
                    List<string>? names = null;
                    foreach (string sub in displays.GetSubKeyNames())
                    {
                        // Checked at the top of each pass, so the loop stops once three distinct
                        // names are held.
                        if (names is not null && names.Count >= 3) break;
                        if (!sub.StartsWith("0", StringComparison.Ordinal)) continue;
                        try
                        {
                            using RegistryKey? d = displays.OpenSubKey(sub);
                            // Duplicates are compared after trimming with exact, case-sensitive
                            // matching, so two subkeys reporting the same description give one
                            // entry.
                            if (d?.GetValue("DriverDesc") is string name && !string.IsNullOrWhiteSpace(name)
                                && (names is null || !names.Contains(name.Trim())))
                            {
                                (names ??= new List<string>()).Add(name.Trim());
                            }
                        }
                        catch
                        {
                        }
                    }

                    // Example: names "A" and "B" give gpu = "A | B"; with no names the key is
                    // omitted.
                    if (names is not null && names.Count > 0)
                    {
                        attrs.Add(("gpu", string.Join(" | ", names)));
                    }
                }
            }
            catch
            {
            }

            try
            {
                // Takes the drive root of the local application data folder, e.g. "C:\"; an empty
                // root skips the disk key.
                string? root = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
                if (!string.IsNullOrEmpty(root))
                {
                    attrs.Add(("disk_free_gb", RoundGb(new DriveInfo(root).AvailableFreeSpace)));
                }
            }
            catch
            {
            }
        }
    }
}
