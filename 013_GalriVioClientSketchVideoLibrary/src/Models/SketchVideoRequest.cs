using System;

namespace GalriVio.Client.SketchVideoLibrary.Models
{
    /// <summary>
    /// Bir oturum sonucu için eskiz videosu üretme isteği. Kasıtlı olarak JENERİK:
    /// eskiz videosu yalnızca "bu oturuma ekle" servisini çağırır — oturum tipine özgü
    /// hiçbir şey içermez.
    /// </summary>
    public sealed class SketchVideoRequest
    {
        /// <summary>Videoyu alacak oturum sonucu (SessionManagerService.AddExtraResultVideoAsync).</summary>
        public required int SessionResultLocalId { get; init; }

        /// <summary>Line-art AI'ya verilecek girdi görselinin bulut cloudId'si.</summary>
        public required string InputImageCloudId { get; init; }

        /// <summary>Fotoğrafın yerel görsel ID'si (ImageProcessor). 0 ise fotoğrafsız üretilir.</summary>
        public int PhotoImageLocalId { get; init; }

        /// <summary>Line-art AI ayarları (efekt, en-boy oranı, zaman aşımı).</summary>
        public required LineArtAiOptions LineArt { get; init; }

        /// <summary>Yerleşim/sığdırma; null ise render katmanının varsayılanı kullanılır.</summary>
        public SketchVideoLayout? Layout { get; init; }

        /// <summary>Render ayarları (kare hızı, süreler, fırçalar, renkler); null ise varsayılanlar.</summary>
        public SketchVideoRenderOptions? Render { get; init; }

        /// <summary>İndirilen line-art baytlarıyla, render başlamadan önce eşzamanlı çağrılır.
        /// Geri çağrının hatası kaydedilip yutulur.</summary>
        public Action<byte[]>? LineArtReady { get; init; }       // null ⇒ atla.

        /// <summary>true ise video baskıya dahil edilmez (yalnız önizleme/paylaşım medyası).</summary>
        public bool ExcludeFromPrint { get; init; } = true;              // AddExtraResultVideoAsync'in mevcut parametresi
    }
}
