namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

using System;

/// <summary>Degree ↔ radian conversions in one place instead of repeated
/// inline factors (<c>deg * Pi / 180</c> / <c>rad * 180 / Pi</c>).</summary>
public static class Units
{
    /// <summary>
    /// For example, DegToRad(180) = π and RadToDeg(π) = 180.
    /// </summary>
    public static float DegToRad(float deg) => deg * (MathF.PI / 180f);
    public static double DegToRad(double deg) => deg * (Math.PI / 180d);
    public static float RadToDeg(float rad) => 180f * (rad / MathF.PI);
    public static double RadToDeg(double rad) => 180d * (rad / Math.PI);
}
