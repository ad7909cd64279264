/*
 * Rebuilds form elements from a LeadCaptureDataEntry, the inverse of LeadCaptureMapper: each
 * non-null row becomes a ClickedButtonsItem whose field type is parsed from its stored name.
 * Options are recreated from stored inputs with freshly numbered, localized labels, and choice
 * values are joined into one input string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Enums;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Models;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Helpers;

public static class LeadCaptureReverseMapper
{
    public static List<ClickedButtonsItem> ToClickedButtonsItems(this LeadCaptureDataEntry entry)
    {
        var result = new List<ClickedButtonsItem>();

        // A null entry, null Rows or no rows all give an empty list.
        if (entry?.Rows == null || entry.Rows.Count == 0)
            return result;

        foreach (var row in entry.Rows)
        {
            if (row is null) continue;

            var item = new ClickedButtonsItem
            {
                Id = row.ElementId ?? Guid.NewGuid().ToString(),
                Label = row.Label ?? string.Empty,
                ButtonType = ParseFieldType(row.FieldType),
                IsRequired = row.IsRequired
            };

            if (row.AvailableOptions != null && row.AvailableOptions.Any())
            {
                // The entry holds only option inputs, so labels are rebuilt by position: three
                // inputs get Option 1, 2 and 3, localized.
                var index = 1;
                foreach (var optionInput in row.AvailableOptions)
                {
                    item.Options.Add(new OptionItem()
                    {
                        Label = GetOptionText(index++),
                        UserInput = optionInput,
                        ParentId = item.Id
                    });
                }
            }

            switch (item.ButtonType)
            {
                case FormFieldType.Normal:
                case FormFieldType.Phone:
                    item.UserInput = row.Value ?? string.Empty;
                    break;

                case FormFieldType.OptionsChoice:
                case FormFieldType.MultipleChoice:
                    // Joined with ", ", so A and B become "A, B", which LeadCaptureMapper splits
                    // back to the same list; with no list, the single Value is used.
                    if (row.MultipleValues != null && row.MultipleValues.Any())
                        item.UserInput = string.Join(", ", row.MultipleValues);
                    else
                        item.UserInput = row.Value ?? string.Empty;
                    break;
            }

            result.Add(item);
        }

        return result;
    }

    public static string GetOptionText(int num)
    {
        return $"{LocalizationService.GetValue("Option", "Settings")} {num}";
    }

    private static FormFieldType ParseFieldType(string type)
    {
        // Matching ignores case, so the forward mapper's enum names such as "MultipleChoice"
        // round-trip; blank or unrecognized names fall back to Normal.
        if (string.IsNullOrWhiteSpace(type))
            return FormFieldType.Normal;

        return type.ToLower() switch
        {
            "optionschoice" => FormFieldType.OptionsChoice,
            "multiplechoice" => FormFieldType.MultipleChoice,
            "phone" => FormFieldType.Phone,
            _ => FormFieldType.Normal
        };
    }
}
