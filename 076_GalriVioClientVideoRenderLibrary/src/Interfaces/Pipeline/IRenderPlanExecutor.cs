using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Models.Pipeline;
using GalriVio.Client.VideoRenderLibrary.UI.MAUI.Models.Pipeline;

namespace GalriVio.Client.VideoRenderLibrary.UI.MAUI.Interfaces.Pipeline
{
    /// <summary>
    /// RenderPlan zincirini çalıştırıp çıktı dosyasını üretir. Materialize: planı çıktı yoluna yazar.
    /// Optimize: planı verilen seçeneklerle yeniden kodlayarak yazar.
    /// </summary>
    public interface IRenderPlanExecutor
    {
        MediaData Materialize(RenderPlan plan, string outputPath);
        /// <summary>
        /// Unlike Materialize, this re-encodes the plan with the given options.
        /// </summary>
        MediaData Optimize(RenderPlan plan, string outputPath, OptimizeOptions options);
    }
}
