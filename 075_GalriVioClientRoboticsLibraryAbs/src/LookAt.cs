/*
 * Turns a camera toward a target point by adjusting only three consecutive wrist joints.
 * SolveAsync repeatedly calls a caller-supplied forward-kinematics delegate and builds the desired
 * orientation with DesiredRotation. It measures the orientation error as a rotation vector, forms
 * a numerical 3x3 Jacobian by perturbing each wrist joint, and takes a clamped Newton step solved
 * by Cramer's rule. ApplyToSequenceAsync runs the solver along a waypoint list. It splits large
 * main-joint moves into sub-steps, interpolates camera roll, and seeds each solve with the
 * previous wrist solution. Undefined directions, singular Jacobians and non-convergence are
 * reported as LookAtUnreachableException.
 */
namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

/// <summary>
/// Kamera hedef noktaya yönlendirilemediğinde (tekil bilek konumu, yakınsamayan çözüm,
/// tanımsız bakış yönü ya da sınır dışı bilek) atılır.
/// </summary>
public sealed class LookAtUnreachableException : InvalidOperationException
{
    public LookAtUnreachableException(string message) : base(message) { }
}

/// <summary>
/// Tuning values passed through both solvers. With() clones the WorldUp array, so a copy made for
/// one sub-step never aliases the caller's vector.
/// </summary>
public sealed class LookAtOptions
{
    /// <summary>Dünya 'yukarı' yönü; ufuk bu eksene göre belirlenir.</summary>
    public double[] WorldUp { get; set; } = { 0, 0, 1 };
    /// <summary>Bakış ekseni etrafında uygulanan kamera dönüşü (derece); varsayılan 0.</summary>
    public double RollOffsetDeg { get; set; }

    /// <summary>Seçeneklerin kopyası; <paramref name="rollOffsetDeg"/> verilmişse
    /// dönüş açısı olarak o değer kullanılır.</summary>
    public LookAtOptions With(double? rollOffsetDeg = null) => new()
    {
        WorldUp = (double[])WorldUp.Clone(),
        RollOffsetDeg = rollOffsetDeg ?? RollOffsetDeg,
        ToleranceDeg = ToleranceDeg,
        MaxIterations = MaxIterations,
        WristStartIndex = WristStartIndex,
    };
    /// <summary>
    /// Convergence threshold, compared with the norm of the remaining rotation-vector error
    /// converted to degrees.
    /// </summary>
    public double ToleranceDeg { get; set; } = 0.05;
    /// <summary>
    /// Each iteration makes four forward-kinematics calls: one for the current pose and one for
    /// each perturbed wrist joint.
    /// </summary>
    public int MaxIterations { get; set; } = 20;
    /// <summary>Bilek eklemlerinin başlangıç indeksi.</summary>
    public int WristStartIndex { get; set; } = 3;
}

public static class LookAtWristSolver
{
    // Sayısal Jacobian için bilek eklemlerine uygulanan pertürbasyon (derece).
    private const double PerturbDeg = 0.5;

