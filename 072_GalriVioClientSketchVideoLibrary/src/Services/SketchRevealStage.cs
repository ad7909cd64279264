using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SketchVideoLibrary.Helpers;
using Microsoft.Extensions.Logging;

namespace GalriVio.Client.SketchVideoLibrary.UI.MAUI.Services;

/// <summary>
/// Misafir ekranındaki eskiz sahnesi: ham foto → çizgiler animasyonu → final video.
/// İki kapı: <c>sketchvideo.share</c> = «paylaş» ve <c>sketchvideo.playFullscreen</c>
/// = «tam ekran oynatma»; sahne ikisi birden açıkken açılır. <see cref="State"/> +
/// <see cref="Changed"/> overlay tarafından dinlenir. <see cref="Begin"/> gelmezse açılış
/// karartması <see cref="BeginTimeout"/> sonra kendi kapanır.
/// </summary>
public sealed class SketchRevealStage
{
    /// <summary>120 sn — Begin bu sürede gelmezse hazırlıktaki sahne kapanır.</summary>
    public static readonly TimeSpan BeginTimeout = TimeSpan.FromSeconds(120);

    /// <summary>Sahnenin birim genişliği.</summary>
    public const double UnitWidth = 101.6;

    BlazorMediaHelperService media;
    ISettingsService settings;
    ILogger<SketchRevealStage> log;

    public SketchRevealStage(
        BlazorMediaHelperService media,
        ISettingsService settings,
        ILogger<SketchRevealStage>? log = null)
    {
        this.media = media;
        this.settings = settings;
        // The logger may be null; every use goes through ?., so a missing logger only silences
        // logging.
        this.log = log!;
    }

    /// <summary>Sunucuya video yükleme (paylaş) kapısı (varsayılan kapalı).</summary>
    public bool IsShareVideoEnabled => settings.GetValue<bool?>("sketchvideo.share") ?? false;

    /// <summary>Tam ekran oynatma kapısı (varsayılan açık).</summary>
    public bool IsFullscreenEnabled => settings.GetValue<bool?>("sketchvideo.playFullscreen") ?? true;

    /// <summary>«Paylaş» (<c>IsShareVideoEnabled</c>) VE «tam ekran oynatma» (<c>IsFullscreenEnabled</c>) birlikte — ikisi de açıkken sahne açılır.</summary>
    public bool IsStageEnabled => IsShareVideoEnabled && IsFullscreenEnabled;

    readonly object _gate = new();
    SketchStageState _state = SketchStageState.Hidden;
    int _begunSession;

    public SketchStageState State { get { lock (_gate) return _state; } }
    public event Action<SketchStageState>? Changed;

    /// <summary>
    /// Açılış karartması: sahneyi hazırlık aşamasında açar. <see cref="Begin"/> bu oturum için
    /// <see cref="BeginTimeout"/> içinde gelmezse sahne kendi kapanır.
    /// </summary>
    public void Open(int sessionLocalId, string? capturePhotoPath = null)
    {
        // Id 0 is the Hidden state's id, so only positive ids can open the stage. Without a
        // subscribed listener nothing opens.
        if (!IsStageEnabled || sessionLocalId <= 0 || Changed is null) return;
        lock (_gate)
        {
            if (_state.Phase != SketchStagePhase.Hidden && _state.SessionLocalId == sessionLocalId)
                return; // zaten açık
            // Once Begin ran for this id, a repeated Open is ignored, even after End; the stage
            // never drops back to Preparing for it.
            if (_begunSession == sessionLocalId)
                return; // sahne bu oturumda zaten başladı — tekrar açma
        }
        var photo = RegisterPhoto(capturePhotoPath);
        Set(new SketchStageState(SketchStagePhase.Preparing, sessionLocalId,
            photo, UnitWidth, UnitWidth * 1.5, Array.Empty<SketchStageStroke>(), null));
        var lg = log;
        lg?.LogInformation("[SketchStage] Paylasim ekrani acildi, karartma: session={Sn} hamFoto={Photo}",
            sessionLocalId, photo is not null);
        // Fire-and-forget: Open returns at once and the check runs after BeginTimeout.
        _ = CloseIfNotBegunAsync(sessionLocalId); // Begin gelmezse açılış karartması kendi kapansın
    }

