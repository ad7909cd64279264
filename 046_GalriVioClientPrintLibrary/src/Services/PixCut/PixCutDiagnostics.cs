/*
 * Builds an in-memory zip of diagnostics for the last PixCut job. A text summary is always the
 * first entry. When a job is given, a snapshot of its log and its sticker image and cut file
 * follow. The activity log is added only when it has lines, and the caller's extra files come
 * last, as given. Summary composes the summary text, and the two Add helpers write each entry with
 * optimal compression.
 */
using System.IO.Compression;
using System.Text;

namespace GalriVio.Client.PrintLibrary.Services.PixCut;

/// <summary>
/// Packs what is known about the last PixCut job into one zip for support: a summary, the job's
/// own log, the coordinator's activity log, the sticker's print image and cut file, and any files
/// the caller adds.
/// </summary>
public static class PixCutDiagnostics
{
    public static byte[] BuildZip(PixCutJobRecord? job, string appVersion, string? note = null,
        IReadOnlyList<(string name, byte[] bytes)>? extraFiles = null,
        IReadOnlyList<string>? activityLog = null)
    {
        using var stream = new MemoryStream();
        // leaveOpen keeps the memory stream usable after the archive is disposed. Disposing the
        // archive at the end of this block writes the zip's central directory, so the bytes are
        // only a readable zip after that.
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: true))
        {
            AddText(zip, "summary.txt", Summary(job, appVersion, note));

            if (job is not null)
            {
                List<string> lines;
                // The log is copied while its lock is held, so the text comes from a fixed
                // snapshot and is not enumerated while another holder of the same lock adds to it.
                lock (job.Log)
                {
                    lines = [.. job.Log];
                }
                AddText(zip, "job-log.txt", string.Join(Environment.NewLine, lines));

                if (job.Sticker is { } sticker)
                {
                    AddBytes(zip, "sticker.jpg", sticker.Jpeg);
                    AddBytes(zip, "sticker.plt", sticker.Plt);
                }
            }

            if (activityLog is { Count: > 0 })
                AddText(zip, "activity-log.txt", string.Join(Environment.NewLine, activityLog));

            if (extraFiles is not null)
            {
                foreach (var (name, bytes) in extraFiles)
                    AddBytes(zip, name, bytes);
            }
        }
        // ToArray runs after the archive block has closed; read earlier, the bytes would lack the
        // directory that makes them a zip.
        return stream.ToArray();
    }

    private static string Summary(PixCutJobRecord? job, string appVersion, string? note)
    {
        var text = new StringBuilder();
        text.AppendLine($"app version: {appVersion}");
        // The creation time comes from the current UTC clock, not from the job's start time.
        text.AppendLine($"created (UTC): {DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}");
        if (!string.IsNullOrWhiteSpace(note))
            text.AppendLine($"note: {note}");

        if (job is null)
        {
            text.AppendLine("no PixCut job has run since the app started");
            return text.ToString();
        }

        text.AppendLine($"device: {job.DeviceId}");
        text.AppendLine($"started (UTC): {job.StartedUtc:yyyy-MM-dd HH:mm:ss}");
        if (job.Device is { } device)
            text.AppendLine($"model: {device.Model}, sku {device.Sku}, firmware {device.Firmware}, hardware {device.Hardware}, serial {device.SerialNumber}, media-size {device.MediaSize}");
        if (job.Sticker is { } sticker)
            text.AppendLine($"sticker: source {sticker.SourceWidth}x{sticker.SourceHeight}, media {sticker.Media.Label}, JPEG {sticker.Jpeg.Length} B (q{sticker.JpegQuality}), PLT {sticker.Plt.Length} B, {sticker.Cut.Stats.PathCount} paths");
        // A missing job id prints as "-" and alert codes are joined with commas. Elapsed time is
        // rounded to whole seconds, so 12.6 s gives "13 s".
        if (job.Result is { } result)
            text.AppendLine($"result: {result.Outcome}, job id {result.JobId?.ToString() ?? "-"}, cut observed {result.CutObserved}, alerts [{string.Join(",", result.AlertCodes)}], {result.Elapsed.TotalSeconds:F0} s — {result.Message}");
        else
            text.AppendLine("result: none (job still running or stopped before a result)");
        return text.ToString();
    }

    private static void AddText(ZipArchive zip, string name, string text) =>
        AddBytes(zip, name, Encoding.UTF8.GetBytes(text));

    private static void AddBytes(ZipArchive zip, string name, byte[] bytes)
    {
        var entry = zip.CreateEntry(name, CompressionLevel.Optimal);
        using var entryStream = entry.Open();
        entryStream.Write(bytes, 0, bytes.Length);
    }
}
