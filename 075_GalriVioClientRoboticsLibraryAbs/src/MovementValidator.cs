/*
 * Checks a planned robot movement before it runs and collects errors and warnings into one result.
 * Waypoint joints are checked first; then the wrist is solved toward the look-at target if there
 * is one, and the path is either planned with timing or sampled linearly between waypoints. The
 * samples feed the joint-limit, wrist-singularity and work-cell checks, each reporting its worst
 * case and the nearest waypoint. The empty, per-waypoint and unreachable-aim stages return early
 * with no durations.
 */
namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

/// <summary>
/// Hareketi çalışmaya göndermeden denetler: eklem sınırı, öngörülen süre, kamera dönüklüğü
/// aşırı mı, robotun pozisyonuyla kameranın hareketi uyuşuyor mu.
/// </summary>
public static class MovementValidator
{
    /// <summary>
    /// Kamera noktaları arasında bu değeri geçen hedeften sapma uyarılır.
    /// </summary>
    public const double MaxAimDriftWarningDeg = 5;

    /// <summary>
    /// Same validation with default work-cell limits.
    /// </summary>
    public static Task<MovementValidationResult> ValidateAsync(
        RobotMovement movement, RobotMovement speedApplied, RobotKinematicsProfile profile,
        double[]? target, double roll, LookAtOptions baseOptions, double lookAtMaxStepDeg,
        bool timed, CancellationToken cancellationToken = default) =>
        ValidateAsync(movement, speedApplied, profile, target, roll, baseOptions,
            lookAtMaxStepDeg, timed, workcell: null, cancellationToken);

