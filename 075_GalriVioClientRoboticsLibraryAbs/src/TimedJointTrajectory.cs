/*
 * Plans a timed joint path through waypoints: joint knots, per-segment durations and dwell times
 * feed a Hermite curve that holds still at each dwell, and that curve is resampled every
 * limits.SamplePeriodS. When a look-at point is given, the three wrist joints from the wrist index
 * on are re-solved by LookAtWristSolver on a 0.04 s grid, and forwardKinematics supplies the tool
 * position at each grid time. Each pass rates every segment by its worst ratio of joint speed to
 * JointLimit or tool speed to MaxTcpSpeedMmPerS; segments above 1 are lengthened and the curve
 * rebuilt, for at most three passes.
 */
namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

public sealed class TimedJointTrajectory
{
    /// <summary>
    /// Step of the grid on which the wrist is solved and tool speed measured; the returned samples
    /// use limits.SamplePeriodS instead.
    /// </summary>
    public const double LookAtSampleS = 0.04;
    public IReadOnlyList<double[]> Samples { get; private set; } = Array.Empty<double[]>();
    public double SamplePeriodS { get; private set; }
    /// <summary>
    /// Planned total segment time over requested total; stays 1 when nothing was stretched.
    /// </summary>
    public double TimeScale { get; private set; } = 1;
    public double TotalSeconds { get; private set; }
    public double PeakJointSpeed { get; private set; }
    public double PeakTcpSpeed { get; private set; }
    public double[] SegmentSeconds { get; private set; } = Array.Empty<double>();
    public double[] RequestedSegmentSeconds { get; private set; } = Array.Empty<double>();
    public int PlanPasses { get; private set; }

