/*
 * Copies a fixed table of font files out of the app package into a cache folder, then turns family
 * plus bold/italic requests into extracted file paths or Skia typefaces. Initialize starts one
 * background task under _gate. That task runs ExtractAllAsync, which opens each face through
 * OpenAsync, copies it into the embedded-fonts folder when needed, and publishes a
 * family-to-face-to-path map into _resolvedPaths. GetFontFilePath, GetAllFontFilePaths and
 * GetTypeface go through EnsureReady, which blocks on that task, so they return null or empty
 * until Initialize has run with a non-blank directory. IsEmbedded, SupportsBold, SupportsItalic
 * and GetPostScriptName read only the static table and never wait.
 */
using GalriVio.Client.FileManagementLibrary.Enums;
using GalriVio.Client.FileManagementLibrary.Models.Fonts;
using SkiaSharp;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace GalriVio.Client.FileManagementLibrary.Helpers.Fonts;

/// <summary>
/// Uygulamaya gömülü (wwwroot/fonts) fontların tek kaynaklı çözücüsü.
///
/// <list type="bullet">
///   <item>Font dosyası çözümü tek kaynaktır (<see cref="GetFontFilePath"/>): dosya yolu ve
///         SKTypeface yükleyicisi aynı yolu kullanır.</item>
///   <item>Çıkarma <b>arka planda ve at-most-once</b>dir: uygulama açılışı bekletilmez.</item>
/// </list>
/// </summary>
public static class EmbeddedFontRegistry
{
    public const string PackageFolder = "fonts";

    /// <summary>
    /// Single lock guarding creation of _initTask, the contents of _resolvedPaths and _loggedKeys.
    /// </summary>
    private static readonly object _gate = new();
    /// <summary>
    /// The one extraction task: null until Initialize starts it, and never reset afterwards, so a
    /// faulted extraction stays faulted for the life of the process.
    /// </summary>
    private static Task? _initTask;
    /// <summary>
    /// Maps a family name, compared without regard to case, to a map from face key to absolute
    /// extracted path; only ExtractAllAsync fills it, and only with families that have at least one
    /// face on disk.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<FontFaceKey, string>> _resolvedPaths =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Yol denemelerinde kazanan örüntü; sonraki açılışlarda önce o denenir.</summary>
    private static string? _winningPattern;

    /// <summary>Paket içindeki font dosyası için denenen yol örüntüleri.</summary>
    private static readonly string[] _packagePathPatterns =
    [
        "wwwroot/fonts/{0}",
        "wwwroot\\fonts\\{0}",
        "fonts/{0}",
        "fonts\\{0}",
    ];

    // Gömülü font aileleri ve yüzleri.
    private static readonly EmbeddedFontFamily[] _families =
    [
        new EmbeddedFontFamily("Amatic SC",
        [
            new EmbeddedFontFace(FontFaceKey.Regular, "AmaticSC-Regular.ttf", "AmaticSC-Regular"),
            new EmbeddedFontFace(FontFaceKey.Bold, "AmaticSC-Bold.ttf", "AmaticSC-Bold"),
        ]),
        new EmbeddedFontFamily("Bad Script",
        [
            new EmbeddedFontFace(FontFaceKey.Regular, "BadScript-Regular.ttf", "BadScript-Regular"),
        ]),
        new EmbeddedFontFamily("Great Vibes",
        [
            new EmbeddedFontFace(FontFaceKey.Regular, "GreatVibes-Regular.ttf", "GreatVibes-Regular"),
        ]),
        new EmbeddedFontFamily("Monomakh",
        [
            new EmbeddedFontFace(FontFaceKey.Regular, "Monomakh-Regular.ttf", "Monomakh-Regular"),
        ]),
        new EmbeddedFontFamily("Montserrat",
        [
            new EmbeddedFontFace(FontFaceKey.Regular, "Montserrat-Regular.ttf", "Montserrat-Regular"),
            new EmbeddedFontFace(FontFaceKey.Bold, "Montserrat-Bold.ttf", "Montserrat-Bold"),
            new EmbeddedFontFace(FontFaceKey.Italic, "Montserrat-Italic.ttf", "Montserrat-Italic"),
            new EmbeddedFontFace(FontFaceKey.BoldItalic, "Montserrat-BoldItalic.ttf", "Montserrat-BoldItalic"),
        ]),
        new EmbeddedFontFamily("Oi",
        [
            new EmbeddedFontFace(FontFaceKey.Regular, "Oi-Regular.ttf", "Oi-Regular"),
        ]),
        new EmbeddedFontFamily("Orelega One",
        [
            new EmbeddedFontFace(FontFaceKey.Regular, "OrelegaOne-Regular.ttf", "OrelegaOne-Regular"),
        ]),
        new EmbeddedFontFamily("Oswald",
        [
            new EmbeddedFontFace(FontFaceKey.Regular, "Oswald-Regular.ttf", "Oswald-Regular"),
            new EmbeddedFontFace(FontFaceKey.Bold, "Oswald-Bold.ttf", "Oswald-Bold"),
        ]),
        new EmbeddedFontFamily("Playfair Display",
        [
            new EmbeddedFontFace(FontFaceKey.Regular, "PlayfairDisplay-Regular.ttf", "PlayfairDisplayRoman-Regular"),
            new EmbeddedFontFace(FontFaceKey.Bold, "PlayfairDisplay-Bold.ttf", "PlayfairDisplayRoman-Bold"),
            new EmbeddedFontFace(FontFaceKey.Italic, "PlayfairDisplay-Italic.ttf", "PlayfairDisplayItalic-Italic"),
            new EmbeddedFontFace(FontFaceKey.BoldItalic, "PlayfairDisplay-BoldItalic.ttf", "PlayfairDisplayItalic-BoldItalic"),
        ]),
        new EmbeddedFontFamily("Yeseva One",
        [
            new EmbeddedFontFace(FontFaceKey.Regular, "YesevaOne-Regular.ttf", "YesevaOne-Regular"),
        ]),
    ];

