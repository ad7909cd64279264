/*
 * Bundles a robot's synchronous forward kinematics with its joint and trajectory limits, and adds
 * helpers built on them. The helpers wrap wrist joints by multiples of 360° into their limits,
 * check a waypoint list against the wrist limits, clamp single joints, describe the camera's
 * placement relative to a target, and add per-point joint offsets. ForwardAsync adapts Forward to
 * the asynchronous delegate shape that LookAtWristSolver takes. The waypoint helpers return new
 * lists and rebuild changed waypoints through Copy.
 */
namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

/// <summary>
/// Bir robot modelinin ileri-kinematiğini, joint limitlerini ve hız/ivme limitlerini bir arada
/// tutan profil.
/// </summary>
public sealed class RobotKinematicsProfile
{
    public RobotKinematicsProfile(string robotName, Func<double[], CartesianPose> forward, double[][] jointLimitsDeg, TrajectoryLimits trajectoryLimits, int wristStartIndex = 3, double minWristSingularityMarginDeg = 15)
    {
        if (string.IsNullOrWhiteSpace(robotName))
        {
            throw new ArgumentException("Robot adı boş olamaz.", nameof(robotName));
        }
        RobotName = robotName;
        Forward = forward ?? throw new ArgumentNullException(nameof(forward));
        JointLimitsDeg = jointLimitsDeg ?? throw new ArgumentNullException(nameof(jointLimitsDeg));
        TrajectoryLimits = trajectoryLimits ?? throw new ArgumentNullException(nameof(trajectoryLimits));
        // The three wrist joints must all have limit entries. With six limits, wristStartIndex may
        // be 0 to 3.
        if (wristStartIndex < 0 || wristStartIndex + 3 > jointLimitsDeg.Length)
        {
            throw new ArgumentOutOfRangeException(nameof(wristStartIndex));
        }
        WristStartIndex = wristStartIndex;
        MinWristSingularityMarginDeg = minWristSingularityMarginDeg;
    }

    public string RobotName { get; }
    /// <summary>
    /// Returns an already completed task; the cancellation token is not consulted.
    /// </summary>
    public Task<CartesianPose> ForwardAsync(double[] jointsDeg, CancellationToken cancellationToken) => Task.FromResult(Forward(jointsDeg));
    public Func<double[], CartesianPose> Forward { get; }
    /// <summary>
    /// One [low, high] pair in degrees per joint, indexed by joint number.
    /// </summary>
    public double[][] JointLimitsDeg { get; }
    public TrajectoryLimits TrajectoryLimits { get; }
    public SelfCollisionModel SelfCollision { get; init; }
    public int WristStartIndex { get; }
    /// <summary>
    /// The middle one of the three wrist joints.
    /// </summary>
    public int SingularityJointIndex => WristStartIndex + 1;
    public double MinWristSingularityMarginDeg { get; }

    /// <summary>
    /// Her bilek jointi için ±360°'in katları kadar kaydırılmış ve sınırlar içinde kalan adaylardan
    /// en yakın olanı seçer; sınır içinde aday yoksa değer değişmez.
    /// </summary>
    /// <param name="reference">Verilirse adaylar bu joint vektörüne yakınlığa göre, verilmezse sıfıra yakınlığa göre seçilir.</param>
    public double[] WrapWristIntoLimits(double[] joints, double[] reference = null)
    {
        // Works on a clone, so the caller's array is unchanged.
        var wrapped = (double[])joints.Clone();
        // Stops at the end of the array when it holds fewer than WristStartIndex + 3 joints.
        for (var j = WristStartIndex; j < (WristStartIndex + 3 < wrapped.Length ? WristStartIndex + 3 : wrapped.Length); j++)
        {
            var lo = JointLimitsDeg[j][0];
            var hi = JointLimitsDeg[j][1];
            var best = wrapped[j];
            var bestCost = double.MaxValue;
            var found = false;
            // Tries the value shifted by −1080° to +1080° in 360° steps.
            for (var k = -3; k <= 3; k++)
            {
                var candidate = wrapped[j] + 360.0 * k;
                if (candidate < lo || candidate > hi)
                {
                    continue;
                }
                // Example: a value of 350 with limits [-360, 360] and no reference gives in-range
                // candidates -10 and 350. -10 wins with cost 10. With a reference of 340, 350 is
                // kept instead.
                var cost = reference != null && reference.Length > j
                    ? Math.Abs(candidate - reference[j])
                    : Math.Abs(candidate);
                // A strict comparison means a tie keeps the earlier, more negative candidate.
                if (cost < bestCost)
                {
                    bestCost = cost;
                    best = candidate;
                    found = true;
                }
            }
            if (found)
            {
                wrapped[j] = best;
            }
        }
        return wrapped;
    }

    /// <summary>Bir waypoint dizisindeki her noktanın bilek jointlerini, bir önceki noktayı
    /// (ilk nokta için <paramref name="start"/>) referans alarak <see cref="WrapWristIntoLimits"/> ile
    /// sınırlar içine kaydırır.</summary>
    public IReadOnlyList<JointWaypoint> WrapWristSequence(IReadOnlyList<JointWaypoint> waypoints, double[] start = null)
    {
        var result = new List<JointWaypoint>(waypoints.Count);
        // Each wrapped point becomes the reference for the next, so wrist angles stay close from
        // point to point. Waypoints without joints leave the reference untouched.
        var reference = start;
        foreach (var w in waypoints)
        {
            if (w.Joints is null)
            {
                result.Add(w);
                continue;
            }
            var wrapped = WrapWristIntoLimits(w.Joints, reference);
            result.Add(Copy(w, wrapped));
            reference = wrapped;
        }
        return result;
    }

