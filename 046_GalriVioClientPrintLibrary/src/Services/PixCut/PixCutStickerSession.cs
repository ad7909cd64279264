using GalriVio.Client.PrintLibrary.Interfaces;
using GalriVio.Client.PrintLibrary.Services.PixCut.Cut;

namespace GalriVio.Client.PrintLibrary.Services.PixCut;

/// <summary>Everything a sticker job needs — the rendered image, the plt and the cut-path
/// result — handed over as one value.</summary>
public sealed class PixCutStickerJob
{
   /// <summary>The upload unit, sent to the printer as is.</summary>
   public required byte[] Jpeg { get; init; }
   public required int JpegQuality { get; init; }
   public required byte[] Plt { get; init; }
   public required CutPathResult Cut { get; init; }
   /// <summary>
   /// Sticker4x7 is used when the caller sets no media.
   /// </summary>
   public PixCutMedia Media { get; init; } = PixCutMedia.Sticker4x7;
   public required int SourceWidth { get; init; }
   public required int SourceHeight { get; init; }
}

/// <summary>
/// Reason is kept apart from the message, so callers can branch on it without parsing text.
/// </summary>
public sealed class PixCutStickerException : Exception
{
   public PixCutStickerException(string reason, string message) : base(message) => Reason = reason;
   public string Reason { get; }
}
