/*
 * Renders a single-choice picker over Options and reports each pick through ValueChanged, leaving
 * the parent to update Value; an optional header toggle works the same way through its own
 * callback, and Disabled blocks both.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;

namespace GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Components
{
    public partial class OptionPickerComponent
    {
        [Parameter] [EditorRequired] public string Value { get; set; } = "";
        /// <summary>Display options: Label = UI text, Value = API value</summary>
        [Parameter] [EditorRequired] public IReadOnlyList<OptionItem> Options { get; set; } = [];
        [Parameter] [EditorRequired] public EventCallback<string> ValueChanged { get; set; }

        // Header toggle support
        [Parameter] public bool ShowHeaderToggle { get; set; }
        [Parameter] public string HeaderToggleLabel { get; set; } = "";
        [Parameter] public bool HeaderToggleValue { get; set; }
        [Parameter] public EventCallback<bool> HeaderToggleValueChanged { get; set; }

        // Disabled state — tüm toggle'lar disable edilir
        [Parameter] public bool Disabled { get; set; }

        private async Task OnToggleClicked(string optVal)
        {
            if (Disabled) return;
            // Clicking the option that is already selected raises no event.
            if (optVal == Value) return;
            await ValueChanged.InvokeAsync(optVal);
        }

        private async Task OnHeaderToggleClicked()
        {
            if (Disabled) return;
            // Sends the flipped value, so true sends false; HeaderToggleValue itself changes only
            // when the parent passes the new value back.
            await HeaderToggleValueChanged.InvokeAsync(!HeaderToggleValue);
        }

        public record OptionItem(string Label, string Value);
    }
}