    /// <summary>
    /// Bilek jointlerinden biri sınır dışında kalan ilk noktada açıklayıcı bir mesajla hata atar.
    /// </summary>
    /// <exception cref="LookAtUnreachableException"></exception>
    public void ThrowIfWristOutOfLimits(IReadOnlyList<JointWaypoint> waypoints, LookAtOptions options)
    {
        var last = WristStartIndex + 2;
        for (var i = 0; i < waypoints.Count; i++)
        {
            var joints = waypoints[i].Joints;
            if (joints is null)
            {
                continue;
            }
            // Only the wrist joints are checked. The first violation throws, and the message uses
            // 1-based point and joint numbers.
            for (var j = WristStartIndex; j <= last && j < joints.Length; j++)
            {
                var lo = JointLimitsDeg[j][0];
                var hi = JointLimitsDeg[j][1];
                if (joints[j] >= lo && joints[j] <= hi)
                {
                    continue;
                }
                double? pointRoll = waypoints[i].CameraRollDeg;
                // Roll is taken from the waypoint, else from the options, else 0. It decides
                // whether the message blames the camera roll.
                var roll = pointRoll ?? options?.RollOffsetDeg ?? 0;
                // The roll note is only given for the last wrist joint and only when the roll is
                // non-zero.
                var rollNote = j == last && roll != 0
                    ? $" Kamera dönüşü ({roll:+0;-0}°) J{j + 1}'yı erişilemeyen bölgeye itiyor: bu noktada/harekette kamera dönüşünü değiştirin ya da J1'i biraz oynatın."
                    : " Robotu kişiye doğru çevirin ya da bir hareket noktasına gidin.";
                throw new LookAtUnreachableException(
                    $"Bu pozdan kişiye bakılamıyor: {i + 1}. noktada J{j + 1} = {joints[j]:F1}° bilek sınırı dışında ([{lo:0.#}, {hi:0.#}])." +
                    rollNote);
            }
        }
    }

    /// <summary>
    /// Example: limits [-170, 170] and a value of 200 give 170.
    /// </summary>
    public double ClampJoint(int jointIndex, double value)
    {
        var range = JointLimitsDeg[jointIndex];
        return Math.Max(range[0], Math.Min(range[1], value));
    }

    /// <summary>
    /// Joint vektöründen kamera konumunu ve hedef verilmişse ona göre yatay mesafe, yükseklik,
    /// uzaklık, açı ve bakış hatasını hesaplar.
    /// </summary>
    public PointDescription Describe(double[] joints, double[] targetMm)
    {
        // Requires at least one value per limit entry before calling Forward.
        if (joints is null || joints.Length < JointLimitsDeg.Length)
        {
            throw new ArgumentException($"{JointLimitsDeg.Length} eklem gerekli.", nameof(joints));
        }

        var pose = Forward(joints);
        var camera = pose.PositionMm;
        // A missing target, or one with fewer than three values, yields only the camera position.
        if (targetMm is not { Length: >= 3 })
        {
            return new PointDescription { CameraMm = (double[])camera.Clone() };
        }

        // Offsets run from target to camera, so the height is positive when the camera is above
        // the target. The azimuth is the camera's bearing around the target in the x-y plane.
        // Example: dx 0, dy 500, dz -200 gives horizontal 500, height -200, distance ≈538.5 and
        // azimuth 90°.
        var dx = camera[0] - targetMm[0];
        var dy = camera[1] - targetMm[1];
        var dz = camera[2] - targetMm[2];
        return new PointDescription
        {
            CameraMm = (double[])camera.Clone(),
            HorizontalDistanceMm = Math.Sqrt(dx * dx + dy * dy),
            HeightAboveTargetMm = dz,
            DistanceMm = Math.Sqrt(dx * dx + dy * dy + dz * dz),
            AzimuthDeg = Math.Atan2(dy, dx) * 180 / Math.PI,
            AimErrorDeg = LookAtWristSolver.AimErrorDeg(pose, targetMm),
        };
    }

    /// <summary>Her noktanın verilen jointine, noktanın kamera dönüşü (yoksa <paramref name="offsetDeg"/>)
    /// kadar ekleme yapar.</summary>
    public static IReadOnlyList<JointWaypoint> AddJointOffset(IReadOnlyList<JointWaypoint> waypoints, int jointIndex, double offsetDeg)
    {
        // A waypoint's own CameraRollDeg replaces offsetDeg for that point. Waypoints without
        // joints, or too short to have jointIndex, pass through unchanged.
        var result = new List<JointWaypoint>(waypoints.Count);
        foreach (var w in waypoints)
        {
            if (w.Joints is null || w.Joints.Length <= jointIndex)
            {
                result.Add(w);
                continue;
            }
            var joints = (double[])w.Joints.Clone();
            joints[jointIndex] += w.CameraRollDeg ?? offsetDeg;
            result.Add(Copy(w, joints));
        }
        return result;
    }

    /// <summary>
    /// Builds a new waypoint carrying over the listed settings. The given joints array is stored as
    /// is, without cloning.
    /// </summary>
    private static JointWaypoint Copy(JointWaypoint w, double[] joints) => new()
    {
        Joints = joints,
        SpeedJ = w.SpeedJ,
        AccJ = w.AccJ,
        DwellMs = w.DwellMs,
        DurationMs = w.DurationMs,
        Cp = w.Cp,
        CameraRollDeg = w.CameraRollDeg,
    };
}
