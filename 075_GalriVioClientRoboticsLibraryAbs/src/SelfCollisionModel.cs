/*
 * Checks a robot arm for self-collision and for clearance to a pedestal and a floor by treating
 * each collider, and an optional camera, as a cylinder. The link-frame delegate turns joint angles
 * into world poses. Apply moves each collider's axis ends into world coordinates. CylinderGap,
 * which is built on SegmentClosest, then gives an approximate signed gap. The constructor fills
 * the ignored-pair set once by random sampling, so the delegate and the colliders must already
 * work while the object is being built. Each check returns only the smallest gap under its
 * threshold, or null when no gap falls below it.
 */
namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>A self-collision model: <see cref="CylinderCollider"/>s in link frames.
/// Adjacent links and structurally always-close pairs are filtered out; the rest
/// are real collision checks.</summary>
public sealed class SelfCollisionModel
{
    /// <summary>
    /// Maps joint angles in degrees to one world pose per link, indexed by
    /// CylinderCollider.LinkIndex, so every collider's LinkIndex must be a valid index into its
    /// result.
    /// </summary>
    private readonly Func<double[], IReadOnlyList<CartesianPose>> _frames;
    private readonly IReadOnlyList<CylinderCollider> _colliders;
    /// <summary>
    /// Holds pairs of collider indices (i, j) with i &lt; j in _colliders order; Check looks them
    /// up by its own loop indices, which match because it adds colliders in that same order.
    /// </summary>
    private readonly HashSet<(int, int)> _ignored;

    public SelfCollisionModel(
        Func<double[], IReadOnlyList<CartesianPose>> linkFrames,
        IReadOnlyList<CylinderCollider> colliders,
        double[][] jointLimitsDeg)
    {
        _frames = linkFrames ?? throw new ArgumentNullException(nameof(linkFrames));
        _colliders = colliders ?? throw new ArgumentNullException(nameof(colliders));
        // Runs after _frames and _colliders are set because the sampling calls both;
        // jointLimitsDeg has one {min, max} row per joint.
        _ignored = FindStructuralPairs(jointLimitsDeg);
    }

    public IReadOnlyList<CylinderCollider> Colliders => _colliders;
    public IReadOnlyCollection<(int A, int B)> IgnoredPairs => _ignored;

    private const int Camera = -1;

    /// <summary>Gap below which a pair counts as close while searching for
    /// structural pairs.</summary>
    private const double StructuralGapMm = 10.0;

    /// <param name="marginMm">Flag when the gap falls below this
    /// (0 = pure contact).</param>
    public SelfCollisionHit? Check(
        double[] jointsDeg,
        CartesianPose? cameraPose,
        double cameraRadiusMm,
        double cameraFrontMm,
        double marginMm = 0.0,
        double cameraBackMm = 0.0)
    {
        IReadOnlyList<CartesianPose> frames = _frames(jointsDeg);

        // Holds one world-space axis segment per collider, in _colliders order.
        var segs = new List<(double[] P0, double[] P1, double Radius, int Link, string Name)>(_colliders.Count + 1);
        foreach (CylinderCollider c in _colliders)
        {
            CartesianPose f = frames[c.LinkIndex];
            segs.Add((Apply(f, c.P0), Apply(f, c.P1), c.RadiusMm, c.LinkIndex, c.Name));
        }

        SelfCollisionHit? worst = null;

        // Visits each unordered pair once (j > i), and same-link pairs also fall to the adjacency
        // test because their difference is 0. Of the remaining pairs, the smallest gap below
        // marginMm wins, and the strict comparisons keep the first one on ties. Example: marginMm
        // 0 with gaps 4, -3 and -5 reports -5.
        for (int i = 0; i < segs.Count; i++)
            for (int j = i + 1; j < segs.Count; j++)
            {
                // Adjacent links meet at their joint.
                if (Math.Abs(segs[i].Link - segs[j].Link) <= 1)
                {
                    continue;
                }

                if (_ignored.Contains((i, j)))
                {
                    continue;
                }

                double gap = CylinderGap(
                    segs[i].P0, segs[i].P1, segs[i].Radius,
                    segs[j].P0, segs[j].P1, segs[j].Radius);
                if (gap < marginMm && (worst == null || gap < worst.ClearanceMm))
                {
                    worst = new SelfCollisionHit(segs[i].Name, segs[j].Name, gap);
                }
            }

        // The camera is checked as a cylinder along its z-axis.
        if (cameraPose != null)
        {
            // This is the index of the last frame; colliders on it or on the frame before it are
            // skipped for the camera.
            int last = frames.Count - 1;
            // The third rotation column is the camera's z-axis in world coordinates.
            double[] axis =
            {
                cameraPose.Rotation[0, 2],
                cameraPose.Rotation[1, 2],
                cameraPose.Rotation[2, 2],
            };
            double[] p = cameraPose.PositionMm;
            // The camera segment runs from cameraBackMm behind the position to cameraFrontMm ahead
            // of it; with the default back of 0 it starts at the camera position itself.
            double[] a = new[]
                {
                    p[0] - (axis[0] * cameraBackMm),
                    p[1] - (axis[1] * cameraBackMm),
                    p[2] - (axis[2] * cameraBackMm),
                };
            double[] b = new[]
                {
                    p[0] + (axis[0] * cameraFrontMm),
                    p[1] + (axis[1] * cameraFrontMm),
                    p[2] + (axis[2] * cameraFrontMm),
                };
            foreach ((double[] P0, double[] P1, double R, int Link, string Name) in segs)
            {
                // Links next to the last link carry the camera mount.
                if (Link >= last - 1)
                {
                    continue;
                }

                double gap = CylinderGap(a, b, cameraRadiusMm, P0, P1, R);
                if (gap < marginMm && (worst == null || gap < worst.ClearanceMm))
                {
                    worst = new SelfCollisionHit("kamera", Name, gap);
                }
            }
        }

        return worst;
    }

