/*
 * Normalize cuts the timeline at each region edge that lies strictly inside the video. Each gap
 * between two cuts takes the effect and factor of a region covering it, and neighbouring pieces
 * that come out identical are joined.
 */
namespace GalriVio.Client.VideoProcessorLibrary.Helpers.Pipeline;

/// <summary>
/// Efekt bölgelerini, videonun tamamını kaplayan sıralı ve çakışmasız dilimlere dönüştürür.
/// Hiçbir bölgeye düşmeyen aralıklar <see cref="Effect.Identity"/> olarak doldurulur.
/// </summary>
public static class SegmentNormalizer
{
    
    public static IReadOnlyList<Slice> Normalize(double duration, IEnumerable<Slice> segments)
    {
        // A zero or negative duration gives no slices, even when regions are supplied.
        if (duration <= 0)
            return Array.Empty<Slice>();
        
        // A null sequence counts as empty, and any region whose End is not after its Start is
        // dropped before sorting.
        var list = (segments ?? Enumerable.Empty<Slice>())
                    .Where(static s => s.End > s.Start)
                    .OrderBy(static s => s.Start)
                    .ToList();
        if (list.Count == 0)
            return new[]{ new Slice(0, duration, Effect.Identity, 1.0) };
        
        // Tüm bölge sınırları toplanır.
        var boundarySet = new SortedSet<double>{ 0, duration };
        foreach (var s in list)
        {
            // Edges at or beyond 0 and duration add no cut, so regions are clipped to the video.
            if (s.Start > 0 && s.Start < duration) boundarySet.Add(s.Start);
            if (s.End   > 0 && s.End   < duration) boundarySet.Add(s.End);
        }
        
        var bounds = boundarySet.ToList();   // artan sırada
        
        // Her aralık için onu kapsayan bölgenin efekti, yoksa Identity kullanılır.
        var collapsed = new List<Slice>(bounds.Count);
        for (var i = 0; i < bounds.Count - 1; i++)
        {
            var a = bounds[i];
            var b = bounds[i + 1];
            if (b <= a) continue;
            Slice? matched = null;
            foreach (var s in list)
            {
                // The loop has no break, so where regions overlap, the last one in Start order
                // wins. For example, Speed 0–10 and Reverse 2–4 on a 10 s video give Speed 0–2,
                // Reverse 2–4 and Speed 4–10.
                if (s.Start <= a && s.End >= b){matched = s; }
            }
            if (matched == null)
                collapsed.Add(new Slice(a, b, Effect.Identity, 1.0));
            else 
                collapsed.Add(new Slice(a, b, matched.Effect, matched.Factor));
        }
        
        // Aynı efekt ve katsayıya sahip bitişik dilimler birleştirilir.
        var merged = new List<Slice>();
        foreach (var s in collapsed)
        {
            if (merged.Count > 0)
            {
                var last = merged[merged.Count - 1];
                // Edges and factors are compared within 1e-6. On a 10 s video, touching Speed
                // regions 1–3 and 3–5 with equal factors first become two slices, which are then
                // merged into Speed 1–5 between Identity 0–1 and Identity 5–10.
                if (last.Effect == s.Effect && Math.Abs(last.Factor - s.Factor) < 1e-6 && Math.Abs(last.End - s.Start) < 1e-6)
                {
                    merged[merged.Count - 1] = new Slice(last.Start, s.End, last.Effect, last.Factor);
                    continue;
                }
            }
            merged.Add(s);
        }
        
        return merged;
    }
    
    // ── nested types ────────────────────────────────────────────────────────────
    
    public sealed record Slice(
        double Start,
        double End,
        Effect Effect,
        double Factor);
        
    public enum Effect
    {
        /// <summary>Değişiklik yok.</summary>
        Identity,
        /// <summary>Hız değişimi.</summary>
        Speed,
        /// <summary>Ters oynatma.</summary>
        Reverse,
    }
}
