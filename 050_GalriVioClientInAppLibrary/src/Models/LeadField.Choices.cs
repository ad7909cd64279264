/*
 * Adds choice handling to LeadField, keeping selections inside the string Value as entries joined
 * by ", ". SelectedChoices splits Value back into trimmed non-empty entries, ToggleChoice rewrites
 * Value and clears ErrorKey, and IsChoiceSelected reads it according to Kind; LooksLikeEmail is a
 * loose format check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalriVio.Client.InAppLibrary.Enums;

namespace GalriVio.Client.InAppLibrary.Models
{
    public sealed partial class LeadField
    {
        public const string ChoiceSeparator = ", ";

        public bool IsChoice
        {
            get
            {
                switch (this.Kind)
                {
                    case LeadFieldKind.SingleSelect:
                    case LeadFieldKind.MultiSelect:
                        return true;
                    default:
                        return false;
                }
            }
        }
        public IReadOnlyList<string> SelectedChoices
        {
            get
            {
                if (!string.IsNullOrEmpty(this.Value))
                    return this.Value.Split(ChoiceSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                else
                    return Array.Empty<string>();
            }
        }

        public void ToggleChoice(string choice)
        {
            var current = this.SelectedChoices.ToList();
            // Remove succeeds only for a present entry, so a selected choice is dropped and an
            // unselected one appended; with Value "A, B", toggling "A" gives "B" and toggling "C"
            // gives "A, B, C".
            if (!current.Remove(choice))
                current.Add(choice);
            this.Value = string.Join(ChoiceSeparator, current);
            this.ErrorKey = null;
        }

        public bool IsChoiceSelected(string choice)
        {
            if (this.Kind == LeadFieldKind.MultiSelect)
                return this.SelectedChoices.Contains(choice, StringComparer.Ordinal);

            // For any kind other than MultiSelect, the whole Value must equal the choice.
            return string.Equals(this.Value, choice, StringComparison.Ordinal);
        }


        public static bool LooksLikeEmail(string value)
        {
            var at = value.IndexOf('@');
            if (at <= 0 || at == value.Length - 1)
                return false;
            var dot = value.IndexOf('.', at);
            return dot > at + 1 && dot < value.Length - 1;
        }
    }
}
