using System.Text.Json;
using System.Text.Json.Serialization;

namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

/// <summary>
/// Hareket tablosu: düzenlenebilir hareketler ve tablonun ortak bakış noktası, kamera dönüşü ve
/// kaide yüksekliği. JSON olarak saklanır.
/// </summary>
public sealed class RobotMovementTable
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    public List<RobotMovement> Movements { get; set; } = new();
    /// <summary>Tablonun bakış noktası (mm, tabana göre); hareketin kendi noktası yoksa kullanılır.</summary>
    public double[]? LookAtTargetMm { get; set; }
    /// <summary>Tablonun kamera dönüşü (derece); hareketin kendi açısı yoksa kullanılır.</summary>
    public double? CameraRollDeg { get; set; }
    /// <summary>Robot kaidesinin yüksekliği (mm).</summary>
    public double? PedestalHeightMm { get; set; }

    /// <summary>Kimliği <paramref name="movementId"/> olan hareket; yoksa null.</summary>
    public RobotMovement? Find(string movementId)
        => Movements.FirstOrDefault(m => string.Equals(m.Id, movementId, StringComparison.Ordinal));

    public string ToJson() => JsonSerializer.Serialize(this, JsonOptions);

    public static RobotMovementTable FromJson(string json)
        => JsonSerializer.Deserialize<RobotMovementTable>(json, JsonOptions)
           ?? throw new JsonException("Hareket tablosu boş.");
}
