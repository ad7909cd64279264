using System.Collections.Concurrent;
using System.Text.Json;
using GalriVio.Client.PrintLibrary.Interfaces;
using GalriVio.Client.PrintLibrary.Services.PixCut.Cut;

namespace GalriVio.Client.PrintLibrary.Services.PixCut;

/// <summary>In-memory record of one print job: device, sticker, result and its own log lines.</summary>
public sealed class PixCutJobRecord
{
    public required string DeviceId { get; init; }

    public required DateTime StartedUtc { get; init; }

    public PixCutStickerJob? Sticker { get; set; }

    public PixCutDeviceInfo? Device { get; set; }

    public PixCutJobResult? Result { get; set; }

    public List<string> Log { get; } = new();
}

/// <summary>
/// One-job-at-a-time coordinator for the PixCut printer. A second concurrent job on the same
/// device is rejected at the door rather than racing the first.
/// </summary>
public sealed class PixCutPrintCoordinator
{
    private readonly IPixCutDeviceProvider _provider;
    private readonly Action<string>? _log;
    private readonly PixCutTimings _timings;
    private string? _lastEnumerateError;

    /// <summary>Lines kept by <see cref="ActivityLog"/>.</summary>
    public const int ActivityLogCapacity = 3000;

    /// <summary>
    /// There is one flag per device id, compared case-insensitively so ids that differ only in case
    /// share a slot. When work ends the flag is set back to false, never removed.
    /// </summary>
    private readonly ConcurrentDictionary<string, bool> _busy = new(StringComparer.OrdinalIgnoreCase);
    private readonly Queue<string> _activity = new();

    public PixCutPrintCoordinator(IPixCutDeviceProvider provider, Action<string>? log = null, PixCutTimings? timings = null)
    {
        _provider = provider ?? throw new ArgumentNullException(nameof(provider));
        // Every line goes into the activity buffer even when no external log is given, so _log is
        // never null after construction.
        _log = line =>
        {
            AppendActivity(line);
            log?.Invoke(line);
        };
        _timings = timings ?? new PixCutTimings();
    }

    /// <summary>
    /// Rolling copy of every line this coordinator has written to the log, newest last.
    /// </summary>
    public IReadOnlyList<string> ActivityLog
    {
        get
        {
            lock (_activity)
            {
                // The copy is taken under the lock, so callers get a snapshot they can enumerate
                // while other threads keep appending.
                return [.. _activity];
            }
        }
    }

    private void AppendActivity(string line)
    {
        lock (_activity)
        {
            _activity.Enqueue($"{DateTime.UtcNow:HH:mm:ss.fff} {line}");
            // At most ActivityLogCapacity lines are kept, and the oldest are dropped first.
            while (_activity.Count > ActivityLogCapacity)
            {
                _activity.Dequeue();
            }
        }
    }

    /// <summary>
    /// The job started by the most recent print, if any. In-memory only: cleared on restart.
    /// </summary>
    public PixCutJobRecord? LastJob { get; private set; }

    /// <summary>True while a print or probe is in flight against <paramref name="deviceId"/>.</summary>
    public bool IsBusy(string deviceId) => _busy.TryGetValue(deviceId, out bool b) && b;

    /// <summary>
    /// The provider's current devices. A provider that throws is a scan failure, not a crash:
    /// the error is surfaced once (repeats are suppressed) and the result is empty.
    /// </summary>
    public IReadOnlyList<PixCutDeviceDescriptor> Enumerate()
    {
        try
        {
            IReadOnlyList<PixCutDeviceDescriptor> result = _provider.Enumerate();
            // Clearing this on success means the same failure is logged again if it returns after
            // a good scan.
            _lastEnumerateError = null;
            return result;
        }
        catch (Exception ex)
        {
            string message = ex.GetType().Name + ": " + ex.Message;
            // Identical consecutive failures are logged once, while a different message is logged
            // straight away.
            if (message != _lastEnumerateError)
            {
                _log?.Invoke("[PIXCUT] cihaz taramasi basarisiz: " + message);
            }

            _lastEnumerateError = message;
            return [];
        }
    }

