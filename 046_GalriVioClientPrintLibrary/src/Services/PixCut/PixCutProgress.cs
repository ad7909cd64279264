using System.Text.Json;

namespace GalriVio.Client.PrintLibrary.Services.PixCut;

/// <summary>A stage of a PixCut job as it runs.</summary>
public enum PixCutPhase
{
    /// <summary>The job is being uploaded.</summary>
    Uploading,

    /// <summary>The job is queued, waiting for the machine.</summary>
    Queued,

    /// <summary>The machine is cutting.</summary>
    Cutting,

    /// <summary>The job has finished.</summary>
    Completed,

    /// <summary>A stop was requested.</summary>
    Cancelling,

    /// <summary>The printer's state is being checked.</summary>
    Checking,

    /// <summary>The combined print and cut job is being declared.</summary>
    Declaring,

    /// <summary>The cut path is being uploaded.</summary>
    UploadingCut,

    /// <summary>The print image is being uploaded.</summary>
    UploadingImage,

    /// <summary>The printer waits for the operator to clear an alert.</summary>
    ActionRequired,

    /// <summary>The machine is printing.</summary>
    Printing,
}

/// <summary>
/// One progress signal of a PixCut job.
/// </summary>
public sealed record PixCutProgress(
    PixCutPhase Phase,
    double Fraction,
    int? JobId,
    PixCutStatus? Status,
    string? Text);

/// <summary>
/// How a submitted job ended up. <see cref="PixCutJobResult.Success"/> is true only for <see cref="Success"/>.
/// </summary>
public enum PixCutJobOutcome
{
    /// <summary>The job completed successfully.</summary>
    Success,

    /// <summary>The job could not proceed.</summary>
    Failed,

    /// <summary>A requested stop stopped the job.</summary>
    Cancelled,

    /// <summary>The job was refused before it ran (image, sticker or printer rejected it).</summary>
    Rejected,

    /// <summary>The printer was busy or not ready; the job can be retried.</summary>
    NotReady,

    /// <summary>The printer stopped answering, or the job ran past its time limit.</summary>
    Timeout,

    /// <summary>The printer reported an error state.</summary>
    PrinterError,

    /// <summary>The connection to the printer failed.</summary>
    ConnectionLost,

    /// <summary>Completion was reported but no cut phase was seen.</summary>
    UnconfirmedCut,

    /// <summary>The job transfer to the printer failed.</summary>
    TransferFailed,

    /// <summary>The printer went idle without reporting the job complete.</summary>
    UnconfirmedCompletion,
}

/// <summary>
/// The summary of one submitted PixCut job.
/// </summary>
public sealed record PixCutJobResult(
    PixCutJobOutcome Outcome,
    int? JobId,
    bool CutObserved,
    IReadOnlyList<int> AlertCodes,
    string Message,
    TimeSpan Elapsed,
    PixCutStatus? LastStatus = null)
{
    /// <summary>True only when the job succeeded.</summary>
    public bool Success => Outcome == PixCutJobOutcome.Success;
}

/// <summary>
/// Pulls complete top-level JSON objects out of an arbitrarily-chunked byte stream, holding back the
/// trailing partial object until the rest arrives.
/// </summary>
/// <remarks>
/// Tracks string and escape state while counting brace depth so a <c>}</c> or <c>{</c> inside a quoted
/// string can't split an object early. NUL and CR bytes are stripped before parsing.
/// </remarks>
public sealed class PixCutJsonStream
{
    private readonly List<byte> _buffer = new();

    /// <summary>
    /// Hard ceiling on unparsed accumulation, so a stream that opens a <c>{</c> and never closes it can't
    /// grow memory without bound.
    /// </summary>
    private const int MaxBuffered = 1_048_576;

    /// <summary>Append raw bytes received from the connection.</summary>
    public void Append(byte[] data, int offset, int count)
    {
        for (int index = 0; index < count; index++) _buffer.Add(data[offset + index]);
        // Past 1 MiB the whole buffer is discarded, including any partial object.
        if (_buffer.Count > MaxBuffered) _buffer.Clear();
    }

    /// <summary>
    /// Remove and return every <i>complete</i> top-level JSON object in the buffer, oldest first. An
    /// object that fails to parse as JSON is dropped rather than returned.
    /// </summary>
    public List<JsonElement> TakeObjects()
    {
        var objects = new List<JsonElement>();
        int consumedThrough = 0;
        int depth = 0, start = -1;
        bool inString = false, escaped = false;

        for (int index = 0; index < _buffer.Count; index++)
        {
            byte value = _buffer[index];
            if (inString)
            {
                // The byte after a backslash is skipped, so an escaped quote does not end the
                // string.
                if (escaped) escaped = false;
                else if (value == (byte)'\\') escaped = true;
                else if (value == (byte)'"') inString = false;
                continue;
            }
            // A quote only opens a string inside an object, so a stray quote in the noise between
            // objects cannot hide the next object's braces.
            if (value == (byte)'"' && depth > 0) { inString = true; continue; }
            if (value == (byte)'{') { if (depth++ == 0) start = index; continue; }
            // A closing brace at depth zero is noise and is ignored.
            if (value != (byte)'}' || depth == 0) continue;
            if (--depth != 0) continue;

            // For example, an object from index 3 to index 10 holds 8 bytes.
            var raw = new List<byte>(index - start + 1);
            for (int copy = start; copy <= index; copy++)
            {
                byte padding = _buffer[copy];
                // This also removes NUL and CR bytes inside quoted values.
                if (padding == 0 || padding == (byte)'\r') continue;
                raw.Add(padding);
            }
            try
            {
                using var document = JsonDocument.Parse(raw.ToArray());
                // Clone is required because the element would otherwise point into the document
                // disposed at the end of this block.
                objects.Add(document.RootElement.Clone());
            }
            catch (JsonException) { }
            // Advances even when parsing failed, so a malformed object is dropped once and never
            // rescanned.
            consumedThrough = index + 1;
        }

        // Only bytes through the last complete object are removed; a trailing partial object stays
        // buffered and is rescanned from its opening brace on the next call.
        if (consumedThrough > 0) _buffer.RemoveRange(0, consumedThrough);
        else if (depth == 0 && _buffer.Count > 0)
        {
            // Nothing is pending; drop leading noise before the next object so the buffer can't grow
            // without bound.
            int nextBrace = _buffer.IndexOf((byte)'{');
            if (nextBrace < 0) _buffer.Clear();
            else if (nextBrace > 0) _buffer.RemoveRange(0, nextBrace);
        }
        return objects;
    }

    /// <summary>The connection dropped; discard any partial object — it can never complete.</summary>
    public void Clear() => _buffer.Clear();
}
