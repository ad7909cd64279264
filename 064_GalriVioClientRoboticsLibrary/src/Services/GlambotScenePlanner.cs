using GalriVio.Client.RoboticsLibrary.Abstractions.Models;
using GalriVio.Client.RoboticsLibrary.DobotLibrary.Services;
using GalriVio.Client.RoboticsLibrary.FairinoLibrary.Services;
using GalriVio.Client.RoboticsLibrary.KukaLibrary.Services;
using GalriVio.Client.RoboticsLibrary.RobotModelLibrary.Models;
using System.Diagnostics;

namespace GalriVio.Client.RoboticsLibrary.Services;

/// <summary>
/// 3D önizleme için sahne planlayıcı: robot değerinden (ör. "nova5") kurulu modeli bulur,
/// hareket tablosundaki bir hareketi sürücünün kinematiği ve hız sınırlarıyla zamanlar
/// (bakış noktası varsa bilek her örnekte hedefe çevrilir) ve her kare için link pozlarını verir.
/// Robota komut göndermez.
/// </summary>
public static class GlambotScenePlanner
{
    /// <summary>Önizlemenin oynattığı kare hızı.</summary>
    public const double FramesPerSecond = 30;

    /// <summary>Tabloda kaide yüksekliği yoksa kullanılan değer (mm).</summary>
    public const double DefaultPedestalMm = 1200;

    /// <summary>Harekette kamera önerisi yoksa kullanılan dikey görüş açısı (derece).</summary>
    public const double DefaultVerticalFovDeg = 40;

    /// <summary>Önizlemenin kamera görünümü dikey 3:4.</summary>
    public const double CameraAspect = 3.0 / 4.0;

    private static readonly RobotKinematicsProfile Iiwa14Profile = new(
        "KUKA LBR iiwa 14", Iiwa14Kinematics.Forward, Iiwa14Kinematics.JointLimitsDeg, Iiwa14Kinematics.Limits,
        wristStartIndex: Iiwa14Kinematics.WristStartIndex);

