/*
 * Lists the audio formats that AtlAudioFormats maps to file extensions; Unknown has no extensions
 * and is returned when nothing matches.
 */
namespace GalriVio.Client.AudioProcessorLibrary.Enums
{
    public enum AtlAudioFormat
    {
        Unknown,
        Mpeg,
        Ogg,
        Mpc,
        Flac,
        Ape,
        Wma,
        Midi,
        Aac,
        Ac3,
        OptimFrog,
        WavPack,
        Wav,
        Psf,
        Spc,
        Dts,
        Vqf,
        Tta,
        Dsf,
        Tak,
        Mod,
        S3m,
        Xm,
        It,
        Aiff,
        Vgm,
        Gym,
        Mp4,
        Aa,
        Caf,
        Mka,
    }
}