    /// <summary>
    /// Son 3 ekseni (bilek) kamerayı hedefe yönlendirecek şekilde ayarlanmış joint vektörünü döndürür.
    /// <paramref name="forwardKinematics"/>: joint vektöründen kamera pozunu veren ileri-kinematik.
    /// Başarısızlıkta <see cref="LookAtUnreachableException"/> atar.
    /// </summary>
    public static async Task<double[]> SolveAsync(
        double[] joints,
        double[] lookAtTargetMm,
        Func<double[], CancellationToken, Task<CartesianPose>> forwardKinematics,
        LookAtOptions options = null,
        CancellationToken cancellationToken = default)
    {
        // A null options argument means the defaults: WorldUp +z, no roll, a 0.05° tolerance, 20
        // iterations, and a wrist starting at index 3.
        options ??= new LookAtOptions();
        var w0 = options.WristStartIndex;
        // With the default WristStartIndex of 3, at least six joints are required.
        if (joints == null || joints.Length < w0 + 3)
        {
            throw new ArgumentException($"Joint dizisi en az {w0 + 3} eleman olmalı.", nameof(joints));
        }
        if (lookAtTargetMm == null || lookAtTargetMm.Length < 3)
        {
            throw new ArgumentException("Bakış noktası 3 eleman olmalı.", nameof(lookAtTargetMm));
        }
        if (forwardKinematics == null)
        {
            throw new ArgumentNullException(nameof(forwardKinematics));
        }

        // Works on a clone, so the caller's array is never modified. On success the returned array
        // is this clone.
        var q = (double[])joints.Clone();
        var lastError = double.MaxValue;
        for (var iter = 0; iter < options.MaxIterations; iter++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var pose = await forwardKinematics(q, cancellationToken).ConfigureAwait(false);
            var cDesired = DesiredRotation(pose.PositionMm, lookAtTargetMm, options);
            // Desired·currentᵀ is the world-frame rotation that carries the current camera
            // orientation onto the desired one. Its rotation vector, in radians, is the error to
            // drive to zero.
            var rError = Multiply(cDesired, Transpose(pose.Rotation));
            var error = RotationVector(rError);
            // Converted to degrees for the tolerance test. It is also kept for the message thrown
            // after the last iteration.
            lastError = Norm(error) * 180 / Math.PI;
            // Tested before building the Jacobian, so input that already aims at the target
            // returns after a single forward-kinematics call.
            if (lastError <= options.ToleranceDeg)
            {
                return q;
            }

            // 3x3 sayısal Jacobian: her bilek ekseni PerturbDeg kadar oynatılır ve oluşan
            // dönüş farkı (dönme vektörü olarak) ilgili sütuna yazılır.
            var jac = new double[3, 3];
            for (var j = 0; j < 3; j++)
            {
                var perturbed = (double[])q.Clone();
                // Joint values are in degrees, so each column is radians of rotation per degree of
                // joint motion. The solved delta therefore comes out in degrees.
                perturbed[w0 + j] += PerturbDeg;
                var pPose = await forwardKinematics(perturbed, cancellationToken).ConfigureAwait(false);
                // The relative rotation is taken in the world frame, the same frame as rError, so
                // the columns and the error vector are comparable.
                var rRel = Multiply(pPose.Rotation, Transpose(pose.Rotation));
                var col = RotationVector(rRel);
                for (var r = 0; r < 3; r++)
                {
                    jac[r, j] = col[r] / PerturbDeg;
                }
            }
            // Newton step: solves J·delta = error. Solve3 returns null when the determinant is
            // below 1e-12, for example when two wrist axes line up.
            var delta = Solve3(jac, error);
            if (delta == null)
            {
                throw new LookAtUnreachableException(
                    "Bakış çözümü tekil bilek konumunda (J5 ≈ 0): Jacobian çözülemedi.");
            }

            // Limits the largest wrist change to 30° per iteration and scales all three by the
            // same factor to keep the direction. Example: delta (60, 15, -6) gives scale 0.5, so
            // the step is (30, 7.5, -3).
            var maxDelta = Math.Max(Math.Abs(delta[0]), Math.Max(Math.Abs(delta[1]), Math.Abs(delta[2])));
            var scale = maxDelta > 30 ? 30 / maxDelta : 1.0;
            for (var j = 0; j < 3; j++)
            {
                // Only the wrist joints move; the main joints stay exactly as given.
                q[w0 + j] += delta[j] * scale;
            }
        }

        // Reached only when every iteration ended above the tolerance; lastError holds the final
        // measured error.
        throw new LookAtUnreachableException(
            $"Bakış çözümü {options.MaxIterations} iterasyonda yakınsamadı (kalan hata {lastError:F2}°).");
    }

