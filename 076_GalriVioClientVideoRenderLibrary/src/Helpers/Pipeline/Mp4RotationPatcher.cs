/*
 * Rotates an MP4 without re-encoding by copying the file and overwriting the display matrix in the
 * tkhd box of each video track. TryWriteRotatedCopy normalizes the angle, copies the file and
 * hands the opened copy to Patch, deleting the copy on failure. Patch walks the children of moov,
 * FindBox and ReadBoxHeader scan boxes inside bounds, and IsVideoTrack keeps audio tracks
 * untouched.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;
using GalriVio.Client.FileManagementLibrary.Helpers;

namespace GalriVio.Client.VideoRenderLibrary.UI.MAUI.Helpers.Pipeline;

/// <summary>Videonun tkhd görüntü matrisini byte yamasıyla değiştirerek döndürür.</summary>
internal static class Mp4RotationPatcher
{
    /// <summary>
    /// Girdinin kopyasını verilen açıya göre yamalanmış görüntü matrisiyle yazar.
    /// Açı 90'ın katı değilse ya da yama başarısız olursa kopya silinir ve false döner.
    /// </summary>
    public static bool TryWriteRotatedCopy(string inputPath, string outputPath, int degrees, out string reason)
    {
        reason = null;
        // Maps any int into 0..359, for example -90 becomes ((-90 % 360) + 360) % 360 = 270, and
        // 450 becomes 90.
        degrees = ((degrees % 360) + 360) % 360;
        if (degrees % 90 != 0) { reason = $"aci {degrees}"; return false; }

        FileHelper.Copy(inputPath, outputPath, overwrite: true);
        var ok = false;
        try
        {
            using (var fs = FileHelper.Open(outputPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                ok = Patch(fs, degrees, out reason);
            }
            return ok;
        }
        finally
        {
            // ok stays false when Patch returns false or throws, so the copy is deleted; a delete
            // error is swallowed so the false result or the original exception reaches the caller.
            if (!ok) { try { FileHelper.Delete(outputPath); } catch { /* temizlik */ } }
        }
    }

    private static bool Patch(Stream fs, int degrees, out string reason)
    {
        reason = null;
        if (!FindBox(fs, 0, fs.Length, "moov", out var moovPos, out var moovEnd)) { reason = "moov yok"; return false; }
        var patched = 0;
        // Visits only the direct children of moov, and the loop stops at the first header that
        // does not fit inside moov.
        for (long p = moovPos; p < moovEnd && ReadBoxHeader(fs, p, moovEnd, out var type, out var pay, out var end); p = end)
        {
            if (type == "trak" && IsVideoTrack(fs, pay, end) && FindBox(fs, pay, end, "tkhd", out var thPos, out var thEnd))
            {
                // tkhd içinde 36-baytlık display matrisi: 16.16 birimler + 2.30 homojen sütun
                fs.Position = thPos;
                var ver = fs.ReadByte();
                // Offset of the matrix after the version and flags, times, track id, reserved,
                // duration, reserved, layer, group and volume fields: 40 bytes for version 0 with
                // 32-bit times, and 52 for version 1 with 64-bit times.
                var mpos = thPos + (ver == 1 ? 52 : 40);
                if (mpos + 36 > thEnd) { reason = "tkhd kisa"; return false; }
                fs.Position = mpos;
                fs.Write(Matrix(degrees));
                patched++;
            }
        }
        // A moov with no trak whose handler is vide fails here, and the caller then deletes the
        // copy.
        if (patched == 0) { reason = "video izi yok"; return false; }
        fs.Flush();
        return true;
    }

    private static byte[] Matrix(int degrees)
    {
        // The entries are 16.16 fixed point, so 65536 is 1.0; at 90 degrees a=0, b=1, c=-1, d=0.
        // Only 0 reaches the identity default, because the caller passes only multiples of 90 in
        // 0..270.
        var (a, b, c, d) = degrees switch
        {
            90 => (0, 65536, -65536, 0),
            180 => (-65536, 0, 0, -65536),
            270 => (0, -65536, 65536, 0),
            _ => (65536, 0, 0, 65536)
        };
        // Row-major order a b u c d v x y w, with zero translation and w = 1 << 30, which is 1.0
        // in 2.30 format.
        var v = new[] { a, b, 0, c, d, 0, 0, 0, 1 << 30 };
        var buf = new byte[36];
        for (var i = 0; i < 9; i++) BinaryPrimitives.WriteInt32BigEndian(buf.AsSpan(i * 4), v[i]);
        return buf;
    }

    /// <summary>trak'in mdia>hdlr'si "vide" mı (ses izine dokunma).</summary>
    private static bool IsVideoTrack(Stream fs, long start, long end)
    {
        if (!FindBox(fs, start, end, "mdia", out var mp, out var me)) return false;
        if (!FindBox(fs, mp, me, "hdlr", out var hp, out var he)) return false;
        if (hp + 12 > he) return false;
        fs.Position = hp + 8; // handler_type sürüm(1)+bayraklar(3)+pre_defined(4) sonrası
        var t = new byte[4];
        return fs.Read(t, 0, 4) == 4 && Encoding.ASCII.GetString(t) == "vide";
    }

    /// <summary>start..end içinde wanted kutusunu bulur; payload başlangıcı ve kutu sonu döner.</summary>
    private static bool FindBox(Stream fs, long start, long end, string wanted, out long payload, out long boxEnd)
    {
        for (var p = start; p < end && ReadBoxHeader(fs, p, end, out var type, out payload, out boxEnd); p = boxEnd)
        {
            if (type == wanted) return true;
        }
        payload = boxEnd = 0;
        return false;
    }

    private static bool ReadBoxHeader(Stream fs, long pos, long limit, out string type, out long payload, out long end)
    {
        type = ""; payload = end = 0;
        if (pos + 8 > limit) return false;
        var h = new byte[16];
        fs.Position = pos;
        if (fs.Read(h, 0, 8) != 8) return false;
        long size = BinaryPrimitives.ReadUInt32BigEndian(h);
        type = Encoding.ASCII.GetString(h, 4, 4);
        var hdr = 8L;
        // A size of 1 means a 64-bit size follows the type, making the header 16 bytes; a size of
        // 0 means the box runs to the limit.
        if (size == 1)
        {
            if (fs.Read(h, 8, 8) != 8) return false;
            size = (long)BinaryPrimitives.ReadUInt64BigEndian(h.AsSpan(8));
            hdr = 16;
        }
        else if (size == 0) size = limit - pos;
        // Rejects a size smaller than its header or one that runs past the limit, and this also
        // ends the scanning loops of the callers.
        if (size < hdr || pos + size > limit) return false;
        payload = pos + hdr; end = pos + size;
        return true;
    }
}
