using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Services
{
    /// <summary>
    /// Bridges the render library's per-pass report
    /// (<see cref="IRenderTelemetryReporter.ReportRender"/>) and its session events to
    /// telemetry via <see cref="IAppTelemetry"/>. Each render pass is logged as <c>render_pass</c>
    /// with the machine and process uptimes appended.
    /// </summary>
    public sealed class RenderTelemetryListener : IRenderTelemetryReporter
    {
        private readonly IAppTelemetry _telemetry;

        public RenderTelemetryListener(IAppTelemetry telemetry)
        {
            _telemetry = telemetry;
        }

        public void ReportRender(params (string Name, object? Value)[] attributes)
        {
            try
            {
                // The two extra slots hold the uptime attributes appended below.
                List<(string key, object? value)> attrs =
                    new List<(string key, object? value)>(attributes.Length + 2);
                // Caller attributes come first and the uptimes are always last, even if the caller
                // already passed the same keys.
                attrs.AddRange(attributes);
                attrs.Add(("uptime_h", Uptime.SinceBootHours()));
                attrs.Add(("proc_uptime_h", Uptime.ProcessHours()));
                _telemetry.Log("render_pass", attrs.ToArray());
            }
            catch
            {
                // Reporting must NEVER influence a render pass.
            }
        }

        public void ReportSessionEvent(string eventName, params (string Name, object? Value)[] attributes)
        {
            try
            {
                // Session events pass through unchanged, with no uptimes added.
                _telemetry.Log(eventName, attributes);
            }
            catch
            {
                // Reporting must never influence a render pass.
            }
        }
    }

    /// <summary>
    /// Uptimes in hours: since boot (from <c>Environment.TickCount64</c>) and of this process
    /// (-1 when the start time cannot be read).
    /// </summary>
    internal static class Uptime
    {
        public static double SinceBootHours()
            => Math.Round(Environment.TickCount64 / 3_600_000.0, 1);

        public static double ProcessHours()
        {
            try
            {
                DateTime start = Process.GetCurrentProcess().StartTime;
                // Both times are local, so the difference is in the same clock.
                TimeSpan span = DateTime.Now - start;
                return Math.Round(span.TotalHours, 1);
            }
            catch
            {
                return -1d;
            }
        }
    }
}