    /// <summary>
    /// Her waypoint'te bilek jointleri kamerayı hedefe bakacak şekilde çözülür. Ana eklemlerdeki
    /// ardışık fark <paramref name="maxStepDeg"/> dereceyi aşarsa hareket ara adımlara bölünür;
    /// kamera dönüşü adımlar boyunca enterpole edilir ve her adım önceki çözümün bilek
    /// jointlerinden başlar.
    /// </summary>
    public static async Task<IReadOnlyList<JointWaypoint>> ApplyToSequenceAsync(
        IReadOnlyList<JointWaypoint> waypoints,
        double[] currentJoints,
        double[] lookAtTargetMm,
        Func<double[], CancellationToken, Task<CartesianPose>> forwardKinematics,
        LookAtOptions options = null,
        double maxStepDeg = 5,
        CancellationToken cancellationToken = default)
    {
        options ??= new LookAtOptions();
        var w0 = options.WristStartIndex;
        var result = new List<JointWaypoint>();
        // The start joints seed interpolation for the first waypoint. When they are null, the
        // first waypoint is solved in a single step.
        double[] previous = currentJoints == null ? null : (double[])currentJoints.Clone();
        // Wrist angles from the latest solve. They replace the ramp's wrist values so consecutive
        // solutions stay continuous instead of restarting from each waypoint's own wrist angles.
        double[] carried = null;
        // Null until the first jointed waypoint, so that waypoint's roll is not interpolated from
        // anything.
        double? previousRoll = null;
        foreach (var wp in waypoints)
        {
            // Waypoints without joints pass through unchanged. They update neither previous,
            // carried nor previousRoll.
            if (wp.Joints == null)
            {
                result.Add(wp);
                continue;
            }
            // A per-waypoint CameraRollDeg overrides the roll in options.
            var pointRoll = wp.CameraRollDeg ?? options.RollOffsetDeg;
            var startRoll = previousRoll ?? pointRoll;
            if (wp.Joints.Length < w0 + 3)
            {
                throw new ArgumentException($"Joint dizisi en az {w0 + 3} eleman olmalı.", nameof(waypoints));
            }

            // The step count comes from the largest change among the main joints, the indices
            // below w0. Example: a 12° change with maxStepDeg 5 gives ceil(2.4) = 3 sub-steps, at
            // fractions 1/3, 2/3 and 1. A maxStepDeg of zero or less, or no previous joints, means
            // one step.
            var steps = 1;
            if (previous != null && maxStepDeg > 0)
            {
                double maxDelta = 0;
                for (var j = 0; j < w0; j++)
                {
                    maxDelta = Math.Max(maxDelta, Math.Abs(wp.Joints[j] - previous[j]));
                }
                steps = Math.Max(1, (int)Math.Ceiling(maxDelta / maxStepDeg));
            }

            for (var s = 1; s <= steps; s++)
            {
                var f = (double)s / steps;
                var ramp = new double[wp.Joints.Length];
                for (var j = 0; j < ramp.Length; j++)
                {
                    // The final sub-step uses the waypoint's exact joints rather than previous +
                    // delta·1, so the target is hit without rounding drift.
                    ramp[j] = previous == null || s == steps
                        ? wp.Joints[j]
                        : previous[j] + (wp.Joints[j] - previous[j]) * f;
                }
                if (carried != null)
                {
                    // Overwrites the interpolated wrist values with the previous solution, so the
                    // solver starts near where the wrist already is.
                    Array.Copy(carried, 0, ramp, w0, 3);
                }

                // Roll is interpolated linearly between waypoints and is exactly the waypoint's
                // roll on the last sub-step.
                var roll = s == steps ? pointRoll : startRoll + (pointRoll - startRoll) * f;
                // The shared options object is reused when the roll is unchanged; otherwise a copy
                // with the new roll is made.
                var stepOptions = roll == options.RollOffsetDeg ? options : options.With(roll);
                var solved = await SolveAsync(ramp, lookAtTargetMm, forwardKinematics, stepOptions, cancellationToken).ConfigureAwait(false);
                carried = new[] { solved[w0], solved[w0 + 1], solved[w0 + 2] };
                // Every sub-step inherits the speed and acceleration. Dwell and Cp belong only to
                // the last sub-step, and CameraRollDeg records the roll actually used.
                result.Add(new JointWaypoint(solved, wp.SpeedJ, wp.AccJ, s == steps ? wp.DwellMs : 0)
                {
                    Cp = s == steps ? wp.Cp : null,
                    CameraRollDeg = roll,
                });
            }
            // The next interpolation starts from this waypoint's requested joints, not the solved
            // ones. Only the main joints come from here, because the wrist comes from carried.
            previous = wp.Joints;
            previousRoll = pointRoll;
        }
        // The result can hold more entries than the input, one per sub-step.
        return result;
    }

