/*
 * Converts four PrinterServiceBase events into telemetry calls through IAppTelemetry. The
 * constructor subscribes all four handlers, and Dispose removes them. Each handler builds an
 * attribute array and logs it inside a catch-all, so an error while building or logging never
 * reaches the code that raised the event. The only state kept between events is the last scan
 * signature, used to drop repeated scan reports.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AppInformationLibrary.Services;
using GalriVio.Client.PrintLibrary.Models;
using GalriVio.Client.PrintLibrary.Services;
using System;
using System.Collections.Generic;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Services
{
    /// <summary>
    /// Turns the print telemetry stream of <c>PrinterServiceBase</c> into telemetry events:
    /// <c>print_job_finished</c> (one per job — success AND failure), <c>print_paper_resolve</c> and
    /// <c>print_paper_forms</c> when paper-resolution diagnostics are present, plus
    /// <c>print_job_tracked</c>, <c>print_warning</c> and <c>printer_scan</c>.
    /// </summary>
    public sealed class PrintTelemetryListener : IDisposable
    {
        private readonly PrinterServiceBase _printerService;
        private readonly IAppTelemetry _telemetry;
        /// <summary>
        /// Makes Dispose run its unsubscribe steps only once.
        /// </summary>
        private bool _disposed;
        // Adjacent identical scan results are skipped: emit only when the
        // (transport,found,detail) signature changes.
        private volatile string _lastScanSignature = string.Empty;

        /// <summary>
        /// Subscribes at once, so the printer service keeps this instance alive and calling it
        /// until Dispose is invoked.
        /// </summary>
        public PrintTelemetryListener(PrinterServiceBase printerService, IAppTelemetry telemetry)
        {
            _printerService = printerService;
            _telemetry = telemetry;
            _printerService.PrintJobFinished += OnPrintJobFinished;
            _printerService.PrinterScanDiagnostic += OnPrinterScanDiagnostic;
            _printerService.PrintWarning += OnPrintWarning;
            _printerService.PrintJobTracked += OnPrintJobTracked;
        }

        /// <summary>
        /// Values pass through unchanged, except the printer message, which is scrubbed.
        /// </summary>
        private void OnPrintJobTracked(object sender, PrinterServiceBase.PrintJobTrackedArg e)
        {
            try
            {
                var attrs = new (string key, object? value)[]
                {
                    ("job_state", e.JobState),
                    ("final", e.Final),
                    ("elapsed_ms", e.ElapsedMs),
                    ("printer_state", e.PrinterState),
                    ("printer_reasons", e.PrinterReasons),
                    ("printer_message", TelemetryScrub.Scrub(e.PrinterMessage)),
                    ("uri_scheme", e.UriScheme),
                    ("make_model", e.MakeModel),
                    ("source", e.Source)
                };
                _telemetry.Log("print_job_tracked", attrs);
            }
            catch
            {
            }
        }

        private void OnPrintWarning(object sender, PrinterServiceBase.PrintWarningArg e)
        {
            try
            {
                var attrs = new (string key, object? value)[]
                {
                    ("kind", e.Kind),
                    ("declared", e.Declared),
                    ("loaded_media", e.LoadedMedia),
                    ("chosen_paper", e.ChosenPaper)
                };
                _telemetry.Log("print_warning", attrs);
            }
            catch
            {
            }
        }

        private void OnPrinterScanDiagnostic(object sender, PrinterServiceBase.PrinterScanDiagnosticArg e)
        {
            try
            {
                // The three fields are joined with "|" into a single comparison key.
                string signature = $"{e.Transport}|{e.Found}|{e.Detail}";
                // The initial value is empty and a signature always contains two "|" characters,
                // so the first scan is always logged. Only back-to-back repeats are dropped:
                // results A, A, B, A log A, B, A.
                if (signature == _lastScanSignature)
                {
                    return;
                }
                _lastScanSignature = signature;
                var attrs = new (string key, object? value)[]
                {
                    ("transport", e.Transport),
                    ("found", e.Found),
                    ("detail", e.Detail)
                };
                _telemetry.Log("printer_scan", attrs);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The raw error text is replaced with an empty string whenever status equals "success"
        /// exactly (case-sensitive); otherwise the scrubbed message is logged.
        /// </summary>
        private void OnPrintJobFinished(object sender, PrinterServiceBase.PrintJobFinishedArg e)
        {
            try
            {
                // Error messages come straight from drivers and are scrubbed before logging.
                var attrs = new List<(string key, object? value)>
                {
                    ("status", e.Status),
                    ("reason", e.Reason),
                    ("printer_online_station", e.PrinterOnlineStation),
                    ("error_message", e.Status == "success" ? "" : TelemetryScrub.Scrub(e.ErrorMessage))
                };
                // Without job details the event carries only the four status keys.
                if (e.Job != null)
                {
                    PrinterServiceBase.PrintJobDetails job = e.Job;
                    attrs.Add(("printer_name", job.PrinterName));
                    attrs.Add(("transport", job.Transport));
                    attrs.Add(("media_requested", TelemetryScrub.Scrub(job.MediaRequested)));
                    // Scale factors become percentages with two decimals, e.g. 0.8125 gives 81.25
                    // and 1.0 gives 100.
                    attrs.Add(("h_scale", Math.Round(job.HorizontalScale * 100.0, 2)));
                    attrs.Add(("v_scale", Math.Round(job.VerticalScale * 100.0, 2)));
                    // Pans are cast so they are always logged as double, whatever numeric type the
                    // job uses.
                    attrs.Add(("h_pan", (double)job.HorizontalPan));
                    attrs.Add(("v_pan", (double)job.VerticalPan));
                    attrs.Add(("image_w", job.ImageWidthPx));
                    attrs.Add(("image_h", job.ImageHeightPx));
                }

                // The job event is logged first. Because all three logs share one try, an
                // exception here also skips the paper events.
                _telemetry.Log("print_job_finished", attrs.ToArray());

                // Paper events are emitted only when the finished event carries resolve
                // diagnostics.
                PaperResolveDiagnostics paper = e.Paper;
                if (paper != null)
                {
                    _telemetry.Log("print_paper_resolve", new (string key, object? value)[]
                    {
                        ("tier", paper.Tier),
                        ("declared", paper.Declared),
                        ("paper", paper.PaperName),
                        ("raw_kind", paper.RawKind),
                        ("paper_w", paper.PaperWidth),
                        ("paper_h", paper.PaperHeight),
                        ("ready_count", paper.ReadyCount),
                        ("media_source", paper.MediaSource),
                        ("prefs_applied", paper.PreferencesApplied),
                        ("cut", paper.Cut),
                        ("forced_override_missed", paper.ForcedOverrideMissed),
                        ("size_mismatch", paper.SizeMismatch),
                        ("fail_reason", paper.FailReason)
                    });
                    // The forms list goes out as a separate event, only when non-empty, and it
                    // repeats declared so the event can be read on its own.
                    if (!string.IsNullOrEmpty(paper.AvailableForms))
                    {
                        _telemetry.Log("print_paper_forms", new (string key, object? value)[]
                        {
                            ("forms", paper.AvailableForms),
                            ("declared", paper.Declared)
                        });
                    }
                }
            }
            catch
            {
                // Telemetry must never block the print pipeline.
            }
        }

        public void Dispose()
        {
            // A second call returns here and does nothing.
            if (_disposed) return;
            _disposed = true;
            _printerService.PrintJobFinished -= OnPrintJobFinished;
            _printerService.PrinterScanDiagnostic -= OnPrinterScanDiagnostic;
            _printerService.PrintWarning -= OnPrintWarning;
            _printerService.PrintJobTracked -= OnPrintJobTracked;
        }
    }
}