    /// <summary>Clearance to the pedestal, modelled as a cylinder from (0,0,-height)
    /// to the origin with the pedestal radius. Worst over colliders and the camera;
    /// only gaps below <paramref name="reportBelowMm"/> are reported.</summary>
    public SelfCollisionHit? CheckPedestal(
        double[] jointsDeg,
        CartesianPose? cameraPose,
        double cameraRadiusMm,
        double cameraFrontMm,
        double cameraBackMm,
        double pedestalRadiusMm,
        double pedestalHeightMm,
        double reportBelowMm)
    {
        IReadOnlyList<CartesianPose> frames = _frames(jointsDeg);
        // The pedestal axis runs from below the origin up to it. Math.Max keeps it at least 1 mm
        // long, so a zero or negative height still gives a real segment. Example: height 400 gives
        // (0,0,-400) to (0,0,0).
        var top = new[] { 0d, 0d, -Math.Max(1d, pedestalHeightMm) };
        var c = new[] { 0d, 0d, 0d };

        SelfCollisionHit? worst = null;

        // Shared by the colliders and the camera; it captures worst, so the smallest gap below
        // reportBelowMm across all tests survives.
        void Test(double[] a, double[] b, double radius, string name)
        {
            double gap = CylinderGap(a, b, radius, top, c, pedestalRadiusMm);
            if (gap < reportBelowMm && (worst == null || gap < worst.ClearanceMm))
            {
                worst = new SelfCollisionHit(name, "kaide", gap);
            }
        }

        foreach (CylinderCollider cyl in _colliders)
        {
            // Link 0 sits on the pedestal itself.
            if (cyl.LinkIndex == 0)
            {
                continue;
            }

            CartesianPose f = frames[cyl.LinkIndex];
            Test(Apply(f, cyl.P0), Apply(f, cyl.P1), cyl.RadiusMm, cyl.Name);
        }

        if (cameraPose != null)
        {
            double[] axis =
            {
                cameraPose.Rotation[0, 2],
                cameraPose.Rotation[1, 2],
                cameraPose.Rotation[2, 2],
            };
            double[] p = cameraPose.PositionMm;
            Test(
                new[]
                    {
                        p[0] - (axis[0] * cameraBackMm),
                        p[1] - (axis[1] * cameraBackMm),
                        p[2] - (axis[2] * cameraBackMm),
                    },
                new[]
                    {
                        p[0] + (axis[0] * cameraFrontMm),
                        p[1] + (axis[1] * cameraFrontMm),
                        p[2] + (axis[2] * cameraFrontMm),
                    },
                cameraRadiusMm,
                "kamera");
        }

        return worst;
    }