    /// <summary>
    /// Cheap read-only probe: identify + status, no job.
    /// </summary>
    public Task<(PixCutDeviceInfo? Info, PixCutStatus? Status, string? Error)> ProbeAsync(
        string deviceId, CancellationToken ct = default)
    {
        // This early check only saves starting a task; the real claim happens in ProbeCore.
        if (IsBusy(deviceId))
        {
            return Task.FromResult((default(PixCutDeviceInfo), default(PixCutStatus), (string?)"printer is busy with a job"));
        }

        // The token only stops the task from starting. Once ProbeCore is running, the token is not
        // observed.
        return Task.Run(() => ProbeCore(deviceId), ct);
    }

    private (PixCutDeviceInfo? Info, PixCutStatus? Status, string? Error) ProbeCore(string deviceId)
    {
        // The device is claimed atomically. TryAdd covers a first use and TryUpdate from false
        // covers a released one. Both fail only while the flag is true, so two callers can never
        // both claim.
        if (!_busy.TryAdd(deviceId, true) && !_busy.TryUpdate(deviceId, true, false))
        {
            return (null, null, "printer is busy with a job");
        }

        try
        {
            using IPixCutTransport transport = _provider.Open(deviceId);
            var client = new PixCutProtocolClient(transport, _timings, _log);
            client.DrainAll();
            PixCutDeviceInfo info = client.Identify();
            PixCutStatus status = client.GetStatus();
            _log?.Invoke($"[PIXCUT] yoklama {deviceId}: model {info.Model}, firmware {info.Firmware}, kagit {info.MediaSize}, durum {status.State}/{status.SubState}, alarm [{string.Join(",", status.Alerts)}]");
            // The raw media dump is logged only when the code differs from 5013, the verified 4x7
            // code.
            if (info.MediaSize != 5013)
            {
                _log?.Invoke("[PIXCUT] kagit ayrintisi (ham): " + client.DescribeMediaRaw());
            }

            return (info, status, null);
        }
        catch (Exception ex)
        {
            _log?.Invoke($"[PIXCUT] yoklama basarisiz {deviceId}: {ex.GetType().Name}: {ex.Message}");
            return (null, null, ex.Message);
        }
        finally
        {
            // The flag is released in finally so a probe that throws still frees the device for
            // the next caller.
            _busy[deviceId] = false;
        }
    }

    /// <summary>
    /// Prints <paramref name="imageData"/> on the PixCut device <paramref name="deviceId"/> as one
    /// JPEG + PLT job.
    /// </summary>
    public Task<PixCutJobResult> PrintAsync(string deviceId, byte[] imageData,
        CutOptions options, CancellationToken ct = default)
        => PrintCoreAsync(deviceId, imageData, null, options, ct);

    /// <summary>
    /// Test-print path. Renders a test sheet for the resolved media and sends it through the same
    /// path as <see cref="PrintAsync"/>.
    /// </summary>
    public Task<PixCutJobResult> PrintTestSheetAsync(
        string deviceId, CutOptions options, CancellationToken ct = default)
        => PrintCoreAsync(deviceId, null, PixCutTestSheet.CreatePng, options, ct);

