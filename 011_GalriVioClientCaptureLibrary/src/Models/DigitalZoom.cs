namespace GalriVio.Client.CaptureLibrary.Models
{
    /// <summary>
    /// Состояние цифрового зума превью/съёмки камеры.
    /// 
    /// Zoom ∈ [MinZoom, MaxZoom] = [1.0, 3.0]; 1.0 — нет зума вообще.
    /// CenterX/CenterY — нормированный центр зума в координатах поверхности превью,
    /// каждый ∈ [0, 1].
    /// 
    /// PreviewAspect — аспект (W/H) поверхности превью, в которой центр задан.
    /// 0 = приводить не надо.
    /// </summary>
    public readonly record struct DigitalZoom(
        double Zoom,
        double CenterX,
        double CenterY,
        double PreviewAspect)
    {
        public const double MinZoom = 1.0;
        public const double MaxZoom = 3.0;
        /// <summary>
        /// From 1.0 to 3.0 in 0.1 steps gives 20 steps.
        /// </summary>
        public const double ZoomStep = 0.1;

        /// Порог высоты кадра для предупреждения о низком разрешении
        /// при включённом цифровом зуме.
        public const int LowResolutionWarningHeight = 1080;

        /// <summary>
        /// No zoom, centred at (0.5, 0.5), with aspect 0 so no adjustment to the preview is
        /// applied.
        /// </summary>
        public static DigitalZoom None => new(MinZoom, 0.5, 0.5, 0);

        /// <summary>Зум заметно выше 1.0 — цифровой зум включен.</summary>
        public bool IsActive => Zoom > MinZoom + 0.000001;
    }
}
