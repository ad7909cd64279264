using System.Buffers.Binary;

namespace GalriVio.Client.RoboticsLibrary.DobotLibrary.Models;

/// <summary>
/// 30004 geri besleme portunun 1440 baytlık paketi (küçük-endian). Yalnız sürücünün okuduğu
/// alanlar çözülür: RobotMode (24), QActual (432, 6 double), ToolVectorActual (624, 6 double),
/// User (1012), Tool (1013), ErrorStatus (1029), robot türü (1031).
/// </summary>
public class FeedbackData
{
    public const int PacketSize = 1440;

    private const int MessageSizeOffset = 0;
    private const int RobotModeOffset = 24;
    private const int QActualOffset = 432;
    private const int ToolVectorActualOffset = 624;
    private const int UserOffset = 1012;
    private const int ToolOffset = 1013;
    private const int ErrorStatusOffset = 1029;
    private const int RobotTypeOffset = 1031;

    public int MessageSize;
    /// <summary>1 init, 2 fren açık, 4 devre dışı, 5 etkin/boşta, 6 sürükleme, 7 çalışıyor, 8 kayıt, 9 alarm, 10 duraklatıldı, 11 jog.</summary>
    public long RobotMode;
    /// <summary>Gerçek eklem açıları (derece).</summary>
    public double[]? QActual;
    /// <summary>Gerçek takım pozu: x, y, z (mm), rx, ry, rz (derece).</summary>
    public double[]? ToolVectorActual;
    public byte User;
    public byte Tool;
    public byte ErrorStatus;
    public byte RobotType;

    /// <summary>Bir paketi çözer; <paramref name="packet"/> en az <see cref="PacketSize"/> bayttır.</summary>
    public static FeedbackData Parse(ReadOnlySpan<byte> packet)
    {
        if (packet.Length < PacketSize)
        {
            throw new FormatException($"Dobot geri besleme paketi kısa: {packet.Length} bayt.");
        }

        return new FeedbackData
        {
            MessageSize = BinaryPrimitives.ReadUInt16LittleEndian(packet.Slice(MessageSizeOffset, 2)),
            RobotMode = (long)BinaryPrimitives.ReadUInt64LittleEndian(packet.Slice(RobotModeOffset, 8)),
            QActual = ReadDoubles(packet, QActualOffset, 6),
            ToolVectorActual = ReadDoubles(packet, ToolVectorActualOffset, 6),
            User = packet[UserOffset],
            Tool = packet[ToolOffset],
            ErrorStatus = packet[ErrorStatusOffset],
            RobotType = packet[RobotTypeOffset],
        };
    }

    private static double[] ReadDoubles(ReadOnlySpan<byte> packet, int offset, int count)
    {
        var values = new double[count];
        for (int i = 0; i < count; i++)
        {
            values[i] = BinaryPrimitives.ReadDoubleLittleEndian(packet.Slice(offset + i * 8, 8));
        }
        return values;
    }
}
