/*
 * Converts filled-in form elements into a LeadCaptureDataEntry, one row per non-null element,
 * carrying id, label, field type name, required flag, option inputs and answer. The user's input
 * becomes Value for normal and phone fields and a split MultipleValues list for choice fields.
 */
using System.Collections.Generic;
using System.Linq;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Enums;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Models;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Helpers;

public static class LeadCaptureMapper
{
    public static LeadCaptureDataEntry ToLeadCaptureDataEntry(this IList<ClickedButtonsItem> elements)
    {
        var entry = new LeadCaptureDataEntry
        {
            Rows = new List<LeadCaptureDataRow>()
        };

        // Null or empty input still yields an entry with an empty, non-null Rows list.
        if (elements == null || elements.Count == 0)
            return entry;

        foreach (var element in elements)
        {
            if (element is null) continue;

            var row = new LeadCaptureDataRow
            {
                ElementId = element.Id ?? string.Empty,
                Label = element.Label ?? string.Empty,
                FieldType = element.ButtonType.ToString(),
                IsRequired = element.IsRequired
            };

            if (element.Options != null && element.Options.Any())
            {
                // Options are filtered on their Label, but the stored value is each option's
                // UserInput; options with a blank label are dropped.
                row.AvailableOptions = element.Options
                    .Where(o => o is not null && !string.IsNullOrWhiteSpace(o.Label))
                    .Select(o => o.UserInput)
                    .ToList();
            }

            row.Answer = element.Answer;

            var inputValue = element.UserInput;

            // Any other field type leaves both Value and MultipleValues unset.
            switch (element.ButtonType)
            {
                case FormFieldType.Normal:
                case FormFieldType.Phone:
                    row.Value = inputValue;
                    break;

                case FormFieldType.MultipleChoice:
                case FormFieldType.OptionsChoice:
                    // Blank input leaves MultipleValues and Value unset. Otherwise commas and
                    // semicolons both split and pieces are trimmed: "A; B,,C" gives A, B and C.
                    if (string.IsNullOrWhiteSpace(inputValue))
                        break;

                    // user'ın girdiği değer: "A,B" veya "A, B" gibi bir csv string
                    row.MultipleValues = inputValue
                        .Split(new[] { ',', ';' }, System.StringSplitOptions.RemoveEmptyEntries)
                        .Select(x => x.Trim())
                        .Where(x => !string.IsNullOrWhiteSpace(x))
                        .ToList();

                    // Taken from every option, unfiltered, so it lines up index by index with
                    // AvailableOptions only when no option was dropped above.
                    row.IsSelecteds = element.Options?
                        .Select(x => x.IsSelected)
                        .ToList() ?? [];

                    // tek seçimde Value de doldur
                    if (row.MultipleValues.Count == 1)
                        row.Value = row.MultipleValues[0];

                    break;
            }

            entry.Rows.Add(row);
        }

        return entry;
    }
}
