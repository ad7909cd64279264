/*
 * Read-only event data for a robot fault, carrying its kind, numeric error id, the command it
 * concerns and a message.
 */
namespace GalriVio.Client.RoboticsLibrary.Abstractions.Interfaces;

public class RobotFaultEventArgs(RobotFaultKind kind, int errorId, string command, string message)
    : EventArgs
{
    public RobotFaultKind Kind { get; } = kind;
    public int ErrorId { get; } = errorId;
    public string Command { get; } = command;
    public string Message { get; } = message;
}
