/*
 * Turns user-entered cut parameters into CutOptions; each value that is null or out of its range
 * falls back to a default, mostly taken from a fresh CutOptions or BinarizeOptions.
 */
using GalriVio.Client.PrintLibrary.Services.PixCut.Cut;

namespace GalriVio.Client.PrintLibrary.Services.PixCut
{
    /// <summary>Kullanicinin ayarladigi parametreleri kesim seceneklerine cevirir.
    /// null/aralik disi = varsayilana dus.</summary>
    public static class PixCutSettings
    {
        /// <summary>Kabul edilen en yuksek bicak basinci.</summary>
        public const int MaxSafeKnifePressure = 50;

        public static CutOptions ToCutOptions(double? marginMm, int? knifePressure,
            double? smoothingMm, bool? cutHoles, double? scaleRatio, double? backgroundThreshold)
        {
            var defaults = new CutOptions();
            // Allowed smoothing is 0 to 5 mm; any other value, or null, gives 1.0 mm, while 0
            // turns smoothing off below.
            double smoothing = smoothingMm is { } sm && sm >= 0 && sm <= 5 ? sm : 1.0;
            // A pressure of 60, being above MaxSafeKnifePressure, falls back to the default just
            // like a negative one.
            int pressure = knifePressure is { } kp && kp >= 0 && kp <= MaxSafeKnifePressure
                ? kp : defaults.KnifePressure;

            // Margin must be 0 to 10 mm, scale 0.95 to 1.05, and threshold above 0 and at most
            // 255; holes are left out unless cutHoles is true.
            return new CutOptions
            {
                DilationMm = marginMm is { } rm && rm >= 0 && rm <= 10
                    ? rm : defaults.DilationMm,
                KnifePressure = pressure,
                // Sigma 0 = yumusatma yok (ham kontur).
                Smoothing = smoothing > 0 ? new CutSmoothingOptions { SigmaMm = smoothing } : null,
                IncludeHoles = cutHoles ?? false,
                ScaleRatio = scaleRatio is { } rs && rs >= 0.95 && rs <= 1.05
                    ? rs : defaults.ScaleRatio,
                Binarize = new BinarizeOptions
                {
                    Threshold = backgroundThreshold is { } bt && bt > 0 && bt <= 255
                        ? bt : new BinarizeOptions().Threshold,
                },
            };
        }
    }
}