    /// <summary>
    /// <see cref="BeginTimeout"/> kadar bekler; oturum için Begin gelmediyse ve sahne hâlâ
    /// hazırlıktaysa karartmayı kapatır.
    /// </summary>
    async Task CloseIfNotBegunAsync(int sessionLocalId)
    {
        await Task.Delay(BeginTimeout).ConfigureAwait(false);
        bool stuck;
        // It closes only if Begin never came and this session still shows Preparing. Moving to
        // Strokes or Video, or another session opening, keeps it open.
        lock (_gate) stuck = _begunSession != sessionLocalId
                             && _state.SessionLocalId == sessionLocalId
                             && _state.Phase == SketchStagePhase.Preparing;
        // With ConfigureAwait(false), this End and its Changed call can run off the UI thread.
        if (stuck) End(sessionLocalId, $"{BeginTimeout.TotalSeconds:0} sn icinde eskiz hazirligi baslamadi");
    }

    /// <summary>Hazırlık aşamasını başlatır. <paramref name="photoPath"/> = misafirdeki lokal foto (varsa).</summary>
    public void Begin(int sessionLocalId, string? photoPath)
    {
        if (!IsStageEnabled) return;
        // This is recorded before the listener check, so the timeout skips this session even when
        // nothing is shown.
        lock (_gate) _begunSession = sessionLocalId;
        if (Changed is null)
        {
            log?.LogWarning("[SketchStage] Sahne (SketchRevealStageOverlay) dinlemiyor — misafir kabugu acik degil.");
            return;
        }
        // State is read outside the lock, so this check and the following Set are not atomic.
        var s = State;
        string? photo;
        if (s.Phase == SketchStagePhase.Preparing && s.SessionLocalId == sessionLocalId)
        {
            // A photo URL registered at Open is kept. A new one is registered only if none exists.
            photo = s.PhotoUrl ?? RegisterPhoto(photoPath);
            if (photo != s.PhotoUrl)
                Set(s with { PhotoUrl = photo }); // foto yeni kaydedildiyse sahne güncellenir
        }
        else
        {
            photo = RegisterPhoto(photoPath);
            Set(new SketchStageState(SketchStagePhase.Preparing, sessionLocalId,
                photo, UnitWidth, UnitWidth * 1.5, Array.Empty<SketchStageStroke>(), null));
        }
        log?.LogInformation("[SketchStage] Basladi: session={Sn} foto={Photo}",
            sessionLocalId, photo is not null);
    }

    /// <summary>Çizgiler hazır — birim uzayına çevrilip animasyonu başlar.</summary>
    public void ShowStrokes(int sessionLocalId, SketchStrokeSet set)
    {
        lock (_gate)
        {
            // Strokes for another session, or arriving after Preparing, are dropped.
            if (_state.Phase != SketchStagePhase.Preparing || _state.SessionLocalId != sessionLocalId) return;
        }
        // A zero or negative size would divide by zero in the scale factor.
        if (set.Width <= 0 || set.Height <= 0) return;
        // Width is always scaled to UnitWidth and height keeps the aspect ratio. For example, an
        // 800×1200 set gives k = 0.127 and a frame of 101.6×152.4.
        var k = UnitWidth / set.Width;
        double w = UnitWidth, h = set.Height * k;
        var strokes = set.Strokes
            .Where(s => s.Count >= 2)
            .Select(s => ToStroke(s, k, w, h))
            .ToList();
        var cur = State;
        Set(cur with { Phase = SketchStagePhase.Strokes, FrameWidth = w, FrameHeight = h, Strokes = strokes });
        log?.LogInformation("[SketchStage] Cizgiler: session={Sn} cizgi={Count}", sessionLocalId, strokes.Count);
    }