    /// <summary>
    /// Throws ArgumentException unless at least two waypoints carry joints, and
    /// ArgumentNullException for null limits. The token is checked at every grid time, and
    /// forwardKinematics is awaited at each grid time not skipped as a repeated dwell sample.
    /// </summary>
    public static async Task<TimedJointTrajectory> PlanAsync(
        IReadOnlyList<JointWaypoint> waypoints,
        double[]? lookAtMm,
        LookAtOptions? lookAtOptions,
        Func<double[], CancellationToken, Task<CartesianPose>> forwardKinematics,
        TrajectoryLimits limits,
        CancellationToken token)
    {

        var knots = new List<double[]>();
        var knotTimes = new List<double>();
        var dwellSeconds = new List<double>();
        var knotRoll = new List<double>();

        foreach (var wp in waypoints)
        {
            // A waypoint without joints only adds its dwell to the previous knot; before any knot
            // exists its dwell is dropped.
            if (wp.Joints is null)
            {
                if (dwellSeconds.Count > 0)
                    dwellSeconds[^1] += wp.DwellMs / 1000d;
                continue;
            }
            // Each knot needs the three wrist joints after WristStartIndex (default 3, so at least
            // 6 joints), and every knot must match the first knot's length.
            if (wp.Joints.Length < (lookAtOptions?.WristStartIndex ?? 3) + 3)
                throw new ArgumentException("Joint dizisi bilek eklemlerini (WristStartIndex + 3) içermeli.", nameof(waypoints));
            if (knots.Count > 0 && wp.Joints.Length != knots[0].Length)
                throw new ArgumentException("Bütün noktalarda eklem sayısı aynı olmalı.", nameof(waypoints));

            // The segment into this knot takes DurationMs raised to at least 1 ms, or else a time
            // from AutoDuration; the first knot has no incoming segment.
            if (knots.Count > 0)
                knotTimes.Add(wp.DurationMs is { } d
                    ? Math.Max(1, d) / 1000d
                    : AutoDuration(knots[^1], wp.Joints, wp.SpeedJ));

            knots.Add((double[])wp.Joints.Clone());
            dwellSeconds.Add(wp.DwellMs / 1000d);
            // Roll per knot: the waypoint's CameraRollDeg, else the options' RollOffsetDeg, else
            // 0.
            knotRoll.Add(wp.CameraRollDeg ?? lookAtOptions?.RollOffsetDeg ?? 0);
        }
        if (knots.Count < 2)
            throw new ArgumentException("Zaman tabanlı hareket için en az iki nokta gerekir.", nameof(waypoints));
        if (limits is null)
            throw new ArgumentNullException(nameof(limits));

        int ws = lookAtOptions?.WristStartIndex ?? 3;
        // Per-time options are built only when roll varies between knots or the first roll differs
        // from the options' offset; otherwise the caller's options pass through unchanged.
        bool rollNominal = knotRoll.Any(r => r != knotRoll[0]) || knotRoll.Count > 0 && knotRoll[0] != (lookAtOptions?.RollOffsetDeg ?? 0);

        var trajectory = new TimedJointTrajectory { SamplePeriodS = limits.SamplePeriodS };

        // requested keeps the original durations for the report, while segDur is the working copy
        // the passes stretch.
        var requested = new List<double>(knotTimes);
        var segDur = new List<double>(knotTimes);
        HermiteCurve? curve = null;
        List<double>? times = null;
        List<double[]>? lookAtByTime = null;
        double[]? wristOnly = null;
        List<double[]>? samples = null;
        double peakJoint = 0, peakTcp = 0;

        for (int pass = 0; pass < 3; pass++)
        {
            curve = new HermiteCurve(knots, segDur, dwellSeconds, 1);
            times = new List<double>();
            // Grid every 0.04 s plus Total itself; when Total lands on the grid the final step is
            // near zero and the dt check below skips it.
            for (double t = 0; t < curve.Total; t += LookAtSampleS)
                times.Add(t);

            times.Add(curve.Total);
            lookAtByTime = new List<double[]>(times.Count);
            samples = new List<double[]>(times.Count);
            wristOnly = null;

            for (int ti = 0; ti < times.Count; ti++)
            {
                token.ThrowIfCancellationRequested();
                double t = times[ti];
                // When this time and the previous one both fall in a dwell the arm is still, so
                // the previous wrist angles and position are reused without solving or forward
                // kinematics.
                if (lookAtByTime.Count > 0 && curve.SegmentAt(t) < 0 && curve.SegmentAt(times[lookAtByTime.Count - 1]) < 0)
                {
                    lookAtByTime.Add(lookAtByTime[lookAtByTime.Count - 1]);
                    samples.Add(samples[samples.Count - 1]);
                    continue;
                }

                var cfg = curve.At(t);
                if (lookAtMm is not null)
                {
                    // The solver is given the wrist angles solved at the previous grid time in
                    // place of the curve's wrist angles.
                    if (wristOnly is not null)
                        Array.Copy(wristOnly, 0, cfg, ws, 3);

                    // With is given the roll interpolated linearly between knot rolls, which holds
                    // the knot's value during its dwell.
                    var options = rollNominal
                        ? (lookAtOptions ?? new LookAtOptions()).With(curve.Interpolate(t, knotRoll))
                        : lookAtOptions;

                    cfg = await LookAtWristSolver.SolveAsync(
                        cfg, lookAtMm!, forwardKinematics, options!, token).ConfigureAwait(false);
                    wristOnly = [cfg[ws], cfg[ws + 1], cfg[ws + 2]];
                }
                // Without a look-at point these are just the curve's wrist angles, so the speed
                // check below works the same either way.
                lookAtByTime.Add([cfg[ws], cfg[ws + 1], cfg[ws + 2]]);

                var cartesianForTime = await forwardKinematics(cfg, token).ConfigureAwait(false);
                samples.Add(cartesianForTime.PositionMm);
            }

            // Worst speed ratio per segment; a value above 1 means some limit is exceeded.
            var wristAt = new double[segDur.Count];
            peakJoint = peakTcp = 0;
            for (int i = 1; i < times.Count; i++)
            {
                double dt = times[i] - times[i - 1];
                if (dt <= 1e-9) continue;
                // Each interval belongs to the segment holding its midpoint; intervals whose
                // midpoint lies in a dwell are ignored.
                int seg = curve.SegmentAt((times[i] + times[i - 1]) / 2);
                if (seg < 0) continue;

                var from = curve.At(times[i - 1]);
                var to = curve.At(times[i]);
                double pStep = 0;
                double tStep = 0;
                for (int j = 0; j < ws; j++)
                {
                    var v = Math.Abs(to[j] - from[j]) / dt;
                    pStep = Math.Max(pStep, v);
                    tStep = Math.Max(tStep, v / limits.JointLimit(j));
                }
                // Wrist speeds come from the solved angles rather than the curve, since the solver
                // can move the wrist away from the curve.
                for (int wi = 0; wi < 3; wi++)
                {
                    var v = Math.Abs(lookAtByTime[i][wi] - lookAtByTime[i - 1][wi]) / dt;
                    pStep = Math.Max(pStep, v);
                    tStep = Math.Max(tStep, v / limits.JointLimit(ws + wi));
                }
                var tcp = Distance(samples[i], samples[i - 1]) / dt;
                peakJoint = Math.Max(peakJoint, pStep);
                peakTcp = Math.Max(peakTcp, tcp);
                // Example: a joint ratio of 0.8 and a tool speed of 300 against a limit of 250
                // rate this segment 1.2.
                wristAt[seg] = Math.Max(wristAt[seg], Math.Max(tStep, tcp / limits.MaxTcpSpeedMmPerS));
            }

            // The 0.04 s grid can miss short peaks of the arm joints, so the curve is also checked
            // every 2 ms per segment and the larger ratio kept.
            var (jointAt, kinematicAt) = curve.SegmentPeakSpeeds(ws, limits);
            for (int i = 0; i < segDur.Count; i++)
            {
                peakJoint = Math.Max(peakJoint, jointAt[i]);
                wristAt[i] = Math.Max(wristAt[i], kinematicAt[i]);
            }

            bool ok = true;
            for (int i = 0; i < segDur.Count; i++)
                if (wristAt[i] > 1)
                {
                    ok = false;
                    // Stretch by the overshoot plus a 6% margin. Example: ratio 1.25 turns 1.0 s
                    // into 1.325 s. The last pass keeps its times so they match the built curve.
                    if (pass < 2)
                        segDur[i] *= wristAt[i] * 1.06;
                }

            // After the third pass the plan is returned even if a segment still rates above 1.
            trajectory.PlanPasses = pass + 1;
            if (ok) break;
            samples = null;
            wristOnly = null;
        }

        var sampled = new List<double[]>();
        // Example: Total 0.1 s and period 0.03 s give 4, so i runs 0 to 4 and the last time 0.12
        // is clamped to 0.1, five samples in all.
        int sampleCount = (int)Math.Ceiling(curve!.Total / limits.SamplePeriodS);
        for (int i = 0; i <= sampleCount; i++)
        {
            double t = Math.Min(i * limits.SamplePeriodS, curve.Total);
            var q = curve.At(t);
            if (lookAtMm is not null)
            {
                // Wrist angles are interpolated linearly between the grid times around t and
                // overwrite the curve's wrist; t at or past the last grid time takes the last
                // solution. Example: grid times 0.04 and 0.08 with t = 0.05 give u = 0.25.
                int j = UpperIndex(times!, t);
                double[] c;
                if (j <= 0) c = lookAtByTime![0];
                else if (j >= times!.Count) c = lookAtByTime![lookAtByTime.Count - 1];
                else
                {
                    double u = (t - times[j - 1]) / Math.Max(1e-9, times[j] - times[j - 1]);
                    c = new double[3];
                    for (int w = 0; w < 3; w++)
                        c[w] = lookAtByTime![j - 1][w] + (lookAtByTime[j][w] - lookAtByTime[j - 1][w]) * u;
                }
                Array.Copy(c!, 0, q, ws, 3);
            }
            sampled.Add(q);
        }

        double requestedSeconds = 0, plannedSeconds = 0;
        for (int i = 0; i < segDur.Count; i++)
        {
            requestedSeconds += requested[i];
            plannedSeconds += segDur[i];
        }

        trajectory.Samples = sampled;
        trajectory.TotalSeconds = curve.Total;
        // Example: requested segments totalling 2 s stretched to 2.5 s give 1.25; dwell time is in
        // neither sum.
        trajectory.TimeScale = plannedSeconds / Math.Max(1e-9, requestedSeconds);
        trajectory.PeakJointSpeed = peakJoint;
        trajectory.PeakTcpSpeed = peakTcp;
        trajectory.SegmentSeconds = segDur.ToArray();
        trajectory.RequestedSegmentSeconds = requested.ToArray();
        return trajectory;
    }