    public static async Task<MovementValidationResult> ValidateAsync(
        RobotMovement movement, RobotMovement speedApplied, RobotKinematicsProfile profile,
        double[]? target, double roll, LookAtOptions baseOptions, double lookAtMaxStepDeg,
        bool timed, WorkcellLimits? workcell,
        CancellationToken cancellationToken = default)
    {
        // A null workcell falls back to default WorkcellLimits, so the later checks always have
        // limits to read.
        workcell ??= new WorkcellLimits();

        var issues = new List<MovementIssue>();
        // speedApplied supplies the waypoints and video timeline; movement is used only inside
        // message text.
        var m = speedApplied;
        var points = m.Waypoints;
        // The joint count comes from the profile's limits table, not from the waypoints.
        int n = profile.JointLimitsDeg.Length;

        // Waypoints without joints are skipped throughout; at least one must carry joints.
        if (points.Count == 0 || points.All(w => w.Joints is null))
        {
            issues.Add(new(MovementIssueKind.PointCount, true,
                $"{movement}: hareketin noktası yok."));
            return new MovementValidationResult(issues, null, null);
        }

        for (int i = 0; i < points.Count; i++)
        {
            double[]? qi = points[i].Joints;
            if (qi is null) continue;
            // Shorter joint arrays are errors; longer ones pass this check, and later sampling
            // uses only their first n values.
            if (qi.Length < n)
            {
                issues.Add(new(MovementIssueKind.PointCount, true,
                    $"{i + 1}. nokta: {n} eklem bekleniyordu.", PointIndex: i));
                continue;
            }
            // Only joints before WristStartIndex are checked here; the wrist joints can still
            // change through the roll offset or look-at solving below, so all joints are checked
            // again on the samples.
            CheckJointLimits(profile, qi, i, issues, 0, profile.WristStartIndex);
        }
        // Stops on any per-waypoint error so that sampling never indexes into short arrays.
        if (issues.Any(x => x.IsError)) return new MovementValidationResult(issues, null, null);

        var baseOpt = baseOptions.With(rollOffsetDeg: roll);
        int wristRollIndex = profile.WristStartIndex + 2;

        // Without a target, the roll is applied straight to the wrist-roll joint through
        // AddJointOffset and the sequence is wrapped; with a target the joints are left alone here
        // and the roll travels only in baseOpt.
        if (target is null && (roll != 0 || points.Any(w => w.CameraRollDeg is not null)))
            points = profile.WrapWristSequence(RobotKinematicsProfile
                .AddJointOffset(points, wristRollIndex, roll));

        if (target is null)
            issues.Add(new(MovementIssueKind.NoTarget, false,
                $"{movement}: hedef (bakış) noktası yok; bilek tablodaki gibi kalır."));

        // Timing applies only if at least one waypoint has a duration; otherwise the sampled path
        // is used and robotSeconds stays null.
        timed = timed && points.Any(w => w.DurationMs is not null);

        double? robotSeconds = null;
        double timeScale = 1.0;

        IReadOnlyList<double[]> samples;
        try
        {
            if (timed)
            {
                var plan = await TimedJointTrajectory.PlanAsync(
                    points, target, baseOpt, profile.ForwardAsync,
                    profile.TrajectoryLimits, cancellationToken).ConfigureAwait(false);
                samples = plan.Samples;
                robotSeconds = plan.TotalSeconds;
                timeScale = plan.TimeScale;
            }
            else
            {
                // Her aralık 20 eşit alt aralığa bölünür; `samples` = ilk nokta + her
                // aralıktaki ara noktalar (dolu eklemli olanlar).
                var src = target is not null
                    ? await LookAtWristSolver.ApplyToSequenceAsync(points,
                            points.First(w => w.Joints is not null).Joints!,
                            target, profile.ForwardAsync, baseOpt, lookAtMaxStepDeg,
                            cancellationToken).ConfigureAwait(false)
                    : points;
                if (target is not null)
                    src = profile.WrapWristSequence(src);
                // knots are the joint arrays after solving; knotPoint maps each knot back to its
                // waypoint index, which holds only while both lists have the same length.
                var knots = src.Where(w => w.Joints is not null).Select(w => w.Joints!).ToList();
                var knotPoint = Enumerable.Range(0, points.Count)
                    .Where(k => points[k].Joints is not null).ToList();
                var sub = new List<double[]>();
                double worst = 0; int worstAt = 0;
                // RecordUntilPointIndex limits which segments count toward aim drift; without a
                // timeline every segment counts.
                int stopAt = m.VideoTimeline?.RecordUntilPointIndex ?? int.MaxValue;
                for (int k = 0; k < knots.Count; k++)
                {
                    // The first knot is kept as it is and each later segment adds 20 samples at f
                    // = 0.05 … 1.0, ending on its knot; 3 knots give 1 + 2 × 20 = 41 samples.
                    if (k == 0) { sub.Add(knots[0]); continue; }
                    for (int s = 1; s <= 20; s++)
                    {
                        double f = s / 20.0;
                        // Only the first n joints are interpolated, so each sample has exactly n
                        // values.
                        var qm = Enumerable.Range(0, n)
                            .Select(j => knots[k - 1][j] + (knots[k][j] - knots[k - 1][j]) * f)
                            .ToArray();
                        sub.Add(qm);
                        // Yalnız kaydedilen aralıklardaki en büyük sapma sayılır.
                        if (target is not null && (knots.Count != knotPoint.Count
                            || knotPoint[k] <= stopAt))
                        {
                            double aim = LookAtWristSolver.AimErrorDeg(
                                profile.Forward(qm), target);
                            if (aim > worst)
                            {
                                worst = aim;
                                // worstAt is the waypoint that ends the segment: with knotPoint
                                // [0, 1, 2] and the worst sample in segment 2, the message names
                                // points 2 and 3 counting from 1.
                                worstAt = knots.Count == knotPoint.Count
                                    ? knotPoint[k] : NearestPoint(points, knots[k]);
                            }
                        }
                    }
                }
                samples = sub;
                // Strictly greater: a drift of exactly 5° is not reported.
                if (worst > MaxAimDriftWarningDeg)
                    issues.Add(new(MovementIssueKind.AimDrift, false,
                        $"{movement}: kamera noktalar arasında hedeften {worst:F1}° sapıyor " +
                        $"({worstAt}. ile {worstAt + 1}. nokta arası, 1'den sayarak; " +
                        $"yalnız kaydedilen aralıklar sayılır); araya nokta eklemek düzeltir.",
                        PointIndex: worstAt, Value: worst,
                        Limit: MaxAimDriftWarningDeg));
            }
        }
        catch (LookAtUnreachableException ex)
        {
            // An unreachable aim is a blocking error and ends validation without durations.
            issues.Add(new(MovementIssueKind.AimUnreachable, true,
                $"{movement}: kamera hedefe bakamıyor — {ex.Message}"));
            return new MovementValidationResult(issues, null, null);
        }

        int singAx = profile.SingularityJointIndex;
        int worstSing = -1;
        double worstSingDeg = double.MaxValue;
        var jointsFlagged = new HashSet<int>();
        // Each joint is reported at most once, at the first sample that leaves its range, so a
        // long excursion yields a single issue.
        for (int i = 0; i < samples.Count; i++)
        {
            var qi = samples[i];
            int point = NearestPoint(points, qi);
            for (int j = 0; j < n; j++)
            {
                if (jointsFlagged.Contains(j)) continue;
                double lo = profile.JointLimitsDeg[j][0], hi = profile.JointLimitsDeg[j][1];
                if (qi[j] < lo || qi[j] > hi)
                {
                    jointsFlagged.Add(j);
                    double lim = qi[j] < lo ? lo : hi;
                    issues.Add(new(MovementIssueKind.JointLimit, true,
                        $"{movement}: J{j + 1} {qi[j]:F1}° sınır dışı (sınır {lim:0.#}°), " +
                        $"{point + 1}. nokta civarı.", PointIndex: point, JointIndex: j,
                        Value: qi[j], Limit: lim));
                }
            }
            // Folds the angle into [-180, 180) and takes its magnitude; the margin is the distance
            // to the nearer of 0° and ±180°. For example, 190° becomes -170°, so the offset is
            // 170° and the margin 10°, while -5° gives a margin of 5°.
            double wristOffset = Math.Abs(((qi[singAx] + 180) % 360 + 360) % 360 - 180);
            double margin = Math.Min(wristOffset, 180 - wristOffset);
            // Keeps the smallest margin over all samples; with no samples it stays at MaxValue and
            // nothing is reported.
            if (margin < worstSingDeg)
            {
                worstSingDeg = margin;
                worstSing = point;
            }
        }
        // The issue carries the error flag even though its kind is a warning.
        if (worstSingDeg < profile.MinWristSingularityMarginDeg)
            issues.Add(new(MovementIssueKind.WristConfigurationWarning, true,
                $"{movement}: bilek tekilliğe çok yakın (J{singAx + 1} payı " +
                $"{worstSingDeg:F1}° < {profile.MinWristSingularityMarginDeg:F0}°), " +
                $"{worstSing + 1}. nokta civarı.", PointIndex: worstSing, JointIndex: singAx,
                Value: worstSingDeg, Limit: profile.MinWristSingularityMarginDeg));

        CheckWorkcell(movement, profile, points, samples, target, workcell, issues);

        // A scale within 0.1% of 1 is not reported.
        if (timeScale > 1.001)
            issues.Add(new(MovementIssueKind.SpeedScaled, false,
                $"{movement}: istenen süreler {profile.RobotName}'in hız sınırını aşıyor; " +
                $"sürücü hareketi {timeScale:F2} kat uzatacak.", Value: timeScale));

        double? videoDuration = null;
        // Only the timed path sets robotSeconds, so the video duration exists only for timed
        // movements.
        if (m.VideoTimeline is not null && robotSeconds is not null)
        {
            videoDuration = m.VideoTimeline.OutputSeconds(robotSeconds.Value);
        }

        return new MovementValidationResult(issues, robotSeconds, videoDuration, timeScale);
    }

