using System.Globalization;

namespace GalriVio.Client.RoboticsLibrary.FairinoLibrary.Models;

/// <summary>
/// 8080 komut portundan gelen cevap çerçevesi: <c>/f/bIII{sayaç}III{komut}III{uzunluk}III{veri}III/b/f</c>.
/// Tek bir tamsayıdan oluşan veri durum kodudur: <c>1</c> başarı, başka bir değer kontrolcünün hata
/// kodu (<c>0</c> genel ret, ör. <c>123</c> sürükleme modu, <c>172</c> otomatik hız 0). Tamsayı
/// olmayan veri (sürüm metni, virgülle ayrılmış değerler) sorgu cevabıdır ve başarı sayılır.
/// </summary>
public sealed class FairinoReply
{
    public FairinoReply(int counter, int commandId, string data)
    {
        Counter = counter;
        CommandId = commandId;
        Data = data ?? string.Empty;
        if (int.TryParse(Data.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int code))
        {
            IsSuccess = code == 1;
            RobotErrorCode = code == 1 ? 0 : code;
        }
        else
        {
            IsSuccess = true;
            RobotErrorCode = 0;
        }
    }

    /// <summary>Çerçeve sayacı.</summary>
    public int Counter { get; }
    /// <summary>Cevabın ait olduğu komut kimliği.</summary>
    public int CommandId { get; }
    /// <summary>Çerçevenin veri alanı.</summary>
    public string Data { get; }
    public bool IsSuccess { get; }
    public bool IsError => !IsSuccess;
    /// <summary>Ret durumunda kontrolcünün hata kodu; başarıda 0.</summary>
    public int RobotErrorCode { get; }

    public override string ToString() => $"{CommandId}: {Data}";
}
