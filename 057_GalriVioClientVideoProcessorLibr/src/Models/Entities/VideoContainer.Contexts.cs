using FFmpeg.AutoGen;

namespace GalriVio.Client.VideoProcessorLibrary.UI.MAUI.Models.Entities;

public partial class VideoContainer
{
    /// <summary>
    /// Opens the file, reads its stream info and opens a decoder for the best video stream.
    /// Fills FormatContext, CodecContext, VideoStreamIndex, PixelFormat and CodecId; the
    /// contexts are freed in Dispose. Throws when the file can't be opened or has no video
    /// stream.
    /// </summary>
    public unsafe void InitializeFFmpegContexts(string filePath)
    {
        var formatContext = ffmpeg.avformat_alloc_context();
        if (ffmpeg.avformat_open_input(&formatContext, filePath, null, null) < 0)
            throw new InvalidOperationException($"Video acilamadi: {filePath}");
        FormatContext = formatContext;

        if (ffmpeg.avformat_find_stream_info(formatContext, null) < 0)
            throw new InvalidOperationException($"Akis bilgisi okunamadi: {filePath}");

        AVCodec* codec = null;
        var streamIndex = ffmpeg.av_find_best_stream(formatContext, AVMediaType.AVMEDIA_TYPE_VIDEO, -1, -1, &codec, 0);
        if (streamIndex < 0 || codec == null)
            throw new InvalidOperationException($"Video akisi bulunamadi: {filePath}");
        VideoStreamIndex = streamIndex;

        var codecContext = ffmpeg.avcodec_alloc_context3(codec);
        CodecContext = codecContext;
        if (ffmpeg.avcodec_parameters_to_context(codecContext, formatContext->streams[streamIndex]->codecpar) < 0)
            throw new InvalidOperationException($"Codec parametreleri okunamadi: {filePath}");
        if (ffmpeg.avcodec_open2(codecContext, codec, null) < 0)
            throw new InvalidOperationException($"Codec acilamadi: {filePath}");

        PixelFormat = codecContext->pix_fmt;
        CodecId = codec->id;
        CurrentFrameIndex = 0;
    }
}
