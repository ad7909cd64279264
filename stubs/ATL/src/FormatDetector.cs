// Stands in for the format detection of the audio-tag library ATL (z440.atl.core): recognises
// an audio format from the leading bytes of a stream.
using System.Text;

namespace ATL;

internal static class FormatDetector
{
    private static readonly AudioFormat Unknown = new("Unknown", "", null);

    /// <summary>
    /// Detects the format from the stream's first bytes, after any leading ID3v2 tag; the
    /// stream's position is put back to the start. The format is always read from the bytes,
    /// whatever mime type is given.
    /// </summary>
    public static AudioFormat Detect(Stream stream, string mimeType)
    {
        if (stream is null || !stream.CanRead || !stream.CanSeek)
            return Unknown;

        var header = new byte[64];
        stream.Position = 0;
        int read = ReadFully(stream, header);

        // A leading ID3v2 tag (mostly MP3, sometimes FLAC or AAC) is skipped to reach the audio data.
        long offset = 0;
        if (read >= 10 && header[0] == 'I' && header[1] == 'D' && header[2] == '3')
        {
            int size = (header[6] & 0x7F) << 21 | (header[7] & 0x7F) << 14 | (header[8] & 0x7F) << 7 | (header[9] & 0x7F);
            offset = 10 + size + ((header[5] & 0x10) != 0 ? 10 : 0);
            if (offset < stream.Length)
            {
                stream.Position = offset;
                Array.Clear(header);
                read = ReadFully(stream, header);
            }
            else
            {
                read = 0;
            }
        }
        stream.Position = 0;

        var format = FromHeader(header, read);
        // An ID3v2 tag followed by nothing recognisable is still taken for MPEG audio.
        if (format == Unknown && offset > 0)
            format = new AudioFormat("MPEG Audio", "MPEG", "taglib/mp3");
        return format;
    }

    private static AudioFormat FromHeader(byte[] h, int n)
    {
        if (n < 4)
            return Unknown;

        if (Is(h, 0, "fLaC")) return new("Free Lossless Audio Codec", "FLAC", "taglib/flac");
        if (Is(h, 0, "OggS")) return new("OGG : Vorbis, Opus, Speex, FLAC", "OGG", "taglib/ogg");
        if (Is(h, 0, "RIFF") && Is(h, 8, "WAVE")) return new("PCM (uncompressed audio)", "WAV", "taglib/wav");
        if (Is(h, 0, "FORM") && (Is(h, 8, "AIFF") || Is(h, 8, "AIFC"))) return new("Audio Interchange File Format", "AIFF", "taglib/aiff");
        if (Is(h, 4, "ftyp")) return new("MPEG-4 Part 14", "MP4", "taglib/m4a");
        if (h[0] == 0x30 && h[1] == 0x26 && h[2] == 0xB2 && h[3] == 0x75) return new("Windows Media Audio", "WMA", "taglib/wma");
        if (Is(h, 0, "MAC ")) return new("Monkey's Audio", "APE", "taglib/ape");
        if (Is(h, 0, "wvpk")) return new("WavPack", "WAVPACK", "taglib/wv");
        if (h[0] == 0x1A && h[1] == 0x45 && h[2] == 0xDF && h[3] == 0xA3) return new("Matroska", "MKA", "taglib/mka");
        if (Is(h, 0, "DSD ")) return new("Direct Stream Digital", "DSF", "taglib/dsf");
        if (Is(h, 0, "MPCK") || Is(h, 0, "MP+")) return new("Musepack / MPEGplus", "MPC", "taglib/mpc");
        if (Is(h, 0, "MThd")) return new("Musical Instruments Digital Interface", "MIDI", null);
        if (Is(h, 0, "caff")) return new("Core Audio Format", "CAF", null);
        if (Is(h, 0, "TTA1")) return new("True Audio", "TTA", null);
        if (Is(h, 0, "tBaK")) return new("Tom's lossless Audio Kompressor", "TAK", null);
        if (Is(h, 0, "OFR ")) return new("OptimFROG", "OFR", null);
        if (Is(h, 0, "ADIF")) return new("Advanced Audio Coding", "AAC", "taglib/aac");
        if (h[0] == 0x7F && h[1] == 0xFE && h[2] == 0x80 && h[3] == 0x01) return new("Digital Theatre System", "DTS", null);
        if (h[0] == 0x0B && h[1] == 0x77) return new("Dolby Digital", "AC3", null);

        if (h[0] == 0xFF && (h[1] & 0xE0) == 0xE0)
        {
            // Frame sync: layer bits 00 mark an ADTS AAC frame, any other layer MPEG audio.
            if ((h[1] & 0x06) == 0)
                return new("Advanced Audio Coding", "AAC", "taglib/aac");
            return new("MPEG Audio", "MPEG", "taglib/mp3");
        }

        return Unknown;
    }

    private static bool Is(byte[] h, int at, string signature) =>
        at + signature.Length <= h.Length && Encoding.ASCII.GetString(h, at, signature.Length) == signature;

    private static int ReadFully(Stream stream, byte[] buffer)
    {
        int total = 0, n;
        while (total < buffer.Length && (n = stream.Read(buffer, total, buffer.Length - total)) > 0)
            total += n;
        return total;
    }
}