    /// <summary>
    /// Example: a largest joint change of 90 at speedJ 50 gives sj 90 and 1.5 × 90 / 90 = 1.5 s;
    /// speedJ is clamped to 1–100 (null means 100) and the result is at least 0.05 s.
    /// </summary>
    private static double AutoDuration(double[] a, double[] b, int? speedJ)
    {
        double maxDelta = 0;
        for (int i = 0; i < a.Length; i++)
            maxDelta = Math.Max(maxDelta, Math.Abs(b[i] - a[i]));
        double sj = 180.0 * Math.Max(1, Math.Min(100, speedJ ?? 100)) / 100.0;
        return Math.Max(0.05, 1.5 * maxDelta / sj);
    }

    /// <summary>
    /// Euclidean distance over the first three components only.
    /// </summary>
    private static double Distance(double[] a, double[] b)
        => Math.Sqrt((a[0] - b[0]) * (a[0] - b[0]) + (a[1] - b[1]) * (a[1] - b[1]) + (a[2] - b[2]) * (a[2] - b[2]));

    // Index of the first element greater than t.
    private static int UpperIndex(List<double> sorted, double t)
    {
        // Binary search on an ascending list; returns Count when no element is greater.
        int lo = 0, hi = sorted.Count;
        while (lo < hi)
        {
            int mid = (lo + hi) / 2;
            if (sorted[mid] <= t) lo = mid + 1;
            else hi = mid;
        }
        return lo;
    }