    /// <summary>
    /// The one print path behind both entry points. Exactly one of <paramref name="imageData"/>
    /// or <paramref name="imageForMedia"/> (invoked with the resolved media) supplies the image.
    /// </summary>
    private async Task<PixCutJobResult> PrintCoreAsync(string deviceId, byte[]? imageData,
        Func<PixCutMedia, byte[]>? imageForMedia, CutOptions options, CancellationToken ct)
    {
        // This is the same atomic claim as in ProbeCore. A rejected call creates no record and
        // leaves LastJob unchanged.
        if (!_busy.TryAdd(deviceId, true) && !_busy.TryUpdate(deviceId, true, false))
        {
            return new PixCutJobResult(PixCutJobOutcome.NotReady, null, false, [], "printer is busy with another job", TimeSpan.Zero, null);
        }

        var record = new PixCutJobRecord { DeviceId = deviceId, StartedUtc = DateTime.UtcNow };
        // LastJob is set before any work, so a rejected or failed job is still visible through it.
        LastJob = record;
        // Each line is timestamped and added to this job's own log under a lock, then forwarded to
        // the coordinator log.
        void Tap(string line)
        {
            lock (record.Log)
            {
                record.Log.Add($"{DateTime.UtcNow:HH:mm:ss.fff} {line}");
            }

            _log?.Invoke(line);
        }

        try
        {
            // Known up-front only when the caller supplied the image: its size names the sheet
            // when the printer reports none. An image matching no known sheet is run through the
            // builder first so its rejection is reported before the device is opened.
            PixCutMedia? imageMedia = null;
            if (imageData is not null)
            {
                // An unreadable size leaves imageMedia null, which leads to the builder check
                // below.
                if (PixCutStickerBuilder.ReadSize(imageData) is { } size)
                {
                    imageMedia = PixCutMedia.ForImage(size.Item1, size.Item2);
                }

                if (imageMedia is null)
                {
                    try
                    {
                        // This build runs only to surface a rejection early, and its result is
                        // discarded. If it succeeds, the job continues and the media comes from
                        // the printer code or the 4x7 default.
                        PixCutStickerBuilder.Build(imageData, options, null);
                    }
                    catch (PixCutStickerException ex)
                    {
                        Tap("[PIXCUT] sticker hazirlanamadi (" + ex.Reason + "): " + ex.Message);
                        record.Result = new PixCutJobResult(PixCutJobOutcome.Rejected, null, false, [], ex.Message, TimeSpan.Zero, null);
                        return record.Result;
                    }
                }
            }

            using IPixCutTransport transport = _provider.Open(deviceId);
            var client = new PixCutProtocolClient(transport, _timings, Tap);

            try
            {
                // A failed identification is not fatal. With no reported code, the media is chosen
                // from the image or the default.
                record.Device = client.Identify();
                Tap($"[PIXCUT] cihaz: model {record.Device.Model}, firmware {record.Device.Firmware}, donanim {record.Device.Hardware}, kagit {record.Device.MediaSize}");
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Tap("[PIXCUT] cihaz kimligi okunamadi: " + ex.Message);
            }

            // The printer-reported code wins; the image's shape is the fallback.
            int? printerMediaSize = record.Device?.MediaSize;
            PixCutMedia? detected = PixCutMedia.FromMediaSize(printerMediaSize);
            // This is also true when no code was reported, so the raw dump is logged in that case
            // too.
            if (printerMediaSize is not int w || w != 5013)
            {
                Tap("[PIXCUT] kagit ayrintisi (ham): " + client.DescribeMediaRaw());
            }

            if (detected is null && printerMediaSize is int unknown)
            {
                Tap($"[PIXCUT] UYARI: yuklu kagit kodu {unknown} taninmiyor (4x7 sticker {PixCutMedia.Sticker4x7.MediaSize} / {PixCutMedia.Sticker4x7NewFirmware.MediaSize}) — sablonun oranina gore gonderiliyor");
            }

            // The precedence is printer code, then image aspect, then 4x7. A printer reporting
            // 5009 picks the unverified entry even when the image matched Sticker4x7.
            PixCutMedia media = detected ?? imageMedia ?? PixCutMedia.Sticker4x7;
            int declaredMediaType = media.MediaType;
            if (!media.Verified)
            {
                // Unverified media: ask the printer for its own media-type, the entry's is a guess.
                try
                {
                    JsonElement? reported = client.GetProps(new[] { "media-type" })["media-type"];
                    // Only a positive whole number that fits an int replaces the entry's
                    // media-type; anything else keeps the guess.
                    if (reported is JsonElement value && value.ValueKind == JsonValueKind.Number
                        && value.TryGetInt32(out int reportedType) && reportedType > 0)
                    {
                        declaredMediaType = reportedType;
                        Tap($"[PIXCUT] media-type yazicidan: {reportedType}");
                    }
                    else
                    {
                        Tap($"[PIXCUT] media-type yazicidan okunamadi ({reported?.GetRawText() ?? "yok"}) — tahmin {declaredMediaType} kullaniliyor");
                    }
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    Tap($"[PIXCUT] media-type sorgusu basarisiz ({ex.Message}) — tahmin {declaredMediaType} kullaniliyor");
                }
            }

            Tap("[PIXCUT] kagit: " + media.Describe(declaredMediaType));

            if (imageData is null)
            {
                // This is the test-sheet path. imageForMedia is non-null whenever imageData is
                // null, and it renders for the media just resolved.
                imageData = imageForMedia!(media);
            }

            PixCutStickerJob job;
            try
            {
                // This is the real build, now using the resolved media.
                job = PixCutStickerBuilder.Build(imageData, options, media);
                record.Sticker = job;
                PltStats stats = job.Cut.Stats;
                Tap($"[PIXCUT] sticker hazir: kaynak {job.SourceWidth}x{job.SourceHeight}, JPEG {job.Jpeg.Length} B (q{job.JpegQuality}), " +
                    $"maske {job.Cut.MaskSource}{(job.Cut.MaskNote is not null ? " [" + job.Cut.MaskNote + "]" : "")}" +
                    $"{(job.Cut.UsedImageBoundsFallback ? " (bos maske: gorsel dikdortgeni)" : "")}, " +
                    $"{stats.PathCount} yol / {stats.PointCount} nokta / {stats.CutLengthMm:F0} mm, KP{options.KnifePressure}, kenar {options.DilationMm} mm");
            }
            catch (PixCutStickerException ex)
            {
                Tap("[PIXCUT] sticker hazirlanamadi (" + ex.Reason + "): " + ex.Message);
                record.Result = new PixCutJobResult(PixCutJobOutcome.Rejected, null, false, [], ex.Message, TimeSpan.Zero, null);
                return record.Result;
            }

            // It starts as null so the first progress report is always logged.
            PixCutPhase? lastPhase = null;
            var inline = new InlineProgress(p =>
            {
                // One line per phase transition is plenty for diagnostics.
                if (p.Phase != lastPhase)
                {
                    Tap($"[PIXCUT] faz: {p.Phase} — {p.Text}");
                }

                lastPhase = p.Phase;
            });

            var runner = new PixCutJobRunner(client, null, Tap);
            // The job declares JobMediaSize, which is 5013 for both 4x7 entries, together with the
            // media-type settled above.
            PixCutJobResult result = await runner.RunComboAsync(
                    job.Jpeg, job.Plt, inline, ct,
                    media.JobMediaSize, declaredMediaType)
                .ConfigureAwait(false);

            if (!result.Success)
            {
                // These reads are for diagnostics only. Errors here are logged, and the runner's
                // failed result is still returned.
                try
                {
                    Tap("[PIXCUT] basarisiz is sonrasi kagit/sayac (ham): " + client.DescribeMediaRaw());
                    PixCutStatus after = client.GetStatus();
                    Tap($"[PIXCUT] basarisiz is sonrasi durum: {after.State}/{after.SubState}, alarm [{string.Join(",", after.Alerts)}] ({after.RawAlerts})");
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    Tap("[PIXCUT] basarisiz is sonrasi yazici okunamadi: " + ex.Message);
                }
            }

            record.Result = result;
            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation is not caught here and reaches the caller. Any other error, including a
            // failed Open, becomes ConnectionLost with the elapsed time. The finally block still
            // releases the device.
            Tap("[PIXCUT] cihaz acilamadi ya da beklenmeyen hata: " + ex.GetType().Name + ": " + ex.Message);
            record.Result = new PixCutJobResult(PixCutJobOutcome.ConnectionLost, null, false, [], ex.Message,
                DateTime.UtcNow - record.StartedUtc, null);
            return record.Result;
        }
        finally
        {
            _busy[deviceId] = false;
        }
    }

