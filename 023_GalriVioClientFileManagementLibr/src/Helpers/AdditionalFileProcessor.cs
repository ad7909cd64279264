using GalriVio.Client.FileManagementLibrary.Interfaces;

namespace GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers
{
    /// <summary>
    /// A file processor registered beside the image, video and audio ones. The mapper collects
    /// every registered entry and asks its processor after the built-in ones.
    /// </summary>
    public sealed class AdditionalFileProcessor
    {
        public AdditionalFileProcessor(IFileProcessorService processor)
        {
            Processor = processor;
        }

        public IFileProcessorService Processor { get; }
    }
}