    /// <summary>Clearance to the floor plane at <paramref name="floorZMm"/>: the lowest
    /// point of each cylinder minus the floor height. Worst over colliders and the camera;
    /// only gaps below <paramref name="reportBelowMm"/> are reported.</summary>
    public SelfCollisionHit? CheckFloor(
        double[] jointsDeg,
        CartesianPose? cameraPose,
        double cameraRadiusMm,
        double cameraFrontMm,
        double cameraBackMm,
        double floorZMm,
        double reportBelowMm)
    {
        IReadOnlyList<CartesianPose> frames = _frames(jointsDeg);
        SelfCollisionHit? worst = null;

        void Test(double[] a, double[] b, double radius, string name)
        {
            // This is the signed height of the cylinder's lowest point over the floor; a negative
            // value means it reaches below floorZMm.
            double gap = LowestZ(a, b, radius) - floorZMm;
            if (gap < reportBelowMm && (worst == null || gap < worst.ClearanceMm))
            {
                worst = new SelfCollisionHit(name, "zemin", gap);
            }
        }

        foreach (CylinderCollider c in _colliders)
        {
            // Link 0 stands on the base and is skipped.
            if (c.LinkIndex == 0)
            {
                continue;
            }

            CartesianPose f = frames[c.LinkIndex];
            Test(Apply(f, c.P0), Apply(f, c.P1), c.RadiusMm, c.Name);
        }

        if (cameraPose != null)
        {
            double[] axis =
            {
                cameraPose.Rotation[0, 2],
                cameraPose.Rotation[1, 2],
                cameraPose.Rotation[2, 2],
            };
            double[] p = cameraPose.PositionMm;
            Test(
                new[]
                    {
                        p[0] - (axis[0] * cameraBackMm),
                        p[1] - (axis[1] * cameraBackMm),
                        p[2] - (axis[2] * cameraBackMm),
                    },
                new[]
                    {
                        p[0] + (axis[0] * cameraFrontMm),
                        p[1] + (axis[1] * cameraFrontMm),
                        p[2] + (axis[2] * cameraFrontMm),
                    },
                cameraRadiusMm,
                "kamera");
        }

        return worst;
    }

    /// <summary>Lowest z of a cylinder: the lower axis end, lowered by the radius
    /// scaled with the axis tilt.</summary>
    private static double LowestZ(double[] a, double[] b, double r)
    {
        double[] u = Sub(b, a);
        double len = Math.Sqrt(Dot(u, u));
        // uz is the cosine of the axis tilt from vertical; a zero-length axis is treated as
        // horizontal, so the full radius applies.
        double uz = len < 1e-9 ? 0 : u[2] / len;
        // Example: with a.z 100, b.z 300 and r 40, a vertical axis (uz 1) gives 100; a horizontal
        // axis at z 100 (uz 0) gives 60.
        return Math.Min(a[2], b[2]) - (r * Math.Sqrt(Math.Max(0, 1 - (uz * uz))));
    }

    /// <summary>Samples 200 random joint configurations within the limits; pairs closer
    /// than <see cref="StructuralGapMm"/> in at least 160 of them are structural and ignored.</summary>
    private HashSet<(int, int)> FindStructuralPairs(double[][] limits)
    {
        // The fixed seed makes the ignored set the same on every construction with the same
        // inputs.
        var rnd = new Random(1);
        int n = _colliders.Count;
        var close = new int[n, n];
        for (int t = 0; t < 200; t++)
        {
            // Draws one uniform angle per joint between l[0] and l[1]; the array length equals the
            // number of limit rows.
            var midd = limits.Select(l => l[0] + (rnd.NextDouble() * (l[1] - l[0]))).ToArray();
            IReadOnlyList<CartesianPose> frames = _frames(midd);
            var segs = _colliders
                .Select(c =>
                {
                    CartesianPose f = frames[c.LinkIndex];
                    return (A: Apply(f, c.P0), B: Apply(f, c.P1), R: c.RadiusMm);
                })
                .ToList();
            for (int i = 0; i < n; i++)
            {
                for (int j = i + 1; j < n; j++)
                {
                    // Counts closeness for all pairs, adjacent ones included; Check skips adjacent
                    // links separately.
                    if (CylinderGap(segs[i].A, segs[i].B, segs[i].R, segs[j].A, segs[j].B, segs[j].R) < StructuralGapMm)
                    {
                        close[i, j]++;
                    }
                }
            }
        }

        var ignored = new HashSet<(int, int)>();
        for (int i = 0; i < n; i++)
        {
            for (int j = i + 1; j < n; j++)
            {
                // 160 of 200 samples means the pair was close in at least 80% of the sampled
                // poses.
                if (close[i, j] >= 160)
                {
                    ignored.Add((i, j));
                }
            }
        }

        return ignored;
    }

    /// <summary>Transform collider points (link frame) according to world pose.</summary>
    private static double[] Apply(CartesianPose f, double[] p)
    {
        double[,] R = f.Rotation;
        // The world point is the frame position plus the rotation times the local point. Example:
        // identity rotation, position (100,0,0) and point (0,0,50) give (100,0,50).
        return new[]
            {
                f.PositionMm[0] + (R[0, 0] * p[0]) + (R[0, 1] * p[1]) + (R[0, 2] * p[2]),
                f.PositionMm[1] + (R[1, 0] * p[0]) + (R[1, 1] * p[1]) + (R[1, 2] * p[2]),
                f.PositionMm[2] + (R[2, 0] * p[0]) + (R[2, 1] * p[1]) + (R[2, 2] * p[2]),
            };
    }