    /// <summary>
    /// Kameranın gideceği nokta listesini robotun gerçek alanıyla denetler.
    /// </summary>
    private static void CheckWorkcell(
        RobotMovement movement,
        RobotKinematicsProfile profile,
        IReadOnlyList<JointWaypoint> points,
        IReadOnlyList<double[]> samples,
        double[]? target,
        WorkcellLimits w,
        List<MovementIssue> issues)
    {
        // Each check keeps its worst value over all samples and the waypoint nearest the sample
        // where it occurred; only these worst cases are reported.
        double minEye = double.MaxValue;
        double minFloorDropMm = double.MaxValue;
        double minAxisXYmm = double.MaxValue;
        int atEye = 0, atFloor = 0, atAxis = 0;
        SelfCollisionHit? worstSelf = null; int atSelf = 0;
        SelfCollisionHit? worstPedestal = null; int atPedestal = 0;
        SelfCollisionHit? worstFloor = null; int atInFloor = 0;

        // The pedestal and floor model checks need both a self-collision model and a pedestal
        // height; otherwise the simpler axis-distance check at the end is used.
        bool checkPedestal = profile.SelfCollision is not null && w.PedestalHeightMm is not null;

        foreach (var q in samples)
        {
            var pose = profile.Forward(q);
            var tip = pose.PositionMm;
            // Lens merkezi, tutucudan optik eksen boyunca `CameraMountOffsetMm` kadar ileridedir.
            double cameraAlongMm = w.CameraMountOffsetMm;
            // Column 2 of the rotation is the tool's z axis; with an offset of 100 mm and that
            // axis pointing straight down, the lens is 100 mm below the tip.
            var lensCenter = new[]
            {
                tip[0] + pose.Rotation[0, 2] * cameraAlongMm,
                tip[1] + pose.Rotation[1, 2] * cameraAlongMm,
                tip[2] + pose.Rotation[2, 2] * cameraAlongMm,
            };
            int point = NearestPoint(points, q);

            if (profile.SelfCollision is not null)
            {
                var hit = profile.SelfCollision.Check(q, pose, w.CameraRadiusMm, w.CameraFrontMm,
                    w.SelfCollisionMarginMm, w.CameraBackMm);
                // Keeps the hit with the smallest clearance.
                if (hit is not null && (worstSelf is null || hit.ClearanceMm < worstSelf.ClearanceMm))
                { worstSelf = hit; atSelf = point; }
            }

            if (checkPedestal)
            {
                double pedestalH = w.PedestalHeightMm!.Value;
                var hit = profile.SelfCollision!.CheckPedestal(q, pose, w.CameraRadiusMm,
                    w.CameraFrontMm, w.CameraBackMm, w.PedestalRadiusMm, pedestalH, w.SelfCollisionMarginMm);
                if (hit is not null && (worstPedestal is null || hit.ClearanceMm < worstPedestal.ClearanceMm))
                { worstPedestal = hit; atPedestal = point; }
                // The floor lies pedestalH below the robot base, hence the negated height.
                var below = profile.SelfCollision.CheckFloor(q, pose, w.CameraRadiusMm,
                    w.CameraFrontMm, w.CameraBackMm, -pedestalH, w.SelfCollisionMarginMm);
                if (below is not null && (worstFloor is null || below.ClearanceMm < worstFloor.ClearanceMm))
                { worstFloor = below; atInFloor = point; }
            }

            if (target is not null)
            {
                double dx = lensCenter[0] - target[0], dy = lensCenter[1] - target[1], dz = lensCenter[2] - target[2];
                double d = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                if (d < minEye) { minEye = d; atEye = point; }
            }

            if (w.PedestalHeightMm is not null)
            {
                // Lens height above the floor: with an 800 mm pedestal and lens z = -650 mm it is
                // 150 mm.
                double floorDrop = lensCenter[2] + w.PedestalHeightMm.Value;
                if (floorDrop < minFloorDropMm) { minFloorDropMm = floorDrop; atFloor = point; }
                // Robot tabanının altına inen lensin taban eksenine yatay uzaklığı.
                if (lensCenter[2] < 0)
                {
                    double onAxisXY = Math.Sqrt(lensCenter[0] * lensCenter[0] + lensCenter[1] * lensCenter[1]);
                    if (onAxisXY < minAxisXYmm) { minAxisXYmm = onAxisXY; atAxis = point; }
                }
            }
        }

        if (worstSelf is not null)
        {
            // Only negative clearance, an actual overlap, is an error; a positive clearance under
            // the margin is a warning with the margin as its limit.
            bool penetrated = worstSelf.ClearanceMm < 0;
            issues.Add(new(MovementIssueKind.Collision, penetrated,
                penetrated
                    ? $"{movement}: robot kendine çarpıyor — {worstSelf.A} ile {worstSelf.B} iç içe geçiyor " +
                      $"({-worstSelf.ClearanceMm:F0} mm), {atSelf + 1}. nokta civarı."
                    : $"{movement}: {worstSelf.A} ile {worstSelf.B} çok yaklaşıyor " +
                      $"(boşluk {worstSelf.ClearanceMm:F0} mm < {w.SelfCollisionMarginMm:F0} mm), " +
                      $"{atSelf + 1}. nokta civarı.",
                PointIndex: atSelf,
                Value: worstSelf.ClearanceMm, Limit: penetrated ? 0 : w.SelfCollisionMarginMm));
        }

        // Reported below the warning distance and made an error below the minimum distance; with
        // no target minEye stays at MaxValue, so nothing is reported.
        if (minEye < w.PersonDistanceWarningMm)
        {
            bool below = minEye < w.MinPersonDistanceMm;
            double thresholdMm = below ? w.MinPersonDistanceMm : w.PersonDistanceWarningMm;
            issues.Add(new(MovementIssueKind.TooCloseToEye, below,
                $"{movement}: kamera kişinin yüzüne {minEye:F0} mm'ye kadar yaklaşıyor " +
                $"({(below ? "en az" : "önerilen en az")} {thresholdMm:F0} mm), {atEye + 1}. nokta civarı.",
                PointIndex: atEye, Value: minEye, Limit: thresholdMm));
        }
        // The lens-centre floor check is always an error and can be reported alongside the
        // collision-model floor issue below, both as TooCloseToFloor.
        if (w.PedestalHeightMm is not null && minFloorDropMm < w.MinFloorClearanceMm)
        {
            issues.Add(new(MovementIssueKind.TooCloseToFloor, true,
                $"{movement}: kamera zemine {minFloorDropMm:F0} mm'ye kadar iniyor " +
                $"(en az {w.MinFloorClearanceMm:F0} mm), {atFloor + 1}. nokta civarı.",
                PointIndex: atFloor, Value: minFloorDropMm, Limit: w.MinFloorClearanceMm));
        }
        if (worstFloor is not null)
        {
            bool penetrated = worstFloor.ClearanceMm < 0;
            issues.Add(new(MovementIssueKind.TooCloseToFloor, penetrated,
                penetrated
                    ? $"{movement}: {worstFloor.A} zemine çarpıyor ({-worstFloor.ClearanceMm:F0} mm içinde), " +
                      $"{atInFloor + 1}. nokta civarı."
                    : $"{movement}: {worstFloor.A} zemine çok yaklaşıyor " +
                      $"(boşluk {worstFloor.ClearanceMm:F0} mm < {w.SelfCollisionMarginMm:F0} mm), " +
                      $"{atInFloor + 1}. nokta civarı.",
                PointIndex: atInFloor,
                Value: worstFloor.ClearanceMm, Limit: penetrated ? 0 : w.SelfCollisionMarginMm));
        }

        if (checkPedestal)
        {
            if (worstPedestal is not null)
            {
                bool penetrated = worstPedestal.ClearanceMm < 0;
                issues.Add(new(MovementIssueKind.TooCloseToPedestal, penetrated,
                    penetrated
                        ? $"{movement}: {worstPedestal.A} robotun kaidesine çarpıyor " +
                          $"({-worstPedestal.ClearanceMm:F0} mm içinde), {atPedestal + 1}. nokta civarı."
                        : $"{movement}: {worstPedestal.A} kaideye çok yaklaşıyor " +
                          $"(boşluk {worstPedestal.ClearanceMm:F0} mm < {w.SelfCollisionMarginMm:F0} mm), " +
                          $"{atPedestal + 1}. nokta civarı.",
                    PointIndex: atPedestal,
                    Value: worstPedestal.ClearanceMm, Limit: penetrated ? 0 : w.SelfCollisionMarginMm));
            }
            // With the pedestal model available, the axis-distance check below is skipped.
            return;
        }
        // Fallback: a lens below the base plane must stay at least the pedestal radius plus
        // clearance from the base axis; minAxisXYmm stays at MaxValue if the lens never drops
        // below the base.
        double required = w.PedestalRadiusMm + w.PedestalClearanceMm;
        if (w.PedestalHeightMm is not null && minAxisXYmm < required)
        {
            issues.Add(new(MovementIssueKind.TooCloseToPedestal, true,
                $"{movement}: kamera robotun kaidesine çok yaklaşıyor " +
                $"(taban ekseninden {minAxisXYmm:F0} mm, en az {required:F0} mm), " +
                $"{atAxis + 1}. nokta civarı.",
                PointIndex: atAxis, Value: minAxisXYmm, Limit: required));
        }
    }

