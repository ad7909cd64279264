using System.Buffers.Binary;
using System.Text;
using System.Text.Json.Nodes;

namespace GalriVio.Client.PrintLibrary.Services.PixCut;

/// <summary>
/// Wire frames of the PixCut protocol. A control request is the line "cmd json" followed by the
/// JSON text; a data chunk is the line "cmd data EXTLEN=n" followed by the 4-byte job id and the
/// chunk body, where n counts the job id and the body.
/// </summary>
public static class PixCutFraming
{
    private const string JsonHeader = "cmd json\n";

    public static byte[] EncodeJson(JsonObject request) =>
        Encoding.UTF8.GetBytes(JsonHeader + request.ToJsonString());

    /// <summary>
    /// Splits <paramref name="payload"/> into data frames of at most <paramref name="maxBody"/>
    /// payload bytes each, in order. The job id is written little-endian.
    /// </summary>
    public static IEnumerable<byte[]> EncodeDataChunks(byte[] payload, int jobId, int maxBody)
    {
        for (int offset = 0; offset < payload.Length; offset += maxBody)
        {
            int body = Math.Min(maxBody, payload.Length - offset);
            byte[] header = Encoding.ASCII.GetBytes($"cmd data EXTLEN={body + 4}\n");
            var frame = new byte[header.Length + 4 + body];
            header.CopyTo(frame, 0);
            BinaryPrimitives.WriteInt32LittleEndian(frame.AsSpan(header.Length, 4), jobId);
            Buffer.BlockCopy(payload, offset, frame, header.Length + 4, body);
            yield return frame;
        }
    }
}