    /// <summary>Approximate gap between two cylinders: the distance between the closest
    /// points on their axes, minus each radius scaled by the sine of the angle between
    /// the connecting direction and that cylinder's axis.</summary>
    public static double CylinderGap(
        double[] a0, double[] a1, double ra,
        double[] b0, double[] b1, double rb)
    {
        SegmentClosest(a0, a1, b0, b1, out double[] c1, out double[] c2);
        double[] diff = Sub(c2, c1);
        double dist = Math.Sqrt(Dot(diff, diff));
        // The axes touch or cross, so there is no connecting direction; the full overlap of both
        // radii is reported.
        if (dist < 1e-9)
        {
            return -(ra + rb);
        }

        var u = new[] { diff[0] / dist, diff[1] / dist, diff[2] / dist };
        // Example: parallel axes 50 apart with radii 20 and 10 have u perpendicular to both, so
        // each sine is 1 and the gap is 20. Collinear axes placed end to end give sines of 0, so
        // the gap is the bare axis distance.
        return dist
            - (ra * PerpNorm(u, Sub(a1, a0)))
            - (rb * PerpNorm(u, Sub(b1, b0)));
    }

    /// <summary>Sine of the angle between unit vector <paramref name="u"/> and the axis
    /// (1 for a degenerate axis).</summary>
    private static double PerpNorm(double[] u, double[] axis)
    {
        double len = Math.Sqrt(Dot(axis, axis));
        if (len < 1e-9)
        {
            // A point-like axis has no direction, so the full radius counts.
            return 1;
        }

        double d = Dot(u, axis) / len;
        return Math.Sqrt(Math.Max(0, 1 - (d * d)));
    }

    /// <summary>Shortest distance between two segments.</summary>
    public static double SegmentDistance(double[] p1, double[] q1, double[] p2, double[] q2)
    {
        SegmentClosest(p1, q1, p2, q2, out double[] c1, out double[] c2);
        double[] diff = Sub(c1, c2);
        return Math.Sqrt(Dot(diff, diff));
    }

    /// <summary>Closest pair of points between two segments.</summary>
    public static void SegmentClosest(
        double[] p1, double[] q1, double[] p2, double[] q2,
        out double[] c1, out double[] c2)
    {
        double[] u = Sub(q1, p1);
        double[] v = Sub(q2, p2);
        double[] w = Sub(p1, p2);
        // a and e are the squared segment lengths; s parameterises the first segment and t the
        // second, both within [0,1].
        double a = Dot(u, u);
        double e = Dot(v, v);
        double d = Dot(v, w);
        // Both segments are points, so their start points are the answer, cloned so callers never
        // share the input arrays.
        if (a <= 1e-9 && e <= 1e-9)
        {
            c1 = (double[])p1.Clone();
            c2 = (double[])p2.Clone();
            return;
        }

        double s;
        double t;
        // The first segment is a point, so p1 is projected onto the second segment.
        if (a <= 1e-9)
        {
            s = 0;
            t = Math.Clamp(d / e, 0, 1);
        }
        else
        {
            double b = Dot(u, w);
            // The second segment is a point, so p2 is projected onto the first segment.
            if (e <= 1e-9)
            {
                t = 0;
                s = Math.Clamp(-b / a, 0, 1);
            }
            else
            {
                double c = Dot(u, v);
                double denom = (a * e) - (c * c);
                // For near-parallel segments (denom about 0), s is fixed at 0 and t follows from
                // it.
                s = denom > 1e-9 ? Math.Clamp(((c * d) - (b * e)) / denom, 0, 1) : 0;
                t = ((c * s) + d) / e;
                // When t falls outside [0,1], it is clamped to the nearer end and s is recomputed
                // as the closest point on the first segment to that end.
                if (t < 0)
                {
                    t = 0;
                    s = Math.Clamp(-b / a, 0, 1);
                }
                else if (t > 1)
                {
                    t = 1;
                    s = Math.Clamp((c - b) / a, 0, 1);
                }
            }
        }

        c1 = new[] { p1[0] + (u[0] * s), p1[1] + (u[1] * s), p1[2] + (u[2] * s) };
        c2 = new[] { p2[0] + (v[0] * t), p2[1] + (v[1] * t), p2[2] + (v[2] * t) };
    }

    private static double[] Sub(double[] a, double[] b) => new[] { a[0] - b[0], a[1] - b[1], a[2] - b[2] };

    private static double Dot(double[] a, double[] b) => (a[0] * b[0]) + (a[1] * b[1]) + (a[2] * b[2]);
}