    /// <summary>Kameranın hedefe bakması için istenen dünya yönelimi. Sütunlar sol, yukarı ve
    /// ileri (= hedef − kamera) eksenleridir; sol eksen <see cref="LookAtOptions.WorldUp"/> ile ileri
    /// vektörel çarpımından bulunur, ardından <see cref="LookAtOptions.RollOffsetDeg"/> uygulanır.</summary>
    public static double[,] DesiredRotation(double[] cameraMm, double[] targetMm, LookAtOptions options = null)
    {
        options ??= new LookAtOptions();
        // Forward axis: a unit vector from camera to target. It is undefined when the two points
        // are closer than 1e-9 mm.
        var z = Normalize(new[] { targetMm[0] - cameraMm[0], targetMm[1] - cameraMm[1], targetMm[2] - cameraMm[2] })
            ?? throw new LookAtUnreachableException("Kamera bakış noktasının üstünde: yön tanımsız.");
        // WorldUp × forward vanishes when the view is parallel to WorldUp, for example looking
        // straight down with the default +z. Normalize also removes any scale of WorldUp.
        var left = Normalize(Cross(options.WorldUp, z))
            ?? throw new LookAtUnreachableException("Bakış yönü dünya 'yukarı' ekseniyle paralel: ufuk tanımsız.");
        // Forward and left are orthonormal, so this is already unit length. Together they form a
        // right-handed frame: left × up = forward.
        var up = Cross(z, left);
        // Rotates left and up by the roll angle within the plane perpendicular to forward; the
        // forward axis is unchanged. Example: at 90° the new left is the old up, and the new up is
        // the old left negated.
        if (options.RollOffsetDeg != 0)
        {
            var a = options.RollOffsetDeg * Math.PI / 180;
            var rollLeft = Add(Scale(left, Math.Cos(a)), Scale(up, Math.Sin(a)));
            var rollUp = Add(Scale(up, Math.Cos(a)), Scale(left, -Math.Sin(a)));
            left = rollLeft;
            up = rollUp;
        }
        // The columns are the camera's x (left), y (up) and z (forward) axes in world coordinates,
        // so CartesianPose.ZAxis of this matrix is the viewing direction.
        return new[,]
        {
            { left[0], up[0], z[0] },
            { left[1], up[1], z[1] },
            { left[2], up[2], z[2] },
        };
    }

    /// <summary>Pozun kamera ekseni (z) ile hedef yönü arasındaki açı (derece). Kamera hedefle
    /// çakışıyorsa 0 döner.</summary>
    public static double AimErrorDeg(CartesianPose pose, double[] targetMm)
    {
        // When the camera and target coincide there is no direction, and the error is reported as
        // 0.
        var dir = Normalize(new[]
        {
            targetMm[0] - pose.PositionMm[0],
            targetMm[1] - pose.PositionMm[1],
            targetMm[2] - pose.PositionMm[2],
        });
        if (dir == null)
        {
            return 0;
        }
        var z = pose.ZAxis;
        // Clamped because rounding can push the dot product slightly outside [-1, 1], where Acos
        // returns NaN. The result lies between 0° and 180°.
        var cos = Math.Clamp(Dot(dir, z), -1, 1);
        return Math.Acos(cos) * 180 / Math.PI;
    }

    private static double[,] Multiply(double[,] a, double[,] b)
    {
        var result = new double[3, 3];
        for (var i = 0; i < 3; i++)
        {
            for (var j = 0; j < 3; j++)
            {
                result[i, j] = a[i, 0] * b[0, j] + a[i, 1] * b[1, j] + a[i, 2] * b[2, j];
            }
        }
        return result;
    }

    /// <summary>
    /// For a rotation matrix the transpose is its inverse, which is how the relative rotations in
    /// SolveAsync are formed.
    /// </summary>
    private static double[,] Transpose(double[,] a)
    {
        var result = new double[3, 3];
        for (var i = 0; i < 3; i++)
        {
            for (var j = 0; j < 3; j++)
            {
                result[i, j] = a[j, i];
            }
        }
        return result;
    }

