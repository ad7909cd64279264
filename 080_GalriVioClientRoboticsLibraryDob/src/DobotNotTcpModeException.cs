namespace GalriVio.Client.RoboticsLibrary.DobotLibrary.Services;

/// <summary>
/// Error -2: the robot refuses app connections because it isn't in TCP/IP control mode.
/// This is a setting the operator changes on the robot/DobotStudio Pro, so retrying can't
/// make it pass — which is why it gets its own exception with a plain message.
/// </summary>
public sealed class DobotNotTcpModeException : DobotCommandRejectedException
{
    /// <summary>
    /// Matches the -2 entry in Describe, so ErrorId of this exception is always -2.
    /// </summary>
    public const int Code = -2;

    public const string OperatorMessage =
        "Robot TCP/IP kontrol modunda olmadığı için uygulamanın komutlarını kabul etmiyor. " +
        "DobotStudio Pro'da Uzaktan Kontrol (Remote Control) ayarını \"TCP/IP Secondary development\" yapın, sonra uygulamadan yeniden bağlanın.";

    /// <summary>
    /// The message is fixed operator guidance; the command and raw reply are kept only for
    /// diagnosis.
    /// </summary>
    public DobotNotTcpModeException(string command, string controllerReply)
        : base(Code, command, controllerReply, OperatorMessage)
    {
    }
}
