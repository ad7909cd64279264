using GalriVio.PrintLibrary.Core.Models;

namespace GalriVio.Client.PrintLibrary.Models
{
    /// <summary>
    /// Per-job settings. Unit scale and zero pan are the defaults, so unset options print without
    /// adjustment.
    /// </summary>
    public class PrintOptions
    {
        public string PrinterName { get; set; } = string.Empty;
        public float HorizontalScale { get; set; } = 1.0F;
        public float VerticalScale { get; set; } = 1.0F;
        public float HorizontalPan { get; set; }
        public float VerticalPan { get; set; }

        // Declared size pre-computed at the point the print was requested.
        public DeclaredPrintSize DeclaredSize { get; set; }
        public bool Use2InchCut { get; set; }
        public bool PrintTwoAtOnce { get; set; }

        // Per-job media/tray diagnostics resolved during the dispatch.
        public PaperResolveDiagnostics? PaperDiagnostics { get; set; }

        // Transport that actually rendered or dispatched the job.
        public string? Transport { get; set; }

        // The paper/media size asked for.
        public string? MediaRequested { get; set; }

        // Dimensions of the image that is sent.
        public int SentImageWidthPx { get; set; }
        public int SentImageHeightPx { get; set; }

        public PrintOptions()
        {
        }

        /// <summary>
        /// Takes only layout fields from the request. PrinterName stays empty, and the transport,
        /// media and sent-size fields are filled in during dispatch.
        /// </summary>
        public PrintOptions(PrintRequest request)
        {
            HorizontalScale = request.HorizontalScale;
            VerticalScale = request.VerticalScale;
            HorizontalPan = request.HorizontalPan;
            VerticalPan = request.VerticalPan;
            DeclaredSize = request.DeclaredSize;
            Use2InchCut = request.Use2InchCut;
            PrintTwoAtOnce = request.PrintTwoAtOnce; 
        }
    }
}