    private static void CheckJointLimits(RobotKinematicsProfile profile,
        double[] q, int point, List<MovementIssue> issues, int from, int to)
    {
        // The range is [from, to), and every out-of-range joint of the point is reported, unlike
        // the samples loop.
        for (int j = from; j < to; j++)
        {
            double lo = profile.JointLimitsDeg[j][0], hi = profile.JointLimitsDeg[j][1];
            if (q[j] < lo || q[j] > hi)
            {
                double lim = q[j] < lo ? lo : hi;
                issues.Add(new(MovementIssueKind.JointLimit, true,
                    $"{point + 1}. nokta: J{j + 1} {q[j]:F1}° sınır dışı (sınır {lim:0.#}°).",
                    PointIndex: point, JointIndex: j, Value: q[j], Limit: lim));
            }
        }
    }

    /// <summary>
    /// Compares squared distance over the first three joints only; ties keep the earlier waypoint,
    /// and 0 is returned when no waypoint has joints.
    /// </summary>
    private static int NearestPoint(IReadOnlyList<JointWaypoint> points, double[] q)
    {
        int best = 0; double bestD = double.MaxValue;
        // Yalnız eklem değeri olan noktalar içinden arar.
        for (int i = 0; i < points.Count; i++)
        {
            var p = points[i].Joints;
            if (p is not null)
            {
                double d = 0;
                for (int j = 0; j < 3; j++) d += (p[j] - q[j]) * (p[j] - q[j]);
                if (d < bestD) { bestD = d; best = i; }
            }
        }
        return best;
    }
}
