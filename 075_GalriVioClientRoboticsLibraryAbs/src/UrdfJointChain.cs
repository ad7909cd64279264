/*
 * Builds the world pose of every frame in a serial chain of revolute joints from per-joint origin
 * offsets and joint angles in degrees. Frames walks the chain once, composing each origin's
 * translation and roll-pitch-yaw rotation with a rotation about the new z-axis. It returns the
 * base pose plus one pose per origin.
 */
namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

using System;
using System.Collections.Generic;

/// <summary>URDF-style kinematic chain: <c>T_i+1 = T_i ·
/// transform(origin_i) · Rz(joint_i)</c>, revolute joints about the z-axis.</summary>
public static class UrdfJointChain
{
    /// <summary>Frames from the base (index 0) through each joint; each origin is
    /// {x, y, z, roll, pitch, yaw}.</summary>
    public static IReadOnlyList<CartesianPose> Frames(double[][] origins, double[] jointsDeg)
    {
        // The capacity is one more than origins because index 0 holds the base at the identity
        // pose; jointsDeg needs at least origins.Length entries.
        var result = new List<CartesianPose>(origins.Length + 1);
        double[,] R =
        {
            { 1, 0, 0 },
            { 0, 1, 0 },
            { 0, 0, 1 },
        };
        var t = new double[3];
        result.Add(new CartesianPose((double[])t.Clone(), (double[,])R.Clone()));
        for (int i = 0; i < origins.Length; i++)
        {
            double[] o = origins[i];
            // The offset is rotated by the parent orientation before this joint turns, so the
            // origin's xyz is expressed in the parent frame.
            t = Add(t, Mul(R, new[] { o[0], o[1], o[2] }));
            R = Mul(R, Rpy(o[3], o[4], o[5]));
            // Example: origin {0,0,100,0,0,0} with a joint angle of 90 degrees puts the frame 100
            // mm up, with its x-axis along world y.
            double q = jointsDeg[i] * Math.PI / 180.0;
            R = Mul(
                R,
                new double[,]
                {
                    { Math.Cos(q), -Math.Sin(q), 0 },
                    { Math.Sin(q), Math.Cos(q), 0 },
                    { 0, 0, 1 },
                });
            result.Add(new CartesianPose((double[])t.Clone(), (double[,])R.Clone()));
        }

        return result;
    }

    private static double[,] Rpy(double r, double p, double y)
    {
        double cr = Math.Cos(r);
        double sr = Math.Sin(r);
        double cp = Math.Cos(p);
        double sp = Math.Sin(p);
        double cy = Math.Cos(y);
        double sy = Math.Sin(y);
        // The matrix is Rz(yaw) · Ry(pitch) · Rx(roll), so roll is applied first in the local
        // frame.
        return new double[,]
        {
            { cy * cp, (cy * sp * sr) - (sy * cr), (cy * sp * cr) + (sy * sr) },
            { sy * cp, (sy * sp * sr) + (cy * cr), (sy * sp * cr) - (cy * sr) },
            { -sp, cp * sr, cp * cr },
        };
    }

    private static double[,] Mul(double[,] a, double[,] b)
    {
        var r = new double[3, 3];
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                double s = 0;
                for (int k = 0; k < 3; k++)
                {
                    s += a[i, k] * b[k, j];
                }

                r[i, j] = s;
            }
        }

        return r;
    }

    private static double[] Mul(double[,] a, double[] v) =>
        new[]
        {
            (a[0, 0] * v[0]) + (a[0, 1] * v[1]) + (a[0, 2] * v[2]),
            (a[1, 0] * v[0]) + (a[1, 1] * v[1]) + (a[1, 2] * v[2]),
            (a[2, 0] * v[0]) + (a[2, 1] * v[1]) + (a[2, 2] * v[2]),
        };

    private static double[] Add(double[] a, double[] b) => new[] { a[0] + b[0], a[1] + b[1], a[2] + b[2] };
}
