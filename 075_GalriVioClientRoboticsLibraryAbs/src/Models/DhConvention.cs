namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

/// <summary>
/// Which Denavit–Hartenberg form a joint's <see cref="DhParameters"/> follow.
/// </summary>
public enum DhConvention
{
    /// <summary>Standard (distal) DH: Rz(θ)·Tz(d)·Tx(a)·Rx(α).</summary>
    Standard,
}