    /// <summary>
    /// Exposes the static table itself through a read-only list view.
    /// </summary>
    public static IReadOnlyList<EmbeddedFontFamily> Families => _families;
    /// <summary>
    /// Built once at type initialization, in the same order as the family table.
    /// </summary>
    public static IReadOnlyList<string> FamilyNames { get; } =
        _families.Select(f => f.Family).ToArray();

    /// <summary>
    /// Çıkarma denemesi başarıyla tamamlandı. Başarısız çıkarmada false kalır;
    /// denemenin bitip bitmediği için <see cref="IsExtractionSettled"/> kullanılır.
    /// </summary>
    public static bool IsReady => _initTask is { IsCompletedSuccessfully: true };

    /// <summary>
    /// Çıkarma denemesi bitti mi (başarılı veya başarısız). Engellemez.
    /// </summary>
    public static bool IsExtractionSettled => _initTask is { IsCompleted: true };

    /// <summary>
    /// Çıkarmayı arka planda başlatır (at-most-once — yeniden çağırmak yeni iş yapmaz).
    /// </summary>
    public static void Initialize(Func<string, Task<Stream?>> openPackageFile, string cacheDirectory)
    {
        // A null opener throws at once, but a blank cacheDirectory returns silently without
        // starting anything, which leaves IsReady false and every path lookup returning null.
        ArgumentNullException.ThrowIfNull(openPackageFile);
        if (string.IsNullOrWhiteSpace(cacheDirectory))
        {
            return;
        }

        // Check and set happen under the lock, so two concurrent calls cannot both see null and
        // start two tasks.
        lock (_gate)
        {
            if (_initTask is not null)
            {
                return;
            }

            // Task.Run keeps the caller from waiting; an exception escaping ExtractAllAsync, such
            // as one from creating the directory, faults this task instead of reaching the caller.
            _initTask = Task.Run(() => ExtractAllAsync(openPackageFile, cacheDirectory));
        }
    }

    /// <summary>
    /// Başlatılmış çıkarmanın bitmesini bekler; başlatılmamış veya başarısızsa false.
    /// </summary>
    private static bool EnsureReady()
    {
        // Reads the field once into a local so every check below looks at the same task.
        var task = _initTask;
        if (task is null)
        {
            return false;
        }
        if (task.IsCompletedSuccessfully)
        {
            return true;
        }
        // A task that already failed or was cancelled returns false without rethrowing.
        if (task.IsFaulted || task.IsCanceled)
        {
            return false;
        }

        try
        {
            // Blocks the calling thread until every face has been processed.
            task.GetAwaiter().GetResult();
        }
        catch
        {
            // The task's exception is swallowed; the caller learns only that no paths are
            // available.
            return false;
        }

        return true;
    }

