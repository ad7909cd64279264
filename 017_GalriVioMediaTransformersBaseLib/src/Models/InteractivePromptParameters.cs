/*
 * Holds the values put in place of the prompt placeholder keys. Each starts as an empty string, so
 * an unset value inserts nothing, or an empty quoted pair for Name and Number.
 */
namespace GalriVio.MediaTransformersBaseLibrary.Core.Models
{
    public class InteractivePromptParameters
    {
        public string Name { get; set; } = string.Empty;
        public string Number { get; set; } = string.Empty;
        public string Color { get; set; } = string.Empty;
        public string Interest { get; set; } = string.Empty;
        public string Scene { get; set; } = string.Empty;
        public string Weather { get; set; } = string.Empty;
        public string CustomPrompt { get; set; } = string.Empty;
    }
}
