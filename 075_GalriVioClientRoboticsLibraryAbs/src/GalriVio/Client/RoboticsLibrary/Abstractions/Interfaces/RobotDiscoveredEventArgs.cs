/*
 * Event data for a discovered robot: the IP address is required, while the type code and model
 * stay null unless supplied.
 */
namespace GalriVio.Client.RoboticsLibrary.Abstractions.Interfaces;

public class RobotDiscoveredEventArgs(string ipAddress, int? robotType = null, string? model = null) : EventArgs
{
    public string IpAddress { get; } = ipAddress;
    public int? RobotType { get; } = robotType;
    public string? Model { get; } = model;
}