    // ------------------------------------------------------------------
    // Arka plan çıkarma (at-most-once)
    // ------------------------------------------------------------------
    private static async Task ExtractAllAsync(Func<string, Task<Stream?>> openPackageFile, string cacheDirectory)
    {
        // Files go into an embedded-fonts subfolder of the given cache directory, passed through
        // FileHelper.ResolvePath.
        var dir = FileHelper.ResolvePath(Path.Combine(cacheDirectory, "embedded-fonts"));
        Directory.CreateDirectory(dir);

        // Filled as a local first so readers holding _gate never see a half-built _resolvedPaths.
        var map = new Dictionary<string, Dictionary<FontFaceKey, string>>(StringComparer.OrdinalIgnoreCase);
        foreach (var family in _families)
        {
            var faces = new Dictionary<FontFaceKey, string>();
            foreach (var face in family.Faces)
            {
                var target = Path.Combine(dir, face.FileName);
                try
                {
                    // OpenAsync returns null when no path pattern yields a stream; such a face is
                    // skipped and stays absent from the map.
                    using (var source = await OpenAsync(openPackageFile, face.FileName).ConfigureAwait(false))
                    {
                        if (source == null)
                        {
                            continue;
                        }

                        // Önbellekteki dosya paket dosyasıyla aynı uzunluktaysa yeniden yazılmaz.
                        var srcLength = source.CanSeek ? source.Length : -1;
                        // Copies when the source length is unknown (a non-seekable stream gives
                        // -1), zero, or different from the cached file. For example, a 120000-byte
                        // package file over a cached 120000-byte file is left alone, while a
                        // missing cache file (-1) forces a copy. Only length is compared, not
                        // content.
                        if (srcLength <= 0 || ExtractedLength(target) != srcLength)
                        {
                            // FileMode.Create truncates any existing file, and FileShare.None
                            // keeps other openers out during the write.
                            using (var dst = FileHelper.Open(target, FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                await source.CopyToAsync(dst).ConfigureAwait(false);
                            }
                        }
                    }

                    // The face is recorded only if the file exists afterwards, which also covers a
                    // cached copy kept by the length check.
                    if (FileHelper.Exists(target))
                    {
                        faces[face.Key] = FileHelper.ResolvePath(target);
                    }
                }
                catch (Exception e)
                {
                    // A failure on one face is logged and ignored, so the remaining faces and
                    // families still extract.
                    Log(e.ToString());
                }
            }

            // Families with no extracted face are left out entirely, not stored as empty maps.
            if (faces.Count > 0)
            {
                map[family.Family] = faces;
            }
        }

        // Replaces the shared map wholesale under the lock.
        lock (_gate)
        {
            _resolvedPaths.Clear();
            foreach (var kvp in map)
            {
                _resolvedPaths[kvp.Key] = kvp.Value;
            }
        }

        // Counts are for the log only; with every face present the table gives 18/18.
        var total = map.Values.Sum(v => v.Count);
        var expected = _families.Sum(f => f.Faces.Count);
        Log($"GÖMÜLÜ YÜZ: {total}/{expected}");
        foreach (var fam in _families)
        {
            // Logs each family that is missing some or all of its faces; got is null when the
            // whole family is absent, hence the ?? 0.
            if (!map.TryGetValue(fam.Family, out var got) || got.Count != fam.Faces.Count)
            {
                var gotCount = got?.Count;
                Log($"GÖMÜLÜ FAMILY EKSIK '{fam.Family}': {gotCount ?? 0}/{fam.Faces.Count}");
            }
        }
    }

    /// <summary>
    /// Tanı logu; yalnız DEBUG veya DEVICELOG derlemelerinde çağrılır.
    /// </summary>
    [Conditional("DEBUG")]
    [Conditional("DEVICELOG")]
    private static void Log(string message)
    {
        Trace.WriteLine("[FONT] " + message);
    }

    /// <summary>
    /// Her çözüm anahtarı için tanı yalnız bir kez loglanır.
    /// </summary>
    private static readonly HashSet<string> _loggedKeys = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Adding the key and logging both happen under _gate, so each family/bold/italic combination
    /// is logged once per process; the set grows by one entry per distinct combination asked for.
    /// </summary>
    private static void LogResolutionOnce(string key, string outcome)
    {
        lock (_gate)
        {
            if (_loggedKeys.Add(key))
            {
                Log(outcome);
            }
        }
    }

    /// <summary>Önbellekteki yolun uzunluğu — yoksa/okunamazsa -1.</summary>
    private static long ExtractedLength(string path)
    {
        // Opens the file only to read its length; any IO error maps to -1, which never equals a
        // positive source length and so forces a rewrite.
        try
        {
            if (!FileHelper.Exists(path))
            {
                return -1;
            }

            using var fs = FileHelper.OpenRead(path);
            return fs.Length;
        }
        catch
        {
            return -1;
        }
    }

    /// <summary>
    /// Paket dosyasını bilinen yol örüntüleriyle açar. İlk başarılı örüntü kazanır
    /// (<see cref="_winningPattern"/>) ve sonraki açılışlarda önce o denenir.
    /// </summary>
    private static async Task<Stream?> OpenAsync(Func<string, Task<Stream?>> opener, string fileName)
    {
        // The remembered pattern is tried first. For example, if the third pattern opened the
        // first face, later faces try it before the other three.
        var known = Volatile.Read(ref _winningPattern);
        if (known != null)
        {
            try
            {
                // Failures on the remembered pattern are swallowed without logging and fall
                // through to the full list.
                var hit = await opener(string.Format(known, fileName)).ConfigureAwait(false);
                if (hit != null)
                {
                    return hit;
                }
            }
            catch (Exception)
            {
            }
        }

        foreach (var pattern in _packagePathPatterns)
        {
            // Skips the pattern already tried above so it is not opened twice.
            if (known != null && pattern == known)
            {
                continue;
            }

            var fullPath = string.Format(pattern, fileName);
            try
            {
                var result = await opener(fullPath).ConfigureAwait(false);
                if (result != null)
                {
                    // Only a pattern that returns a stream is remembered; patterns that throw are
                    // logged and the loop moves on.
                    Volatile.Write(ref _winningPattern, pattern);
                    return result;
                }
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
            }
        }

        // Null means every pattern returned null or threw.
        return null;
    }

    /// <summary>Verilen ailenin gömülü olup olmadığı (çıkarım gerektirmez).</summary>
    public static bool IsEmbedded(string fontFamily)
    {
        // Uses only the static table, so it gives the same answer before, during or without
        // extraction; names are compared without regard to case.
        if (string.IsNullOrWhiteSpace(fontFamily))
        {
            return false;
        }

        return _families.Any(f => string.Equals(f.Family, fontFamily, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Gömülü ailenin Bold yüzü var mı.</summary>
    public static bool SupportsBold(string fontFamily)
        => HasFace(fontFamily, FontFaceKey.Bold);

    /// <summary>Gömülü ailenin İtalik yüzü var mı.</summary>
    public static bool SupportsItalic(string fontFamily)
        => HasFace(fontFamily, FontFaceKey.Italic);

    /// <summary>Yüz varlığı (<see cref="SupportsBold"/>/<see cref="SupportsItalic"/> temeli).</summary>
    private static bool HasFace(string fontFamily, FontFaceKey key)
    {
        if (string.IsNullOrWhiteSpace(fontFamily))
        {
            return false;
        }

        var family = _families.FirstOrDefault(
            f => string.Equals(f.Family, fontFamily, StringComparison.OrdinalIgnoreCase));
        // True only if the family lists that exact face; the Regular fallback used by ResolveFace
        // does not count here.
        return family != null && family.Faces.Any(x => x.Key == key);
    }

    // ------------------------------------------------------------------
    // Dosya yolu üzerinden çözüm (GetFontFilePath)
    // ------------------------------------------------------------------

    /// <summary>
    /// İstenen (aile + Bold/İtalik) yüz için gömülü dosyanın mutlak yolu. null = gömülü değil,
    /// çıkarma başlatılmadı/başarısız <b>veya</b> dosya bulunamadı; çağırıcı sistem fontuna düşer.
    /// Başlatılmış çıkarma sürüyorsa bitmesi beklenir.
    /// </summary>
    public static string? GetFontFilePath(string fontFamily, bool bold, bool italic)
    {
        // IsEmbedded runs first, so names outside the table return without waiting; EnsureReady
        // may then block until extraction ends.
        if (!IsEmbedded(fontFamily) || !EnsureReady())
        {
            return null;
        }

        Dictionary<FontFaceKey, string>? faces;
        lock (_gate)
        {
            // An embedded family that had no face extracted is missing here and yields null.
            if (!_resolvedPaths.TryGetValue(fontFamily, out faces))
            {
                return null;
            }
        }

        // The face is chosen from the static table, not from the extracted files. If the chosen
        // face's file was not extracted, the result is null; the next face in the fallback chain
        // is not tried.
        var face = ResolveFace(fontFamily, bold, italic);
        if (face is null)
        {
            return null;
        }

        // Checks the disk again, so a cached file removed after extraction yields null.
        var found = faces.TryGetValue(face.Key, out var acValue) && FileHelper.Exists(acValue);

        // The key includes both flags, for example Oswald|True|False, so each combination is
        // logged separately.
        var logKey = $"{fontFamily}|{bold}|{italic}";
        if (found)
        {
            // Marks a Regular fallback for a styled request; for example, Oi asked for bold has
            // only a Regular face.
            var note = face.Key == FontFaceKey.Regular && (bold || italic) ? " (istenen stil yok, en yakinina dusuldu)" : "";
            LogResolutionOnce(logKey, $"'{fontFamily}' bold={bold} italic={italic} -> GOMULU {face.FileName}{note}");
        }
        else
        {
            LogResolutionOnce(logKey, $"'{fontFamily}' bold={bold} italic={italic} -> gomulu dosya BULUNAMADI ({face.FileName}) — sistem fontuna dusulecek");
        }

        return found ? acValue : null;
    }

    /// <summary>İstenen (aile + Bold/İtalik) yüzün PostScript adı.</summary>
    public static string? GetPostScriptName(string fontFamily, bool bold, bool italic)
        => ResolveFace(fontFamily, bold, italic)?.PostScriptName;

    /// <summary>
    /// Çıkarılmış tüm gömülü font dosyalarının benzersiz mutlak yolları; çıkarma başlatılmamış
    /// veya başarısızsa boş.
    /// </summary>
    public static IReadOnlyList<string> GetAllFontFilePaths()
    {
        if (!EnsureReady())
        {
            return Array.Empty<string>();
        }

        lock (_gate)
        {
            // Flattens every family's face paths and drops duplicates, comparing without regard to
            // case.
            return _resolvedPaths.Values.SelectMany(f => f.Values).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        }
    }

    /// <summary>
    /// Walks FallbackChain in order over the family's table entries. For example, Oswald asked for
    /// bold and italic has no BoldItalic, so it gets Bold. Every family in the table lists Regular,
    /// so null comes back only for a blank or unknown family.
    /// </summary>
    private static EmbeddedFontFace? ResolveFace(string fontFamily, bool bold, bool italic)
    {
        if (string.IsNullOrWhiteSpace(fontFamily))
        {
            return null;
        }

        var family = _families.FirstOrDefault(
            f => string.Equals(f.Family, fontFamily, StringComparison.OrdinalIgnoreCase));

        // İstenen yüz yoksa aynı ailenin en yakın gömülü yüzüne düşülür (bkz. FallbackChain).
        if (family is null)
        {
            return null;
        }

        foreach (var key in FallbackChain(bold, italic))
        {
            var face = family.Faces.FirstOrDefault(x => x.Key == key);
            if (face is not null)
            {
                return face;
            }
        }

        return null;
    }

    /// <summary>Skia typeface doğrudan gömülü dosyanın mutlak yolundan yüklenir.</summary>
    public static SKTypeface? GetTypeface(string fontFamily, bool bold, bool italic)
    {
        // Shares path resolution, including the wait for extraction, with GetFontFilePath; a null
        // path means no typeface is created.
        var path = GetFontFilePath(fontFamily, bold, italic);
        if (path is null)
        {
            return null;
        }

        try
        {
            // Loads the typeface straight from the extracted file; any exception from Skia becomes
            // null.
            return SKFontManager.Default.CreateTypeface(path);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Yields keys from most to least specific and always ends with Regular. Bold alone gives Bold,
    /// Regular; bold plus italic gives BoldItalic, Bold, Italic, Regular; neither gives only
    /// Regular.
    /// </summary>
    private static IEnumerable<FontFaceKey> FallbackChain(bool bold, bool italic)
    {
        if (bold && italic)
        {
            yield return FontFaceKey.BoldItalic;
            yield return FontFaceKey.Bold;
            yield return FontFaceKey.Italic;
        }
        else if (bold)
        {
            yield return FontFaceKey.Bold;
        }
        else if (italic)
        {
            yield return FontFaceKey.Italic;
        }

        yield return FontFaceKey.Regular;
    }
}
