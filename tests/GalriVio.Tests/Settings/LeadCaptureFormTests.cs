/*
 * Checks that a list of form-field items survives conversion to a lead-capture data entry and
 * back. The first test uses a multiple-choice field and a plain required field, and the second an
 * options field whose two chosen values are already comma-separated. Rows, values, option lists
 * and selection flags are asserted on the entry, then the fields are asserted again after
 * converting back.
 */
using GalriVio.Client.SettingsLibrary.UI.MAUI.Enums;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Helpers;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Models;

namespace GalriVio.Tests.Settings;

public class LeadCaptureFormTests
{
    [Fact]
    public void A_lead_form_is_stored_and_read_back_with_its_answers()
    {
        var colour = new ClickedButtonsItem { Id = "c", Label = "Colour", ButtonType = FormFieldType.MultipleChoice, UserInput = "Red; Blue" };
        colour.Options.Add(new OptionItem { Label = "Option 1", UserInput = "Red", IsSelected = true });
        colour.Options.Add(new OptionItem { Label = "", UserInput = "Green" });
        colour.Options.Add(new OptionItem { Label = "Option 3", UserInput = "Blue", IsSelected = true });
        var name = new ClickedButtonsItem { Id = "n", Label = "Name", ButtonType = FormFieldType.Normal, UserInput = "Ada", IsRequired = true };

        // The null item between the two fields is dropped, so three items give the two rows
        // asserted next.
        var entry = new List<ClickedButtonsItem> { colour, null!, name }.ToLeadCaptureDataEntry();

        Assert.Equal(2, entry.Rows.Count);
        Assert.Equal(["Red", "Blue"], entry.Rows[0].MultipleValues);
        // The unlabeled option is not offered, but its selection flag keeps its place.
        Assert.Equal(["Red", "Blue"], entry.Rows[0].AvailableOptions);
        // One flag per stored option, three in all: the unlabeled Green option keeps its false
        // flag in second place.
        Assert.Equal([true, false, true], entry.Rows[0].IsSelecteds);
        Assert.Equal("Ada", entry.Rows[1].Value);

        var back = entry.ToClickedButtonsItems();

        Assert.Equal(FormFieldType.MultipleChoice, back[0].ButtonType);
        // "Red; Blue" comes back joined with ", ", and only the two offered options return, so
        // Green is gone.
        Assert.Equal("Red, Blue", back[0].UserInput);
        Assert.Equal(["Red", "Blue"], back[0].Options.Select(o => o.UserInput));
        Assert.Equal(("n", "Name", FormFieldType.Normal, "Ada", true), (back[1].Id, back[1].Label, back[1].ButtonType, back[1].UserInput, back[1].IsRequired));
    }

    [Fact]
    public void An_options_field_with_two_chosen_values_is_read_back_with_both()
    {
        var size = new ClickedButtonsItem { Id = "s", Label = "Size", ButtonType = FormFieldType.OptionsChoice, UserInput = "S, M" };
        size.Options.Add(new OptionItem { Label = "Option 1", UserInput = "S", IsSelected = true });
        size.Options.Add(new OptionItem { Label = "Option 2", UserInput = "M", IsSelected = true });

        // Converted both ways in one chain, so only the rebuilt field's input is checked.
        var back = new List<ClickedButtonsItem> { size }.ToLeadCaptureDataEntry().ToClickedButtonsItems();

        Assert.Equal("S, M", Assert.Single(back).UserInput);
    }
}
