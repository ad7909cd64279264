/*
 * Maps audio formats to file extensions and back. One static dictionary holds each format's
 * extension list, and none of the methods modify it. GetSupportedExtensions flattens every list,
 * GetFormatFromExtension scans the lists for a match, and GetExtensions reads a single entry.
 */
using GalriVio.Client.AudioProcessorLibrary.Enums;

namespace GalriVio.Client.AudioProcessorLibrary.Helpers
{
    public static class AtlAudioFormats
    {
        /// <summary>
        /// ".dsf" is listed under both Psf and Dsf, so lookups by extension depend on which entry
        /// is enumerated first.
        /// </summary>
        private static readonly Dictionary<AtlAudioFormat, string[]> _formatToExtensions = new()
        {
            { AtlAudioFormat.Mpeg,    [".mp1", ".mp2", ".mp3"] },
            { AtlAudioFormat.Ogg,     [".ogg", ".oga", ".opus", ".spx"] },
            { AtlAudioFormat.Mpc,     [".mp+", ".mpc"] },
            { AtlAudioFormat.Flac,    [".flac"] },
            { AtlAudioFormat.Ape,     [".ape"] },
            { AtlAudioFormat.Wma,     [".asf", ".wma"] },
            { AtlAudioFormat.Midi,    [".mid", ".midi"] },
            { AtlAudioFormat.Aac,     [".aac"] },
            { AtlAudioFormat.Ac3,     [".ac3"] },
            { AtlAudioFormat.OptimFrog, [".ofr", ".ofs"] },
            { AtlAudioFormat.WavPack, [".wv"] },
            { AtlAudioFormat.Wav,     [".wav", ".bwf", ".bwav"] },
            { AtlAudioFormat.Psf,     [".psf", ".psf1", ".minipsf", ".minipsf1", ".psf2", ".minipsf2", ".ssf", ".minissf", ".dsf", ".minidsf", ".gsf", ".minigsf", ".qsf", ".miniqsf"] },
            { AtlAudioFormat.Spc,     [".spc"] },
            { AtlAudioFormat.Dts,     [".dts"] },
            { AtlAudioFormat.Vqf,     [".vqf"] },
            { AtlAudioFormat.Tta,     [".tta"] },
            { AtlAudioFormat.Dsf,     [".dsf", ".dsd"] },
            { AtlAudioFormat.Tak,     [".tak"] },
            { AtlAudioFormat.Mod,     [".mod"] },
            { AtlAudioFormat.S3m,     [".s3m"] },
            { AtlAudioFormat.Xm,      [".xm"] },
            { AtlAudioFormat.It,      [".it"] },
            { AtlAudioFormat.Aiff,    [".aif", ".aiff", ".aifc", ".snd"] },
            { AtlAudioFormat.Vgm,     [".vgm", ".vgz"] },
            { AtlAudioFormat.Gym,     [".gym"] },
            { AtlAudioFormat.Mp4,     [".mp4", ".m4a", ".m4b", ".m4p", ".m4r", ".m4v", ".aax"] },
            { AtlAudioFormat.Aa,      [".aa"] },
            { AtlAudioFormat.Caf,     [".caf"] },
            { AtlAudioFormat.Mka,     [".mka", ".weba", ".webm"] },
        };

        /// <summary>
        /// Builds a new list on each call. It lowercases every extension, drops duplicates such as
        /// the second ".dsf", and sorts with the default string comparer.
        /// </summary>
        public static List<string> GetSupportedExtensions() =>
            _formatToExtensions
                .SelectMany(kvp => kvp.Value)
                .Select(x => x.ToLowerInvariant())
                .Distinct()
                .OrderBy(x => x)
                .ToList();

        /// <summary>
        /// Accepts a bare extension such as ".flac" or a path such as "song.FLAC". Null,
        /// whitespace, or input with no extension returns Unknown.
        /// </summary>
        public static AtlAudioFormat GetFormatFromExtension(string pathOrExt)
        {
            if (string.IsNullOrWhiteSpace(pathOrExt))
                return AtlAudioFormat.Unknown;

            // Input that starts with a dot is used as the extension as it stands. Otherwise
            // Path.GetExtension takes the text from the last dot, so "a/b.MP3" gives ".MP3".
            var ext = pathOrExt.StartsWith(".")
                ? pathOrExt
                : Path.GetExtension(pathOrExt);

            if (string.IsNullOrEmpty(ext))
                return AtlAudioFormat.Unknown;

            ext = ext.ToLowerInvariant();

            // Scans the lists one by one, and the first format with a case-insensitive match wins.
            // For ".dsf" that is whichever of Psf or Dsf comes first.
            foreach (var (format, extensions) in _formatToExtensions)
                if (extensions.Any(e => e.Equals(ext, StringComparison.OrdinalIgnoreCase)))
                    return format;

            return AtlAudioFormat.Unknown;
        }

        /// <summary>
        /// Returns the stored array as a read-only list, or an empty array for Unknown or any other
        /// value that has no entry.
        /// </summary>
        public static IReadOnlyList<string> GetExtensions(AtlAudioFormat format) =>
            _formatToExtensions.TryGetValue(format, out var e) ? e : Array.Empty<string>();
    }
}
