using System.IO;
using System.Text;
using GalriVio.Client.FileManagementLibrary.Helpers;

namespace GalriVio.Client.VideoProcessorLibrary.Helpers;

/// <summary>
/// Bir dosyanın gerçekte bir video kapsayıcısı olup olmadığını
/// magic byte imzasıyla doğrular.
/// </summary>
public static class VideoContentValidator
{
    /// <summary>Doğrulama kararı.</summary>
    public enum Verdict
    {
        /// <summary>Geçerli video kapsayıcısı.</summary>
        Valid,

        /// <summary>Dosya aslında bir görsel.</summary>
        Image,

        /// <summary>ftyp başlığı var ama moov kutusu bulunamadı.</summary>
        Incomplete,

        /// <summary>İmza tanınmadı ya da dosya okunamadı.</summary>
        Unknown,
    }

    /// <summary>
    /// Doğrulamanın kararı ve kısa açıklaması.
    /// <see cref="Verdict.Unknown"/> kararında <see cref="IsRejected"/> false döner.
    /// </summary>
    public readonly record struct Result(Verdict Verdict, string? Detail)
    {
        /// <summary>Bu dosya/akış video olarak kabul edilmemelidir.</summary>
        public bool IsRejected => Verdict is Verdict.Image or Verdict.Incomplete;
    }

    // Hareketli fotoğraflarda gömülü video imzası aranacak en fazla bayt sayısı.
    private const int MotionPhotoScanLimit = 64 * 1024 * 1024;

    /// <summary>
    /// A null, empty or missing path gives Unknown, which is not a rejection; read exceptions are
    /// also turned into Unknown, so this never throws.
    /// </summary>
    public static Result Check(string? path)
    {
        if (string.IsNullOrEmpty(path) || !FileHelper.Exists(path))
            return new Result(Verdict.Unknown, "file missing");

        try
        {
            using var stream = GalriVio.Client.FileManagementLibrary.Helpers.FileHelper.OpenRead(path);
            return Check(stream);
        }
        catch (Exception ex)
        {
            return new Result(Verdict.Unknown, $"read error: {ex.GetType().Name}");
        }
    }

    /// <summary>Bir bayt akışının içeriğini doğrular.</summary>
    public static Result Check(Stream stream)
    {
        // At least 12 bytes are needed because the ftyp brand check reads bytes 8 to 11.
        var head = new byte[32];
        // Reads in a loop because one Stream.Read may return fewer bytes than asked.
        var read = ReadAtLeast(stream, head, 0);
        if (read < 12)
            return new Result(Verdict.Unknown, "too short");

        // Image signatures are tested before ftyp; JPEG is the only image that can still come out
        // Valid.
        var image = DetectImage(head, read);
        if (image is not null)
        {
            // JPEG içinde gömülü video varsa (hareketli fotoğraf) geçerli sayılır.
            if (image == "JPEG" && ContainsEmbeddedVideo(stream))
                return new Result(Verdict.Valid, "motion photo");

            return new Result(Verdict.Image, image);
        }

        // HEIF and AVIF images also start with an ftyp box, so their brands must be caught before
        // the generic ftyp branch treats them as video.
        if (Ascii(head, 4, 4) == "ftyp"
            && Ascii(head, 8, 4) is "heic" or "heix" or "hevc" or "heim" or "heis" or "avif" or "avis" or "mif1" or "msf1")
        {
            var brand = Ascii(head, 8, 4);
            return new Result(Verdict.Image, brand == "avif" || brand == "avis" ? "AVIF" : "HEIC");
        }

        if (Ascii(head, 4, 4) == "ftyp")
        {
            // A stream that cannot seek cannot be rewound to walk its boxes, so no verdict is given.
            if (!stream.CanSeek)
                return new Result(Verdict.Unknown, "not seekable");

            // moov kutusu olmayan MP4/MOV oynatılamaz, geçerli sayılmaz.
            if (!HasMoov(stream))
                return new Result(Verdict.Incomplete, "no moov box");

            return new Result(Verdict.Valid, null);
        }
        return new Result(Verdict.Unknown, null);
    }

    private static string? DetectImage(byte[] h, int n)
    {
        // Only the first four bytes are tested, except WebP, which also reads bytes 8 to 11; the
        // head always holds at least 12.
        if (h[0] == 0xFF && h[1] == 0xD8 && h[2] == 0xFF) return "JPEG";
        if (h[0] == 0x89 && h[1] == 0x50 && h[2] == 0x4E && h[3] == 0x47) return "PNG";
        if (Ascii(h, 0, 4) == "GIF8") return "GIF";
        if (Ascii(h, 0, 4) == "RIFF" && Ascii(h, 8, 4) == "WEBP") return "WebP";
        if (h[0] == 0x42 && h[1] == 0x4D) return "BMP";
        if ((h[0] == 0x49 && h[1] == 0x49 && h[2] == 0x2A && h[3] == 0x00)
            || (h[0] == 0x4D && h[1] == 0x4D && h[2] == 0x00 && h[3] == 0x2A)) return "TIFF";
        return null;
    }