    /// <summary>
    /// Final videoyu tam ekran oynatır. Tam ekran ayarı kapalıysa veya sahneyi dinleyen yoksa
    /// oynatılmaz ve false döner.
    /// </summary>
    public bool PlayMedia(int videoLocalId, int sessionLocalId)
    {
        if (!IsFullscreenEnabled)
        {
            log?.LogInformation("[SketchVideo] Tam ekran oynatma ayari KAPALI — oynatilmadi.");
            return false;
        }
        if (Changed is null)
        {
            log?.LogWarning("[SketchVideo] Oynatici (SketchRevealStageOverlay) dinlemiyor — misafir kabugu acik degil, oynatilmadi.");
            return false;
        }
        var url = media.GetVideoStreamUrl(videoLocalId);
        var cur = State;
        // For the same visible session, photo and strokes are kept; otherwise a fresh Video state
        // starts without them.
        var next = cur.SessionLocalId == sessionLocalId && cur.Phase != SketchStagePhase.Hidden
            ? cur with { Phase = SketchStagePhase.Video, VideoUrl = url }
            : new SketchStageState(SketchStagePhase.Video, sessionLocalId, null, cur.FrameWidth, cur.FrameHeight, Array.Empty<SketchStageStroke>(), url);
        Set(next);
        log?.LogInformation("[SketchVideo] Tam ekran oynatma istendi: medya={Id} {Url}", videoLocalId, url);
        return true;
    }

    /// <summary>Akış biter/iptal olur — sahne bu oturuma aitse kapanır.</summary>
    public void End(int sessionLocalId, string reason)
    {
        lock (_gate)
        {
            if (_state.Phase == SketchStagePhase.Hidden
                || _state.SessionLocalId != sessionLocalId) return;
        }
        log?.LogInformation("[SketchStage] Kapatildi: session={Sn} sebep={Reason}", sessionLocalId, reason);
        Set(SketchStageState.Hidden);
    }

    /// <summary>
    /// Sahnenin kendi kapanışı: durum Hidden'a çekilir, <see cref="Changed"/> tetiklenmez.
    /// </summary>
    public void Dismissed()
    {
        // The overlay has already closed itself, so listeners are not notified. _begunSession
        // stays set.
        lock (_gate) _state = SketchStageState.Hidden;
    }

    void Set(SketchStageState s)
    {
        lock (_gate) _state = s;
        // Listeners are called outside the lock, on the caller's thread.
        Changed?.Invoke(s);
    }

    static SketchStageStroke ToStroke(System.Collections.Generic.IReadOnlyList<(double X, double Y)> pts,
        double k, double w, double h)
    {
        var sb = new StringBuilder();
        double len = 0;
        for (int j = 0; j < pts.Count; j++)
        {
            // This shifts the origin to the frame centre, so with the numbers above, point
            // (400,600) maps to (0,0).
            var x = pts[j].X * k - w / 2.0;
            var y = pts[j].Y * k - h / 2.0;
            // Invariant culture keeps the decimal separator a dot inside path data. "0.##" rounds
            // to two places.
            sb.Append(j == 0 ? 'M' : 'L').Append(x.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture))
              .Append(' ').Append(y.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)).Append(' ');
            if (j > 0)
            {
                // Length adds up the scaled segment lengths; the centring shift cancels out in the
                // differences.
                var dx = (pts[j].X - pts[j - 1].X) * k;
                var dy = (pts[j].Y - pts[j - 1].Y) * k;
                len += Math.Sqrt(dx * dx + dy * dy);
            }
        }
        // The floor keeps the length positive when all points coincide, so the dash animation
        // still has a length.
        return new SketchStageStroke(sb.ToString().TrimEnd(), Math.Max(0.1, len));
    }

    string? RegisterPhoto(string? path)
    {
        if (string.IsNullOrWhiteSpace(path) || !FileHelper.Exists(path)) return null;
        // A new Guid name is used on each call, so each call adds a separate registration.
        return media.RegisterFile(
            $"sketch-stage-{Guid.NewGuid():N}",
            path,
            MimeFor(path));
    }

    /// <summary>
    /// Any other extension, or none, falls back to JPEG.
    /// </summary>
    static string MimeFor(string path) => Path.GetExtension(path).ToLowerInvariant() switch
    {
        ".png" => "image/png",
        ".webp" => "image/webp",
        _ => "image/jpeg"
    };
}
