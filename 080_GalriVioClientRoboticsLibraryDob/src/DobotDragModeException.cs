using System;

namespace GalriVio.Client.RoboticsLibrary.DobotLibrary.Services;

/// <summary>
/// The robot cannot be moved by the app while its drag-to-teach mode is on.
/// </summary>
public sealed class DobotDragModeException : InvalidOperationException
{
    public const string OperatorMessage =
        "Robot sürükleme (elle öğretme) modunda olduğu için uygulama onu hareket ettiremiyor. " +
        "Robottaki ya da DobotStudio Pro'daki sürükleme modunu kapatın, sonra tekrar deneyin.";

    /// <summary>
    /// This exception does not derive from DobotCommandRejectedException, so it carries no error id
    /// or controller reply, only the mode value.
    /// </summary>
    public DobotDragModeException(long robotMode)
        : base(OperatorMessage)
    {
        RobotMode = robotMode;
    }

    public long RobotMode { get; }
}