    /// <summary>Minimal synchronous IProgress implementation.</summary>
    private sealed class InlineProgress(Action<PixCutProgress> action) : IProgress<PixCutProgress>
    {
        /// <summary>
        /// The callback runs synchronously on the thread that reports, so each phase line is logged
        /// before the runner continues.
        /// </summary>
        public void Report(PixCutProgress value) => action(value);
    }
}

/// <summary>Timing configuration; injectable so tests can run in milliseconds.</summary>
public sealed class PixCutTimings
{
    /// <summary>Per-request receive timeout. Default 10 s.</summary>
    public TimeSpan RequestTimeout { get; init; } = TimeSpan.FromSeconds(10);

    /// <summary>Per set-attributes ACK timeout. Default 10 s.</summary>
    public TimeSpan AckTimeout { get; init; } = TimeSpan.FromSeconds(10);

    /// <summary>Pause between data chunks. Default 120 ms.</summary>
    public TimeSpan ChunkDelay { get; init; } = TimeSpan.FromMilliseconds(120);

    /// <summary>Heartbeat keep-alive interval. Default 5 s.</summary>
    public TimeSpan HeartbeatInterval { get; init; } = TimeSpan.FromSeconds(5);

    /// <summary>Status poll interval while a job phase is running. Default 2 s.</summary>
    public TimeSpan PollInterval { get; init; } = TimeSpan.FromSeconds(2);

    /// <summary>Watchdog cap for a whole job. Default 15 minutes.</summary>
    public TimeSpan MaxJobDuration { get; init; } = TimeSpan.FromMinutes(15);
}
