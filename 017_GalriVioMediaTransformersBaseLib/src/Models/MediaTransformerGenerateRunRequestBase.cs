/*
 * Generic base for a generation run request, holding the data model, typed input, interactive
 * prompt values and related cloud ids. Subclasses supply the estimated generation time and
 * required credits.
 */
namespace GalriVio.MediaTransformersBaseLibrary.Core.Models
{
    public abstract class MediaTransformerGenerateRunRequestBase<Input, DataDtoModel>
    {
        public DataDtoModel Data { get; set; }
        public Input InputParameters { get; set; }
        public abstract int EstimatedGenerationTimeSeconds { get; }
        /// <summary>
        /// A request with no MediaTransformerEntityCloudId counts as a test unless a subclass
        /// overrides this.
        /// </summary>
        public virtual bool IsTestRequest => string.IsNullOrEmpty(MediaTransformerEntityCloudId);
        public InteractivePromptParameters InteractivePromptParameters { get; set; } = new InteractivePromptParameters();
        public string InputImageCloudId {  get; set; }
        public string MediaTransformerEntityCloudId {  get; set; }
        public string SessionCloudId {  get; set; }
        public abstract float RequiredCredits { get; }
    }
}
