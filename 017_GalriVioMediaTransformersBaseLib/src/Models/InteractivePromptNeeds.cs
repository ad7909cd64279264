/*
 * Records which of the seven placeholder keys appear in a prompt, and NeedsAny is true when at
 * least one does. GetNeeds lowercases the prompt with the invariant culture, then checks it for
 * each key, so "{Scene}" sets Scene. InteractivePromptExtensions.Apply reads these flags to choose
 * which keys to replace.
 */
using System;
using System.Linq;

namespace GalriVio.MediaTransformersBaseLibrary.Core.Models
{
    public class InteractivePromptNeeds
    {
        public bool NeedsAny => Name || Number || Color || Interest || Scene || Weather || CustomPrompt;

        public bool Name { get; set; }
        public bool Number { get; set; }
        public bool Color {  get; set; }
        public bool Interest { get; set; }
        public bool Scene { get; set; }
        public bool Weather { get; set; }
        public bool CustomPrompt { get; set; }

        /// <summary>
        /// All keys are lowercase, which the lowercase search in GetNeeds depends on.
        /// </summary>
        public const string NameKey = "{name}";
        public const string NumberKey = "{number}";
        public const string ColorKey = "{color}";
        public const string InterestKey = "{interest}";
        public const string SceneKey = "{scene}";
        public const string WeatherKey = "{weather}";
        public const string CustomPromptKey = "{customprompt}";

        public static InteractivePromptNeeds GetNeeds(string prompt)
        {
            // A null or empty prompt leaves every flag false.
            if (string.IsNullOrEmpty(prompt))
                return new InteractivePromptNeeds();
            var lowPrompt = prompt.ToLowerInvariant();
            return new InteractivePromptNeeds
            {
                Name = lowPrompt.Contains(NameKey),
                Number = lowPrompt.Contains(NumberKey),
                Color = lowPrompt.Contains(ColorKey),
                Interest = lowPrompt.Contains(InterestKey),
                Scene = lowPrompt.Contains(SceneKey),
                Weather = lowPrompt.Contains(WeatherKey),
                CustomPrompt = lowPrompt.Contains(CustomPromptKey)
            };
        }
    }
}
