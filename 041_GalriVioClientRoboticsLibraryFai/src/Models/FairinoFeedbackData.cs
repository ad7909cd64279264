using System.Buffers.Binary;

namespace GalriVio.Client.RoboticsLibrary.FairinoLibrary.Models;

/// <summary>
/// 8083 durum akışının bir örneği. Paket küçük-endian ve boşluksuz: <c>0x5A5A</c> başlık (2),
/// sayaç (1), veri uzunluğu (2), veri, sağlama toplamı (2). Veri alanında program_state (1),
/// robot_state (1), main_code (int), sub_code (int), robot_mode (1), eklem açıları (6 double,
/// derece), ... , EmergencyStop (1), motion_done (int) sırası izlenir.
/// </summary>
public sealed class FairinoFeedbackData
{
    public const ushort FrameHead = 0x5A5A;
    /// <summary>Başlık + sayaç + uzunluk.</summary>
    public const int HeaderSize = 5;

    // Offsets inside the data block (after the 5-byte header).
    private const int ProgramStateOffset = 0;
    private const int RobotStateOffset = 1;
    private const int MainCodeOffset = 2;
    private const int SubCodeOffset = 6;
    private const int RobotModeOffset = 10;
    private const int JointsOffset = 11;
    // jt_cur_pos, tl_cur_pos, flange_cur_pos, actual_qd, actual_qdd (5 × 48), TCP speeds
    // (2 + 6 + 2 + 6 doubles), jt_cur_tor (48), tool/user (2 × 4), six digital bytes, three
    // analog words, two force/torque arrays (2 × 48) and ft_sensor_active come before EmergencyStop.
    private const int EmergencyStopOffset = 544;
    private const int MotionDoneOffset = 545;
    /// <summary>Okunan son alanın bittiği yer; daha kısa veri çözülmez.</summary>
    public const int MinDataLength = MotionDoneOffset + 4;

    public double[] Joints { get; init; } = new double[6];
    /// <summary>Örneğin yerel alındığı an (UTC).</summary>
    public DateTime SampledAtUtc { get; init; }
    /// <summary>0 durdu, 1 durdu (boşta), 2 çalışıyor, 3 duraklatıldı.</summary>
    public int ProgramState { get; init; }
    public int RobotState { get; init; }
    /// <summary>Robot_mode 0 = otomatik; 1 = manuel; 2 = sürükleme.</summary>
    public int RobotMode { get; init; }
    public int MainErrorCode { get; init; }
    public int SubErrorCode { get; init; }
    /// <summary>
    /// Durum paketi hatayı ana/alt kod olarak taşır; tek kod olarak ana kod kullanılır.
    /// </summary>
    public int ErrorCode => MainErrorCode;
    public bool EmergencyStop { get; init; }
    /// <summary>Kontrolcünün DONE bayrağı: hareket kuyruğu bitti.</summary>
    public bool MotionDone { get; init; }
    public bool HasFault => EmergencyStop || MainErrorCode != 0;

    /// <summary>
    /// Bir paketin veri alanını çözer; <paramref name="data"/> başlıktan sonraki bloktur.
    /// </summary>
    public static FairinoFeedbackData Parse(ReadOnlySpan<byte> data, DateTime sampledAtUtc)
    {
        if (data.Length < MinDataLength)
        {
            throw new FormatException($"8083 paketi kısa: {data.Length} bayt (en az {MinDataLength}).");
        }

        var joints = new double[6];
        for (int i = 0; i < 6; i++)
        {
            joints[i] = BinaryPrimitives.ReadDoubleLittleEndian(data.Slice(JointsOffset + i * 8, 8));
        }

        return new FairinoFeedbackData
        {
            Joints = joints,
            SampledAtUtc = sampledAtUtc,
            ProgramState = data[ProgramStateOffset],
            RobotState = data[RobotStateOffset],
            MainErrorCode = BinaryPrimitives.ReadInt32LittleEndian(data.Slice(MainCodeOffset, 4)),
            SubErrorCode = BinaryPrimitives.ReadInt32LittleEndian(data.Slice(SubCodeOffset, 4)),
            RobotMode = data[RobotModeOffset],
            EmergencyStop = data[EmergencyStopOffset] != 0,
            MotionDone = BinaryPrimitives.ReadInt32LittleEndian(data.Slice(MotionDoneOffset, 4)) != 0,
        };
    }

    /// <summary>Ana hata kodunun açıklaması.</summary>
    public static string DescribeErrorCode(int code) => code switch
    {
        0 => "hata yok",
        1 => "sürücü hatası",
        2 => "yazılım sınırı aşıldı",
        3 => "çarpışma algılandı",
        4 => "tekil (singüler) poz",
        5 => "bağımlı istasyon hatası",
        6 => "komut noktası hatası",
        7 => "IO hatası",
        8 => "tutucu (gripper) hatası",
        9 => "dosya hatası",
        10 => "parametre hatası",
        _ => $"bilinmeyen hata {code}",
    };
}