    /// <summary>3x3 dönme matrisinden dönme vektörü (eksen×açı, radyan). Sıfıra yakın açılarda
    /// küçük açı yaklaşımı, 180°'ye yakın açılarda köşegen yöntemi kullanılır.</summary>
    private static double[] RotationVector(double[,] r)
    {
        // For a rotation matrix, trace = 1 + 2·cos(angle). The clamp keeps Acos defined under
        // rounding.
        var cos = Math.Clamp((r[0, 0] + r[1, 1] + r[2, 2] - 1) / 2, -1, 1);
        var angle = Math.Acos(cos);
        // The antisymmetric part equals 2·sin(angle)·axis.
        var skew = new[] { r[2, 1] - r[1, 2], r[0, 2] - r[2, 0], r[1, 0] - r[0, 1] };
        // Near zero, sin(angle) ≈ angle, so half the antisymmetric part is already axis × angle.
        if (angle < 1e-9)
        {
            return new[] { skew[0] / 2, skew[1] / 2, skew[2] / 2 };
        }
        // Near 180° the antisymmetric part vanishes. The axis is recovered from the diagonal using
        // R = 2nnᵀ − I. The x component is taken as positive, and the signs of y and z follow
        // r[0,1] and r[0,2].
        if (Math.PI - angle < 1e-6)
        {
            var xx = Math.Sqrt(Math.Max(0, (r[0, 0] + 1) / 2));
            var yy = Math.Sqrt(Math.Max(0, (r[1, 1] + 1) / 2)) * (r[0, 1] >= 0 ? 1 : -1);
            var zz = Math.Sqrt(Math.Max(0, (r[2, 2] + 1) / 2)) * (r[0, 2] >= 0 ? 1 : -1);
            return Scale(new[] { xx, yy, zz }, angle);
        }
        // General case. Example: 90° about z gives trace 1, angle π/2, antisymmetric part (0,0,2),
        // s = π/4, and the result is (0, 0, π/2).
        var s = angle / (2 * Math.Sin(angle));
        return Scale(skew, s);
    }

    /// <summary>Basit 3x3 doğrusal çözücü (Cramer). Tekil durumda null döner.</summary>
    private static double[] Solve3(double[,] a, double[] b)
    {
        // Determinant by cofactor expansion along the first row.
        var dN = a[0, 0] * (a[1, 1] * a[2, 2] - a[1, 2] * a[2, 1])
               - a[0, 1] * (a[1, 0] * a[2, 2] - a[1, 2] * a[2, 0])
               + a[0, 2] * (a[1, 0] * a[2, 1] - a[1, 1] * a[2, 0]);
        if (Math.Abs(dN) < 1e-12)
        {
            return null;
        }
        var x = new double[3];
        for (var col = 0; col < 3; col++)
        {
            // Cramer's rule: the col-th unknown is det(A with column col replaced by b) / det(A).
            var m = (double[,])a.Clone();
            for (var row = 0; row < 3; row++)
            {
                m[row, col] = b[row];
            }
            var det = m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1])
                    - m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0])
                    + m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]);
            x[col] = det / dN;
        }
        return x;
    }

    private static double[] Cross(double[] a, double[] b) => new[]
    {
        a[1] * b[2] - a[2] * b[1],
        a[2] * b[0] - a[0] * b[2],
        a[0] * b[1] - a[1] * b[0],
    };

    private static double Dot(double[] a, double[] b) => a[0] * b[0] + a[1] * b[1] + a[2] * b[2];

    private static double Norm(double[] a) => Math.Sqrt(Dot(a, a));

    private static double[] Scale(double[] a, double s) => new[] { a[0] * s, a[1] * s, a[2] * s };

    private static double[] Add(double[] a, double[] b) => new[] { a[0] + b[0], a[1] + b[1], a[2] + b[2] };

    private static double[] Normalize(double[] a)
    {
        var n = Norm(a);
        // A null return is how callers detect an undefined direction; it is used instead of
        // dividing by a near-zero length.
        return n < 1e-9 ? null : Scale(a, 1 / n);
    }
}