    /// <summary>
    /// Cubic Hermite curve over the knots in which each knot is held for its dwell, then the move
    /// to the next knot takes that segment's duration times the scale.
    /// </summary>
    private sealed class HermiteCurve
    {
        private readonly List<double[]> _q;
        private readonly double[] _t;
        private readonly double[] _leave;
        private readonly double[][] _v;
        private readonly double _scale;
        private readonly List<double> _segDur;
        private readonly List<double> _dwell;

        internal double Total { get; }

        /// <summary>
        /// _t holds each knot's arrival and _leave its departure after the dwell. Example: dwells
        /// [0.5, 0, 0] and durations [1, 2] give arrivals 0, 1.5, 3.5 and departures 0.5, 1.5, 3.5.
        /// </summary>
        internal HermiteCurve(List<double[]> q, List<double> segDur, List<double> dwell, double scale)
        {
            _q = q;
            _scale = scale;
            _segDur = segDur;
            _dwell = dwell;
            int n = q.Count;
            _t = new double[n];
            _leave = new double[n];
            _t[0] = 0;
            _leave[0] = dwell[0];
            for (int i = 1; i < n; i++)
            {
                _t[i] = _leave[i - 1] + segDur[i - 1] * scale;
                _leave[i] = _t[i] + dwell[i];
            }
            Total = _leave[n - 1];

            _v = new double[n][];
            for (int i = 0; i < n; i++)
            {
                _v[i] = new double[q[i].Length];
                // Velocity stays zero at the first and last knot, at any dwelling knot, and for a
                // joint whose incoming and outgoing slopes differ in sign or are zero, so the
                // joint does not overshoot past the knot value.
                if (i == 0 || i == n - 1 || dwell[i] > 0) continue;
                double dtIn = segDur[i - 1] * scale;
                double dtOut = segDur[i] * scale;
                for (int j = 0; j < q[i].Length; j++)
                {
                    double sIn = (q[i][j] - q[i - 1][j]) / dtIn;
                    double sOut = (q[i + 1][j] - q[i][j]) / dtOut;
                    if (sIn * sOut <= 0) continue;
                    double wIn = 2 * dtOut + dtIn;
                    double wOut = dtOut + 2 * dtIn;
                    // Weighted harmonic mean of both slopes as in monotone cubic Hermite
                    // interpolation. Example: durations 1 s each with slopes 10 and 30 give
                    // weights 3 and 3 and 6 / (0.3 + 0.1) = 15.
                    _v[i][j] = (wIn + wOut) / (wIn / sIn + wOut / sOut);
                }
            }
        }

