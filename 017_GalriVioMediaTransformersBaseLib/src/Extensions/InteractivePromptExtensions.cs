/*
 * Fills the placeholder keys defined by InteractivePromptNeeds into a prompt, using values from
 * InteractivePromptParameters. The needs flags, such as those GetNeeds derives from the prompt,
 * choose which keys get replaced. Matching ignores case, so "{Name}" and "{name}" are both
 * replaced.
 */
using GalriVio.MediaTransformersBaseLibrary.Core.Models;
using System;
using System.Text.RegularExpressions;

namespace GalriVio.MediaTransformersBaseLibrary.Core.Extensions
{
    public static class InteractivePromptExtensions
    {
        public static string Apply(
          string translatedPrompt,
          InteractivePromptNeeds needs,
          InteractivePromptParameters p)
        {
            // If the prompt is empty, an argument is null or no flag is set, the prompt comes back
            // unchanged, with a null prompt turned into an empty string.
            if (string.IsNullOrEmpty(translatedPrompt) || needs is null || p is null || !needs.NeedsAny)
                return translatedPrompt ?? "";

            // Each replacement has its own try block. If one throws, the prompt keeps the text
            // from the step before, and the later keys are still tried.
            var prompt = translatedPrompt;

            // Robust, case-insensitive, escaped replacements
            try { if (needs.Name) prompt = Regex.Replace(prompt, Regex.Escape(InteractivePromptNeeds.NameKey), $"\"{p.Name}\"", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant); } catch (Exception) { }
            // Name (above) and Number are wrapped in double quotes, so a Number of 7 turns
            // {number} into "7".
            try { if (needs.Number) prompt = Regex.Replace(prompt, Regex.Escape(InteractivePromptNeeds.NumberKey), $"\"{p.Number}\"", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant); } catch (Exception) { }
            // The other values go in bare, and a null value removes the key.
            try { if (needs.Interest) prompt = Regex.Replace(prompt, Regex.Escape(InteractivePromptNeeds.InterestKey), p.Interest ?? string.Empty, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant); } catch (Exception) { }
            try { if (needs.Scene) prompt = Regex.Replace(prompt, Regex.Escape(InteractivePromptNeeds.SceneKey), p.Scene ?? string.Empty, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant); } catch (Exception) { }
            try { if (needs.Color) prompt = Regex.Replace(prompt, Regex.Escape(InteractivePromptNeeds.ColorKey), p.Color ?? string.Empty, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant); } catch (Exception) { }
            try { if (needs.Weather) prompt = Regex.Replace(prompt, Regex.Escape(InteractivePromptNeeds.WeatherKey), p.Weather ?? string.Empty, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant); } catch (Exception) { }
            try { if (needs.CustomPrompt) prompt = Regex.Replace(prompt, Regex.Escape(InteractivePromptNeeds.CustomPromptKey), p.CustomPrompt ?? string.Empty, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant); } catch (Exception) { }

            return prompt;
        }
    }
}