    /// <summary>Robot değerinin kurulu modeli; değer bilinmiyorsa ya da model yüklenemiyorsa null.</summary>
    public static RobotModel? ModelFor(string? robot)
    {
        if (string.IsNullOrWhiteSpace(robot))
            return null;
        try
        {
            return RobotModel.Find(robot);
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"[GLAMBOT3D] model yuklenemedi ({robot}): {ex.GetType().Name} {ex.Message}");
            return null;
        }
    }

    /// <summary>Robotun zamanlama ve bakış için kullanılan sürücü kinematiği; bilinmiyorsa null.</summary>
    private static RobotKinematicsProfile? ProfileFor(string? robot) => robot?.ToLowerInvariant() switch
    {
        "nova5" => Nova5Kinematics.Profile,
        "fr5" => Fr5Kinematics.Profile,
        "iiwa14" => Iiwa14Profile,
        _ => null,
    };

    /// <summary>Modelin linkleri; model yoksa null.</summary>
    public static GlambotSceneModel? DescribeModel(string? robot)
    {
        var model = ModelFor(robot);
        if (model is null)
            return null;
        return new GlambotSceneModel
        {
            Key = model.Key,
            DisplayName = model.DisplayName,
            JointCount = model.JointCount,
            Links = model.Links.Select(l => new GlambotSceneLink
            {
                Name = l.Name,
                HasMesh = l.MeshPath is not null,
                VisualOrigin = l.VisualOrigin is null ? null : Flatten(l.VisualOrigin),
                ColorRgba = l.ColorRgba,
            }).ToList(),
        };
    }

    /// <summary>Linkin mesh dosyası (STL baytları); link ya da mesh yoksa null.</summary>
    public static byte[]? ReadMesh(string? robot, int linkIndex)
    {
        var model = ModelFor(robot);
        if (model is null || linkIndex < 0 || linkIndex >= model.Links.Count || model.Links[linkIndex].MeshPath is null)
            return null;
        try
        {
            return model.ReadMeshBytes(model.Links[linkIndex]);
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"[GLAMBOT3D] mesh okunamadi ({robot} #{linkIndex}): {ex.GetType().Name} {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Eklem açılarındaki (derece) link pozları: kök linkten flanşa her link ve en sonda TCP (kamera)
    /// için 12 sayı — satır satır 3x3 dönüş ve konum (mm): r00 r01 r02 x r10 r11 r12 y r20 r21 r22 z.
    /// Model yoksa ya da eklem sayısı eksikse null.
    /// </summary>
    public static double[]? PoseFrame(string? robot, double[] joints)
    {
        var model = ModelFor(robot);
        if (model is null || joints is null || joints.Length < model.JointCount)
            return null;
        return PoseFrame(model, joints);
    }

    private static double[] PoseFrame(RobotModel model, double[] joints)
    {
        var poses = model.ForwardChain(joints);
        var frame = new double[poses.Count * 12];
        for (var i = 0; i < poses.Count; i++)
            Array.Copy(Flatten(poses[i]), 0, frame, i * 12, 12);
        return frame;
    }

    /// <summary>
    /// Hareketi hızı uygulanmış hâliyle zamanlar ve kareleri üretir. Eklemli noktası ikiden az olan
    /// hareketin (robottaki script'le çalışan hareketler) karesi olmaz.
    /// </summary>
    public static async Task<GlambotScenePlan> PlanAsync(string? robot, RobotMovementTable table, RobotMovement movement, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(table);
        ArgumentNullException.ThrowIfNull(movement);

        var scaled = movement.WithSpeedApplied();
        var target = scaled.LookAtTargetMm ?? table.LookAtTargetMm;
        var fov = scaled.CameraRecommendation is { VerticalFovDeg: > 0 } recommendation
            ? recommendation.VerticalFovDeg
            : DefaultVerticalFovDeg;

        GlambotScenePlan Result(IReadOnlyList<double[]>? frames = null, double frameSeconds = 0, double total = 0, string? error = null) => new()
        {
            Frames = frames ?? Array.Empty<double[]>(),
            FrameSeconds = frameSeconds,
            TotalSeconds = total,
            Error = error,
            PedestalMm = table.PedestalHeightMm ?? DefaultPedestalMm,
            TargetMm = target,
            VerticalFovDeg = fov,
            Aspect = CameraAspect,
        };

        var model = ModelFor(robot);
        var profile = ProfileFor(robot);
        if (model is null || profile is null)
            return Result(error: "model");

        if (scaled.Waypoints.Count(w => w.Joints is not null) < 2)
            return Result();

        try
        {
            var options = new LookAtOptions
            {
                RollOffsetDeg = scaled.CameraRollDeg ?? table.CameraRollDeg ?? 0,
                WristStartIndex = profile.WristStartIndex,
            };
            var trajectory = await TimedJointTrajectory.PlanAsync(
                scaled.Waypoints, target, options, profile.ForwardAsync, profile.TrajectoryLimits, cancellationToken).ConfigureAwait(false);

            // Örnekler sürücünün servo periyodunda; önizleme için FramesPerSecond'a seyreltilir, son
            // örnek her zaman eklenir.
            var step = Math.Max(1, (int)Math.Round(1.0 / FramesPerSecond / trajectory.SamplePeriodS));
            var frames = new List<double[]>();
            for (var i = 0; i < trajectory.Samples.Count; i += step)
            {
                cancellationToken.ThrowIfCancellationRequested();
                frames.Add(PoseFrame(model, trajectory.Samples[i]));
            }
            if (trajectory.Samples.Count > 0 && (trajectory.Samples.Count - 1) % step != 0)
                frames.Add(PoseFrame(model, trajectory.Samples[^1]));

            return Result(frames, step * trajectory.SamplePeriodS, trajectory.TotalSeconds);
        }
        catch (LookAtUnreachableException)
        {
            return Result(error: "unreachable");
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Ör. modelden az eklemli noktalar: metin önizlemede olduğu gibi gösterilir.
            return Result(error: ex.Message);
        }
    }

    private static double[] Flatten(CartesianPose pose)
    {
        var r = pose.Rotation;
        var p = pose.PositionMm;
        return
        [
            r[0, 0], r[0, 1], r[0, 2], p[0],
            r[1, 0], r[1, 1], r[1, 2], p[1],
            r[2, 0], r[2, 1], r[2, 2], p[2],
        ];
    }
}
