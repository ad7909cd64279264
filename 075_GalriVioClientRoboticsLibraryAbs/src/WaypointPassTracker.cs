namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

/// <summary>
/// Eklem örneklerinden waypoint'lerin hangi anda geçildiğini bulur. Waypoint'ler sırayla izlenir;
/// null hedefler atlanır. Mesafe <see cref="ReachedToleranceDeg"/> altına inerse nokta o örnekte
/// geçilmiş sayılır. Aksi hâlde en küçük mesafe <see cref="PassToleranceDeg"/> altındayken mesafe
/// bu minimumun en az <see cref="HysteresisDeg"/> üstüne çıktığında nokta raporlanır; geçiş anı
/// ve mesafe, en küçük örnek ile iki komşusundan geçen parabolün tepe noktasıyla tahmin edilir.
/// </summary>
public sealed class WaypointPassTracker
{
    private readonly IReadOnlyList<double[]> _targets;
    private readonly int _n;
    private int _next;

    /// <summary>
    /// Holds the samples for the current target since the last advance. _minIdx points into this
    /// list.
    /// </summary>
    private readonly List<(DateTime Time, double D)> _window = new();
    private double _minD = double.MaxValue;
    private int _minIdx = -1;

    /// <summary>Gerçek eklem vektörünün hedef vektöre bu mesafeden (öklid, derece) yakın olduğu
    /// anda noktaya varıldı sayılır. Varsayılan 0,5°.</summary>
    public double ReachedToleranceDeg { get; set; } = 0.5;
    /// <summary>Geçiş penceresindeki en küçük mesafe bu eşiğin altındayken, mesafe
    /// <see cref="HysteresisDeg"/> kadar artmaya başladığı anda nokta raporlanır. Varsayılan 15°.</summary>
    public double PassToleranceDeg { get; set; } = 15;
    /// <summary>Geçişin kabulü için mesafenin en küçük değerden en az bu kadar artması gerekir
    /// (varsayılan 1,0°).</summary>
    public double HysteresisDeg { get; set; } = 1.0;

    public WaypointPassTracker(IReadOnlyList<double[]> targets, int positionJointCount)
    {
        _targets = targets ?? throw new ArgumentNullException(nameof(targets));
        // Always compares at least one joint, even if positionJointCount is zero or negative.
        _n = Math.Max(1, positionJointCount);
        SkipNulls();
    }

    /// <summary>Bir sonraki tetiklenmesi beklenen waypoint'in indisi.</summary>
    public int NextIndex => _next;
    /// <summary>Tüm waypoint'ler tetiklendi mi.</summary>
    public bool IsComplete => _next >= _targets.Count;

    /// <summary>
    /// Yeni bir eklem durumu örneği verir. Bu örnekle geçildiği anlaşılan her waypoint için
    /// indis, geçiş anı ve mesafe döndürülür (aynı örnekte birden fazla nokta tetiklenebilir).
    /// </summary>
    public IReadOnlyList<(int Index, DateTime PassTime, double DistanceDeg)> Feed(DateTime sampleUtc, double[] joints)
    {
        var results = new List<(int, DateTime, double)>();
        // A null sample, or one with fewer than _n joints, is ignored and leaves all state
        // unchanged.
        if (joints is null || joints.Length < _n)
        {
            return results;
        }
        // This is a loop so one sample can pass several consecutive waypoints.
        while (!IsComplete)
        {
            var target = _targets[_next];
            var d = Distance(joints, target);
            if (d <= ReachedToleranceDeg)
            {
                results.Add((_next, sampleUtc, d));
                Advance();
                continue;
            }
            _window.Add((sampleUtc, d));
            if (d < _minD)
            {
                _minD = d;
                _minIdx = _window.Count - 1;
            }
            // Keep waiting while the closest approach is beyond PassToleranceDeg or the distance
            // has not yet risen HysteresisDeg above it. For example, with a minimum of 3° and
            // hysteresis 1°, the point is reported at 4°.
            if (_minD > PassToleranceDeg || d < _minD + HysteresisDeg)
            {
                break;
            }
            var (time, dist) = Vertex();
            results.Add((_next, time, dist));
            Advance();
            // Bu örnek, sıradaki waypoint'in penceresini başlatır.
            _window.Add((sampleUtc, Distance(joints, IsComplete ? joints : _targets[_next])));
            if (!IsComplete)
            {
                _minD = _window[0].D;
                _minIdx = 0;
            }
        }
        return results;
    }

    /// <summary>En küçük mesafeli örnek ve iki komşusundan geçen parabolün tepe noktasıyla geçiş
    /// anını ve mesafeyi tahmin eder; komşu yoksa ya da tepe yoksa örneğin kendisini döndürür.</summary>
    private (DateTime Time, double D) Vertex()
    {
        var bestIdx = _minIdx;
        // A minimum at either edge of the window has no neighbour on both sides, so no parabola
        // can be fitted.
        if (bestIdx <= 0 || bestIdx >= _window.Count - 1)
        {
            return (_window[bestIdx].Time, _window[bestIdx].D);
        }
        // x counts seconds from the previous sample, so the three samples sit at x = 0, h1 and h3.
        var h2 = 0.0;
        var h1 = (_window[bestIdx].Time - _window[bestIdx - 1].Time).TotalSeconds;
        var h3 = (_window[bestIdx + 1].Time - _window[bestIdx - 1].Time).TotalSeconds;
        var d0 = _window[bestIdx - 1].D;
        var d1 = _window[bestIdx].D;
        var d2 = _window[bestIdx + 1].D;
        // The denominator is zero when two of the samples share a timestamp.
        var denom = (h2 - h1) * (h2 - h3) * (h1 - h3);
        if (Math.Abs(denom) < 1e-12)
        {
            return (_window[bestIdx].Time, d1);
        }
        var a = (h3 * (d1 - d0) + h1 * (d0 - d2) + h2 * (d2 - d1)) / denom; // ikinci derece katsayılar (x: önceki örnekten saniye).
        var b = (h3 * h3 * (d0 - d1) + h1 * h1 * (d2 - d0) + h2 * h2 * (d1 - d2)) / denom;
        if (a <= 1e-12)
        {
            // Parabol yukarı açık değil: tepe noktası yok, örneğin kendi zamanı kullanılır.
            return (_window[bestIdx].Time, d1);
        }
        // The vertex time is clamped between the two outer samples.
        var vertexX = Math.Max(h2, Math.Min(h3, -b / (2 * a)));
        // The estimated distance is clamped to [0, d1], so it never exceeds the measured minimum.
        var vertexD = Math.Min(d1, Math.Max(0, a * vertexX * vertexX + b * vertexX + d0));
        return (_window[bestIdx - 1].Time + TimeSpan.FromSeconds(vertexX), vertexD);
    }

    /// <summary>Sıradaki waypoint'e geçer ve pencereyi sıfırlar.</summary>
    private void Advance()
    {
        _next++;
        _window.Clear(); 
        _minD = double.MaxValue;
        _minIdx = -1;
        SkipNulls();
    }

    private void SkipNulls()
    {
        // null hedefler nokta olarak izlenmez, atlanır.
        while (_next < _targets.Count && _targets[_next] is null)
        {
            _next++;
        }
    }

    private double Distance(double[] q, double[] target)
    {
        var sum = 0.0;
        // Compares only the first _n joints, and never more than the target has.
        for (var i = 0; i < _n && i < target.Length; i++)
        {
            var diff = q[i] - target[i];
            sum += diff * diff;
        }
        return Math.Sqrt(sum);
    }
}