    /// <summary>
    /// Üst seviye kutuları sırayla gezer ve bir moov kutusu bulunup bulunmadığını döndürür.
    /// </summary>
    private static bool HasMoov(Stream stream)
    {
        long pos = 0;
        // Check passes only seekable streams here, so the walk is bounded by the stream length.
        var end = stream.Length;
        var boxHead = new byte[16];

        while (pos + 8 <= end)
        {
            // The walk restarts at offset 0, the ftyp box already read into head, and seeks each
            // time because reading the header moved the position.
            stream.Seek(pos, SeekOrigin.Begin);
            if (ReadAtLeast(stream, boxHead, 0, 8) < 8)
                return false;

            // A big-endian 32-bit size: bytes 00 00 00 20 give 32, so the next box starts at pos +
            // 32.
            long size = ((long)boxHead[0] << 24) | ((long)boxHead[1] << 16) | ((long)boxHead[2] << 8) | boxHead[3];
            var type = Ascii(boxHead, 4, 4);

            if (type == "moov")
                return true;

            if (size == 1)
            {
                // 64-bit genişletilmiş boyut takip eder.
                if (ReadAtLeast(stream, boxHead, 8, 8) < 8)
                    return false;

                size = 0;
                for (var i = 8; i < 16; i++)
                    size = (size << 8) | boxHead[i];
            }
            else if (size == 0)
            {
                // Kutu dosyanın sonuna kadar uzanıyor; moov bulunamadı.
                return false;
            }

            // A size under 8 would not move past the header and would loop forever; a 64-bit size
            // with its top bit set becomes negative and also stops here.
            if (size < 8)
            {
                // Geçersiz boyut; güvenle ilerlenemez.
                return false;
            }

            pos += size;
        }

        return false;
    }

    /// <summary>
    /// Hareketli fotoğraf: JPEG içinde gömülü bir MP4 (ftyp) imzası arar.
    /// </summary>
    private static bool ContainsEmbeddedVideo(Stream stream)
    {
        if (!stream.CanSeek)
            return false;

        stream.Seek(0, SeekOrigin.Begin);
        // At most 64 MiB is scanned, or the stream length if smaller.
        var limit = Math.Min(stream.Length, MotionPhotoScanLimit);
        var buffer = new byte[64 * 1024];
        long scanned = 0;
        var ftyp = Encoding.ASCII.GetBytes("ftyp");
        var carry = 0;
        while (scanned < limit)
        {
            var n = stream.Read(buffer, carry, buffer.Length - carry);
            if (n <= 0)
                break;

            var total = carry + n;
            // The i + 4 <= total bound keeps buffer[i + 3] inside the bytes actually read.
            for (var i = 0; i + ftyp.Length <= total; i++)
            {
                if (buffer[i] == ftyp[0] && buffer[i + 1] == ftyp[1] && buffer[i + 2] == ftyp[2] && buffer[i + 3] == ftyp[3])
                    return true;
            }

            // Parça sınırına denk gelen imzayı kaçırmamak için son baytlar
            // bir sonraki parçanın başına taşınır.
            carry = Math.Min(ftyp.Length - 1, total);
            // With a 4-byte signature the carry is 3 bytes, so "fty" at a chunk end plus "p" in
            // the next chunk still matches.
            Array.Copy(buffer, total - carry, buffer, 0, carry);
            // Only newly read bytes count toward the limit; carried bytes are not counted again.
            scanned += n;
        }

        return false;
    }

    /// <summary><c>count</c> bayt okunana ya da akış bitene kadar okur; okunan bayt sayısını döndürür.</summary>
    private static int ReadAtLeast(Stream s, byte[] buffer, int offset, int count = -1)
    {
        // A negative count means filling the buffer from offset to its end.
        if (count < 0)
            count = buffer.Length - offset;

        var total = 0;
        while (total < count)
        {
            var n = s.Read(buffer, offset + total, count - total);
            if (n <= 0)
                break;
            total += n;
        }
        return total;
    }

    /// <summary>
    /// Bytes above 0x7F decode as '?', so they can never match a tag.
    /// </summary>
    private static string Ascii(byte[] b, int offset, int count)
        => Encoding.ASCII.GetString(b, offset, count);
}
