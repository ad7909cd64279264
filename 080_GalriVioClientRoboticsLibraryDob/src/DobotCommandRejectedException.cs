/*
 * Wraps a controller's rejection of a command as an exception that keeps the numeric error id, the
 * command sent and the raw reply, and maps known ids to operator-facing text.
 */
using System;

namespace GalriVio.Client.RoboticsLibrary.DobotLibrary.Services;

public class DobotCommandRejectedException : InvalidOperationException
{
    public DobotCommandRejectedException(int errorId, string command, string controllerReply, string message)
        : base(message)
    {
        ErrorId = errorId;
        Command = command;
        ControllerReply = controllerReply;
    }

    public int ErrorId { get; }

    public string Command { get; }

    public string ControllerReply { get; }

    public static string Describe(int errorId)
    {
        // The parameter codes carry the parameter position in their last digits: -30003 gives
        // -(-30003) - 30000 = 3, naming the third parameter. Ids outside the listed values and
        // ranges, such as -30000 or -30100, fall to the default text.
        return errorId switch
        {
            -1 => "kontrolcü komutu alamadı ya da yürütemedi",
            -2 => "robot TCP/IP kontrol modunda değil",
            -10000 => "kontrolcü bu komutu tanımıyor",
            -20000 => "parametre sayısı yanlış",
            <= -30001 and >= -30099 => $"{-errorId - 30000}. parametrenin tipi yanlış",
            <= -40001 and >= -40099 => $"{-errorId - 40000}. parametre izin verilen aralığın dışında (ör. eklem sınırı)",
            _ => "bilinmeyen hata",
        };
    }
}
