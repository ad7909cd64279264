using GalriVio.Client.FileManagementLibrary.Enums;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.Helpers.Fonts;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Enums;
using GalriVio.Client.ImageProcessorLibrary.Helpers;
using GalriVio.Client.ImageProcessorLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Repositories;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using Microsoft.Extensions.Logging;
using SkiaSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace GalriVio.Client.ImageProcessorLibrary.Services;

/// <summary>
/// Cihaz üzerinde görsel işleme servisi: dosya/bayt/kaynak/bulut içe aktarma, orijinal + thumbnail/small
/// sürümlerin üretimi, EXIF yön düzeltme, döndürme, çevirme, kırpma, boyutlandırma, RAW dönüştürme ve
/// katman bileşimi (görsel, renk, metin, şekil, filtre, bulanıklık, gölge, kroma anahtarı).
/// </summary>
public class ImageProcessorLocalService :
  IMediaProcessorService,
  IFileProcessorService
{
  /// <summary>
  /// Quality for the main file written by GenerateFromSKImage; the thumb variant is encoded at 70
  /// and the small variant at 85, independent of this value.
  /// </summary>
  private const int MainEncodeQuality = 92;
  /// <summary>
  /// Pixel-count threshold in DecodeBounded: images at or below it are decoded at full size. A
  /// 6000x4000 image is exactly 24,000,000 pixels and still takes the full-decode path.
  /// </summary>
  private const long MaxDecodePixels = 24_000_000L;
  /// <summary>
  /// Default target long edge when DecodeBounded has to shrink an image; used by file imports and
  /// by ResizeJpeg.
  /// </summary>
  private const int DownscaleTargetLongEdge = 3000;
  /// <summary>
  /// Larger target long edge used by rotation, flip, crop, EXIF baking and the byte-array imports,
  /// so those keep more detail than file imports.
  /// </summary>
  private const int CaptureTargetLongEdge = 6000;
  /// <summary>
  /// Ceiling for the full-decode-then-shrink fallback in DecodeBounded; at 4 bytes per pixel this
  /// limit corresponds to roughly 1.6 GB of decoded pixels, and anything above it that cannot be
  /// subsampled is rejected with null.
  /// </summary>
  private const long HardMaxDecodePixels = 400_000_000L;
  /// <summary>
  /// Table tag passed to SKTypeface.GetTableData in TryGetTypoMetrics to fetch the raw OS/2 table
  /// of a font.
  /// </summary>
  private const uint Os2TableTag = 0x4F532F32u; // 'OS/2'

  /// <summary>
  /// Static, so it is shared by every instance; each constructor overwrites it with its
  /// repository's storage path, and the last constructed instance decides the value.
  /// </summary>
  public static string ImageStoragePath { get; private set; }
  /// <summary>
  /// Supplies the storage folder for every file written here and the records that imports look up,
  /// insert and update.
  /// </summary>
  private readonly ImageFileRepository _imageFileRepository;

    private readonly ApiClientLibrary.Interfaces.IApiClientService _apiClientService;
  private readonly IHttpClientFactory _httpClientFactory;
  private readonly ILogger<ImageProcessorLocalService> _logger;
  private readonly CommonLibrary.Interfaces.IFileResourceService _fileResourceService;
  /// <summary>
  /// Maps each encodable format to its lowercase, dot-prefixed extensions. IsSupportedFormat,
  /// GetSupportedFormatList and GetFormatForExtention all read from this map, so adding an entry
  /// here makes the extension importable and changes the format lookup.
  /// </summary>
  private readonly Dictionary<SKEncodedImageFormat, string[]> _formatToExtensions =
      new Dictionary<SKEncodedImageFormat, string[]>
    {
      { SKEncodedImageFormat.Jpeg, [".jpg", ".jpeg"] },
      { SKEncodedImageFormat.Png, [".png"]},
      { SKEncodedImageFormat.Gif, [".gif"]},
      { SKEncodedImageFormat.Bmp, [".bmp"]},
      { SKEncodedImageFormat.Ico, [".ico"]},
      { SKEncodedImageFormat.Wbmp, [".wbmp"]},
      { SKEncodedImageFormat.Webp, [".webp"]},
      { SKEncodedImageFormat.Pkm, [".pkm"]},
      { SKEncodedImageFormat.Ktx, [".ktx"]},
      { SKEncodedImageFormat.Astc, [".astc"]},
      { SKEncodedImageFormat.Dng, [".dng"]},
      { SKEncodedImageFormat.Heif, [".heif",".heic"]},
      { SKEncodedImageFormat.Avif, [".avif"]},
      };
  /// <summary>
  /// Held for the whole of ImportFromByteArrayAsync so only one byte-array import decodes and
  /// writes files at a time; the other import paths do not take it.
  /// </summary>
  private SemaphoreSlim _importSemaphore = new SemaphoreSlim(1, 1);
  public ImageProcessorLocalService(
          ImageFileRepository imageFileRepository,
          IHttpClientFactory httpClientFactory,
          ILogger<ImageProcessorLocalService> logger,
          ApiClientLibrary.Interfaces.IApiClientService apiClientService,
          CommonLibrary.Interfaces.IFileResourceService fileResourceService)
  {
    _imageFileRepository = imageFileRepository;
    _httpClientFactory = httpClientFactory;
    _logger = logger;
    _fileResourceService = fileResourceService;

    // Overwrites the static storage path with this repository's folder, affecting every other
    // instance that reads ImageStoragePath.
    ImageStoragePath = imageFileRepository.LocalStoragePath;
    _apiClientService = apiClientService;

  }
    /// <summary>
    /// Raises ImageRemoteDeleted for a cloud id; null or empty ids are ignored. Any exception
    /// thrown by a handler is logged and swallowed, so the caller keeps running even when a
    /// subscriber fails.
    /// </summary>
    internal void RaiseImageRemoteDeleted(string cloudId)
    {
        if (string.IsNullOrEmpty(cloudId)) return;
        try { ImageRemoteDeleted?.Invoke(cloudId); }
        catch (Exception ex) { _logger.LogError(ex, "[OrphanCleanup] ImageRemoteDeleted handler hata fırlattı, CloudId={CloudId}", cloudId); }
    }

    /// <summary>
    /// Raised only through RaiseImageRemoteDeleted, with the cloud id of the image that was removed
    /// remotely.
    /// </summary>
    public event Action<string> ImageRemoteDeleted;

    /// <summary>Görsel kayıt deposu (<see cref="ImageFileRepository"/>).</summary>
  public ImageFileRepository Repository => _imageFileRepository;
  /// <summary>
  /// Serializes ImportFromCloudByCloudIdAsync so the look-up-then-insert by cloud id cannot
  /// interleave within one instance and create two placeholder records for the same id.
  /// </summary>
  private readonly SemaphoreSlim semaphorePullImage = new SemaphoreSlim(1, 1);
  /// <summary>
  /// Both Conditional attributes remove calls to MediaDiag, including evaluation of the
  /// interpolated message, unless DEBUG or DEVICELOG is defined.
  /// </summary>
  [System.Diagnostics.Conditional("DEBUG")]
  [System.Diagnostics.Conditional("DEVICELOG")]
  private static void MediaDiag(string message) =>
      System.Diagnostics.Trace.WriteLine("[MEDIADIAG][IMG] " + message);

  /// <summary>
  /// Tüm build'lerde yazılan tanı izi.
  /// </summary>
  private static void MediaGuard(string message) =>
      System.Diagnostics.Trace.WriteLine("[MEDIAGUARD] " + message);

  /// <summary>
  /// Dosyanın ilk baytlarından formatı tanımlar (yalnızca tanı amaçlı).
  /// jpeg=FF D8, png=89 'PNG', webp=RIFF, ISO-BMFF: ftyp kutusu markası.
  /// </summary>
  private static string DescribeMagic(byte[] b)
  {
    // Twelve bytes are required because the ISO-BMFF branch reads the brand from bytes 8 to 11.
    if (b is null || b.Length < 12)
    {
      return "too-short";
    }
    if (b[0] == 0xFF && b[1] == 0xD8)
    {
      return "jpeg";
    }
    if (b[0] == 0x89 && b[1] == 0x50 && b[2] == 0x4E && b[3] == 0x47)
    {
      return "png";
    }
    if (b[0] == 0x52 && b[1] == 0x49 && b[2] == 0x46 && b[3] == 0x46)
    {
      // Only the RIFF container marker is checked here, not the WEBP form type that follows, hence
      // the question mark in the label.
      return "webp?";
    }
    // In ISO-BMFF files the first box is ftyp: a four-byte size, then the ftyp type at bytes 4 to
    // 7, then the four-character major brand, which is returned as ASCII.
    if (b[4] == 0x66 && b[5] == 0x74 && b[6] == 0x79 && b[7] == 0x70)
    {
      return "isobmff:" + System.Text.Encoding.ASCII.GetString(b, 8, 4);
    }
    // Unrecognized data is reported as the first eight bytes in hyphen-separated hex, purely for
    // the diagnostic trace.
    return "unknown:" + BitConverter.ToString(b, 0, 8);
  }

  /// <summary>
  /// Baytları decode eder; piksel sayısı <see cref="MaxDecodePixels"/> üzerindeyse görseli
  /// uzun kenarı <paramref name="targetLongEdge"/> olacak şekilde küçültür:
  /// 1) codec ölçeklendirebiliyorsa örneklenmiş decode,
  /// 2) <see cref="HardMaxDecodePixels"/> sınırına kadar tam decode + Mitchell ile küçültme,
  /// 3) bu sınırın üzerinde <c>null</c> döner.
  /// </summary>
  /// <param name="trueSize">Kodlanmış görselin fiziksel boyutu (EXIF döndürmesinden önce).</param>
  private static SKBitmap DecodeBounded(byte[] imageBytes, out SKSizeI trueSize, int targetLongEdge = DownscaleTargetLongEdge)
  {
    // trueSize stays empty when the input is null or empty and when the codec cannot be created,
    // so callers must treat a zero size as unknown.
    trueSize = SKSizeI.Empty;
    if (imageBytes is null || imageBytes.Length == 0)
    {
      return null;
    }
    using var ms = new MemoryStream(imageBytes, writable: false);
    // SKCodec reads only the header at this point, so dimensions and format are known before any
    // pixel memory is allocated.
    using var codec = SKCodec.Create(ms);
    // Without a codec the bytes fall back to SKBitmap.Decode, which applies no pixel cap and
    // leaves trueSize empty.
    if (codec is null)
    {
      MediaGuard($"[HEICDIAG] SKCodec.Create NULL — bytes={imageBytes.Length} magic={DescribeMagic(imageBytes)}");
      return SKBitmap.Decode(imageBytes);
    }
    var info = codec.Info;
    trueSize = new SKSizeI(info.Width, info.Height);
    // The product is computed in long because width times height can overflow int: 50,000 x 50,000
    // is 2.5 billion.
    long total = (long)info.Width * info.Height;
    // A non-positive product or one within MaxDecodePixels decodes at full size with no scaling.
    if (total <= 0 || total <= MaxDecodePixels)
    {
      return SKBitmap.Decode(codec);
    }
    int longEdge = Math.Max(info.Width, info.Height);
    // Scale that brings the long edge down to the target, never above 1. For 8000x6000 (48 MP) and
    // the default target 3000: 3000 / 8000 = 0.375.
    float naturalScale = Math.Min(1f, (float)targetLongEdge / longEdge);
    // The target can be at least the long edge even above the pixel cap: 5500x5000 is 27.5 MP, but
    // with target 6000 the scale clamps to 1 and the image is decoded at full size.
    if (naturalScale >= 1f)
    {
      return SKBitmap.Decode(codec);
    }
    // 1) Örneklenmiş decode (codec destekliyorsa).
    SKSizeI approx = codec.GetScaledDimensions(naturalScale);
    // The codec's proposed size is accepted only if it is really smaller than the source and
    // itself within MaxDecodePixels; a codec that cannot scale reports the full size, fails the
    // width test and falls through to the next step.
    if (approx.Width > 0 && approx.Width < info.Width
        && (long)approx.Width * approx.Height <= MaxDecodePixels)
    {
      // The subsampled decode always produces premultiplied RGBA8888, whatever the source color
      // type was.
      var subsampledInfo = new SKImageInfo(approx.Width, approx.Height, SKColorType.Rgba8888,
                                           SKAlphaType.Premul);
      var sub = SKBitmap.Decode(codec, subsampledInfo);
      if (sub is not null)
      {
        MediaGuard($"{info.Width}x{info.Height} ({total / 1_000_000}MP) → {approx.Width}x{approx.Height} örneklenerek decode edildi ({codec.EncodedFormat})");
        return sub;
      }
    }
    // 2) Örneklemeyi desteklemeyen codec: sınır içindeyse tam decode + küçültme.
    if (total <= HardMaxDecodePixels)
    {
      // Full decode is allowed up to HardMaxDecodePixels and then shrunk, so peak memory briefly
      // holds both the full and the resized bitmap.
      var full = SKBitmap.Decode(codec);
      if (full is null)
      {
        return null;
      }
      // Target size from the same scale: 8000x6000 at 0.375 gives 3000x2250. Math.Max keeps each
      // side at least 1 pixel for extreme aspect ratios.
      int scaledW = Math.Max(1, (int)Math.Round((double)(full.Width * naturalScale)));
      int scaledH = Math.Max(1, (int)Math.Round((double)(full.Height * naturalScale)));
      var resized = full.Resize(new SKImageInfo(scaledW, scaledH, SKColorType.Rgba8888, SKAlphaType.Premul),
                                new SKSamplingOptions(SKCubicResampler.Mitchell));
      // If Resize fails the full-size bitmap is returned, so the result can exceed the
      // MaxDecodePixels budget in this one case.
      if (resized is null)
      {
        // Küçültme başarısız: tam boyutlu bitmap kullanılır.
        MediaGuard($"{info.Width}x{info.Height} ({total / 1_000_000}MP) tam decode — küçültme başarısız, tam boy kullanılıyor (~{total * 4 / 1024 / 1024}MB)");
        return full;
      }
      // The full-size bitmap is freed only after the resized copy exists, because Resize reads
      // from it.
      full.Dispose();
      MediaGuard($"{info.Width}x{info.Height} ({total / 1_000_000}MP) → {scaledW}x{scaledH} tam decode + küçültme ({codec.EncodedFormat} ölçekli decode desteklemiyor)");
      return resized;
    }
    // 3) Bellek tavanının üzerinde ve örneklenmiş decode yok: reddedilir.
    MediaGuard($"REDDEDİLDİ {info.Width}x{info.Height} ({total / 1_000_000}MP, ~{total * 4 / 1024 / 1024}MB) — {codec.EncodedFormat} örneklenmiş decode desteklemiyor, limit {HardMaxDecodePixels / 1_000_000}MP");
    // Null here means too large to decode within the limits; callers report it the same way as an
    // undecodable file.
    return null;
  }

  /// <summary>Baytların kodlanmış formatını codec ile tespit eder; tanınmazsa <c>null</c>.</summary>
  private static SKEncodedImageFormat? DetectEncodedFormat(byte[] bytes)
  {
    // SKData.CreateCopy duplicates the bytes into native memory; a failure there, for example on
    // null input, is reported as an unknown format.
    SKData sniff;
    try
    {
      sniff = SKData.CreateCopy(bytes);
    }
    catch
    {
      return null;
    }
    using (sniff)
    using (SKCodec codec = SKCodec.Create(sniff))
    {
      // A null codec yields null, which callers treat as anything other than JPEG or PNG.
      return codec?.EncodedFormat;
    }
  }

  /// <summary>
  /// Writes a pulled main image and its variant payloads into the storage folder and fills in the
  /// entity's paths, sizes, hash and status. Returns false on missing or empty input, a main image
  /// that is not JPEG or PNG, or any I/O exception. The entity is only modified in memory; it is
  /// not written to the repository here.
  /// </summary>
  public bool WritePulledFiles(ImageLocalEntity entity, byte[] mainBytes,
      IReadOnlyList<(ImageLocalVariant Variant, byte[] Bytes)> variantPayloads)
  {
    if (entity is null || mainBytes is null || mainBytes.Length == 0 ||
        variantPayloads is null || variantPayloads.Count == 0)
    {
      return false;
    }

    // The main format is checked before any file is written, so a rejected main image leaves
    // nothing on disk.
    SKEncodedImageFormat? mainFormat = DetectEncodedFormat(mainBytes);
    if (mainFormat != SKEncodedImageFormat.Jpeg && mainFormat != SKEncodedImageFormat.Png)
    {
      return false;
    }

    string mainExt = mainFormat == SKEncodedImageFormat.Png ? ".png" : ".jpg";
    try
    {
      string mainPath = Path.Combine(_imageFileRepository.LocalStoragePath,
          FileHelper.GenerateUniqueFileName(mainExt, ""));
      // The main file is written first; if a later variant is rejected or a write throws, files
      // already written stay on disk and the entity's main fields are left unchanged.
      FileHelper.WriteAllBytes(mainPath, mainBytes);

      foreach ((ImageLocalVariant variant, byte[] bytes) in variantPayloads)
      {
        // One null or empty variant aborts the whole write with false, even though earlier
        // variants in the list already have LocalPath and FileSizeBytes set.
        if (variant is null || bytes is null || bytes.Length == 0)
        {
          return false;
        }
        SKEncodedImageFormat? fmt = DetectEncodedFormat(bytes);
        // Variants keep PNG only when detected as PNG; every other result, including an
        // unrecognized format, gets a .jpg extension.
        string vExt = fmt == SKEncodedImageFormat.Png ? ".png" : ".jpg";
        string vPath = Path.Combine(_imageFileRepository.LocalStoragePath,
            FileHelper.GenerateUniqueFileName(vExt, variant.VariantType.ToString().ToLowerInvariant()));
        FileHelper.WriteAllBytes(vPath, bytes);
        variant.LocalPath = vPath;
        variant.FileSizeBytes = bytes.Length;
      }

      // Entity fields change only after every file was written, so on any false return the
      // entity's main fields still hold their previous values.
      entity.LocalPath = mainPath;
      entity.OriginalPath = mainPath;
      entity.FileName = Path.GetFileName(mainPath);
      entity.Alt = Path.GetFileNameWithoutExtension(mainPath);
      entity.FileExtension = mainExt;
      entity.FileBytesSize = mainBytes.Length;
      entity.LocalOriginalFileSizeBytes = mainBytes.Length;
      // The hash covers the main bytes exactly as written, so it matches the file on disk.
      entity.LocalSha256Hash = FileHelper.GetSHA256Hash(mainBytes);
      entity.Status = FileStatus.Ready;
      entity.IsProcessed = true;
      entity.ProcessedAt = DateTime.UtcNow;
      entity.UpdatedAt = DateTime.UtcNow;
      entity.LastAccessedAt = DateTime.UtcNow;
      return true;
    }
    catch (Exception)
    {
      return false;
    }
  }

  /// <summary> Generates the original image along with thumbnail and small variants from an existing SKImage </summary>
  public ImportImageResult GenerateFromSKImage(SKImage image
      , OriginalFileInfo? originalFileInfo = null
      , ExifData? exifData = null, byte[]? preserveOriginalBytes = null
      , SKSizeI? trueSize = null)
  {
    // Any exception is turned into a failed result with the exception message; files already
    // written before the exception stay on disk.
    try
    {
      // The SKImage is copied into a bitmap because the alpha scan and the two resizes need direct
      // pixel access.
      using var bitmap = SKBitmap.FromImage(image);
      if (bitmap is null)
      {
        return null; // Geçersiz görsel formatı
      }

      // === VERSIYONLAR OLUŞTURMA ===
      var thumbInfo = new ImageLocalVariant
      {
        VariantType = ImageVariantType.Thumb
      };

      // Both variant objects exist up front and are filled in as their files are written, then
      // attached to the new entity.
      var smallInfo = new ImageLocalVariant
      {
        VariantType = ImageVariantType.Small
      };
      // Real transparency decides between PNG and JPEG for the main file and its variants.
      bool differenceBigPicture = HasRealTransparency(bitmap);
      // The chosen format drives the main file and both variants, so a transparent source produces
      // three PNG files and an opaque one three JPEG files.
      SKEncodedImageFormat format = differenceBigPicture ?
        SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg;
      string ext = GetExtentionSuggestionByAlpha(differenceBigPicture);
      // With preserved bytes the format and extension follow the source file instead of the alpha
      // scan; any format other than JPEG or PNG drops the preserved bytes and falls back to
      // re-encoding.
      if (preserveOriginalBytes is not null)
      {
        // Original bytes are kept only for JPEG/PNG sources; the extension follows the source format.
        switch (DetectEncodedFormat(preserveOriginalBytes))
        {
          case SKEncodedImageFormat.Jpeg:
            format = SKEncodedImageFormat.Jpeg;
            ext = ".jpg";
            break;
          case SKEncodedImageFormat.Png:
            format = SKEncodedImageFormat.Png;
            ext = ".png";
            break;
          default:
            preserveOriginalBytes = null;
            break;
        }
      }
      // === ANA DOSYA KAYIT ===
      string originalPath = Path.Combine(_imageFileRepository.LocalStoragePath,
        FileHelper.GenerateUniqueFileName(ext, ""));

      // Preserved bytes are written unchanged, so the main file keeps the source's own size,
      // metadata and pixel orientation.
      if (preserveOriginalBytes is not null)
      {
        // Kaynağın baytları olduğu gibi yazılır (EXIF/renk profili korunur).
        FileHelper.WriteAllBytes(originalPath, preserveOriginalBytes);
      }
      else
      {
        // The write stream stays open until the end of this else block, so the encoder below and
        // the fallback write into the same file.
        using var fsOriginal = FileHelper.OpenWrite(originalPath);
        bool encoded = false;
        // JPEG is encoded from the pixmap with 4:4:4 chroma, meaning no chroma subsampling, and
        // any alpha ignored.
        if (format == SKEncodedImageFormat.Jpeg)
        {
          // JPEG: alfa yok sayılarak pixmap üzerinden doğrudan kodlanır.
          using var pixmap = image.PeekPixels();
          // PeekPixels gives null when the image pixels are not directly accessible; encoding then
          // drops to the generic path below.
          if (pixmap is not null)
          {
            using var jfs = new SKManagedWStream(fsOriginal);
            var jpegOptions = new SKJpegEncoderOptions(MainEncodeQuality, SKJpegEncoderDownsample.Downsample444,
                                                       SKJpegEncoderAlphaOption.Ignore);
            encoded = pixmap.Encode(jfs, jpegOptions);
          }
        }
        // Fallback for PNG and for JPEG when the pixmap path failed, using the same quality value.
        if (!encoded)
        {
          using var encodedData = image.Encode(format, MainEncodeQuality);
          encodedData.SaveTo(fsOriginal);
        }
      }

      long originalSize;
      string originalSha256;
      string originalPathFinal;
      // When source file info is given, the recorded size, hash and path describe the source file,
      // not the generated main file, so duplicate detection by hash matches the file the user
      // picked.
      if (originalFileInfo != null)
      {
        originalSize = originalFileInfo.OriginalFileSizeBytes;
        originalSha256 = originalFileInfo.ShaHash;
        // A missing source path falls back to the generated main path, which then also supplies
        // FileName and Alt.
        originalPathFinal = originalFileInfo.OriginalPath ?? originalPath;
      }
      else
      {
        // Without source info the written main file is read back to compute its size and hash.
        var fileBytesTemp = FileHelper.ReadAllBytes(originalPath);
        originalSize = fileBytesTemp.Length;
        originalSha256 = FileHelper.GetSHA256Hash(fileBytesTemp);
        originalPathFinal = originalPath;
      }
      // === THUMBNAIL OLUŞTUR VE KAYDET ===
      const int thumbWidth = 50; // AYARLANABİLİR
      // Height keeps the aspect ratio and is truncated: 4000x3000 gives 50 * 3000 / 4000 = 37.5,
      // stored as 37. Narrower sources are enlarged to the 50 px width.
      int thumbHeight2 = (int)(bitmap.Height * ((float)thumbWidth / (float)bitmap.Width));
      using var thumbBitmap = bitmap.Resize(
        new SKImageInfo(thumbWidth, thumbHeight2),
        new SKSamplingOptions(SKCubicResampler.Mitchell)
      );
      {
        using var thumbImage = SKImage.FromBitmap(thumbBitmap);
        string thumbPath = Path.Combine(_imageFileRepository.LocalStoragePath,
            FileHelper.GenerateUniqueFileName(ext, "thumb"));


        using (var fs2 = FileHelper.OpenWrite(thumbPath))
        {
          // Thumbnails use quality 70 in the same format as the main file.
          using var data = thumbImage.Encode(format, 70);
          data.SaveTo(fs2);
        }


        thumbInfo.Width = (uint)thumbWidth;
        thumbInfo.Height = (uint)thumbHeight2;
        thumbInfo.LocalPath = thumbPath;
        // The size is read from disk after the write stream was closed, so it is the final encoded
        // size.
        thumbInfo.FileSizeBytes = new FileInfo(thumbPath).Length;
        thumbInfo.Quality = MediaQuality.Low;// AYARLANABİLİR
        thumbInfo.CreatedAt = DateTime.UtcNow;
      }

      // === SMALL OLUŞTUR VE KAYDET ===
      const int smallWidth = 300;  //AYARLANABİLİR
      // Same proportional rule at 300 px: 4000x3000 gives 225 as the small height.
      int uygenSmallHeight = (int)(bitmap.Height * ((float)smallWidth / (float)bitmap.Width));
      using var smallBitmap = bitmap.Resize(
        new SKImageInfo(smallWidth, uygenSmallHeight),
        new SKSamplingOptions(SKCubicResampler.Mitchell)
      );
      {
        using var smallImage = SKImage.FromBitmap(smallBitmap);
        string smallPath = Path.Combine(_imageFileRepository.LocalStoragePath,
            FileHelper.GenerateUniqueFileName(ext, "small"));
        using (var fs3 = FileHelper.OpenWrite(smallPath))
        {
          // Small variants use quality 85 in the same format as the main file.
          using var data = smallImage.Encode(format, 85);
          data.SaveTo(fs3);
        }

        smallInfo.Width = (uint)smallWidth;
        smallInfo.Height = (uint)uygenSmallHeight;
        smallInfo.LocalPath = smallPath;
        smallInfo.FileSizeBytes = new FileInfo(smallPath).Length;
        smallInfo.Quality = MediaQuality.Low;
        smallInfo.CreatedAt = DateTime.UtcNow;
      }

      // Orijinal baytlar korunuyorsa kaydedilen boyut, kodlanmış görselin fiziksel boyutudur.
      uint imgWidth = (uint)bitmap.Width;
      uint imgHeight = (uint)bitmap.Height;
      // Only a preserved main file stores the codec's physical size: an 8000x6000 source decoded
      // to 3000x2250 is recorded as 8000x6000 because that is what the file on disk holds.
      if (preserveOriginalBytes is not null && trueSize is not null)
      {
        if (trueSize.Value.Width > 0 && trueSize.Value.Height > 0)
        {
          imgWidth = (uint)trueSize.Value.Width;
          imgHeight = (uint)trueSize.Value.Height;
        }
      }

      // LocalPath always points at the generated main file, while FileName, Alt and OriginalPath
      // come from originalPathFinal, which is the source path when one was given.
      var imageEntity = new ImageLocalEntity
      {
        LocalPath = originalPath,
        RemoteUrl = null,
        Width = imgWidth,
        Height = imgHeight,
        FileExtension = ext,
        Alt = Path.GetFileNameWithoutExtension(originalPathFinal),
        HasAlpha = bitmap.AlphaType != SKAlphaType.Opaque,
        FileName = Path.GetFileName(originalPathFinal),
        BitDepth = (uint)(bitmap.BytesPerPixel * 8),
        ColorSpace = bitmap.ColorType.ToString(),
        ExifData = exifData,
        FileBytesSize = new FileInfo(originalPath).Length,
        IsProcessed = true,
        Quality = MediaQuality.Original,
        Status = FileStatus.Ready,
        CurrentSyncStatus = SyncStatus.LocalOnly,
        Variants = new List<ImageLocalVariant>
    {
        thumbInfo,
        smallInfo
    },
        OriginalPath = originalPathFinal,
        LocalOriginalFileSizeBytes = originalSize,
        LocalSha256Hash = originalSha256,
        MediaSource = MediaSource.Local,
        ProcessedAt = DateTime.UtcNow,
        UpdatedAt = DateTime.UtcNow,
        CreatedAt = DateTime.UtcNow,
        LastAccessedAt = DateTime.UtcNow,
      };
      return new ImportImageResult
      {
        Success = true,
        Message = "Image imported successfully.",
        Image = imageEntity
      };
    }
    catch (Exception ex)
    {
      return new ImportImageResult
      {
        Success = false,
        Message = "Failed to process image: " + ex.Message,
      };
    }
  }
  /// <summary>
  /// Decodes encoded bytes with the default bounded decode, does not apply EXIF orientation, and
  /// generates the files without inserting a repository record. The whole body runs under
  /// _importSemaphore.
  /// </summary>
  public async Task<ImportImageResult> ImportFromByteArrayAsync(byte[] imageBytes,
      OriginalFileInfo originalFileInfo = null, string remoteUrl = null, bool preserveOriginal = false)
  {
    await _importSemaphore.WaitAsync();
    try
    {
      using SKBitmap skBitmap = DecodeBounded(imageBytes, out SKSizeI trueSize);
      if (skBitmap == null)
      {
        return new ImportImageResult(false)
        {
          Message = "The provided file is not a valid image."
        };
      }
      skBitmap.SetImmutable(); // disable data copying for SKImage.FromBitmap
      using SKImage image = SKImage.FromBitmap(skBitmap);
      // With preserveOriginal the source bytes are passed on, and GenerateFromSKImage keeps them
      // only for JPEG or PNG sources.
      return GenerateFromSKImage(image, preserveOriginalBytes: preserveOriginal ? imageBytes : null,
                                 trueSize: trueSize);

    }
    catch (Exception ex)
    {
      return new ImportImageResult(false) { Message = ex.Message };
    }
    finally
    {
      // The semaphore is held for 10 ms more after each import, so the next waiting import starts
      // at least that long after this one ends.
      await Task.Delay(10);
      _importSemaphore.Release();
    }
  }

  /// <summary>Reads the image dimensions from the codec header without decoding pixels.</summary>
  public (int Width, int Height) GetImageDimensions(byte[] imageBytes)
  {
    // Reads only the codec header, so the size is the stored size before any EXIF rotation; (0, 0)
    // signals missing, unreadable or undecodable input.
    if (imageBytes is null || imageBytes.Length == 0)
    {
      return (0, 0);
    }
    try
    {
      using var stream = new MemoryStream(imageBytes, writable: false);
      using var codec = SKCodec.Create(stream);
      if (codec is null)
      {
        return (0, 0);
      }
      return (codec.Info.Width, codec.Info.Height);
    }
    catch
    {
      return (0, 0);
    }
  }

  /// <summary>For JPEG: reduce the width to the target (while preserving the proportion) and re-encode at the specified quality.</summary>
  public byte[] ResizeJpeg(byte[] jpeg, int targetWidth, int quality = 80, bool reduceOnly = true)
  {
    // Always re-encodes as JPEG, whatever the input format; any failure returns the input array
    // unchanged.
    try
    {
      // DecodeBounded may already have shrunk the image to a 3000 px long edge, so the width
      // compared below can be smaller than the file's real width.
      using var bitmap = DecodeBounded(jpeg, out _);
      // A decoded width at or below the target returns the input unchanged, without re-encoding.
      if (bitmap == null || bitmap.Width <= targetWidth)
      {
        return jpeg; // nothing to do
      }

      double scale = (double)targetWidth / bitmap.Width;
      if (reduceOnly && scale > 1.0)
      {
        return jpeg;
      }

      int dstW = targetWidth;
      // Height keeps the ratio and is truncated: 4000x3000 with target 1200 gives scale 0.3 and
      // 1200x900.
      int dstH = (int)(bitmap.Height * scale);

      using var resized = bitmap.Resize(
          new SKImageInfo(dstW, dstH),
          new SKSamplingOptions(SKCubicResampler.Mitchell)
      );
      if (resized is null)
      {
        return jpeg;
      }
      using var image = SKImage.FromBitmap(resized);
      using var data = image.Encode(SKEncodedImageFormat.Jpeg, quality);
      return data.ToArray();
    }
    catch
    {
      return jpeg; // fail safe: return the original bytes
    }
  }

  /// <summary>
  /// For JPEG: height-based resize.
  /// </summary>
  public byte[] ResizeJpegByHeight(byte[] jpeg, int targetHeight, int quality = 80, bool reduceOnly = true)
  {
    try
    {
      // Decodes at full size with SKBitmap.Decode, not through DecodeBounded, so very large inputs
      // allocate their full pixel count.
      using var bitmap = SKBitmap.Decode(jpeg);
      if (bitmap == null || bitmap.Height <= targetHeight)
      {
        return jpeg;
      }

      double scale = (double)targetHeight / bitmap.Height;
      if (reduceOnly && scale > 1.0)
      {
        return jpeg;
      }

      int dstH = targetHeight;
      // Width keeps the ratio and is truncated: 3000x4000 with target 1000 gives scale 0.25 and
      // 750x1000.
      int dstW = (int)(bitmap.Width * scale);

      using var resized = bitmap.Resize(
          new SKImageInfo(dstW, dstH),
          new SKSamplingOptions(SKCubicResampler.Mitchell)
      );
      if (resized is null)
      {
        return jpeg;
      }
      using var image = SKImage.FromBitmap(resized);
      using var data = image.Encode(SKEncodedImageFormat.Jpeg, quality);
      return data.ToArray();
    }
    catch
    {
      return jpeg;
    }
  }

  /// <summary>
  /// JPEG'in EXIF Orientation etiketini yeniden kodlamadan <c>1</c> olarak işaretler.
  /// İlk 64 KB içinde APP1 "Exif" segmenti aranır, IFD0'daki Orientation (274) etiketi
  /// tek değerli SHORT ise bayt düzeyinde yamalanır; aksi halde orijinal baytlar döner.
  /// </summary>
  public byte[] NeutralizeExifOrientation(byte[] imageBytes)
  {
    // Fewer than 16 bytes cannot hold a marker plus an EXIF header, so such input is returned as
    // is.
    if (imageBytes is null || imageBytes.Length < 16)
    {
      return imageBytes;
    }

    try
    {
      // 1) APP1 EXIF segmentini bul: FF E1 + uzunluk + "Exif\0\0" + TIFF.
      int scanEnd = Math.Min(imageBytes.Length - 8, 64 * 1024);
      int exifAppPos = -1;
      // Scanning starts at 4 so the check four bytes back, where the APP1 marker sits ahead of its
      // two length bytes, stays inside the array.
      for (int i = 4; i < scanEnd; i++)
      {
        if (imageBytes[i] == 0x45 && imageBytes[i + 1] == 0x78 &&
            imageBytes[i + 2] == 0x69 && imageBytes[i + 3] == 0x66 &&
            imageBytes[i + 4] == 0x00 && imageBytes[i + 5] == 0x00 &&
            imageBytes[i - 4] == 0xFF && imageBytes[i - 3] == 0xE1)
        {
          exifAppPos = i;
          break;
        }
      }
      if (exifAppPos < 0)
      {
        return imageBytes;
      }
      // The TIFF header starts right after the six-byte Exif identifier; all IFD offsets below are
      // relative to this position.
      int tiff = exifAppPos + 6;
      if (tiff + 8 > imageBytes.Length)
      {
        return imageBytes;
      }
      // The TIFF byte-order mark decides how every 16- and 32-bit field is read; any other mark
      // returns the input.
      bool bigEndian = imageBytes[tiff] == 0x4D && imageBytes[tiff + 1] == 0x4D; // "MM"
      bool littleEndian = imageBytes[tiff] == 0x49 && imageBytes[tiff + 1] == 0x49; // "II"
      if (!bigEndian && !littleEndian)
      {
        return imageBytes;
      }

      // Both readers capture bigEndian, so they must be declared after it is set.
      uint ReadU32(int pos)
      {
        return bigEndian
          ? ((uint)imageBytes[pos] << 24) | ((uint)imageBytes[pos + 1] << 16) |
            ((uint)imageBytes[pos + 2] << 8) | imageBytes[pos + 3]
          : ((uint)imageBytes[pos + 3] << 24) | ((uint)imageBytes[pos + 2] << 16) |
            ((uint)imageBytes[pos + 1] << 8) | imageBytes[pos];
      }
      ushort ReadU16(int pos)
      {
        return bigEndian
          ? (ushort)((imageBytes[pos] << 8) | imageBytes[pos + 1])
          : (ushort)((imageBytes[pos + 1] << 8) | imageBytes[pos]);
      }

      if (ReadU16(tiff + 2) != 42) // TIFF sihirli sayısı 42, değilse bozuk
      {
        return imageBytes;
      }
      // The IFD0 offset is relative to the TIFF start. An offset above int.MaxValue becomes
      // negative in the cast, which the ifd0 < tiff test rejects.
      int ifd0 = tiff + (int)ReadU32(tiff + 4);
      if (ifd0 + 2 > imageBytes.Length || ifd0 < tiff)
      {
        return imageBytes;
      }
      ushort entryCount = ReadU16(ifd0);
      // Each directory entry is 12 bytes after the 2-byte count: tag, type, count and a 4-byte
      // value field. A table cut off by the end of the data stops the loop instead of throwing.
      for (int i = 0; i < entryCount; i++)
      {
        int entry = ifd0 + 2 + (i * 12);
        if (entry + 12 > imageBytes.Length)
        {
          break;
        }
        ushort tagId = ReadU16(entry);
        if (tagId == 0x0112) // Orientation (274)
        {
          // Yalnızca tek değerli SHORT (tip 3) desteklenir; diğer durumlarda baytlara dokunulmaz.
          ushort type = ReadU16(entry + 2);
          uint count = ReadU32(entry + 4);
          if (type != 3 || count != 1)
          {
            return imageBytes;
          }

          // A single SHORT value is stored in the first two bytes of the 4-byte value field, in
          // the file's byte order.
          int valueSegment = entry + 8;
          // Orientation already 1 returns the same array instance, not a copy.
          if (ReadU16(valueSegment) == 1) // Zaten Orientation=1
          {
            return imageBytes;
          }
          // The copy keeps the caller's array unchanged; only the two value bytes differ, written
          // as 00 01 in big-endian and 01 00 in little-endian order. Pixel data is not rotated.
          byte[] result = (byte[])imageBytes.Clone();
          if (bigEndian)
          {
            result[valueSegment] = 0x00;
            result[valueSegment + 1] = 0x01;
          }
          else
          {
            result[valueSegment] = 0x01;
            result[valueSegment + 1] = 0x00;
          }
          return result;
        }
      }

      return imageBytes; // Orientation etiketi yok → dokunma
    }
    catch
    {
      return imageBytes;
    }
  }

  /// <summary>
  /// Rotates the image by 90/180/270° and returns JPEG bytes;
  /// other angles or invalid input return the source bytes.
  /// </summary>
  public byte[] ApplyRotation(byte[] imageBytes, int degrees, int quality = 95)
  {
    if (imageBytes is null || imageBytes.Length == 0)
    {
      return imageBytes;
    }
    // Angles are normalized into 0..359 first: -90 becomes ((-90 % 360) + 360) % 360 = 270, and
    // 450 becomes 90.
    int deg = ((degrees % 360) + 360) % 360;
    if (deg == 0)
    {
      return imageBytes;
    }

    // Only right angles are rotated; any other value, for example 45, falls through to return the
    // input unchanged.
    switch (deg)
    {
      case 90:
      case 180:
      case 270:
        try
        {
          // Decoding uses the 6000 px target, so a larger image comes back smaller as well as
          // rotated.
          using var bitmap = DecodeBounded(imageBytes, out _, CaptureTargetLongEdge);
          if (bitmap is null)
          {
            return imageBytes;
          }
          bool vaptortu = deg == 90 || deg == 270; // dikey dönüşlerde boyutlar yer değiştirir
          int dstW = vaptortu ? bitmap.Height : bitmap.Width;
          int dstH = vaptortu ? bitmap.Width : bitmap.Height;
          // The destination has the swapped size for 90 and 270 degrees: a 4000x3000 source
          // rotated 90 degrees gets a 3000x4000 bitmap.
          using var rotated = new SKBitmap(dstW, dstH, false);
          using (var canvas = new SKCanvas(rotated))
          {
            // The translate, rotate, translate sequence puts the source center on the destination
            // center: for 4000x3000 at 90 degrees the bitmap is drawn from (-2000, -1500) around
            // the new center (1500, 2000) and rotates exactly into the frame.
            canvas.Translate(dstW / 2f, dstH / 2f);
            canvas.RotateDegrees(deg);
            canvas.Translate(-bitmap.Width / 2f, -bitmap.Height / 2f);
            canvas.DrawBitmap(bitmap, 0, 0);
          }

          using var image = SKImage.FromBitmap(rotated);
          // Output is always JPEG, so any transparency in the source is lost.
          using var data = image.Encode(SKEncodedImageFormat.Jpeg, quality);
          return data.ToArray();
        }
        catch
        {
          return imageBytes;
        }
    }

    return imageBytes; // desteklenmeyen açı değerleri
  }

  /// <summary>
  /// <see cref="ApplyRotation"/> on a background thread.
  /// </summary>
  public Task<byte[]> ApplyRotationAsync(byte[] imageBytes, int degrees, int quality = 95)
      => Task.Run(() => ApplyRotation(imageBytes, degrees, quality));

  /// <summary>
  /// <see cref="BakeExifOrientation"/> arka planda (Task.Run).
  /// </summary>
  public Task<byte[]> BakeExifOrientationAsync(byte[] imageBytes, int quality = 92)
      => Task.Run(() => BakeExifOrientation(imageBytes, quality));

  /// <summary>
  /// EXIF orientation (2..8) taşıyan JPEG'leri fiziksel olarak döndürülmüş şekilde yeniden
  /// kodlar; SkiaSharp decode sırasında EXIF yönünü uygulamadığı için görüntü normalize edilir.
  /// JPEG değilse veya yön 1/tanımsızsa orijinal baytlar döner.
  /// </summary>
  public byte[] BakeExifOrientation(byte[] imageBytes, int quality = 92)
  {
    // Fewer than 16 bytes are returned unchanged before any metadata parsing is attempted.
    if (imageBytes is null || imageBytes.Length < 16)
    {
      return imageBytes;
    }
    // Only data starting with a JPEG SOI followed by another marker is processed; every other
    // format is returned as is.
    if (imageBytes[0] != 0xFF || imageBytes[1] != 0xD8 || imageBytes[2] != 0xFF)
    {
      return imageBytes; // JPEG değil → orijinal baytlar
    }

    int orientation;
    try
    {
      using (var probe = new MemoryStream(imageBytes, writable: false))
      {
        // A missing orientation tag counts as 1; an exception from the metadata reader lands in
        // the catch below and returns the input.
        orientation = GenerateExifData(probe)?.Orientation ?? 1;
      }
      if (orientation <= 1 || orientation > 8)
      {
        return imageBytes; // Normal/tanımsız → orijinal baytlar aynen
      }


      // Decoding uses the 6000 px target, so a large source comes back both upright and possibly
      // smaller.
      using var source = DecodeAndAutoOrient(imageBytes, orientation,
                                              out _, CaptureTargetLongEdge);
      if (source is null)
      {
        return imageBytes; // decode başarısız
      }

      using var image = SKImage.FromBitmap(source);
      byte[] bytes = null;
      // The pixmap path encodes with 4:4:4 chroma and alpha ignored; an encode that reports
      // failure or produces no bytes leaves bytes null for the fallback below.
      using (var pixmap = image.PeekPixels())
      {
        if (pixmap is not null)
        {
          using var ms = new MemoryStream();
          bool encOk;
          using (var wstream = new SKManagedWStream(ms))
          {
            encOk = pixmap.Encode(wstream, new SKJpegEncoderOptions(
                        quality, SKJpegEncoderDownsample.Downsample444,
                        SKJpegEncoderAlphaOption.Ignore));
          }
          if (encOk && ms.Length > 0)
          {
            bytes = ms.ToArray();
          }
        }
      }
      if (bytes is null)
      {
        // Fallback: SKImage.Encode
        using var data = image.Encode(SKEncodedImageFormat.Jpeg, quality);
        bytes = data?.ToArray();
      }

      // When neither encoder produced data the input bytes are returned, so callers always receive
      // some image.
      if (bytes is null || bytes.Length == 0)
      {
        return imageBytes;
      }

      return bytes;
    }
    catch (Exception)
    {
      return imageBytes;
    }
  }
  /// <summary>
  /// Görseli yatay olarak aynalar ve JPEG olarak yeniden kodlar.
  /// </summary>
  public byte[] FlipHorizontal(byte[] imageBytes, int quality = 95)
  {
    if (imageBytes is null || imageBytes.Length == 0)
    {
      return imageBytes;
    }

    try
    {
      // Decoding uses the 6000 px target, so large inputs also shrink; output is always JPEG.
      using var bitmap = DecodeBounded(imageBytes, out _, CaptureTargetLongEdge);
      if (bitmap == null)
      {
        return imageBytes;
      }

      using var dest = new SKBitmap(bitmap.Width, bitmap.Height, false);
      using (var canvas = new SKCanvas(dest))
      {
        // Scaling by -1 around the vertical center line maps x to width minus x, mirroring the
        // image inside the same bounds.
        canvas.Scale(-1f, 1f, bitmap.Width / 2f, 0f);
        canvas.DrawBitmap(bitmap, 0, 0);
      }
      using var image = SKImage.FromBitmap(dest);
      using var data = image.Encode(SKEncodedImageFormat.Jpeg, quality);
      return data.ToArray();
    }
    catch
    {
      return imageBytes;
    }
  }

  /// <summary><see cref="FlipHorizontal"/> on a background thread.</summary>
  public Task<byte[]> FlipHorizontalAsync(byte[] imageBytes, int quality = 95)
      => Task.Run(() => FlipHorizontal(imageBytes, quality));

  /// <summary>
  /// Crops the image to a rectangle given in normalized [0..1] coordinates and returns JPEG bytes.
  /// </summary>
  /// <param name="imageBytes">Original image (JPEG/PNG etc.).</param>
  /// <param name="x">Left edge — 0..1, normalized.</param>
  /// <param name="y">Top edge — 0..1, normalized.</param>
  /// <param name="width">Rectangle width — 0..1, normalized.</param>
  /// <param name="height">Rectangle height — 0..1, normalized.</param>
  /// <param name="quality">JPEG output quality (default: 95).</param>
  /// <returns>Cropped image JPEG byte[].</returns>
  public static byte[] CropNormalized(byte[] imageBytes, double x, double y,
                                      double width, double height, int quality = 95)
  {
    // The checks are written as negated comparisons so NaN, which fails every comparison, is
    // rejected too. The 1e-6 tolerance accepts rounding such as 0.3 + 0.7 summing just above 1.
    if (!(width > 0) || !(height > 0) ||
        !(x >= -1e-6) || !(y >= -1e-6) || !(x + width <= 1.000001) || !(y + height <= 1.000001))
    {
      throw new ArgumentOutOfRangeException(nameof(width),
          $"Normalize dikdörtgen geçersiz: x={x}, y={y}, w={width}, h={height} (w/h > 0 ve [0,1] içinde olmalı).");
    }
    // The rectangle is validated before the bytes, so an invalid rectangle is reported even when
    // the image is empty.
    if (imageBytes is null || imageBytes.Length == 0)
    {
      throw new InvalidOperationException("Kırpılacak görüntü baytı boş.");
    }

    SKBitmap source;
    try
    {
      // Decode exceptions are wrapped in InvalidOperationException so callers see one exception
      // type for any decode problem.
      source = DecodeBounded(imageBytes, out _, CaptureTargetLongEdge);
    }
    catch (Exception ex)
    {
      throw new InvalidOperationException("Görüntü çözülemedi: " + ex.Message, ex);
    }

    if (source is null)
    {
      throw new InvalidOperationException("Görüntü çözülemedi.");
    }

    using (source)
    {
      // Normalize koordinatlar decode edilmiş piksel boyutuna çevrilir.
      int left = (int)Math.Round(Math.Max(0, x) * source.Width);
      int top = (int)Math.Round(Math.Max(0, y) * source.Height);
      int w = (int)Math.Round(width * source.Width);
      int h = (int)Math.Round(height * source.Height);
      // Clamping keeps the rectangle inside the bitmap and at least 1 pixel wide and tall, which
      // also absorbs the tiny negative values the tolerance lets through.
      left = Math.Clamp(left, 0, source.Width - 1);
      top = Math.Clamp(top, 0, source.Height - 1);
      w = Math.Clamp(w, 1, source.Width - left);
      h = Math.Clamp(h, 1, source.Height - top);

      // ExtractSubset refers to the source's pixels, so the subset is encoded inside the using
      // block before the source is disposed.
      using var subset = new SKBitmap();
      if (!source.ExtractSubset(subset, new SKRectI(left, top, left + w, top + h)))
      {
        throw new InvalidOperationException(
            $"Kırpma alt kümesi çıkarılamadı ({left},{top} {w}x{h} / {source.Width}x{source.Height}).");
      }
      using var image = SKImage.FromBitmap(subset);
      using var data = image.Encode(SKEncodedImageFormat.Jpeg, quality);
      return data.ToArray();
    }
  }

  /// <summary><see cref="CropNormalized"/> on a background thread.</summary>
  public Task<byte[]> CropNormalizedAsync(byte[] imageBytes, double x, double y,
                                         double width, double height, int quality = 95)
      => Task.Run(() => CropNormalized(imageBytes, x, y, width, height, quality));

  public byte[]? ConvertRawToJpegBytes(string rawFilePath, int quality = 95)
  {
    // Missing path or file returns null, the same result as a failed conversion.
    if (string.IsNullOrEmpty(rawFilePath) || !FileHelper.Exists(rawFilePath))
    {
      return null;
    }
    // Önce Skia ile doğrudan decode denenir.
    try
    {
      // The direct decode has no pixel cap; any exception or null result moves on to the embedded
      // preview.
      using var bitmap = SKBitmap.Decode(rawFilePath);
      if (bitmap != null)
      {
        using var image = SKImage.FromBitmap(bitmap);
        using var data = image.Encode(SKEncodedImageFormat.Jpeg, quality);
        return data.ToArray();
      }
    }
    catch { /* gömülü önizlemeye düş */ }
    // Fallback: RAW içindeki gömülü JPEG önizlemesi.
    try
    {
      // The whole RAW file is read into memory to search for the embedded preview.
      return ExtractEmbeddedJpegPreview(FileHelper.ReadAllBytes(rawFilePath));
    }
    catch { /* önizleme çıkarılamadı */ }
    return null;
  }

  /// <summary>
  /// <see cref="ConvertRawToJpegBytes(string, int)"/> bayt dizisi sürümü: önce Skia decode,
  /// başarısız olursa gömülü JPEG önizlemesi.
  /// </summary>
  public byte[]? ConvertRawToJpegBytes(byte[] rawBytes, int quality = 95)
  {
    if (rawBytes is null || rawBytes.Length == 0)
    {
      return null;
    }
    // Önce Skia ile doğrudan decode denenir.
    try
    {
      // Same two-stage order as the path overload, working on the given array without touching the
      // file system.
      using var bitmap = SKBitmap.Decode(rawBytes);
      if (bitmap != null)
      {
        using var image = SKImage.FromBitmap(bitmap);
        using var data = image.Encode(SKEncodedImageFormat.Jpeg, quality);
        return data.ToArray();
      }
    }
    catch { /* gömülü önizlemeye düş */ }
    // Fallback: RAW içindeki gömülü JPEG önizlemesi.
    try
    {
      return ExtractEmbeddedJpegPreview(rawBytes);
    }
    catch { /* önizleme çıkarılamadı */ }
    return null;
  }

  /// <summary>Asynchronous form — heavy decode/encode runs on background threads.</summary>
  public async Task<string?> ConvertRawToJpegFileAsync(string rawFilePath, string outputJpegPath, int quality = 95)
  {
    // Conversion and file write each run on the thread pool; null is returned for a failed
    // conversion as well as for a failed write.
    byte[] jpegBytes = await Task.Run(() => ConvertRawToJpegBytes(rawFilePath, quality));
    if (jpegBytes is null || jpegBytes.Length == 0)
    {
      return null;
    }
    try
    {
      await Task.Run(() => FileHelper.WriteAllBytes(outputJpegPath, jpegBytes));
      return outputJpegPath;
    }
    catch
    {
      return null;
    }
  }



  /// <summary>
  /// TIFF tabanlı RAW dosyalarda (CR2, NEF, ARW, DNG, ...) gömülü JPEG önizlemeyi bulur ve bayt dizisi
  /// olarak döndürür: önce metadata'daki ofset/uzunluk etiketleri, sonra SOI/EOI işaretleri taranır.
  /// </summary>
  private static byte[]? ExtractEmbeddedJpegPreview(byte[] rawBytes)
  {
    // Any exception during metadata reading or scanning ends in the empty catch and returns null.
    try
    {
      using var ms = new MemoryStream(rawBytes);
      var directories = MetadataExtractor.ImageMetadataReader.ReadMetadata(ms);
      int previewOffset = 0, previewLength = 0;
      // Tag names are matched lowercased by substring, so vendor variants such as start or length
      // tags for raw JPEG or preview images are all found; across directories the last matching
      // tag wins.
      foreach (var dir in directories)
      {
        foreach (var tag in dir.Tags)
        {
          string? name = tag.Name?.ToLowerInvariant();
          if (string.IsNullOrEmpty(name)) continue;
          if (name.Contains("jpgfromrawstart") || name.Contains("jpegfromrawstart")
              || name.Contains("previewimagestart"))
          {
            // The value is read through the wrapper below, which turns read failures into null so
            // one bad tag does not abort the search.
            int? val = TryGetInt32(dir, tag.Type);
            if (val.HasValue) previewOffset = val.Value;
          }
          else if (name.Contains("jpgfromrawlength") || name.Contains("jpegfromrawlength")
              || name.Contains("previewimagelength"))
          {
            int? val = TryGetInt32(dir, tag.Type);
            if (val.HasValue) previewLength = val.Value;
          }
        }
      }

      // The offset is absolute within the file; an offset of 0, a missing length or a range past
      // the end skips the direct copy and falls back to marker scanning.
      if (previewOffset > 0 && previewLength > 0 && previewOffset + previewLength <= rawBytes.Length)
      {
        // Direct copy of the embedded JPEG section (no extra transcoding)
        byte[] jpeg = new byte[previewLength];
        Buffer.BlockCopy(rawBytes, previewOffset, jpeg, 0, previewLength);
        return jpeg;
      }

      // Bayt dizisinde JPEG SOI (FF D8) / EOI (FF D9) işaretleri aranır.
      int startPos = FindJpegSoi(rawBytes, 0);
      while (startPos >= 0)
      {
        int eoiScanStart = startPos + 2;
        int endPos = FindJpegEoi(rawBytes, eoiScanStart);
        if (endPos > startPos)
        {
          // Length includes the two-byte end marker: start 1000 and end 50000 give 49,002 bytes
          // copied from offset 1000.
          int length = (endPos - startPos) + 2;
          if (endPos - startPos > 32 * 1024) // küçük parçalar (ör. küçük resimler) atlanır
          {
            byte[] jpeg = new byte[length];
            Buffer.BlockCopy(rawBytes, startPos, jpeg, 0, length);
            return jpeg;
          }

          // Çok küçük: sonraki SOI'den aramaya devam.
          startPos = FindJpegSoi(rawBytes, endPos > 0 ? endPos + 2 : startPos + 2);
        }
        else
        {
          // No end marker after this start moves on to the next start marker, so a truncated
          // preview does not stop the loop.
          startPos = FindJpegSoi(rawBytes, startPos + 2);
        }
      }
    }
    catch { }

    return null;
  }

  /// <summary>
  /// Wraps Directory.TryGetInt32 so both a missing value and a thrown exception come back as null.
  /// </summary>
  private static int? TryGetInt32(MetadataExtractor.Directory directory, int tagType)
{
    try
    {
      if (directory.TryGetInt32(tagType, out int value))
      {
        return value;
      }
    }
    catch
    {
    }
    return null;
  }

  /// <summary>
  /// Linear search for the JPEG start marker from start; -1 when none remains, including when start
  /// is at or past the last byte.
  /// </summary>
  private static int FindJpegSoi(byte[] data, int start)
  {
    for (int i = start; i < data.Length - 1; i++)
    {
      if (data[i] == 0xFF && data[i + 1] == 0xD8)
      {
        return i;
      }
    }
    return -1;
  }

  /// <summary>
  /// Same linear search for the JPEG end marker; -1 when none remains.
  /// </summary>
  private static int FindJpegEoi(byte[] data, int start)
  {
    for (int i = start; i < data.Length - 1; i++)
    {
      if (data[i] == 0xFF && data[i + 1] == 0xD9)
      {
        return i;
      }
    }
    return -1;
  }

  /// <summary>
  /// Imports one image file: it hashes the file, reads EXIF, looks up an existing record by hash
  /// and size, rebuilds that record's cached files when they are missing or were stored unrotated,
  /// or otherwise decodes, generates files and inserts a new record. All failures become an
  /// unsuccessful result.
  /// </summary>
  public ImportFileResult ImportFileFromLocalPath(string fullPath)
  {
    // A record needs rebuilding when it is null, its main file is missing, it has no variants, or
    // any variant file is missing.
    bool RequiresLocalRefresh(ImageLocalEntity image)
    {
      if (image is null)
      {
        return true;
      }
      if (string.IsNullOrWhiteSpace(image.LocalPath) || !FileHelper.Exists(image.LocalPath))
      {
        return true;
      }
      if (image.Variants == null || image.Variants.Count == 0)
      {
        return true;
      }
      return image.Variants.Any(v => string.IsNullOrWhiteSpace(v.LocalPath) || !FileHelper.Exists(v.LocalPath));
    }

    // Deletes the main and variant files of the stored record; it runs only after new files were
    // generated, so a failed refresh keeps the old files.
    void CleanupExistingFiles(ImageLocalEntity image)
    {
      if (image is null)
      {
        return;
      }
      TryDelete(image.LocalPath);
      if (image.Variants is not null)
      {
        foreach (var variant in image.Variants)
        {
          TryDelete(variant.LocalPath);
        }
      }
    }

    // Delete failures are logged as warnings and never rethrown, so cleanup cannot fail the
    // import.
    void TryDelete(string path)
    {
      if (string.IsNullOrWhiteSpace(path))
      {
        return;
      }
      try
      {
        if (FileHelper.Exists(path))
        {
          FileHelper.Delete(path);
        }
      }
      catch (Exception exDelete)
      {
        _logger.LogWarning(exDelete, "Failed to delete cached image file {FilePath}", path);
      }
    }

    try
    {
      string checkSum = null;
      long fileSize = 0;
      ExifData exifData = null;
      // The whole file is read into memory once and reused for hashing, dimensions and EXIF.
      var fileBytes = FileHelper.ReadAllBytes(fullPath);
      fileSize = fileBytes.Length;
      checkSum = FileHelper.GetSHA256Hash(fileBytes);
      // Header dimensions are read only for the diagnostic trace below.
      var (bitWidth, bitHeight) = GetImageDimensions(fileBytes);
      MediaGuard($"[HEICDIAG] import-file ENTRY name={Path.GetFileName(fullPath)} bytes={fileSize} magic={DescribeMagic(fileBytes)} dim={bitWidth}x{bitHeight}");
      using var stream = new MemoryStream(fileBytes);
      exifData = GenerateExifData(stream);


      // Reassigning the buffer after hashing keeps the checksum tied to the file on disk, whatever
      // the pre-decode step returns.
      fileBytes = PreDecodeHeicIfNeededAndroid(fileBytes, fullPath);
      // Duplicates are matched by content hash plus size, not by path, so the same picture under a
      // new name finds the old record.
      var resultCheck = _imageFileRepository.CheckExist(checkSum, fileSize);

      if (resultCheck is not null)
      {
        // An existing record takes the current file name and path even when no files are rebuilt.
        resultCheck.FileName = Path.GetFileName(fullPath); // Updates the file name with the current one
        resultCheck.OriginalPath = fullPath;
        resultCheck.LastAccessedAt = DateTime.UtcNow; // update last accessed date

        // 90°/270° yönlü (EXIF 5..8) görsel yatay saklanmışsa yön düzeltmesi uygulanmadan kaydedilmiştir.
        bool appliedOrientationCorrection = exifData?.Orientation is >= 5 and <= 8 &&
                                            resultCheck.Width > resultCheck.Height;
        if (RequiresLocalRefresh(resultCheck) || appliedOrientationCorrection)
        {
          // Rebuilding decodes with the 3000 px target and bakes the EXIF orientation into the
          // pixels.
          using var skBitmap = DecodeAndAutoOrient(fileBytes, exifData?.Orientation ?? 1);
          if (skBitmap == null)
          {
            return new ImportFileResult
            {
              Success = false,
              Message = "The provided file is not a valid image."
            };
          }
          bool isAlphaImage = !skBitmap.Info.IsOpaque;
          // The bitmap is redrawn onto a surface in the platform color type, opaque or
          // premultiplied by its alpha, and snapshotted to get the SKImage that
          // GenerateFromSKImage expects; clearing to transparent first keeps transparent sources
          // transparent.
          using var skSurface = SKSurface.Create(new SKImageInfo(skBitmap.Width, skBitmap.Height, SKImageInfo.PlatformColorType, isAlphaImage ? SKAlphaType.Premul : SKAlphaType.Opaque));
          var skCanvas = skSurface.Canvas;
          skCanvas.Clear(SKColors.Transparent);
          skCanvas.DrawBitmap(skBitmap, 0, 0);
          using var skImage = skSurface.Snapshot();

          // Source file info is passed so the record keeps the file's own hash, size and path
          // instead of the generated main file's.
          var createImageResult = GenerateFromSKImage(skImage, new OriginalFileInfo
          {
            OriginalPath = fullPath,
            ShaHash = checkSum,
            OriginalFileSizeBytes = fileSize
          },
            exifData);

          if (createImageResult is null || !createImageResult.Success)
          {
            return new ImportFileResult { Success = false, Message = createImageResult?.Message ?? "Failed to refresh local image cache." };
          }

          // Old files are deleted only after the new ones exist, then UpdateParameters receives
          // the newly generated entity.
          CleanupExistingFiles(resultCheck);
          resultCheck.UpdateParameters(createImageResult.Image);
          resultCheck.CurrentSyncStatus = SyncStatus.LocalOnly;
          resultCheck.Status = FileStatus.Ready;
          resultCheck.ProcessedAt = createImageResult.Image.ProcessedAt;
        }

        // The record is updated in every duplicate case, with or without a rebuild, so the new
        // name and access time are stored.
        _imageFileRepository.Update(resultCheck, false);
        return new ImportFileResult { Success = true, Message = "Image already exists in the repository.", File = resultCheck };
      }

      // New files follow the same steps as the rebuild: decode with orientation, redraw on a
      // surface, generate with source info, then insert.
      using var bitmapImage = DecodeAndAutoOrient(fileBytes, exifData?.Orientation ?? 1);
      if (bitmapImage == null)
      {
        return new ImportFileResult
        {
          Success = false,
          Message = "The provided file is not a valid image."
        };
      }

      bool containsAlphaChannel = !bitmapImage.Info.IsOpaque;
      using var surface = SKSurface.Create(new SKImageInfo(bitmapImage.Width, bitmapImage.Height, SKImageInfo.PlatformColorType, containsAlphaChannel ? SKAlphaType.Premul : SKAlphaType.Opaque));
      var canvas = surface.Canvas;
      canvas.Clear(SKColors.Transparent);
      canvas.DrawBitmap(bitmapImage, 0, 0);
      using var image = surface.Snapshot();

      OriginalFileInfo sharedFile = new OriginalFileInfo
      {
        OriginalPath = fullPath,
        ShaHash = checkSum,
        OriginalFileSizeBytes = fileSize
      };

      var importImageResult = GenerateFromSKImage(image, sharedFile, exifData);

      if (!importImageResult.Success)
      {
        return new ImportFileResult
        {
          Success = false,
          Message = importImageResult.Message
        };
      }
      // File is set only when the insert succeeded; the generated files stay on disk even when it
      // fails.
      var insertResult = _imageFileRepository.Insert(importImageResult.Image);
      return new ImportFileResult { Success = insertResult.Success, Message = insertResult.Message, File = insertResult.Success ? importImageResult.Image : null };
    }
    catch (Exception ex)
    {
      MediaGuard($"[HEICDIAG] import-file FAILED path={fullPath} {ex.GetType().Name}: {ex.Message}");
      return new ImportFileResult
      {
        Success = false,
        Message = "Failed to import image: " + ex.Message,
      };
    }
  }

  /// <summary>
  /// Platforma özgü HEIC ön-çözme kancası; bu yapıda baytları olduğu gibi döndürür.
  /// </summary>
  private static byte[] PreDecodeHeicIfNeededAndroid(byte[] imageBytes, string filenameOrPath) => imageBytes;

  /// <summary>
  /// Baytları sınırlı boyutta decode eder ve EXIF yönünü (2..8) piksellere uygular.
  /// </summary>
  private static SKBitmap DecodeAndAutoOrient(byte[] imageBytes, int orientation)
      => DecodeAndAutoOrient(imageBytes, orientation, out _, DownscaleTargetLongEdge);

  /// <param name="trueSize">Kodlanmış görselin fiziksel boyutu (EXIF döndürmesinden önce).</param>
  private static SKBitmap DecodeAndAutoOrient(byte[] imageBytes, int orientation, out SKSizeI trueSize, int targetLongEdge = DownscaleTargetLongEdge)
  {
    // trueSize is the stored size before orientation, so it matches the file's own axes even when
    // the result is rotated.
    var source = DecodeBounded(imageBytes, out trueSize, targetLongEdge);
    if (source is null)
    {
      return null;
    }
    // Orientation 1, 0, negative values and anything above 8 return the decoded bitmap untouched.
    if (orientation is <= 1 or > 8)
    {
      return source;
    }

    SKBitmap oriented = null;
    try
    {
      // Orientations 5 to 8 swap the axes: a 4000x3000 source with orientation 6 produces a
      // 3000x4000 bitmap.
      bool isRotated = orientation >= 5;
      int w = isRotated ? source.Height : source.Width;
      int h = isRotated ? source.Width : source.Height;
      oriented = new SKBitmap(new SKImageInfo(w, h, SKImageInfo.PlatformColorType,
          source.Info.IsOpaque ? SKAlphaType.Opaque : SKAlphaType.Premul));
      using var canvas = new SKCanvas(oriented);
      canvas.Clear(SKColors.Transparent);
      // Canvas calls compose so the last call acts first on source points (W, H are the source
      // size). Case 2 maps (x, y) to (W - x, y); 3 to (W - x, H - y); 4 to (x, H - y); 5 to (y,
      // x); 6 to (H - y, x), putting the source top-left at the top-right; 7 to (H - y, W - x); 8
      // to (y, W - x), putting it at the bottom-left.
      switch (orientation)
      {
        case 2: // yatay ayna
          canvas.Scale(-1, 1);
          canvas.Translate(-source.Width, 0);
          break;
        case 3: // 180°
          canvas.RotateDegrees(180);
          canvas.Translate(-source.Width, -source.Height);
          break;
        case 4: // dikey ayna
          canvas.Scale(1, -1);
          canvas.Translate(0, -source.Height);
          break;
        case 5: // transpose: (x, y) -> (y, x)
          canvas.RotateDegrees(90);
          canvas.Scale(1, -1);
          break;
        case 6: // 90° saat yönünde
          canvas.RotateDegrees(90);
          canvas.Translate(0, -source.Height);
          break;
        case 7: // transverse
          canvas.Translate(source.Height, 0);
          canvas.RotateDegrees(-90);
          canvas.Scale(1, -1);
          canvas.Translate(-source.Width, 0);
          break;
        case 8: // 90° saat yönünün tersine
          canvas.RotateDegrees(-90);
          canvas.Translate(-source.Width, 0);
          break;
      }
      canvas.DrawBitmap(source, 0, 0);
      canvas.Flush();
      return oriented;
    }
    finally
    {
      // The source is disposed on every path, including exceptions; on success only the oriented
      // copy survives.
      source.Dispose();
    }
  }

  /// <summary>SKImage'dan dosyaları üretir ve kaydı veritabanına ekler.</summary>
  public ImportImageResult ImportFromSKImage(SKImage skImage, OriginalFileInfo originalFileInfo = null,
      string remoteUrl = null, byte[] preserveOriginalBytes = null,
      SKSizeI? trueSize = null)
  {
    // Generates the files, stamps remoteUrl when given, then inserts; the returned Image is the
    // repository's response object, not the generated entity.
    var result = GenerateFromSKImage(skImage, originalFileInfo, preserveOriginalBytes: preserveOriginalBytes,
                                   trueSize: trueSize);
    if (!result.Success)
    {
      return result;
    }
    if (!string.IsNullOrEmpty(remoteUrl))
    {
      result.Image.RemoteUrl = remoteUrl;
    }
    var insertResult = _imageFileRepository.Insert(result.Image);
    return new ImportImageResult
    {
      Success = insertResult.Success,
      Message = insertResult.Message,
      Image = insertResult.ResponseObject
    };
  }

  /// <summary>
  /// Imports an image from a local path or from a base64 <c>data:</c> URI.
  /// </summary>
  public ImportImageResult ImportFromLocalPath(string fullPath)
  {
    // Everything after the first comma of a data URI is decoded as base64, whatever the media type
    // says; a data URI without a comma falls through to the file path branch. Invalid base64
    // throws out of this method.
    if (fullPath != null && fullPath.StartsWith("data:"))
    {
      int commaIndex = fullPath.IndexOf(',');
      if (commaIndex >= 0)
      {
        byte[] bytes = Convert.FromBase64String(fullPath.Substring(commaIndex + 1));
        return ImportImageFromData(bytes, null);
      }
    }
    // The file result is cast to ImageLocalEntity; a different entity type yields a null Image.
    var importFileResult = ImportFileFromLocalPath(fullPath);
    return new ImportImageResult
    {
      Success = importFileResult.Success,
      Message = importFileResult.Message,
      Image = importFileResult.File as ImageLocalEntity
    };
  }

  /// <summary>
  /// Paket kaynaklarından (önce doğrudan, sonra "Raw/" altında) bir görseli okuyup
  /// <see cref="ImportImageFromData"/> ile içe aktarır.
  /// </summary>
  public async Task<ImportImageResult> ImportFromResources(string filename)
  {
    // An empty name fails at once without touching the package.
    if (string.IsNullOrEmpty(filename))
    {
      return new ImportImageResult(false) { Message = "Filename is empty" };
    }
    Stream stream = null;
    try
    {
      // Exceptions from the first lookup are swallowed so the "Raw/" prefix is still tried;
      // exceptions from the second lookup reach the outer catch.
      try { stream = await _fileResourceService.GetStreamFromPackageFile(filename); } catch { stream = null; }
      if (stream is null)
      {
        stream = await _fileResourceService.GetStreamFromPackageFile("Raw/" + filename);
      }
      if (stream is null)
      {
        return new ImportImageResult(false) { Message = "File not found in package: " + filename };
      }
      using var memory = new MemoryStream();
      // The package stream is copied fully into memory and closed before decoding.
      await stream.CopyToAsync(memory);
      stream.Dispose();
      // The resource name becomes the record's OriginalPath, so FileName and Alt come from it.
      return ImportImageFromData(memory.ToArray(), filename);
    }
    catch (Exception ex)
    {
      return new ImportImageResult(false) { Message = ex.Message };
    }
  }

  /// <summary>
  /// CloudId için yerel kaydı döndürür; yoksa indirilmek üzere bekleyen bir kayıt oluşturur.
  /// Senkron görünen ama dosyası bozuk/eksik kayıt yeniden indirilmek üzere bekleyene alınır.
  /// </summary>
  public async Task<ImportImageResult> ImportFromCloudByCloudIdAsync(string resImageCloudId,
      bool highPriority = false, bool guestWaiting = false)
  {
    // Kayıt, çağrı anındaki kiracıya bağlanır.
    string tenant = _imageFileRepository.CurrentTenant;
    // The tenant is read before waiting on the semaphore, so a placeholder is bound to the tenant
    // current at call time even if the tenant changes while the call is queued.
    await semaphorePullImage.WaitAsync();
    try
    {
      var getDb = _imageFileRepository.GetByCloudId(resImageCloudId);
      if (getDb?.Success == true)
      {
        var dbImageInfo = getDb.ResponseObject;
        if (dbImageInfo.CloudId != resImageCloudId) MediaDiag($"[USER-VIOLATION] CloudId desync DB={dbImageInfo.CloudId} req={resImageCloudId}");
        // Only rows marked Synced or LocalChanged are checked for a usable file; rows in any other
        // status are returned as they are.
        if (dbImageInfo.CurrentSyncStatus is SyncStatus.Synced or SyncStatus.LocalChanged)
        {
          if (!IsServableImageHealthy(dbImageInfo))
          {
            MediaDiag($"[IMGHEAL] dangling synced row yeniden-indirilecek → Pending cloud={resImageCloudId} db#{dbImageInfo.LocalId}");
            // A row whose file is missing or undecodable is set back to RemoteOnly, saved, and
            // still returned as a success.
            dbImageInfo.CurrentSyncStatus = SyncStatus.RemoteOnly;
            if (highPriority) dbImageInfo.HighPriority = true;
            _imageFileRepository.Update(dbImageInfo, true);
            return new ImportImageResult(true, dbImageInfo)
            {
              Message = "Image imported successfully from cloud."
            };
          }
        }
        // The guest flag applies only while the image has no local file and sets both GuestWaiting
        // and HighPriority; the high-priority branch runs only when the guest branch did not.
        if (guestWaiting && !dbImageInfo.GuestWaiting && string.IsNullOrEmpty(dbImageInfo.LocalPath))
        {
          dbImageInfo.GuestWaiting = true;
          dbImageInfo.HighPriority = true; /* misafir bekliyorsa indirme öne alınır */
          _imageFileRepository.Update(dbImageInfo, true);
        }
        else if (highPriority && !dbImageInfo.HighPriority && string.IsNullOrEmpty(dbImageInfo.LocalPath))
        {
          dbImageInfo.HighPriority = true;
          _imageFileRepository.Update(dbImageInfo, true);
        }
        return new ImportImageResult(true, dbImageInfo)
        {
          Message = "Image imported successfully from cloud."
        };
      }

      // A new placeholder holds just the cloud id, status and priority flags, with no files and no
      // dimensions.
      var imageInfo = new ImageLocalEntity
      {
        CloudId = resImageCloudId,
        CurrentSyncStatus = SyncStatus.RemoteOnly,
        HighPriority = highPriority || guestWaiting,
        GuestWaiting = guestWaiting
      };
      // A tenant mismatch is returned with just that message and no image; other insert failures
      // come back unsuccessful with the usual message text.
      var insertResult = _imageFileRepository.Insert(imageInfo, tenant);
      if (!insertResult.Success && insertResult.Message == "tenant-mismatch")
        return new ImportImageResult(false) { Message = "tenant-mismatch" };
      return new ImportImageResult(insertResult.Success, insertResult.ResponseObject)
      {
        Message = "Image imported successfully from cloud."
      };
    }
    catch (Exception ex)
    {
      return new ImportImageResult(false) { Message = ex.Message };
    }
    finally
    {
      semaphorePullImage.Release();
    }
  }
  /// <summary>
  /// Decides whether a record's file can be served: it prefers the small variant's path, falls back
  /// to the main path, and checks only that the codec header reports positive dimensions, so pixel
  /// data itself is not read.
  /// </summary>
  private bool IsServableImageHealthy(ImageLocalEntity entity)
  {
    try
    {
      string path = entity.GetVariant(ImageVariantType.Small)?.LocalPath ?? entity.LocalPath;
      if (string.IsNullOrEmpty(path) || !FileHelper.Exists(path))
      {
        return false;
      }
      using FileStream fs = FileHelper.OpenRead(path);
      using SKCodec codec = SKCodec.Create(fs);
      return codec?.Info is { Width: > 0, Height: > 0 };
    }
    catch
    {
      return false;
    }
  }

  /// <summary>Downloads an image from an absolute http(s) URL and stores it locally.</summary>
  public async Task<ImportImageResult> DownloadAndCreateLocalFromUrlAsync(string imageUrl)
  {
    try
    {
      _logger.LogInformation("Starting download for image: {ImageUrl}", imageUrl);
      // Only absolute http or https URLs proceed; relative paths, other schemes and empty strings
      // return a failure without a request.
      if (string.IsNullOrWhiteSpace(imageUrl) ||
          !Uri.TryCreate(imageUrl, UriKind.Absolute, out Uri parsedUrl) ||
          parsedUrl.Scheme != Uri.UriSchemeHttp && parsedUrl.Scheme != Uri.UriSchemeHttps)
      {
        _logger.LogWarning("Skipping image download — URL is not an absolute http(s) URI (API must send an absolute avatar URL): {ImageUrl}", string.IsNullOrEmpty(imageUrl) ? "<empty>" : imageUrl);
        var invalidUriResult = new ImportImageResult(false) { Message = "Invalid image URL (not an absolute http(s) URI)" };
        return invalidUriResult;
      }
      // Already local?
      var existingResult = _imageFileRepository.GetImageByRemoteUrl(imageUrl);
      if (existingResult is not null && FileHelper.Exists(existingResult.LocalPath))
      {
        _logger.LogInformation("Image already exists locally: {LocalPath}", existingResult.LocalPath);
        existingResult.LastAccessedAt = DateTime.UtcNow; // Update last accessed date
        _imageFileRepository.Update(existingResult, false); // Update repository
        return new ImportImageResult(true, existingResult);
      }

      var dlOutcome = await _apiClientService.DownloadBytesAsync(imageUrl, null, 300);
      if (!dlOutcome.Success)
      {
        // Rejected, unauthenticated and rate-limited downloads are logged as warnings; other failure
        // kinds are logged as errors.
        if (dlOutcome.FailureKind is ApiClientLibrary.Models.FailureKind.ServerRejected or ApiClientLibrary.Models.FailureKind.NotAuthenticated or ApiClientLibrary.Models.FailureKind.RateLimited)
        {
          _logger.LogWarning("Failed to download image. Kind: {Kind}, Status: {StatusCode}, Url: {ImageUrl}",
              dlOutcome.FailureKind, dlOutcome.StatusCode, imageUrl);
        }
        else
        {
          _logger.LogError("Failed to download image. Kind: {Kind}, Status: {StatusCode}, Url: {ImageUrl}",
              dlOutcome.FailureKind, dlOutcome.StatusCode, imageUrl);
        }
        var downloadFailureResult = new ImportImageResult(false);
        downloadFailureResult.Message = $"Failed to download image ({dlOutcome.FailureKind}{(dlOutcome.StatusCode.HasValue ? " " + (int)dlOutcome.StatusCode.Value : "")})";
        return downloadFailureResult;
      }
      // A null payload is treated like an empty one.
      byte[] imageBytes = dlOutcome.Data ?? [];
      if (imageBytes.Length == 0)
      {
        _logger.LogError("Downloaded image is empty: {ImageUrl}", imageUrl);
        return new ImportImageResult(false) { Message = "Downloaded image is empty" };
      }
      // Downloaded bytes are decoded at full size with no pixel cap and no EXIF orientation, then
      // generated and inserted with the URL as RemoteUrl.
      using var skBitmap = SKBitmap.Decode(imageBytes);
      using var skImage = SKImage.FromBitmap(skBitmap);
      var importResult = ImportFromSKImage(skImage, null, imageUrl);
      // Only success and image are passed on; any message from the import is dropped.
      return new ImportImageResult(importResult.Success, importResult.Image);
    }
    catch (HttpRequestException httpEx)
    {
      _logger.LogError(httpEx, "Network error while downloading image: {ImageUrl}", imageUrl);
      return new ImportImageResult(false) { Message = httpEx.Message };
    }
    catch (TaskCanceledException timeoutEx)
    {
      _logger.LogError(timeoutEx, "Download timeout for image: {ImageUrl}", imageUrl);
      return new ImportImageResult(false) { Message = timeoutEx.Message };
    }
    catch (Exception ex)
    {
      _logger.LogError(ex, "Unexpected error while importinh image: {ImageUrl}", imageUrl);
      return new ImportImageResult(false) { Message = ex.Message };
    }
  }

  /// <summary>
  /// Returns the file type for an extension supported by this processor.
  /// </summary>
  public FileType? GetFileTypeByExtention(string extension)
  => (string.IsNullOrWhiteSpace(extension) || !IsSupportedFormat(extension)) ? FileType.Unknown : FileType.Image;

  public MediaType GetMediaTypeByExtention(string extension)
  => (string.IsNullOrWhiteSpace(extension) || !IsSupportedFormat(extension)) ? MediaType.Unknown : MediaType.Image;

  /// <summary>
  /// Checks whether the image format is supported, by extension.
  /// </summary>
  /// <param name="extension">file extension (for example .jpg, .png)</param>
  /// <returns>true if supported</returns>
  public bool IsSupportedFormat(string extension) => GetSupportedFormatList().Exists(x => x.Contains(extension,
                                                                 StringComparison.OrdinalIgnoreCase));

  /// <summary>
  /// Suggests a file extension based on alpha (PNG with alpha, JPEG without).
  /// </summary>
  /// <param name="hasAlpha">whether the image has an alpha channel</param>
  /// <returns>File extension suggested (for example ".png", ".jpg")</returns>
  public string GetExtentionSuggestionByAlpha(bool hasAlpha)
      => !hasAlpha ? ".jpg" : ".png";

  /// <summary>
  /// Checks whether the bitmap has any really transparent pixels.
  /// <para>
  /// Opaque alpha type → false. For Rgba8888/Bgra8888 the alpha bytes are scanned;
  /// other formats are judged by their alpha type.
  /// </para>
  /// </summary>
  private static bool HasRealTransparency(SKBitmap bitmap)
  {
    if (bitmap is null)
    {
      return false;
    }
    // Explicitly opaque
    if (bitmap.AlphaType == SKAlphaType.Opaque)
    {
      return false;
    }

    // Rgba8888 / Bgra8888 → per-pixel alpha scan
    var ct = bitmap.ColorType;
    if (ct == SKColorType.Rgba8888 || ct == SKColorType.Bgra8888)
    {
      int bpp = bitmap.BytesPerPixel;
      // An empty span or fewer than 4 bytes per pixel cannot be scanned, so the alpha type
      // decides.
      var pixels = bitmap.GetPixelSpan();
      if (pixels.IsEmpty || bpp < 4)
      {
        return bitmap.AlphaType != SKAlphaType.Opaque;
      }
      // The alpha byte sits at offset 3 in both RGBA and BGRA layouts, so the scan steps by the
      // pixel size from index 3 and stops at the first value below 255.
      for (int i = 3; i < pixels.Length; i += bpp)
      {
        if (pixels[i] != 0xFF)
        {
          return true; // real transparent pixel
        }
      }
      return false;
    }

    // Other formats: non-Opaque AlphaType = potential alpha
    return bitmap.AlphaType != SKAlphaType.Opaque;
  }

  /// <summary>
  /// Returns the <see cref="SKEncodedImageFormat"/> for a file extension; unknown extensions map to JPEG.
  /// </summary>
  public SKEncodedImageFormat GetFormatForExtention(string extention)
  {
    // Blank input throws, unlike IsSupportedFormat which returns false.
    if (string.IsNullOrWhiteSpace(extention))
    {
      throw new ArgumentException("Extension cannot be null or empty.", nameof(extention));
    }

    extention = extention.ToLowerInvariant();

    // Here the extension must equal a listed entry exactly, dot included, unlike the substring
    // test in IsSupportedFormat; "jpg" without a dot therefore maps to the JPEG default rather
    // than by lookup.
    var result = _formatToExtensions
        .FirstOrDefault(kvp => kvp.Value.Contains(extention));

    // Not found in the map
    if (result.Equals(default(KeyValuePair<SKEncodedImageFormat, string[]>)))
    {
      return SKEncodedImageFormat.Jpeg; // Default
    }

    return result.Key;
  }

  /// <summary>
  /// Lists the file extensions of the formats in <see cref="_formatToExtensions"/>.
  /// </summary>
  public List<string> GetSupportedFormatList()
  {
    var result = new List<string>();
    // The list follows the enum's value order, not the dictionary's, and contains every extension
    // of each mapped format, for example both ".jpg" and ".jpeg".
    foreach (SKEncodedImageFormat format in Enum.GetValues<SKEncodedImageFormat>())
    {
      if (!_formatToExtensions.ContainsKey(format))
      {
        continue; // not in the map
      }
      result.AddRange(_formatToExtensions[format]);
    }
    return result;
  }

  public FileLocalEntity GetFileByCloudId(string cloudId)
  {
    // The response object is returned without checking Success, so callers get whatever the
    // repository put there on a miss.
    return _imageFileRepository.GetByCloudId(cloudId).ResponseObject;
  }

  MediaLocalEntity IMediaProcessorService.GetMedia(int localId)
  {
    return _imageFileRepository.GetById(localId);
  }

  public FileLocalEntity GetFile(int localId)
  {
    return _imageFileRepository.GetById(localId);
  }
  public ImageLocalEntity GetImage(int localId)
  {
    return _imageFileRepository.GetById(localId);
  }
  /// <summary>
  /// Only MediaType.Image has a list; every other media type returns null, not an empty list.
  /// </summary>
  public List<string> GetSupportedFormatList(MediaType filetype)
    => filetype switch
    {
      MediaType.Image => GetSupportedFormatList(),
      _ => null,
    };

  /// <summary>
  /// Görsel akışından EXIF bilgilerini (kamera, yön, ISO, odak, diyafram, enstantane, çekim tarihi, GPS) okur.
  /// </summary>
  private ExifData GenerateExifData(Stream imageStream)
  {
    // Always returns an ExifData, with fields left at their defaults when directories or tags are
    // missing; exceptions from ReadMetadata itself propagate to the caller.
    var exifData = new ExifData();
    var directories = ImageMetadataReader.ReadMetadata(imageStream);
    var subIfdDirectory = directories.OfType<ExifSubIfdDirectory>().FirstOrDefault();
    var ifd0Directory = directories.OfType<ExifIfd0Directory>().FirstOrDefault();
    var gpsDirectory = directories.OfType<GpsDirectory>().FirstOrDefault();

    if (ifd0Directory is not null)
    {
      try
      {
        // Make and model are read separately inside their own try blocks so a bad make tag does
        // not prevent reading the model.
        exifData.CameraMake = ifd0Directory.GetDescription(ExifDirectoryBase.TagMake);
      }
      catch (Exception)
      {
      }
      try
      {
        exifData.CameraModel = ifd0Directory.GetDescription(ExifDirectoryBase.TagModel);
      }
      catch (Exception)
      {
      }
      if (ifd0Directory.TryGetInt32(ExifDirectoryBase.TagOrientation, out int orientation))
      {
        exifData.Orientation = orientation;
      }
    }

    if (subIfdDirectory is not null)
    {
      if (subIfdDirectory.TryGetInt32(ExifDirectoryBase.TagIsoEquivalent, out int iso))
      {
        exifData.ISO = iso;
      }
      // A failed TryGetSingle leaves its out value at 0, which is then stored, so 0 means missing
      // for focal length, aperture and shutter speed.
      subIfdDirectory.TryGetSingle(ExifDirectoryBase.TagFocalLength, out float focalLength);
      exifData.FocalLength = focalLength;
      subIfdDirectory.TryGetSingle(ExifDirectoryBase.TagFNumber, out float aperture);
      exifData.Aperture = aperture;
      subIfdDirectory.TryGetSingle(ExifDirectoryBase.TagExposureTime, out float shutterSpeed);
      exifData.ShutterSpeed = shutterSpeed;
      // The capture date must match the EXIF text format exactly; any other text, or no tag,
      // leaves DateTaken unset.
      if (DateTime.TryParseExact(subIfdDirectory.GetDescription(ExifDirectoryBase.TagDateTimeOriginal),
              "yyyy:MM:dd HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out DateTime dateTaken))
      {
        exifData.DateTaken = dateTaken;
      }
    }

    if (gpsDirectory is not null)
    {
      // GetGeoLocation returns null when the GPS tags are incomplete; both coordinates are set
      // together or not at all.
      var location = gpsDirectory.GetGeoLocation();
      if (location is not null)
      {
        exifData.GPSLatitude = location.Latitude;
        exifData.GPSLongitude = location.Longitude;
      }
    }

    return exifData;
  }

  /// <summary>
  /// Yüklenecek yerel dosyanın var olduğunu, boş olmadığını ve tanınan bir görsel formatında olduğunu doğrular.
  /// </summary>
  public bool IsLocalImageUploadable(string localPath, out string reason)
  {
    // On success the reason stays an empty string.
    reason = "";
    try
    {
      if (string.IsNullOrEmpty(localPath) || !FileHelper.Exists(localPath))
      {
        reason = "file missing";
        return false;
      }
      byte[] bytes = FileHelper.ReadAllBytes(localPath);
      if (bytes == null || bytes.Length == 0)
      {
        reason = "zero bytes";
        return false;
      }
      // Only the header is checked, so a truncated file with an intact header still passes.
      using var stream = new SKMemoryStream(bytes);
      using var codec = SKCodec.Create(stream);
      if (codec is null)
      {
        reason = "undecodable (no recognized image format)";
        return false;
      }
      return true;
    }
    catch (Exception ex)
    {
      reason = "validation error: " + ex.Message;
      return false;
    }
  }

  /// <summary>Yükleme için dosya yolunu döndürür; dosya yoksa <c>null</c>.</summary>
  public string ResolveUploadPath(string filepath)
  {
    // A missing file raises an exception that is caught at once, so callers only ever see the path
    // or null.
    try
    {
      string finalPath = filepath;
      if (!FileHelper.Exists(finalPath))
      {
        throw new FileNotFoundException("Dosya bulunamadı (Final): " + finalPath, finalPath);
      }
      return finalPath;
    }
    catch
    {
      return null;
    }
  }

  /// <summary>
  /// Maps a codec's detected format to its MIME type; a null codec and formats outside the list map
  /// to application/octet-stream.
  /// </summary>
  private static string GetContentType(SKCodec codec)
  {
    if (codec is null)
    {
      return "application/octet-stream";
    }
    return codec.EncodedFormat switch
    {
      SKEncodedImageFormat.Jpeg => "image/jpeg",
      SKEncodedImageFormat.Png => "image/png",
      SKEncodedImageFormat.Gif => "image/gif",
      SKEncodedImageFormat.Bmp => "image/bmp",
      SKEncodedImageFormat.Webp => "image/webp",
      SKEncodedImageFormat.Wbmp => "image/vnd.wap.wbmp",
      SKEncodedImageFormat.Heif => "image/heif",
      SKEncodedImageFormat.Avif => "image/avif",
      _ => "application/octet-stream",
    };
  }

  public FileType GetFileType()
  {
    return FileType.Image;
  }

  /// <summary>
  /// Checks whether the font family can be resolved: embedded fonts through the registry,
  /// otherwise by an exact family-name match from the system font manager.
  /// </summary>
  public bool IsFontResolvable(string fontFamily)
  {
    // A blank family counts as resolvable because text drawing then uses the default typeface.
    if (string.IsNullOrWhiteSpace(fontFamily))
    {
      return true; // Empty approved (default font)
    }
    // While embedded font extraction is still running, an embedded family is reported as
    // available; once settled, it needs a font file path.
    if (EmbeddedFontRegistry.IsEmbedded(fontFamily))
    {
      // Until extraction has settled the embedded font is assumed available.
      return !EmbeddedFontRegistry.IsExtractionSettled
          || EmbeddedFontRegistry.GetFontFilePath(fontFamily, false, false) is not null;
    }
    using var typeface = SKTypeface.FromFamilyName(fontFamily, SKFontStyleWeight.Normal,
        SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);
    // Skia may silently fall back to a default family; only an exact name match counts.
    if (typeface == null)
    {
      return false;
    }
    // Skia can return another family in place of the requested one, so only an exact
    // case-insensitive name match counts.
    return string.Equals(typeface.FamilyName, fontFamily, StringComparison.OrdinalIgnoreCase);
  }

  /// <summary>
  /// Returns the typeface of an embedded font, or <c>null</c> when the family is not embedded.
  /// </summary>
  private static SKTypeface TryResolveEmbedded(string fontFamily, SKFontStyleWeight weight, bool italic)
  {
    // Weight collapses to a bold flag at SemiBold or heavier, so Medium still gets the regular
    // embedded file.
    return EmbeddedFontRegistry.GetTypeface(fontFamily,
        (int)weight >= (int)SKFontStyleWeight.SemiBold, italic);
  }

  [Conditional("DEBUG")]
  [Conditional("DEVICELOG")]
  private static void LogFont(string message) => Trace.WriteLine("[FONT] " + message);

  /// <summary>
  /// Logs only when a non-embedded request resolved to a different family name; the log call itself
  /// is compiled out unless DEBUG or DEVICELOG is defined.
  /// </summary>
  private static void LogRenderResolution(string requested, bool italic, bool embedded, SKTypeface resolved)
  {
    if (string.IsNullOrWhiteSpace(requested))
    {
      return;
    }
    string resolvedName = resolved?.FamilyName ?? "?";
    bool fallback = !embedded && !string.Equals(resolvedName, requested, StringComparison.OrdinalIgnoreCase);
    if (fallback)
    {
      LogFont($"[render] REQ={requested}{(italic ? " italic" : "")} EMBEDDED=NO RESOLVED={resolvedName}  <= SYSTEM FALLBACK (mat file / MatchFamily fail)");
    }
  }

  /// <summary>
  /// Family name + weight enum based SKTypeface resolution: embedded font first, then the system
  /// font manager; a lighter substitute is retried at the requested weight.
  /// </summary>
  private static SKTypeface ResolveTypeface(string fam, FontWeightType weight, bool italic = false)
  {
    string name = fam!;
    // Unknown weight values fall back to Normal.
    SKFontStyleWeight skWeight = weight switch
    {
      FontWeightType.Regular => SKFontStyleWeight.Normal,
      FontWeightType.Medium => SKFontStyleWeight.Medium,
      FontWeightType.Semibold => SKFontStyleWeight.SemiBold,
      FontWeightType.Bold => SKFontStyleWeight.Bold,
      FontWeightType.Black => SKFontStyleWeight.Black,
      _ => SKFontStyleWeight.Normal
    };
    SKTypeface embedded = TryResolveEmbedded(name, skWeight, italic);
    if (embedded is not null)
    {
      LogRenderResolution(name, italic, embedded: true, resolved: embedded);
      return embedded;
    }

    // The system lookup runs only when the family is not embedded.
    SKTypeface tf = SKTypeface.FromFamilyName(name, skWeight,
        SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);
    // Substituted family lighter than requested: retry the resolved family at the requested weight.
    if (tf is null || (!string.IsNullOrEmpty(name) && !string.Equals(tf.FamilyName, name,
          StringComparison.OrdinalIgnoreCase) && tf.FontStyle.Weight < (int)skWeight))
    {
      SKTypeface fallback = SKTypeface.FromFamilyName(tf?.FamilyName ?? SKTypeface.Default.FamilyName,
          skWeight, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);
      if (fallback is not null)
      {
        // The first result is disposed only when the retry actually found a typeface.
        tf?.Dispose();
        tf = fallback;
      }
    }
    // The default typeface is the final fallback, so callers always get a non-null typeface.
    SKTypeface resolved = tf ?? SKTypeface.Default;
    LogRenderResolution(name, italic, embedded: false, resolved: resolved);
    return resolved;
  }

  /// <summary>
  /// Family name + weight name ("Regular", "Medium", "Semibold", "Bold", "Black") based SKTypeface resolution.
  /// </summary>
  private static SKTypeface ResolveTypeface(string fontFamily, string weight, bool italic = false)
  {
    string name = fontFamily;
    SKFontStyleWeight skWeight = weight switch
    {
      "Regular" => SKFontStyleWeight.Normal,
      "Medium" => SKFontStyleWeight.Medium,
      "Semibold" => SKFontStyleWeight.SemiBold,
      "Bold" => SKFontStyleWeight.Bold,
      "Black" => SKFontStyleWeight.Black,
      _ => SKFontStyleWeight.Normal
    };
    SKTypeface embedded = TryResolveEmbedded(name, skWeight, italic);
    if (embedded is not null)
    {
      LogRenderResolution(name, italic, embedded: true, resolved: embedded);
      return embedded;
    }

    SKTypeface tf = SKTypeface.FromFamilyName(name, skWeight,
        SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);
    if (tf is null || (!string.IsNullOrEmpty(name) && !string.Equals(tf.FamilyName, name,
          StringComparison.OrdinalIgnoreCase) && tf.FontStyle.Weight < (int)skWeight))
    {
      SKTypeface fallback = SKTypeface.FromFamilyName(tf?.FamilyName ?? SKTypeface.Default.FamilyName,
          skWeight, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);
      if (fallback is not null)
      {
        tf?.Dispose();
        tf = fallback;
      }
    }
    SKTypeface resolved = tf ?? SKTypeface.Default;
    LogRenderResolution(name, italic, embedded: false, resolved: resolved);
    return resolved;
  }

  /// <summary>
  /// If the typeface lacks a glyph for the first letter/digit (or first visible character) of the text,
  /// replaces it with a typeface matched for that character by the system font manager.
  /// </summary>
  private static SKTypeface EnsureGlyphCoverage(SKTypeface tf, string text)
  {
    // The probe character is the first letter or digit, else the first visible non-surrogate
    // character: for "(A)" the probe is 'A'.
    if (tf is null)
    {
      return SKTypeface.Default;
    }
    char probe = '\0';
    foreach (char ch in text)
    {
      if (char.IsLetterOrDigit(ch))
      {
        probe = ch;
        break;
      }
    }
    if (probe == '\0')
    {
      foreach (char ch in text)
      {
        if (!char.IsWhiteSpace(ch) && !char.IsSurrogate(ch))
        {
          probe = ch;
          break;
        }
      }
    }
    // Empty or whitespace-only text and a typeface that has the probe glyph return the input
    // typeface unchanged.
    if (probe == '\0' || tf.GetGlyph(probe) != 0)
    {
      return tf;
    }
    // When replaced, the input typeface is disposed; a failed character match falls back to the
    // default typeface.
    using (tf)
    {
      return SKFontManager.Default.MatchCharacter(null, tf.FontStyle, null, probe)
          ?? SKTypeface.Default;
    }
  }

  /// <summary>
  /// Reads <c>sTypoAscender/sTypoDescender</c> from the OS/2 table and scales them to the font size.
  /// </summary>
  private static bool TryGetTypoMetrics(SKTypeface tf, float fontPx, out float ascent, out float descent)
  {
    ascent = 0f;
    descent = 0f;
    if (tf is null)
    {
      return false;
    }
    // The OS/2 table is big-endian; the typo ascender and descender are the signed 16-bit fields
    // at offsets 68 and 70, so at least 72 bytes are needed.
    byte[] os2 = tf.GetTableData(Os2TableTag);
    if (os2 is null || os2.Length < 72)
    {
      return false;
    }
    short typoAscender = (short)((os2[68] << 8) | os2[69]);
    short typoDescender = (short)((os2[70] << 8) | os2[71]);
    int unitsPerEm = tf.UnitsPerEm;
    if (unitsPerEm <= 0)
    {
      return false;
    }
    // Font units are scaled to pixels and negated to Skia's sign convention: units per em 1000,
    // fontPx 20, ascender 800 and descender -200 give ascent -16 and descent 4.
    float scale = fontPx / unitsPerEm;
    ascent = -typoAscender * scale;
    descent = -typoDescender * scale;
    return true;
  }

  /// <summary>
  /// Returns the DescriptionAttribute text of an enum value, or null when the attribute is absent
  /// or the value has no matching named field.
  /// </summary>
  private static string? GetDescription(Enum e)
  {
    var field = e.GetType().GetField(e.ToString());
    return field?.GetCustomAttributes(typeof(DescriptionAttribute), false)
        .Cast<DescriptionAttribute>()
        .FirstOrDefault()?.Description;
  }


  /// <summary>
  /// Infers the output format from magic bytes: JPEG (FF D8) stays JPEG, everything else is encoded as PNG.
  /// </summary>
  private static SKEncodedImageFormat DetectFormatFromBytes(byte[] bytes)
  {
    // Only PNG and JPEG signatures are recognized; every other input, WebP and GIF included, is
    // re-encoded as PNG by the callers.
    if (bytes.Length >= 8 && bytes[0] == 0x89 && bytes[1] == 0x50 &&
        bytes[2] == 0x4E && bytes[3] == 0x47)
    {
      return SKEncodedImageFormat.Png;
    }
    if (bytes.Length >= 2 && bytes[0] == 0xFF && bytes[1] == 0xD8)
    {
      return SKEncodedImageFormat.Jpeg;
    }
    return SKEncodedImageFormat.Png;
  }

  public MediaType GetMediaType()
  {
    return MediaType.Image;
  }

  /// <summary>
  /// Lists the font family names known to the system font manager, sorted; empty on failure.
  /// </summary>
  public List<string> GetSupportedFonts()
  {
    try
    {
      // Blank family names are dropped and the rest sorted case-insensitively; any exception
      // yields an empty list.
      return SKFontManager.Default.FontFamilies
          .Where(f => !string.IsNullOrWhiteSpace(f))
          .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
          .ToList();
    }
    catch
    {
      return [];
    }
  }

  /// <summary>Chroma key (green/blue screen) removal for an image file; returns PNG data.</summary>
  public MediaData ApplyChromaKey(string inputPath,
      string chromaKeyColor = "#00FF00", int chromaKeyThreshold = 30)
  {
    if (!FileHelper.Exists(inputPath))
    {
      return new MediaData { Success = false, Message = "Input file not found." };
    }
    string ext = Path.GetExtension(inputPath).ToLowerInvariant();
    // The extension must be in the supported image list; anything else is reported as unsupported
    // video input.
    if (!IsSupportedFormat(ext))
    {
      return new MediaData { Success = false, Message = "Video input is not supported by ImageProcessorLocalService." };
    }

    try
    {
      // A key shorter than six hex digits becomes pure green; longer keys use only their first six
      // digits, so "#00FF0080" keys on 00FF00. Invalid hex digits throw into the catch below.
      string hex = (chromaKeyColor ?? "#00FF00").TrimStart('#');
      if (hex.Length < 6) hex = "00FF00";
      float keyR = Convert.ToInt32(hex.Substring(0, 2), 16) / 255f;
      float keyG = Convert.ToInt32(hex.Substring(2, 2), 16) / 255f;
      float keyB = Convert.ToInt32(hex.Substring(4, 2), 16) / 255f;
      // Threshold and spill are distances in normalized RGB: 30 becomes 30 / 255, about 0.118, and
      // the spill band half of that, about 0.059, kept between 0.05 and 0.3.
      float threshold = Math.Clamp(chromaKeyThreshold / 255f, 0.01f, 1.0f);
      float spill = Math.Clamp(threshold * 0.5f, 0.05f, 0.3f);
      // The blue key treatment applies only when blue is strictly the largest key channel; every
      // other key, red included, despills the green channel.
      bool isBlue = keyB > keyR && keyB > keyG;

      using var bmp = SKBitmap.Decode(FileHelper.ReadAllBytes(inputPath));
      if (bmp is null)
      {
        return new MediaData { Success = false, Message = "Failed to decode image." };
      }
      // Pixels are converted to unpremultiplied RGBA so color bytes are not scaled by alpha while
      // keying.
      var info = new SKImageInfo(bmp.Width, bmp.Height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
      using var pixelBmp = new SKBitmap(info);
      bmp.CopyTo(pixelBmp, info.ColorType);
      int totalPixels = pixelBmp.Width * pixelBmp.Height;
      byte[] pixels = new byte[totalPixels * 4];
      Marshal.Copy(pixelBmp.GetPixels(), pixels, 0, pixels.Length);
      for (int i = 0; i < totalPixels; i++)
      {
        int off = i * 4;
        float pixR = pixels[off] / 255f;
        float pixG = pixels[off + 1] / 255f;
        float pixB = pixels[off + 2] / 255f;
        float deltaR = pixR - keyR;
        float deltaG = pixG - keyG;
        float deltaB = pixB - keyB;
        float dist = MathF.Sqrt(deltaR * deltaR + deltaG * deltaG + deltaB * deltaB);
        // Three bands by distance from the key: inside the threshold the pixel turns fully
        // transparent; in the spill band alpha fades and the key channel is despilled; up to three
        // spill widths further only despill applies.
        if (dist < threshold)
        {
          pixels[off + 3] = 0;
        }
        else if (dist < threshold + spill)
        {
          // Alpha fades linearly across the spill band: with threshold 0.118 and spill 0.059,
          // distance 0.15 gives softness 0.55 and alpha 255 becomes 140.
          float softness = (dist - threshold) / spill;
          pixels[off + 3] = (byte)(softness * pixels[off + 3]);
          if (isBlue)
          {
            // Despill caps the key channel at the larger of the other two: R 80, G 120, B 200 with
            // a blue key leaves B at 120.
            pixels[off + 2] = Math.Min(pixels[off + 2], Math.Max(pixels[off], pixels[off + 1]));
          }
          else
          {
            pixels[off + 1] = Math.Min(pixels[off + 1], Math.Max(pixels[off], pixels[off + 2]));
          }
        }
        else if (dist < threshold + spill * 3f)
        {
          if (isBlue)
          {
            pixels[off + 2] = Math.Min(pixels[off + 2], Math.Max(pixels[off], pixels[off + 1]));
          }
          else
          {
            pixels[off + 1] = Math.Min(pixels[off + 1], Math.Max(pixels[off], pixels[off + 2]));
          }
        }
      }
      // The edited bytes are copied back and encoded as lossless PNG so the new transparency
      // survives.
      Marshal.Copy(pixels, 0, pixelBmp.GetPixels(), pixels.Length);
      using var resultImg = SKImage.FromBitmap(pixelBmp);
      using var keyedPng = resultImg.Encode(SKEncodedImageFormat.Png, 100);
      return new MediaData { Success = true, Data = keyedPng.ToArray(), Type = MediaType.Image };
    }
    catch (Exception ex)
    {
      return new MediaData { Success = false, Message = "ChromaKey error: " + ex.Message };
    }
  }

  /// <summary>Chroma key removal for encoded image bytes; returns PNG bytes (or the input if it cannot be decoded).</summary>
  public byte[] ApplyChromaKey(byte[] imageData, string hexColor, int threshold, int quality = 100)
  {
    // Null, empty and undecodable input return the input array unchanged.
    if (imageData == null || imageData.Length == 0)
    {
      return imageData;
    }
    using var bitmap = SKBitmap.Decode(imageData);
    if (bitmap is null)
    {
      return imageData;
    }
    // The key comes from ParseHexColor, so an unparsable color keys on white; the key's alpha is
    // ignored.
    SKColor keyColor = ParseHexColor(hexColor);
    using var keyed = new SKBitmap(new SKImageInfo(bitmap.Width, bitmap.Height, SKColorType.Rgba8888, SKAlphaType.Premul));
    SKColor[] pixels = bitmap.Pixels;
    // Distances here are squared byte differences: threshold 30 gives 900, and the soft edge ends
    // at 1800, a distance of about 42.
    float thresholdSq = threshold * threshold;
    float softEdgeSq = thresholdSq * 2f;
    for (int i = 0; i < pixels.Length; i++)
    {
      SKColor px = pixels[i];
      float dr = px.Red - keyColor.Red;
      float dg = px.Green - keyColor.Green;
      float db = px.Blue - keyColor.Blue;
      float distSq = dr * dr + dg * dg + db * db;
      if (distSq < thresholdSq)
      {
        pixels[i] = SKColors.Transparent;
      }
      else if (distSq < softEdgeSq)
      {
        // Alpha ramps linearly in squared distance: distSq 1350 with threshold 30 gives t 0.5, so
        // alpha 255 becomes 127. This overload applies no despill.
        float t = (distSq - thresholdSq) / (softEdgeSq - thresholdSq);
        pixels[i] = new SKColor(px.Red, px.Green, px.Blue, (byte)(px.Alpha * t));
      }
    }
    keyed.Pixels = pixels;
    using var image = SKImage.FromBitmap(keyed);
    using var data = image.Encode(SKEncodedImageFormat.Png, quality);
    return data.ToArray();
  }

  /// <summary>
  /// One run of text that shares a typeface; a null Typeface means the line's main font.
  /// </summary>
  private readonly record struct GlyphRun(string Text, SKTypeface? Typeface);

  /// <summary>
  /// Same as the two-argument overload with original bytes never preserved.
  /// </summary>
  public ImportMediaResult ImportMediaFromData(byte[] data) => ImportMediaFromData(data, preserveOriginal: false);

  public ImportMediaResult ImportMediaFromData(byte[] data, bool preserveOriginal)
  {
    try
    {
      if (data is null || data.Length == 0)
      {
        return new ImportMediaResult(false) { Message = "Downloaded image is empty or null" };
      }
      // The hash covers the bytes as received, before any pre-decode step.
      var checkSum = FileHelper.GetSHA256Hash(data);
      using (var stream = new MemoryStream(data))
      {
        // EXIF is read before the duplicate check; any exception from it propagates, because the
        // catch below rethrows.
        var exifData = GenerateExifData(stream);
        // A duplicate by hash and size returns the existing record unchanged, without touching its
        // priority flags.
        if (_imageFileRepository.CheckExist(checkSum, data.Length) is ImageLocalEntity existing)
        {
          return new ImportMediaResult
          {
            Success = true,
            Message = "Image already exists in the repository.",
            Media = existing
          };
        }
        data = PreDecodeHeicIfNeededAndroid(data, filenameOrPath: null);
        // EXIF yönü uygulanarak decode edilir (uzun kenar en fazla CaptureTargetLongEdge).
        using var skBitmap = DecodeAndAutoOrient(data, exifData?.Orientation ?? 1,
                                                 out SKSizeI trueSize, CaptureTargetLongEdge);
        using var skImage = SKImage.FromBitmap(skBitmap);
        // Orijinal baytlar yalnızca döndürme gerekmiyorsa korunur.
        bool keepOriginal = preserveOriginal && (exifData?.Orientation ?? 1) == 1;
        // No OriginalPath is set, so the generated main path supplies the record's file name.
        var shareFile = new OriginalFileInfo
        {
          ShaHash = checkSum,
          OriginalFileSizeBytes = data.Length
        };
        var result = ImportFromSKImage(skImage, shareFile, preserveOriginalBytes: keepOriginal ? data : null,
            trueSize: trueSize);
        // A newly inserted record is flagged HighPriority and GuestWaiting and saved again, unless
        // it already was high priority.
        if (result.Success && result.Image is not null && !result.Image.HighPriority)
        {
          // Veriden içe aktarılan görsel öncelikli ve bekleniyor olarak işaretlenir.
          result.Image.HighPriority = true;
          result.Image.GuestWaiting = true;
          Repository.Update(result.Image, true);
        }
        return new ImportMediaResult
        {
          Success = result.Success,
          Media = result.Image
        };
      }
    }
    catch (Exception)
    {
      throw;
    }
  }
  /// <summary>Bayt dizisindeki görseli EXIF yönü uygulanmış olarak içe aktarır;
  /// aynı içerik zaten kayıtlıysa mevcut kaydı döndürür.
  /// </summary>
  public ImportImageResult ImportImageFromData(byte[] data, string? filename = null)
  {
    try
    {
      // The length check dereferences data, so a null array throws out of this method.
      if (data.Length == 0)
      {
        return new ImportImageResult(false) { Message = "Downloaded image is empty" };
      }
      var checkSum = FileHelper.GetSHA256Hash(data);
      using (var stream = new MemoryStream(data))
      {
        var exifData = GenerateExifData(stream);
        if (_imageFileRepository.CheckExist(checkSum, data.Length) is ImageLocalEntity existing)
        {
          return new ImportImageResult
          {
            Success = true,
            Message = "Image already exists in the repository.",
            Image = existing
          };
        }
        data = PreDecodeHeicIfNeededAndroid(data, filename);
        // EXIF yönü uygulanarak decode edilir (uzun kenar en fazla CaptureTargetLongEdge).
        using var skBitmap = DecodeAndAutoOrient(data, exifData?.Orientation ?? 1,
                                                 out SKSizeI trueSize, CaptureTargetLongEdge);
        using var skImage = SKImage.FromBitmap(skBitmap);
        var shareFile = new OriginalFileInfo
        {
          OriginalFileSizeBytes = data.Length,
          ShaHash = checkSum
        };
        // A given file name becomes OriginalPath, from which the record's FileName and Alt are
        // taken.
        if (!string.IsNullOrEmpty(filename))
        {
          string originalFileName = filename;
          shareFile.OriginalPath = originalFileName;
        }
        // Original bytes are never preserved here, and only success and image are copied into the
        // result.
        var importImageResult = ImportFromSKImage(skImage, shareFile);
        return new ImportImageResult
        {
          Success = importImageResult.Success,
          Image = importImageResult.Image
        };
      }
    }
    catch (Exception)
    {

      throw;
    }

  }

  /// <summary>
  /// Wraps the repository lookup in the media-typed response, copying success and object.
  /// </summary>
  public RepositoryResponse<MediaLocalEntity> GetByCloudId(string cloudId)
  {
    var responseFile = Repository.GetByCloudId(cloudId);
    return new RepositoryResponse<MediaLocalEntity>(responseFile.Success)
    {
      ResponseObject = responseFile.ResponseObject,
    };
  }

  /// <summary>
  /// Success means only that a record was found for the id.
  /// </summary>
  public RepositoryResponse<MediaLocalEntity> GetByLocalId(int locaId)
  {
    var responseFile = Repository.GetById(locaId);
    return new RepositoryResponse<MediaLocalEntity>(responseFile is not null)
    {
      ResponseObject = responseFile,
    };
  }

  /// <summary>
  /// Adapts the image-typed cloud import to the media-typed interface, copying success and image.
  /// </summary>
  async Task<RepositoryResponse<MediaLocalEntity>> IMediaProcessorService.ImportFromCloudByCloudIdAsync(
      string cloudId, bool highPriority, bool guestWaiting)
  {
    var importImage = await ImportFromCloudByCloudIdAsync(cloudId, highPriority, guestWaiting);
    return new RepositoryResponse<MediaLocalEntity>(importImage.Success)
    {
      ResponseObject = importImage.Image,
    };
  }

  // ////////////////////////////////
  // blank image part
  // ////////////////////////////////

  /// <summary>
  /// Creates a blank image of the given size filled with a solid color or a gradient.
  /// </summary>
  /// <param name="background">Background color (<c>#RRGGBB</c> / <c>#AARRGGBB</c>) or gradient.
  /// Missing → white.</param>
  public byte[] CreateBlankImage(int widthPx, int heightPx,
      ColorSettingEntry? background = null,
      SKEncodedImageFormat format = SKEncodedImageFormat.Png, int quality = 100)
  {
    // Non-positive sizes throw before any surface is created.
    if (widthPx <= 0 || heightPx <= 0)
    {
      throw new ArgumentOutOfRangeException("Width/Height must be > 0.");
    }

    using var surface = SKSurface.Create(new SKImageInfo(widthPx, heightPx,
        SKColorType.Rgba8888, SKAlphaType.Premul, SKColorSpace.CreateSrgb()));
    var canvas = surface.Canvas;
    // Only PNG/WebP keep transparency; other formats get an opaque background.
    bool hasAlpha = format is SKEncodedImageFormat.Png or SKEncodedImageFormat.Webp;

    var rect = new SKRect(0, 0, widthPx, heightPx);
    // A null background or a solid fill uses Color1; a null or invalid Color1 gives white.
    if (background is null || background.FillType == ColorFillType.Solid)
    {
      var bg = ParseHexColor(background?.Color1);
      if (!hasAlpha)
      {
        // A translucent color such as "#80FF0000" becomes opaque red for opaque formats.
        bg = bg.WithAlpha(255);
      }
      canvas.Clear(bg);
    }
    else
    {
      /* Gradient: transparent base for formats with alpha, white otherwise. */
      canvas.Clear(hasAlpha ? SKColors.Transparent : SKColors.White);
      using var paint = CreatePaintFromColorEntry(background, rect);
      canvas.DrawRect(rect, paint);
    }

    using var snap = surface.Snapshot();
    using var outData = snap.Encode(format, quality);
    return outData.ToArray();
  }

  /// <summary>
  /// Creates a fill paint from a color entry: solid color, radial gradient (center → edge) or
  /// linear gradient at <c>LineerGradientAngle</c> (CSS convention). The caller disposes the paint.
  /// </summary>
  private static SKPaint CreatePaintFromColorEntry(ColorSettingEntry? entry, SKRect rect)
  {
    // The paint always fills with antialiasing and normal source-over blending; only its color or
    // shader depends on the entry.
    var paint = new SKPaint
    {
      Style = SKPaintStyle.Fill,
      IsAntialias = true,
      BlendMode = SKBlendMode.SrcOver,
    };
    if (entry is null || entry.FillType == ColorFillType.Solid)
    {
      paint.Color = ParseHexColor(entry?.Color1);
      return paint;
    }
    // Gradient: 2 or 3 color stops.
    var c1 = ParseHexColor(entry.Color1);
    var c2 = ParseHexColor(entry.Color2);
    // Two or three stops depending on whether Color3 is set; null positions spread the stops
    // evenly.
    var colors = !string.IsNullOrEmpty(entry.Color3)
        ? new[] { c1, c2, ParseHexColor(entry.Color3) }
        : new[] { c1, c2 };
    var angle = entry.LineerGradientAngle;
    if (entry.GradientType == ColorGradientType.Radial)
    {
      // Radial: from the center to half of the longer side.
      var center = new SKPoint(rect.MidX, rect.MidY);
      // Radius is half the longer side: a 400x300 rectangle gets radius 200, so the corners lie
      // beyond it and take the last stop's color through clamping.
      var radius = Math.Max(rect.Width, rect.Height) / 2f;
      using var shader = SKShader.CreateRadialGradient(center, radius,
          colors, null, SKShaderTileMode.Clamp);
      paint.Shader = shader;
    }
    else
    {
      /* Linear, CSS angle convention; the gradient line runs through the center over the rect diagonal. */
      double rad = (angle - 90) * Math.PI / 180d;
      float cx = rect.MidX, cy = rect.MidY;
      float halfLen = (float)(Math.Sqrt(rect.Width * rect.Width + rect.Height * rect.Height) / 2d);
      float dx = (float)(Math.Cos(rad) * halfLen), dy = (float)(Math.Sin(rad) * halfLen);
      var start = new SKPoint(cx - dx, cy - dy);
      var end = new SKPoint(cx + dx, cy + dy);
      using var shader = SKShader.CreateLinearGradient(start, end,
          colors, null, SKShaderTileMode.Clamp);
      paint.Shader = shader;
    }
    return paint;
  }

  /// <summary>
  /// Parses HEX: <c>#RGB</c>, <c>#RRGGBB</c>, <c>#AARRGGBB</c>; "transparent"/"none" → transparent.
  /// Invalid or empty → white.
  /// </summary>
  private static SKColor ParseHexColor(string? hex)
  {
    // Null, empty and whitespace colors give white.
    if (string.IsNullOrWhiteSpace(hex))
    {
      return SKColors.White;
    }
    hex = hex.Trim();
    // The keywords are compared case-insensitively after trimming.
    if (hex.Equals("transparent", StringComparison.OrdinalIgnoreCase) ||
        hex.Equals("none", StringComparison.OrdinalIgnoreCase))
    {
      return SKColors.Transparent;
    }
    if (hex.StartsWith("#"))
    {
      hex = hex[1..];
    }
    if (hex.Length == 3)
    {
      // Three-digit shorthand doubles each digit: "#F80" becomes "FF8800".
      hex = $"{hex[0]}{hex[0]}{hex[1]}{hex[1]}{hex[2]}{hex[2]}";
    }

    byte a = 255, r = 0, g = 0, b = 0;
    try
    {
      // Six digits are opaque RGB; eight digits put alpha first; any other length, and any invalid
      // digit caught below, gives white.
      if (hex.Length == 6)
      {
        r = Convert.ToByte(hex[..2], 16);
        g = Convert.ToByte(hex[2..4], 16);
        b = Convert.ToByte(hex[4..6], 16);
      }
      else if (hex.Length == 8)
      {
        a = Convert.ToByte(hex[..2], 16);
        r = Convert.ToByte(hex[2..4], 16);
        g = Convert.ToByte(hex[4..6], 16);
        b = Convert.ToByte(hex[6..8], 16);
      }
      else
      {
        return SKColors.White;
      }
    }
    catch
    {
      return SKColors.White;
    }
    return new SKColor(r, g, b, a);
  }

  /// <summary>
  /// Decodes the base and overlay images, draws the base at full size, places the overlay with
  /// DrawImageCore, and encodes in the base's format; empty input or a failed decode throws.
  /// </summary>
  public MediaData OverlayImage(byte[] baseImageData, byte[] overlayImageData,
      MediaDisplayMode mode, int destX, int destY, int? destWidth, int? destHeight,
      double angleDegrees = 0d, double cornerRadius = 0d,
      int quality = 100, double opacity = 1d)
  {
    try
    {
      if (baseImageData == null || baseImageData.Length == 0)
      {
        throw new ArgumentException("BaseImageData boş.");
      }
      if (overlayImageData == null || overlayImageData.Length == 0)
      {
        throw new ArgumentException("OverlayImageData boş.");
      }

      // Both images are decoded at full size with no pixel cap.
      using var baseImage = SKImage.FromEncodedData(baseImageData)
          ?? throw new Exception("Base image decode failed");
      using var ovImg = SKImage.FromEncodedData(overlayImageData)
          ?? throw new Exception("Overlay image decode failed");

      int canvasW = baseImage.Width;
      int canvasH = baseImage.Height;

      using var surface = SKSurface.Create(new SKImageInfo(canvasW, canvasH,
              SKColorType.Rgba8888, SKAlphaType.Premul, SKColorSpace.CreateSrgb()));
      var canvas = surface.Canvas;
      canvas.Clear(SKColors.Transparent);
      canvas.DrawImage(baseImage, 0, 0);

      // Missing destination width or height default to the whole canvas size.
      int dw = destWidth ?? canvasW;
      int dh = destHeight ?? canvasH;
      DrawImageCore(canvas, ovImg, mode, destX, destY, dw, dh, angleDegrees, cornerRadius, opacity);

      using var snap = surface.Snapshot();
      // JPEG bases stay JPEG unless the overlay is PNG; every other base is encoded as PNG.
      SKEncodedImageFormat fmt = DetectFormatFromBytes(baseImageData);
      // A PNG overlay forces PNG output
      if (DetectFormatFromBytes(overlayImageData) == SKEncodedImageFormat.Png)
      {
        fmt = SKEncodedImageFormat.Png;
      }
      using var outData = snap.Encode(fmt, quality);
      return new MediaData { Data = outData.ToArray(), Type = MediaType.Image };
    }
    catch
    {
      throw;
    }
  }

  /// <summary>
  /// Creates a compositor canvas of the given size with a solid or gradient background.
  /// </summary>
  public SkiaCompositor CreateCompositor(int width, int height, ColorSettingEntry? background = null)
  {
    // A solid background clears the whole canvas with its color, alpha included; a gradient is
    // drawn over a transparent clear.
    var compositor = new SkiaCompositor(width, height);
    var canvas = compositor.Canvas;
    var rect = new SKRect(0, 0, width, height);
    if (background is null || background.FillType == ColorFillType.Solid)
    {
      canvas.Clear(ParseHexColor(background?.Color1));
    }
    else
    {
      canvas.Clear(SKColors.Transparent);
      using var paint = CreatePaintFromColorEntry(background, rect);
      canvas.DrawRect(rect, paint);
    }
    return compositor;
  }

  /// <summary>Draws an encoded image as a layer onto the compositor canvas.</summary>
  public void DrawImageLayer(SkiaCompositor compositor, byte[] overlayData, MediaDisplayMode mode,
      int destX, int destY, int destWidth, int destHeight,
      double angleDegrees = 0d, double cornerRadius = 0d, double opacity = 1d)
  {
    // Null or empty input and undecodable data are silently skipped, leaving the canvas unchanged.
    if (compositor == null || overlayData == null || overlayData.Length == 0)
    {
      return;
    }
    using var ovImg = SKImage.FromEncodedData(overlayData);
    if (ovImg is null)
    {
      return;
    }
    DrawImageCore(compositor.Canvas, ovImg, mode, destX, destY, destWidth, destHeight, angleDegrees, cornerRadius, opacity);
  }

  /// <summary>Draws a color/gradient rectangle as a layer onto the compositor canvas.</summary>
  public void DrawColorLayer(SkiaCompositor compositor, ColorSettingEntry? overlayColor,
      int destX, int destY, int destWidth, int destHeight, double opacity = 1d)
  {
    // Non-positive sizes are skipped; the rectangle is clipped to the compositor's bounds inside
    // DrawColorCore.
    if (compositor == null || destWidth <= 0 || destHeight <= 0)
    {
      return;
    }
    DrawColorCore(compositor.Canvas, compositor.Width, compositor.Height, overlayColor,
        destX, destY, destWidth, destHeight, opacity);
  }

  /// <summary>Draws a text block as a layer onto the compositor canvas.</summary>
  public void DrawTextLayer(SkiaCompositor compositor, string text,
      int destX, int destY, int destWidth, int destHeight,
      string fontFamily, double fontSize, FontWeightType fontWeight,
      string textHexColor, TextAlignType textAlign,
      bool addEllipsisIfOverflow = false,
      ColorSettingEntry? bgColor = null,
      int bgBorderRadius = 0,
      bool italic = false,
      double opacity = 1d,
      double rotationDegrees = 0d)
  {
    // Empty text or a non-positive box draws nothing.
    if (compositor == null || string.IsNullOrEmpty(text) || destWidth <= 0 || destHeight <= 0)
    {
      return;
    }
    DrawTextCore(compositor.Canvas, compositor.Width, compositor.Height, text, destX, destY, destWidth, destHeight,
        fontFamily, fontSize, fontWeight, textHexColor, textAlign, addEllipsisIfOverflow,
        bgColor, bgBorderRadius, italic, opacity, rotationDegrees);
  }

  /// <summary>
  /// Draws <paramref name="ovImg"/> into the destination rectangle according to <paramref name="mode"/>
  /// (fit inside, fill with center crop, or stretch), with optional rotation, rounded corners and opacity.
  /// </summary>
  private static void DrawImageCore(SKCanvas canvas, SKImage ovImg, MediaDisplayMode mode,
      int destX, int destY, int dw, int dh, double angleDegrees, double cornerRadius,
      double opacity)
  {
    // src starts as the whole overlay and dest as the target box; the mode below adjusts one of
    // them.
    var dest = new SKRect(destX, destY, destX + dw, destY + dh);
    var src = new SKRect(0, 0, ovImg.Width, ovImg.Height);

    var placeholder = dest;
    // Image drawing multiplies by the paint's alpha, so a white paint with alpha carries only the
    // opacity: 0.5 gives alpha 127.
    using var paint = new SKPaint
    {
      IsAntialias = true,
      IsDither = true,
      // Layer opacity as paint alpha.
      Color = SKColors.White.WithAlpha((byte)(Math.Clamp(opacity * 255d, 0d, 255d))),
    };
    var resampling = new SKSamplingOptions(SKCubicResampler.Mitchell);
    switch (mode)
    {
      case MediaDisplayMode.Contain:
        // Contain: keep aspect ratio and center inside dest.
        float containScale = Math.Min(dest.Width / ovImg.Width, dest.Height / ovImg.Height);
        float scaledW = ovImg.Width * containScale;
        float scaledH = ovImg.Height * containScale;
        float left2 = dest.Left + (dest.Width - scaledW) * .5f;
        float top2 = dest.Top + (dest.Height - scaledH) * .5f;
        placeholder = new SKRect(left2, top2, left2 + scaledW, top2 + scaledH);
        break;
      case MediaDisplayMode.Fill:
        // Center crop: crop the source to the dest aspect ratio.
        float destAspect = dest.Width / dest.Height;
        if (ovImg.Width / (float)ovImg.Height > destAspect)
        {
          float srcW = ovImg.Height * destAspect;
          float sX = (ovImg.Width - srcW) * .5f;
          src = new SKRect(sX, 0, sX + srcW, ovImg.Height);
        }
        else
        {
          float srcH = ovImg.Width / destAspect;
          float sY = (ovImg.Height - srcH) * .5f;
          src = new SKRect(0, sY, ovImg.Width, sY + srcH);
        }
        break;
      // DrawMode and any unlisted mode stretch the whole overlay to the box.
      case MediaDisplayMode.DrawMode:
        // Stretch to dest.
        placeholder = dest;
        break;
    }

    // Angles within 0.001 degree count as none; rotation or rounded corners switch to a local
    // coordinate system that starts at the placement's top-left corner.
    bool hasTransform = Math.Abs(angleDegrees) > 0.001 || cornerRadius > 0d;
    if (hasTransform)
    {
      canvas.Save();
      // Rotate around the center of the placement rectangle.
      float cx = placeholder.MidX, cy = placeholder.MidY;
      canvas.Translate(cx, cy);
      canvas.RotateDegrees((float)angleDegrees);
      canvas.Translate(-placeholder.Width / 2f, -placeholder.Height / 2f);

      /* Corner radius is limited to half of the shorter side. */
      float radius = (float)Math.Min(cornerRadius, Math.Min(placeholder.Width, placeholder.Height) / 2f);
      if (radius > 0)
      {
        var rr = new SKRect(0, 0, placeholder.Width, placeholder.Height);
        var path = new SKRoundRect(rr, radius);
        canvas.ClipRoundRect(path, SKClipOperation.Intersect, true);
      }

      var drawLocal = new SKRect(0, 0, placeholder.Width, placeholder.Height);
      canvas.DrawImage(ovImg, src, drawLocal, resampling, paint);
      // Restore removes both the clip and the transform so later layers are drawn unaffected.
      canvas.Restore();
    }
    else
    {
      canvas.DrawImage(ovImg, src, placeholder, resampling, paint);
    }
  }

  /// <summary>
  /// Draws a solid/gradient color rectangle over the base image at
  /// <paramref name="destX"/>/<paramref name="destY"/>/<paramref name="destWidth"/>/<paramref name="destHeight"/>.
  /// </summary>
  public MediaData OverlayColor(byte[] baseImageData, ColorSettingEntry? overlayColor,
      int destX, int destY, int destWidth, int destHeight,
      int quality = 100, double opacity = 1d)
  {
    // Empty data and non-positive sizes throw; the output format follows the base image, with
    // non-JPEG bases encoded as PNG.
    if (baseImageData == null || baseImageData.Length == 0)
    {
      throw new ArgumentException("baseImageData boş.");
    }
    if (destWidth <= 0)
    {
      throw new ArgumentOutOfRangeException(nameof(destWidth));
    }
    if (destHeight <= 0)
    {
      throw new ArgumentOutOfRangeException(nameof(destHeight));
    }

    using var baseImage = SKImage.FromEncodedData(baseImageData)
        ?? throw new Exception("Base image decode failed");
    int canvasW = baseImage.Width;
    int canvasH = baseImage.Height;

    using var surface = SKSurface.Create(new SKImageInfo(canvasW, canvasH,
            SKColorType.Rgba8888, SKAlphaType.Premul, SKColorSpace.CreateSrgb()));
    var canvas = surface.Canvas;
    canvas.Clear(SKColors.Transparent);
    canvas.DrawImage(baseImage, 0, 0);

    DrawColorCore(canvas, canvasW, canvasH, overlayColor, destX, destY, destWidth, destHeight, opacity);

    using var snap = surface.Snapshot();
    SKEncodedImageFormat fmt = DetectFormatFromBytes(baseImageData);
    using var outData = snap.Encode(fmt, quality);
    return new MediaData { Data = outData.ToArray(), Type = MediaType.Image };
  }

  private static void DrawColorCore(SKCanvas canvas, int w, int h, ColorSettingEntry? overlayColor,
      int destX, int destY, int destWidth, int destHeight,
      double opacity)
  {
    // Requested rectangle in canvas pixels; it may extend past the canvas.
    var rect = new SKRect(destX, destY, destX + destWidth, destY + destHeight);
    /* The rectangle is clipped to the canvas bounds. */
    var bounds = new SKRect(0, 0, w, h);
    // Nothing is drawn when the rectangle lies entirely outside the canvas.
    var area = SKRect.Intersect(rect, bounds);
    if (area.IsEmpty)
    {
      return;
    }
    // The gradient spans the clipped area, not the requested rectangle, so a rectangle partly
    // off-canvas shows its whole gradient inside the visible part.
    using var paint = CreatePaintFromColorEntry(overlayColor, area);
    /* Partial opacity is applied through a layer so that the fill's own alpha is preserved. */
    if (opacity < 0.999)
    {
      using var layerPaint = new SKPaint
      {
        Color = SKColors.White.WithAlpha((byte)(Math.Clamp(opacity * 255d, 0d, 255d))),
      };
      canvas.SaveLayer(layerPaint);
      canvas.DrawRect(area, paint);
      canvas.Restore();
    }
    else
    {
      canvas.DrawRect(area, paint);
    }
  }

  /// <summary>
  /// Draws wrapped, aligned text (with optional background card) over the base image inside the
  /// <paramref name="destX"/>/<paramref name="destY"/>/<paramref name="destWidth"/>x<paramref name="destHeight"/> box.
  /// </summary>
  public MediaData OverlayText(
      byte[] baseImageData, string? text,
      int destX, int destY, int destWidth, int destHeight,
      string fontFamily, double fontSize, FontWeightType fontWeight,
      string textHexColor,
      TextAlignType textAlign,
      bool addEllipsisIfOverflow = false,
      int quality = 100,
      ColorSettingEntry? bgColor = null,
      int bgBorderRadius = 0,
      bool italic = false,
      double opacity = 1d)
  {

    if (baseImageData == null || baseImageData.Length == 0)
    {
      throw new ArgumentException("baseImageData");
    }
    // Empty text returns the input bytes without decoding or re-encoding.
    if (string.IsNullOrEmpty(text))
    {
      return new MediaData { Data = baseImageData, Type = MediaType.Image };
    }
    if (destWidth <= 0 || destHeight <= 0)
    {
      throw new ArgumentOutOfRangeException("destWidth/Height must be > 0");
    }

    using var baseImage = SKImage.FromEncodedData(baseImageData)
        ?? throw new Exception("Base image decode failed");
    int canvasW = baseImage.Width;
    int canvasH = baseImage.Height;

    using var surface = SKSurface.Create(new SKImageInfo(canvasW, canvasH,
            SKColorType.Rgba8888, SKAlphaType.Premul, SKColorSpace.CreateSrgb()));
    var canvas = surface.Canvas;
    canvas.Clear(SKColors.Transparent);
    canvas.DrawImage(baseImage, 0, 0);

    // This overlay path passes no rotation, so text is drawn upright.
    DrawTextCore(canvas, canvasW, canvasH, text, destX, destY, destWidth, destHeight,
    fontFamily, fontSize, fontWeight, textHexColor, textAlign, addEllipsisIfOverflow,
    bgColor, bgBorderRadius, italic, opacity);

    using var snap = surface.Snapshot();
    SKEncodedImageFormat fmt = DetectFormatFromBytes(baseImageData);
    using var outData = snap.Encode(fmt, quality);
    return new MediaData { Data = outData.ToArray(), Type = MediaType.Image };
  }

  /// <summary>
  /// Draws the text block onto <paramref name="canvas"/>: optional background card, word wrap within the box,
  /// vertical centering, optional ellipsis on overflow, opacity via a layer and rotation around the box center.
  /// </summary>
  private static void DrawTextCore(
      SKCanvas canvas, int w, int h,
      string text, int destX, int destY, int destWidth, int destHeight,
      string fontFamily, double fontSize, FontWeightType fontWeight,
      string textHexColor, TextAlignType textAlign, bool addEllipsisIfOverflow,
      ColorSettingEntry? bgColor, int bgBorderRadius, bool italic,
      double opacity,
      double rotationDegrees = 0d)
  {
    // With opacity below 0.999 a layer is saved first and restored last, so every exit path below
    // has to pop it.
    bool hasOpacity = opacity < 0.999;
    using SKPaint? layerPaint = hasOpacity
        ? new SKPaint
        {
          Color = SKColors.White.WithAlpha((byte)(Math.Clamp(opacity * 255d, 0d, 255d))),
        }
        : null;
    if (hasOpacity)
    {
      /* Text and card are composed in one layer so the opacity applies to the whole block. */
      canvas.SaveLayer(layerPaint);
    }
    /* Rotation around the box center; when rotated the box is not clipped to the canvas bounds. */
    int rotSave = -1;
    // rotSave stays -1 without rotation; otherwise it holds the save count that RestoreToCount
    // returns to.
    if (Math.Abs(rotationDegrees) > 0.001)
    {
      rotSave = canvas.Save();
      float cx = destX + destWidth / 2f, cy = destY + destHeight / 2f;
      canvas.Translate(cx, cy);
      canvas.RotateDegrees((float)rotationDegrees);
      canvas.Translate(-cx, -cy);
    }
    // Background card — solid or two-color gradient, optional rounded corners
    if (bgColor is not null && !string.IsNullOrEmpty(bgColor.Color1))
    {
      var rect = new SKRect(destX, destY, destX + destWidth, destY + destHeight);
      // Without rotation the card is clipped to the canvas; with rotation it keeps the full box.
      var clipped = rotSave >= 0 ? rect : SKRect.Intersect(rect, new SKRect(0, 0, w, h));
      if (!clipped.IsEmpty)
      {
        using var bgPaint = new SKPaint { IsAntialias = true };
        // A second color makes a diagonal two-color gradient; a third color in the entry is not
        // used here.
        if (!string.IsNullOrEmpty(bgColor.Color2))
        {
          /* Diagonal gradient from top-left to bottom-right. */
          using var shader = SKShader.CreateLinearGradient(
              new SKPoint(clipped.Left, clipped.Top), new SKPoint(clipped.Right, clipped.Bottom),
              [ParseHexColor(bgColor.Color1), ParseHexColor(bgColor.Color2)],
              null,
              SKShaderTileMode.Clamp);
          bgPaint.Shader = shader;
        }
        else
        {
          bgPaint.Color = ParseHexColor(bgColor.Color1);
        }
        if (bgBorderRadius > 0)
        {
          canvas.DrawRoundRect(clipped, bgBorderRadius, bgBorderRadius, bgPaint);
        }
        else
        {
          canvas.DrawRect(clipped, bgPaint);
        }
      }
    }

    // The text area follows the same clipping rule as the card.
    var areaRect = new SKRect(destX, destY, destX + destWidth, destY + destHeight);
    var bounds = new SKRect(0, 0, w, h);
    var clip = rotSave >= 0 ? areaRect : SKRect.Intersect(areaRect, bounds);
    // An empty area unwinds in reverse order, rotation before the opacity layer, because each
    // Restore pops the most recent save.
    if (clip.IsEmpty)
    {
      if (rotSave is >= 0) canvas.RestoreToCount(rotSave);
      if (hasOpacity)
      {
        canvas.Restore();
      }
      return;
    }

    // fontSize is used directly as pixels with no density scaling.
    float fontPx = (float)fontSize; // font size in pixels
    using SKTypeface resolvedTf = EnsureGlyphCoverage(ResolveTypeface(fontFamily, fontWeight.ToString(), italic), text);
    {
      /* Italic for non-embedded fonts: the italic variant of the resolved family is requested from the system. */
      using SKTypeface? italicTf = italic && !EmbeddedFontRegistry.IsEmbedded(fontFamily) && resolvedTf is not null
          && !ReferenceEquals(resolvedTf, SKTypeface.Default)
              ? SKTypeface.FromFamilyName(resolvedTf.FamilyName, (SKFontStyleWeight)resolvedTf.FontStyle.Weight,
                  SKFontStyleWidth.Normal, SKFontStyleSlant.Italic)
              : null;
      SKTypeface tf = italicTf ?? resolvedTf;
      using var font = new SKFont(tf ?? SKTypeface.Default, fontPx)
      {
        Subpixel = true,
        Edging = SKFontEdging.SubpixelAntialias,
      };
      using var paint = new SKPaint
      {
        Color = ParseHexColor(textHexColor),
        IsAntialias = true,
      };

      // Unknown alignment values fall back to left.
      var skAlign = textAlign switch
      {
        TextAlignType.Left => SKTextAlign.Left,
        TextAlignType.Center => SKTextAlign.Center,
        TextAlignType.Right => SKTextAlign.Right,
        _ => SKTextAlign.Left
      };

      var fm = font.Metrics;
      /* Line height = 1.2 × font size. */
      float textSpacingMult = fontPx * 1.2f;
      if (textSpacingMult <= 0f)
      {
        textSpacingMult = fontPx * 1.25f;
      }

      // Lines are wrapped to the clipped width, which with rotation is the full box width.
      var lines = WrapText(text, font, clip.Width);
      // Vertical centering uses the OS/2 typo metrics when available, otherwise the font metrics.
      var ascent = fm.Ascent; var descent = fm.Descent;
      // OS/2 typo metrics, when the font has them, replace the font's own ascent and descent for
      // centering only.
      if (TryGetTypoMetrics(tf, fontPx, out float typoAscent, out float typoDescent))
      {
          ascent = typoAscent;
          descent = typoDescent;
      }
      float lineH = lines.Count * textSpacingMult;
      // The block is centered on the box middle: box middle 200, three lines at 24 px (72 total),
      // ascent -16 and descent 4 give baseline 200 - 36 + (24 + 16 - 4) / 2 = 182, then 206 and
      // 230.
      float baseline = clip.MidY - lineH / 2f + (textSpacingMult - ascent - descent) / 2f;
      canvas.Save();
      // The clip keeps glyphs inside the box, so lines beyond it are cut rather than drawn
      // outside.
      canvas.ClipRect(clip);
      for (var li = 0; li < lines.Count; li++)
      {
        /* Overflow: when the next line would not fit, this line is shortened and ends with an ellipsis. */
        if (addEllipsisIfOverflow && li + 1 < lines.Count && baseline + textSpacingMult + fm.Descent > clip.Bottom)
        {
          // Overflow is tested for the second line on, using the font's own descent, so the first
          // line is drawn even when the box is shorter than it.
          var line = lines[li];
          const string ell = "…";
          var maxw = clip.Width;
          // Characters are dropped from the end until the line plus the ellipsis fits the width;
          // if nothing fits, only the ellipsis remains.
          while (!string.IsNullOrEmpty(line) && MeasureTextWithFallback(font, line + ell) > maxw)
          {
            line = line[..^1];
          }

          DrawAlignedText(canvas, font, paint, skAlign, line + ell, clip, baseline);
          break;
        }

        DrawAlignedText(canvas, font, paint, skAlign, lines[li], clip, baseline);
        baseline += textSpacingMult;
      }
      // Restores unwind in reverse order of the saves: clip, then rotation, then the opacity
      // layer.
      canvas.Restore();
      if (rotSave is >= 0)
      {
        canvas.RestoreToCount(rotSave);
      }

      if (hasOpacity)
      {
        canvas.Restore();
      }
    }
  }

  /// <summary>
  /// Renders a drop shadow of the overlay image: the image is tinted with the shadow color (keeping its alpha),
  /// padded by 3× the blur and blurred; returns PNG bytes.
  /// </summary>
  public byte[] RenderDropShadow(
      byte[] overlayImageData,
      int layerWidth, int layerHeight,
      double shadowBlur, string shadowColorHex,
      int quality = 100)
  {
    // Null, empty and undecodable input return null.
    if (overlayImageData == null || overlayImageData.Length == 0)
    {
      return null;
    }

    using var image = SKImage.FromEncodedData(overlayImageData);
    if (image is null)
    {
      return null;
    }

    // The canvas grows by three times the blur on each side: blur 4 pads by 12, so a 200x100 layer
    // gets a 224x124 canvas.
    int blurPad = (int)Math.Ceiling(shadowBlur * 3);
    int canvasW = layerWidth + blurPad * 2;
    int canvasH = layerHeight + blurPad * 2;
    if (canvasW <= 0 || canvasH <= 0)
    {
      return null;
    }

    var info = new SKImageInfo(canvasW, canvasH,
        SKColorType.Rgba8888, SKAlphaType.Premul,
        SKColorSpace.CreateSrgb());

    using var surface = SKSurface.Create(info);
    var canvas = surface.Canvas;
    canvas.Clear(SKColors.Transparent);

    var shadowColor = ParseHexColor(shadowColorHex);
    float x = blurPad, y = blurPad;
    var destRect = new SKRect(x, y, x + layerWidth, y + layerHeight);
    var srcRect = new SKRect(0, 0, image.Width, image.Height);
    // The matrix replaces RGB with the shadow color and scales the source alpha by the shadow
    // alpha, giving a one-color silhouette: "#80000000" gives black at half the source alpha.
    using var colorFilter = SKColorFilter.CreateColorMatrix(new float[]
    {
      0, 0, 0, 0, shadowColor.Red / 255f,
      0, 0, 0, 0, shadowColor.Green / 255f,
      0, 0, 0, 0, shadowColor.Blue / 255f,
      0, 0, 0, shadowColor.Alpha / 255f, 0
    });

    {
      using var paint = new SKPaint
      {
        IsAntialias = true,
        ColorFilter = colorFilter
      };
      canvas.DrawImage(image, srcRect, destRect,
          new SKSamplingOptions(SKCubicResampler.Mitchell), paint);
    }

    if (shadowBlur > 0)
    {
      using var blurSurf = SKSurface.Create(info);
      var blurCanvas = blurSurf.Canvas;
      blurCanvas.Clear(SKColors.Transparent);
      using var snap = surface.Snapshot();
      {
        // The blur uses half the requested blur as sigma, so blur 4 means sigma 2.
        float halfBlur = (float)(shadowBlur / 2.0);
        using var blur = SKImageFilter.CreateBlur(halfBlur, halfBlur, SKShaderTileMode.Clamp);
        using var blurPaint = new SKPaint { ImageFilter = blur };
        // The tinted snapshot is blurred onto a second surface of the same size, and only that
        // surface is encoded.
        blurCanvas.DrawImage(snap, 0, 0, blurPaint);
        using var blurredSnap = blurSurf.Snapshot();
        using var outData = blurredSnap.Encode(SKEncodedImageFormat.Png, quality);
        return outData.ToArray();
      }
    }
    // Without blur the tinted silhouette is returned as is, still padded by the zero-size margin.
    using var snapNoBlur = surface.Snapshot();
    using var noBlurOut = snapNoBlur.Encode(SKEncodedImageFormat.Png, quality);
    return noBlurOut.ToArray();
  }

  /// <summary>
  /// Returns the bounding box size of a <paramref name="width"/>×<paramref name="height"/> rectangle rotated by
  /// <paramref name="rotationDegrees"/>.
  /// </summary>
  public static (int Width, int Height) GetRotatedBounds(int width, int height, double rotationDegrees)
  {
    // Non-positive inputs return the values clamped at 0 and skip the trigonometry.
    if (width <= 0 || height <= 0)
    {
      return (Math.Max(width, 0), Math.Max(height, 0));
    }
    double rad = rotationDegrees * Math.PI / 180d;
    double cos = Math.Abs(Math.Cos(rad));
    double sin = Math.Abs(Math.Sin(rad));
    // Bounds of the rotated rectangle, rounded up: 200x100 at 30 degrees gives ceil(173.2 + 50) =
    // 224 by ceil(100 + 86.6) = 187.
    int boundsW = (int)Math.Ceiling(width * cos + height * sin);
    int boundsH = (int)Math.Ceiling(width * sin + height * cos);
    return (Math.Max(1, boundsW), Math.Max(1, boundsH));
  }

  /// <summary>
  /// Draws the image scaled to the layer size and rotated around its center onto a canvas of the
  /// rotated bounding box; returns PNG bytes.
  /// </summary>
  public byte[] RotateImageToBounds(byte[] imageData, double rotationDegrees, int layerWidth, int layerHeight, int quality = 100)
  {
    // Null is returned for empty input, a non-positive layer size, undecodable data or a surface
    // that cannot be created.
    if (imageData == null || imageData.Length == 0)
    {
      return null;
    }
    if (layerWidth <= 0 || layerHeight <= 0)
    {
      return null;
    }
    using var image = SKImage.FromEncodedData(imageData);
    if (image is null)
    {
      return null;
    }
    var (boundsW, boundsH) = GetRotatedBounds(layerWidth, layerHeight, rotationDegrees);
    using var surface = SKSurface.Create(new SKImageInfo(boundsW, boundsH,
        SKColorType.Rgba8888, SKAlphaType.Premul, SKColorSpace.CreateSrgb()));
    if (surface is null)
    {
      return null;
    }
    var canvas = surface.Canvas;
    canvas.Clear(SKColors.Transparent);
    // The image is stretched to the layer size, then rotated around the bounds center so it fits
    // the rotated bounding box exactly.
    canvas.Translate(boundsW / 2f, boundsH / 2f);
    canvas.RotateDegrees((float)rotationDegrees);
    canvas.Translate(-layerWidth / 2f, -layerHeight / 2f);
    using var paint = new SKPaint
    {
      IsAntialias = true,
      IsDither = true,
    };
    canvas.DrawImage(image, new SKRect(0, 0, image.Width, image.Height),
        new SKRect(0, 0, layerWidth, layerHeight),
        new SKSamplingOptions(SKCubicResampler.Mitchell), paint);
    using var snap = surface.Snapshot();
    using var data = snap.Encode(SKEncodedImageFormat.Png, quality);
    return data?.ToArray();
  }

  /// <summary>
  /// Copies a source rectangle into a new image of exactly cropW x cropH pixels and encodes it as
  /// PNG; parts of the rectangle outside the source stay transparent.
  /// </summary>
  private static byte[] CropToBytes(SKImage source, int cropX, int cropY, int cropW, int cropH, int quality)
  {
    using var surface = SKSurface.Create(new SKImageInfo(cropW, cropH,
        SKColorType.Rgba8888, SKAlphaType.Premul, SKColorSpace.CreateSrgb()));
    surface.Canvas.Clear(SKColors.Transparent);
    surface.Canvas.DrawImage(source,
        new SKRect(cropX, cropY, cropX + cropW, cropY + cropH),
        new SKRect(0, 0, cropW, cropH));
    using var snap = surface.Snapshot();
    using var data = snap.Encode(SKEncodedImageFormat.Png, quality);
    return data.ToArray();
  }

  /// <summary>
  /// Applies a named color filter from the filter catalog to the image; "none" or empty returns the input.
  /// </summary>
  public MediaData ApplyFilter(byte[] imageData, string? filter, int quality = 100)
  {
    // Empty data throws; an empty filter name or "none" returns the input bytes without decoding.
    if (imageData == null || imageData.Length == 0)
    {
      throw new ArgumentException("imageData");
    }

    if (string.IsNullOrEmpty(filter) || filter == "none")
    {
      return new MediaData { Data = imageData, Type = MediaType.Image };
    }

    using var image = SKImage.FromEncodedData(imageData)
        ?? throw new Exception("Image decode failed");

    var info = new SKImageInfo(image.Width, image.Height,
        SKColorType.Rgba8888, SKAlphaType.Premul, SKColorSpace.CreateSrgb());

    using var surface = SKSurface.Create(info);
    var canvas = surface.Canvas;
    canvas.Clear(SKColors.Transparent);

    // A null filter from BuildColorFilter draws the image unfiltered, so the result is only
    // re-encoded.
    using var filter2 = BuildColorFilter(filter);
    using var paint = new SKPaint
    {
      IsAntialias = true,
      ColorFilter = filter2
    };
    canvas.DrawImage(image, 0, 0,
        new SKSamplingOptions(SKCubicResampler.Mitchell), paint);

    using var snap = surface.Snapshot();
    // Output keeps JPEG only for JPEG input; every other format is written as PNG.
    SKEncodedImageFormat fmt = DetectFormatFromBytes(imageData);
    using var outData = snap.Encode(fmt, quality);
    return new MediaData { Data = outData.ToArray(), Type = MediaType.Image };
  }
  /// <summary>
  /// Builds a color filter from the steps of <paramref name="filter"/> in <see cref="ColorFilterCatalog"/>.
  /// </summary>
  private static SKColorFilter? BuildColorFilter(string? filter)
  {
    // Null is returned when the catalog has no steps for the name.
    IReadOnlyList<ColorFilterStep>? steps = ColorFilterCatalog.GetSteps(filter);
    if (steps is null || steps.Count == 0)
    {
      return null;
    }

    var parts = new SKColorFilter[steps.Count];
    for (int i = 0; i < steps.Count; i++)
    {
      ColorFilterStep step = steps[i];
      // Contrast and Invert take their matrices from the catalog; every other step kind uses its
      // own matrix, or the catalog's brightness matrix at 1 when it has none.
      float[]? matrix = step.Kind switch
      {
        ColorFilterStepKind.Contrast => ColorFilterCatalog.ContrastMatrix(step.Amount),
        ColorFilterStepKind.Invert => ColorFilterCatalog.InvertMatrix(),
        _ => step.Matrix ?? ColorFilterCatalog.BrightnessMatrix(1f),
      };
      parts[i] = SKColorFilter.CreateColorMatrix(matrix!);
    }
    // One step is returned as is; more steps are chained by ComposeFilters.
    if (parts.Length == 1)
    {
      return parts[0];
    }
    return ComposeFilters(parts);
  }

  /// <summary>
  /// Composes the filters with <see cref="SKColorFilter.CreateCompose"/> so they apply in list order.
  /// </summary>
  private static SKColorFilter? ComposeFilters(params SKColorFilter[] filters)
  {
    // Filters apply in list order: [A, B, C] becomes Compose(B, A), then Compose(C, that), so A
    // runs first and C last. Each input and intermediate filter is disposed once composed, so
    // array entries must not be used afterwards.
    SKColorFilter result = filters[0];
    /* CreateCompose(outer, inner): the inner filter is applied first. */
    for (int i = 1; i < filters.Length; i++)
    {
      SKColorFilter prev = result;
      result = SKColorFilter.CreateCompose(filters[i], prev);
      filters[i].Dispose();
      prev.Dispose();
    }
    return result;
  }

  /// <summary>Gaussian blur of the whole image with the given sigma.</summary>
  public MediaData BlurImage(byte[] imageData, float sigma, int quality = 90)
  {
    if (imageData == null || imageData.Length == 0)
    {
      throw new ArgumentException("imageData");
    }

    // A sigma of zero or less returns the same input array without decoding.
    if (sigma <= 0f)
    {
      return new MediaData { Data = imageData, Type = MediaType.Image };
    }

    using var image = SKImage.FromEncodedData(imageData)
        ?? throw new Exception("Image decode failed");

    var info = new SKImageInfo(image.Width, image.Height, SKColorType.Rgba8888, SKAlphaType.Premul, SKColorSpace.CreateSrgb());

    using var surface = SKSurface.Create(info);
    var canvas = surface.Canvas;
    canvas.Clear(SKColors.Transparent);
    // Clamp tile mode repeats the edge pixels, so the image borders do not fade to transparent.
    using var blurFilter = SKImageFilter.CreateBlur(sigma, sigma, SKShaderTileMode.Clamp);
    using var paint = new SKPaint
    {
      IsAntialias = true,
      ImageFilter = blurFilter
    };
    // Linear sampling with mipmaps at the same size; the blur comes entirely from the image filter
    // on the paint.
    canvas.DrawImage(image, 0, 0, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear), paint);

    using var snap = surface.Snapshot();
    SKEncodedImageFormat fmt = DetectFormatFromBytes(imageData);
    using var outData = snap.Encode(fmt, quality);
    return new MediaData { Data = outData.ToArray(), Type = MediaType.Image };
  }

  /// <summary>Gaussian blur limited to a rectangular region: the whole image is blurred with edge clamping
  /// and only the region (clipped to the image) is copied over the sharp original.</summary>
  public MediaData BlurImageRegion(byte[] imageData, float sigma, int destX, int destY, int destWidth, int destHeight, int quality = 92)
  {
    if (imageData == null || imageData.Length == 0)
    {
      throw new ArgumentException("imageData");
    }

    // Zero or negative sigma returns a copy of the input, unlike BlurImage, which returns the same
    // array.
    if (sigma <= 0f)
    {
      return new MediaData { Data = [.. imageData], Type = MediaType.Image };
    }
    // Non-positive region sizes throw, checked after the sigma shortcut.
    if (destWidth <= 0 || destHeight <= 0)
    {
      throw new ArgumentOutOfRangeException("destWidth/Height");
    }

    using var image = SKImage.FromEncodedData(imageData)
        ?? throw new Exception("Image decode failed");
    int w = image.Width, h = image.Height;
    var info = new SKImageInfo(w, h, SKColorType.Rgba8888, SKAlphaType.Premul, SKColorSpace.CreateSrgb());
    using (var blurSurf = SKSurface.Create(info))
    {
      using (var blurFilter = SKImageFilter.CreateBlur(sigma, sigma, SKShaderTileMode.Clamp))
      {
        using var blurPaint = new SKPaint
        {
          IsAntialias = true,
          ImageFilter = blurFilter,
        };
        /* The whole image is blurred so the region edges sample real neighbouring pixels. */
        blurSurf.Canvas.Clear(SKColors.Transparent);
        blurSurf.Canvas.DrawImage(image, 0, 0, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear), blurPaint);
        using var blurredF = blurSurf.Snapshot();
        /* Sharp original, then the blurred region on top. */
        using var outSurf = SKSurface.Create(info);
        var outCanvas = outSurf.Canvas;
        outCanvas.Clear(SKColors.Transparent);
        outCanvas.DrawImage(image, 0, 0);
        var region = new SKRect(0, 0, w, h);
        // The region is clipped to the image: a 1000x800 image with a region at (900, 700) sized
        // 300x300 blurs only 900..1000 by 700..800; a region fully outside leaves the image sharp.
        var area = SKRect.Intersect(new SKRect(destX, destY, destX + destWidth, destY + destHeight), region);
        if (!area.IsEmpty)
        {
          using var regionPaint = new SKPaint { IsAntialias = true };
          outCanvas.DrawImage(blurredF,
              new SKRect(area.Left, area.Top, area.Right, area.Bottom),
              new SKRect(area.Left, area.Top, area.Right, area.Bottom),
              new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear), regionPaint);
        }
        using var finalF = outSurf.Snapshot();
        // Output keeps JPEG only for JPEG input; every other format is written as PNG.
        SKEncodedImageFormat fmt = DetectFormatFromBytes(imageData);
        using var outData = finalF.Encode(fmt, quality);
        return new MediaData { Data = outData.ToArray(), Type = MediaType.Image };
      }
    }
  }

  /// <summary>
  /// Renders a shape layer to PNG bytes; the border is drawn inside the shape.
  /// </summary>
  public byte[] RenderShapeToImage(ShapeType shapeType, string fillColorHex,
      int width, int height,
      int quality = 100,
      double borderWidth = 0d, string borderColorHex = "")
  {
    // Non-positive sizes throw before any surface is created.
    if (width <= 0 || height <= 0)
      throw new ArgumentOutOfRangeException("width/height must be > 0");

    using var surface = SKSurface.Create(new SKImageInfo(width, height,
            SKColorType.Rgba8888, SKAlphaType.Premul, SKColorSpace.CreateSrgb()));
    var canvas = surface.Canvas;
    canvas.Clear(SKColors.Transparent);

    // Negative borders become 0, and the border is limited to half the shorter side: 100x60 with
    // border 50 uses 30.
    var border = (float)Math.Max(0d, borderWidth);
    border = Math.Min(border, Math.Min(width, height) / 2f);
    // The shape fills the whole canvas; the border is kept inside by clipping rather than by
    // shrinking the shape.
    var inset = new SKRect(0, 0, width, height);

    // BuildShapePath rescales every shape so its tight bounds fill this rectangle.
    using var shapePath = BuildShapePath(shapeType, inset);

    /* Dolgu */
    using (var fillPaint = new SKPaint
    {
      Style = SKPaintStyle.Fill,
      Color = ParseHexColor(fillColorHex),
      IsAntialias = true,
    })
    {
      canvas.DrawPath(shapePath, fillPaint);
    }

    if (border > 0f)
    {
      using var strokePaint = new SKPaint
      {
        Style = SKPaintStyle.Stroke,
        StrokeWidth = border * 2f, // half of the stroke is clipped away by the shape
        StrokeJoin = SKStrokeJoin.Miter,
        Color = ParseHexColor(string.IsNullOrWhiteSpace(borderColorHex)
            ? "#000000"
            : borderColorHex),
        IsAntialias = true,
      };
      canvas.Save();
      canvas.ClipPath(shapePath, SKClipOperation.Intersect, antialias: true);
      canvas.DrawPath(shapePath, strokePaint);
      canvas.Restore();
    }

    using var snap = surface.Snapshot();
    using var data = snap.Encode(SKEncodedImageFormat.Png, quality);
    return data.ToArray();
  }

  /// <summary>
  /// Renders a frame drawn outside a <paramref name="width"/>×<paramref name="height"/> (optionally rounded)
  /// rectangle with <paramref name="borderWidth"/> thickness. The output is larger by the border on each side
  /// and transparent inside; returns PNG bytes, or an empty array for invalid size/border.
  /// </summary>
  public byte[] RenderOutwardStrokeFrame(int width, int height,
      double borderWidth, string borderColorHex, double cornerRadius = 0d, int quality = 100)
  {
    // Invalid sizes and non-positive borders return an empty array, not null.
    if (width <= 0 || height <= 0)
    {
      return [];
    }
    var border = (float)Math.Max(0d, borderWidth);
    if (border <= 0f)
    {
      return [];
    }

    // Stroke centered on the edge, inner half clipped away → border lies entirely outside.
    border = Math.Min(border, Math.Min(width, height) / 2f);
    int inflate = (int)Math.Ceiling(border);
    using var surface = SKSurface.Create(new SKImageInfo(width + inflate * 2, height + inflate * 2,
            SKColorType.Rgba8888, SKAlphaType.Premul, SKColorSpace.CreateSrgb()));
    var canvas = surface.Canvas;
    canvas.Clear(SKColors.Transparent);
    // The framed rectangle sits inside the padding, so the frame occupies only the padding band.
    var inside = new SKRect(inflate, inflate, inflate + width, inflate + height);
    float radius = (float)Math.Max(0d, cornerRadius);
    // The corner radius is limited to half the shorter side, the most a rounded rectangle of this
    // size can take.
    radius = Math.Min(radius, Math.Min(width, height) / 2f);
    using var surfacePath = new SKPath();
    surfacePath.AddRoundRect(new SKRoundRect(inside, radius, radius), SKPathDirection.Clockwise);

    using var strokePaint = new SKPaint
    {
      Style = SKPaintStyle.Stroke,
      StrokeWidth = border * 2f,
      StrokeJoin = SKStrokeJoin.Miter,
      Color = ParseHexColor(string.IsNullOrWhiteSpace(borderColorHex)
          ? "#000000"
          : borderColorHex),
      IsAntialias = true,
    };
    canvas.Save();
    /* <see cref="SKClipOperation.Difference"/> → only the part outside the rectangle is drawn. */
    canvas.ClipPath(surfacePath, SKClipOperation.Difference, antialias: true);
    canvas.DrawPath(surfacePath, strokePaint);
    canvas.Restore();

    using var snap = surface.Snapshot();
    using var data = snap.Encode(SKEncodedImageFormat.Png, quality);
    return data.ToArray();
  }

  /// <summary>Builds the path of a shape inside <paramref name="rect"/>; the result is scaled so its
  /// tight bounds fill the rectangle.</summary>
  private static SKPath BuildShapePath(ShapeType shapeType, SKRect rect)
  {
    var path = new SKPath();
    float l = rect.Left, t = rect.Top, r = rect.Right, b = rect.Bottom;
    float w = rect.Width, h = rect.Height, cx = rect.MidX, cy = rect.MidY;

    switch (shapeType)
    {
      case ShapeType.Circle:
        path.AddOval(rect, SKPathDirection.Clockwise);
        break;
      case ShapeType.Triangle: /* apex up, base down */
        path.MoveTo(cx, t);
        path.LineTo(l, b);
        path.LineTo(r, b);
        path.Close();
        break;
      case ShapeType.Diamond:
        path.MoveTo(cx, t);
        path.LineTo(r, cy);
        path.LineTo(cx, b);
        path.LineTo(l, cy);
        path.Close();
        break;
      // Vertices start at -90 degrees and step by 60, giving a hexagon with points at top and
      // bottom on an ellipse of half the box size.
      case ShapeType.Hexagon:
        var rx = w / 2f;
        var ry = h / 2f;
        for (var i = 0; i < 6; i++)
        {
          var angle = Math.PI / 180.0 * (60 * i - 90);
          var px = cx + rx * (float)Math.Cos(angle);
          var py = cy + ry * (float)Math.Sin(angle);
          if (i == 0)
          {
            path.MoveTo(px, py);
          }
          else
          {
            path.LineTo(px, py);
          }
        }
        path.Close();
        break;
      // Ten vertices 36 degrees apart alternate between the outer radius and 0.4 of it, starting
      // at the top point.
      case ShapeType.Star: /* 5 points, alternating outer/inner radius */
        var outerX = w / 2f; var outerY = h / 2f;
        var innerX = outerX * 0.4f; var innerY = outerY * 0.4f;

        for (var i = 0; i < 10; i++)
        {
          var angle = Math.PI / 180.0 * (36 * i - 90);
          var isOuter = i % 2 == 0;
          var radX = isOuter ? outerX : innerX;
          var radY = isOuter ? outerY : innerY;

          var px = cx + radX * (float)Math.Cos(angle);
          var py = cy + radY * (float)Math.Sin(angle);

          if (i == 0)
          {
            path.MoveTo(px, py);
          }
          else
          {
            path.LineTo(px, py);
          }
        }

        path.Close();
        break;
      // The head takes the top half and is inset 10 percent from each side; the shaft is 35
      // percent of the width, centered.
      case ShapeType.Arrow: /* upward arrow: head + shaft */
        var headH = h * .5f;
        var bodyW = w * 0.35f;
        var bodyL = cx - bodyW / 2f;
        var bodyR = cx + bodyW / 2f;
        path.MoveTo(cx, t);
        path.LineTo(r - (r - l) * 0.1f, t + headH);
        path.LineTo(bodyR, t + headH);
        path.LineTo(bodyR, b);
        path.LineTo(bodyL, b);
        path.LineTo(bodyL, t + headH);
        path.LineTo(l + (r - l) * 0.1f, t + headH);
        path.Close();
        break;
      default: // Rectangle and others
        path.AddRect(rect, SKPathDirection.Clockwise);
        break;
    }

    /* Scale the path so its tight bounds fill the target rectangle. */
    var tight = path.ComputeTightBounds();
    if (tight.Width > 0 && tight.Height > 0)
    {
      float currentSx = rect.Width / tight.Width, currentSy = rect.Height / tight.Height;
      path.Transform(SKMatrix.CreateScaleTranslation(currentSx, currentSy,
          rect.Left - tight.Left * currentSx, rect.Top - tight.Top * currentSy));
    }

    return path;
  }

  /// <summary>Draws one line aligned within <paramref name="area"/> at <paramref name="baselineY"/>;
  /// characters missing from the font are drawn with fallback typefaces run by run.</summary>
  private static void DrawAlignedText(SKCanvas canvas, SKFont font, SKPaint paint, SKTextAlign align, string line,
      SKRect area, float baselineY)
  {
    // Splits the line into runs by glyph coverage before choosing how to draw it.
    var runs = SplitByGlyphCoverage(font, line);

    /* Single run in the main font → plain aligned draw. */
    if (runs.Count <= 1 && (runs.Count == 0 || runs[0].Typeface is null))
    {
      float x = align switch
      {
        SKTextAlign.Left => area.Left,
        SKTextAlign.Center => area.MidX,
        SKTextAlign.Right => area.Right,
        _ => area.Left,
      };
      canvas.DrawText(line, x, baselineY, align, font, paint);
      return;
    }
    /* Mixed runs: measure the total width, then draw left-aligned run by run. */
    float totalWidth = 0f;
    foreach (var run in runs)
    {
      totalWidth += MeasureRun(font, run);
    }
    float penX = align switch
    {
      SKTextAlign.Center => area.MidX - totalWidth / 2f,
      SKTextAlign.Right => area.Right - totalWidth,
      SKTextAlign.Left => area.Left,
      _ => area.Left,
    };
    foreach (var run in runs)
    {
      if (run.Typeface is null)
      {
        // Main-font runs use the line font; the pen advances by each run's measured width.
        canvas.DrawText(run.Text, penX, baselineY, SKTextAlign.Left, font, paint);
        penX += font.MeasureText(run.Text);
        continue;
      }
      // Fallback runs get a temporary font with the same size and rendering flags, disposed after
      // the run.
      using var rf = CloneFont(font, run.Typeface);
      canvas.DrawText(run.Text, penX, baselineY, SKTextAlign.Left, rf, paint);
      penX += rf.MeasureText(run.Text);
    }
  }

  /// <summary>Splits the text by text elements into runs: characters covered by the main typeface
  /// (<c>Typeface = null</c>) and characters needing a fallback typeface matched by the font manager
  /// (cached per code point, weight and slant).
  /// </summary>
  private static List<GlyphRun> SplitByGlyphCoverage(SKFont font, string text)
  {
    var runs = new List<GlyphRun>();
    if (string.IsNullOrEmpty(text))
    {
      return runs;
    }
    // The main typeface falls back to the default when the font has none.
    var main = font.Typeface ?? SKTypeface.Default;
    var buffer = new System.Text.StringBuilder();
    SKTypeface? current = null;
    bool first = true;
    // Text elements keep surrogate pairs and combining sequences together, and the first code
    // point of each element decides its typeface.
    var enumerator = System.Globalization.StringInfo.GetTextElementEnumerator(text);
    while (enumerator.MoveNext())
    {
      var element = (string)enumerator.Current;
      var codePoint = char.ConvertToUtf32(element, 0);
      /* Whitespace always stays with the main typeface. */
      SKTypeface? needed = null;
      // Whitespace never triggers a fallback lookup, so spaces stay in the main font's run.
      if (!char.IsWhiteSpace(element[0]) && main.GetGlyph(codePoint) == 0)
      {
        var mainStyle = main.FontStyle;
        // Lookups are cached by code point, weight and slant in a static dictionary shared by all
        // instances; misses are cached as null too.
        needed = _glyphFallbackCache.GetOrAdd((codePoint, mainStyle.Weight, (int)mainStyle.Slant),
            k => SKFontManager.Default.MatchCharacter(null, main.FontStyle, null, k.CodePoint));
        // A matched typeface that also lacks the glyph is discarded, so the character stays in the
        // main run.
        if (needed is not null && needed.GetGlyph(codePoint) == 0)
        {
          needed = null; /* no typeface covers the character */
        }
      }
      /* A change of typeface closes the current run. */
      if (!first && !ReferenceEquals(needed, current))
      {
        runs.Add(new GlyphRun(buffer.ToString(), current));
        buffer.Clear();
      }
      current = needed;
      first = false;
      // Fallback runs receive only the element's first code point, while main-font runs keep the
      // whole element.
      buffer.Append(needed is not null ? char.ConvertFromUtf32(codePoint) : element);
    }
    if (buffer.Length > 0)
    {
      runs.Add(new GlyphRun(buffer.ToString(), current));
    }
    return runs;
  }

  /// <summary>
  /// Fallback typefaces per (code point, weight, slant).
  /// </summary>
  private static readonly ConcurrentDictionary<(int CodePoint, int Weight, int Slant), SKTypeface?> _glyphFallbackCache = new();

  /// <summary>
  /// Copies only size, subpixel and edging; other font settings take their defaults.
  /// </summary>
  private static SKFont CloneFont(SKFont font, SKTypeface typeface) =>
      new SKFont(typeface, font.Size)
      {
        Subpixel = font.Subpixel,
        Edging = font.Edging,
      };

  /// <summary>
  /// The lambda exists only so the cloned font for a fallback run can be disposed inside an
  /// expression body.
  /// </summary>
  private static float MeasureRun(SKFont font, GlyphRun run) =>
      run.Typeface is null
          ? font.MeasureText(run.Text)
          : ((Func<float>)(() =>
          {
            using var rf = CloneFont(font, run.Typeface);
            return rf.MeasureText(run.Text);
          }))();

  /// <summary>
  /// Measures text like <see cref="SKFont.MeasureText(System.String, SKPaint)"/>, but runs drawn with fallback
  /// typefaces are measured with those typefaces, consistent with <see cref="DrawAlignedText"/>.
  /// </summary>
  private static float MeasureTextWithFallback(SKFont font, string text)
  {
    // A line wholly in the main font is measured directly; otherwise each run is measured with its
    // own typeface, matching how DrawAlignedText draws it.
    var runs = SplitByGlyphCoverage(font, text);
    if (runs.Count <= 1 && (runs.Count == 0 || runs[0].Typeface is null))
    {
      return font.MeasureText(text); /* main font only */
    }
    float total = 0f;
    foreach (var run in runs)
    {
      total += MeasureRun(font, run);
    }
    return total;
  }

  /// <summary>
  /// Wraps text: first on explicit line breaks, then on word boundaries within <paramref name="maxWidth"/>;
  /// words wider than the box are broken by characters.
  /// </summary>
  private static List<string> WrapText(string text, SKFont font, float maxWidth)
  {
    var lines = new List<string>();
    // A non-positive width returns the text as one unwrapped line, explicit line breaks included.
    if (maxWidth <= 0f)
    {
      lines.Add(text);
      return lines;
    }
    // CRLF is normalized to LF before splitting; each paragraph is wrapped separately.
    foreach (var para in text.Replace("\r\n", "\n").Split('\n'))
    {
      var tokens = SplitKeepSpaces(para);
      var cur = string.Empty;
      foreach (var token in tokens)
      {
        // Greedy fill: with width 100 and "aaa bbb" measuring 110, the tokens "aaa" and " " fit,
        // "bbb" does not, so the line "aaa" is emitted and "bbb" starts the next.
        var test = cur + token;
        if (MeasureTextWithFallback(font, test) <= maxWidth)
        {
          cur = test;
          continue;
        }
        // The finished line loses trailing spaces and the next line loses leading spaces, so
        // wrapped lines never start or end with blanks.
        if (!string.IsNullOrEmpty(cur))
        {
          lines.Add(cur.TrimEnd());
          cur = token.TrimStart();
          /* The new word alone is wider than the box: break it by characters. */
          if (MeasureTextWithFallback(font, cur) > maxWidth)
          {
            // A word wider than the box alone is broken by text elements; its last piece stays in
            // cur for further filling.
            cur = AppendCharacterWrap(lines, cur, font, maxWidth);
          }
        }
        else
        {
          cur = AppendCharacterWrap(lines, token.TrimStart(), font, maxWidth);
        }
      }
      // A paragraph that is empty keeps a blank line, while one containing only whitespace
      // produces no line.
      if (!string.IsNullOrWhiteSpace(cur))
      {
        lines.Add(cur.TrimEnd());
      }
      else if (para.Length == 0)
      {
        lines.Add(string.Empty); /* Blank line */
      }
    }
    return lines;
  }

  /// <summary>
  /// Breaks a word by text elements; full lines are added to <paramref name="lines"/>, the remainder is returned.
  /// </summary>
  private static string AppendCharacterWrap(List<string> lines, string word, SKFont font, float maxWidth)
  {
    // Greedy by text element; full lines go into lines and the unfinished tail is returned to the
    // caller.
    var cur = string.Empty;
    var enumerator = System.Globalization.StringInfo.GetTextElementEnumerator(word);
    while (enumerator.MoveNext())
    {
      var element = (string)enumerator.Current;
      var test = cur + element;
      if (MeasureTextWithFallback(font, test) <= maxWidth)
      {
        cur = test;
      }
      else
      {
        // An element wider than the box on its own still gets a line by itself rather than being
        // dropped.
        if (!string.IsNullOrEmpty(cur))
        {
          lines.Add(cur);
        }
        cur = element;
      }
    }
    return cur;
  }

  /// <summary>
  /// Splits a string into alternating runs of whitespace and non-whitespace, keeping the spaces.
  /// </summary>
  private static List<string> SplitKeepSpaces(string s)
  {
    var tokens = new List<string>();
    // An empty string yields one empty token, so WrapText still sees one token for an empty
    // paragraph.
    if (string.IsNullOrEmpty(s))
    {
      tokens.Add(string.Empty); return tokens;
    }
    var sb = new System.Text.StringBuilder();
    // Tokens alternate between whitespace and non-whitespace: "ab  cd" becomes "ab", "  " and
    // "cd".
    var firstSpace = char.IsWhiteSpace(s[0]);
    foreach (var ch in s)
    {
      var isSpace = char.IsWhiteSpace(ch);
      if (isSpace == firstSpace)
      {
        sb.Append(ch);
      }
      else
      {
        tokens.Add(sb.ToString());
        sb.Clear();
        sb.Append(ch);
        firstSpace = isSpace;
      }
    }
    if (sb.Length > 0)
    {
      tokens.Add(sb.ToString());
    }
    return tokens;
  }
}
