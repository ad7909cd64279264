namespace GalriVio.Client.RoboticsLibrary.FairinoLibrary.Services;

/// <summary>
/// The robot is reachable but a specific command was refused by the controller
/// (a non-zero Fairino error reply).
/// </summary>
public class FairinoCommandRejectedException : InvalidOperationException
{
    /// <summary>
    /// The message becomes Exception.Message unchanged and is kept apart from controllerReply,
    /// which may be null. errorCode is stored as given.
    /// </summary>
    public FairinoCommandRejectedException(int errorCode, string command, string? controllerReply, string message)
        : base(message)
    {
        ErrorCode = errorCode;
        Command = command;
        ControllerReply = controllerReply;
    }

    /// <summary>Controller error code carried in the reply.</summary>
    public int ErrorCode { get; }

    /// <summary>The command that was rejected (e.g. <c>PointsTrsfFrame</c>).</summary>
    public string Command { get; }

    /// <summary>The full controller reply that carried the error.</summary>
    public string? ControllerReply { get; }
}

/// <summary>
/// Controller error 172: the robot's global (automatic-mode) speed is 0, so the
/// motion command was ignored.
/// </summary>
public sealed class FairinoGlobalSpeedZeroException : FairinoCommandRejectedException
{
    /// <summary>Fairino error code for a zero global speed.</summary>
    public const int Code = 172;

    /// <summary>Operator-facing reason for the exception (Turkish).</summary>
    public const string OperatorMessage =
        "Robotun otomatik mod hızı 0 olduğu için hareket edemiyor. Uygulama robota bağlıyken robotun web panelinde sağ üstteki Speed (hız) değerini 0'dan büyük yapın (ör. %100) ve tekrar deneyin. Otomatik ve manuel modun hızları ayrıdır.";

    /// <summary>
    /// Code and message are fixed here, so Message is always the Turkish operator text and
    /// ErrorCode is always 172. Only the command and the reply vary per throw.
    /// </summary>
    public FairinoGlobalSpeedZeroException(string command, string? controllerReply)
        : base(Code, command, controllerReply, OperatorMessage)
    {
    }
}

/// <summary>
/// Controller error 123: the robot is in drag-teach (hand-guiding) mode, which
/// blocks remote motion control.
/// </summary>
public sealed class FairinoDragModeException : FairinoCommandRejectedException
{
    /// <summary>Fairino error code for drag-teach mode.</summary>
    public const int Code = 123;

    /// <summary>Operator-facing reason for the exception (Turkish).</summary>
    public const string OperatorMessage =
        "Robot sürükleme (elle öğretme) modunda olduğu için uygulama onu kontrol edemiyor. Robotun web panelinde sürükleme modunu kapatın (el ikonu); uygulama en geç 15 saniye içinde yeniden bağlanır.";

    /// <summary>
    /// As in the zero-speed case, ErrorCode is always 123 and Message is always the Turkish
    /// operator text, whatever the controller replied.
    /// </summary>
    public FairinoDragModeException(string command, string? controllerReply)
        : base(Code, command, controllerReply, OperatorMessage)
    {
    }
}