        /// <summary>
        /// Linear counterpart of At for one value per knot: the knot value during its dwell, a
        /// straight blend while moving, the first value at or before 0 and the last after the end.
        /// </summary>
        internal double Interpolate(double time, IReadOnlyList<double> knotValues)
        {
            int n = _q.Count;
            if (time <= 0) return knotValues[0];
            for (int i = 0; i < n - 1; i++)
            {
                if (time <= _leave[i]) return knotValues[i];
                if (time <= _t[i + 1])
                {
                    double u = (time - _leave[i]) / Math.Max(1e-9, _t[i + 1] - _leave[i]);
                    return knotValues[i] + (knotValues[i + 1] - knotValues[i]) * u;
                }
            }
            return knotValues[n - 1];
        }

        /// <summary>
        /// Returns a new array on every call: the knot itself during a dwell, at or before 0 or
        /// past the end.
        /// </summary>
        internal double[] At(double time)
        {
            int n = _q.Count;
            if (time <= 0) return (double[])_q[0].Clone();
            for (int i = 0; i < n - 1; i++)
            {
                if (time <= _leave[i]) return (double[])_q[i].Clone();
                if (time <= _t[i + 1])
                {
                    double h = _t[i + 1] - _leave[i];
                    double u = (time - _leave[i]) / h;
                    double u2 = u * u, u3 = u2 * u;
                    double h00 = 2 * u3 - 3 * u2 + 1;
                    double h10 = u3 - 2 * u2 + u;
                    double h01 = -2 * u3 + 3 * u2;
                    double h11 = u3 - u2;
                    var q = new double[_q[i].Length];
                    for (int j = 0; j < q.Length; j++)
                        q[j] = h00 * _q[i][j] + h10 * h * _v[i][j] + h01 * _q[i + 1][j] + h11 * h * _v[i + 1][j];
                    return q;
                }
            }
            return (double[])_q[n - 1].Clone();
        }

        /// <summary>
        /// Returns the moving segment index, or -1 during a dwell or past the end; a time equal to
        /// a departure counts as dwell and one equal to an arrival as motion.
        /// </summary>
        internal int SegmentAt(double time)
        {
            for (int i = 0; i < _q.Count - 1; i++)
            {
                if (time <= _leave[i]) return -1;
                if (time <= _t[i + 1]) return i;
            }
            return -1;
        }

        /// <summary>
        /// Finite differences every 2 ms over each moving segment for joints below ws only; the
        /// first array holds peak absolute speed, the second peak ratio to JointLimit. A segment
        /// shorter than 2 ms stays 0.
        /// </summary>
        internal (double[] JointAt, double[] TcpAt) SegmentPeakSpeeds(int ws, TrajectoryLimits limits)
        {
            var jointAt = new double[_q.Count - 1];
            var tcpAt = new double[_q.Count - 1];
            for (int s = 0; s < _q.Count - 1; s++)
            {
                var prev = At(_leave[s]);
                for (double t = _leave[s] + 0.002; t <= _t[s + 1] + 1e-9; t += 0.002)
                {
                    var cur = At(t);
                    for (int i = 0; i < ws; i++)
                    {
                        double v = Math.Abs(cur[i] - prev[i]) / 0.002;
                        jointAt[s] = Math.Max(jointAt[s], v);
                        tcpAt[s] = Math.Max(tcpAt[s], v / limits.JointLimit(i));
                    }
                    prev = cur;
                }
            }
            return (jointAt, tcpAt);
        }
    }
}
