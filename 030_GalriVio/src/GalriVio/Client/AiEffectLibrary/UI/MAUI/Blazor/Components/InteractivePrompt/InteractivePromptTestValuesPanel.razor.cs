/*
 * Renders a panel of inputs for sample values that an interactive prompt can be tested with,
 * showing only the fields the given needs ask for. The parent supplies both the needs and a
 * mutable values object. Each edit writes straight into that values object and then raises the
 * change callback so the parent can react. Text fields commit on the change event, select fields
 * also blur the focused element through JavaScript afterward, and interest chips toggle membership
 * in the values object. Nothing renders until both parameters are set and at least one need is
 * present.
 */
using GalriVio.Client.AiEffectLibrary.UI.MAUI.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.MediaTransformersBaseLibrary.Core.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalriVio.Client.AiEffectLibrary.UI.MAUI.Blazor.Components.InteractivePrompt
{
    public class InteractivePromptTestValuesPanel : ComponentBase
    {
        /// <summary>
        /// Lets each field grow and shrink from a 10rem basis in the wrapping row below; the zero
        /// minimum width allows a field to shrink narrower than its content so the row can wrap
        /// cleanly.
        /// </summary>
        private const string FieldStyle = "flex:1 1 10rem;min-width:0;";

        [Inject] private IJSRuntime JS { get; set; } = null!;
        [Inject] private SettingsL10n L10n { get; set; } = null!;

        [Parameter] public InteractivePromptNeeds? Needs { get; set; }
        [Parameter] public InteractivePromptTestValues? Values { get; set; }
        [Parameter] public EventCallback OnChanged { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // An absent Needs or Values, or needs that ask for nothing, yields an empty render
            // tree rather than an empty container.
            if (Needs is null || !Needs.NeedsAny || Values is null) return;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "prompt-variables");
            builder.AddAttribute(2, "style", "margin-top:0.75rem;");

            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", "prompt-variables-label");
            builder.AddContent(5, L10n["TestValues"]);
            builder.CloseElement();

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "form-hint");
            builder.AddContent(8, L10n["TestValuesHint"]);
            builder.CloseElement();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "style", "display:flex;flex-wrap:wrap;gap:0.75rem;margin-top:0.5rem;");

            // Each helper call is wrapped in its own region because the helpers start their
            // sequence numbers at 0, and a region gives them a separate numbering scope so they
            // cannot clash with this method's numbers.
            if (Needs.Name)
            {
                builder.OpenRegion(11);
                BuildInputField(builder, "Name", Values.Name, OnNameChanged);
                builder.CloseRegion();
            }
            if (Needs.Number)
            {
                builder.OpenRegion(12);
                BuildInputField(builder, "Number", Values.Number, OnNumberChanged);
                builder.CloseRegion();
            }
            if (Needs.Color)
            {
                builder.OpenRegion(13);
                BuildSelectField(builder, "Color", Values.Color, InteractivePromptTestValues.ColorOptions, OnColorChanged);
                builder.CloseRegion();
            }
            if (Needs.Scene)
            {
                builder.OpenRegion(14);
                BuildSelectField(builder, "Scene", Values.Scene, InteractivePromptTestValues.SceneOptions, OnSceneChanged);
                builder.CloseRegion();
            }
            if (Needs.Weather)
            {
                builder.OpenRegion(15);
                BuildSelectField(builder, "Weather", Values.Weather, InteractivePromptTestValues.WeatherOptions, OnWeatherChanged);
                builder.CloseRegion();
            }

            builder.CloseElement();

            if (Needs.Interest)
            {
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "style", "margin-top:0.75rem;");
                builder.OpenRegion(18);
                BuildLabel(builder, "Interests");
                builder.CloseRegion();

                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "prompt-variables-chips");
                // Every chip reuses sequence numbers 21 to 26, which Blazor accepts inside a loop.
                // The foreach variable is fresh on each pass, so each lambda toggles its own
                // option.
                foreach (var option in InteractivePromptTestValues.InterestOptions)
                {
                    var selected = Values.IsInterestSelected(option);
                    builder.OpenElement(21, "button");
                    builder.AddAttribute(22, "type", "button");
                    builder.AddAttribute(23, "class", "prompt-var-chip");
                    // Unselected chips stay visible and clickable but are dimmed, so the full
                    // option list always shows.
                    builder.AddAttribute(24, "style", selected ? "opacity:1;" : "opacity:0.45;");
                    builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleInterest(option)));
                    builder.AddContent(26, Loc(option));
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();
            }

            if (Needs.CustomPrompt)
            {
                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "style", "margin-top:0.75rem;");
                builder.OpenRegion(29);
                BuildLabel(builder, "CustomPrompt");
                builder.CloseRegion();

                builder.OpenElement(30, "textarea");
                builder.AddAttribute(31, "class", "form-input");
                builder.AddAttribute(32, "rows", "2");
                builder.AddAttribute(33, "value", Values.CustomPrompt);
                // The change event commits only when the textarea loses focus, so the values
                // object is not rewritten on every keystroke.
                builder.AddAttribute(34, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnCustomPromptChanged));
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        private void BuildLabel(RenderTreeBuilder builder, string labelKey)
        {
            builder.OpenElement(0, "label");
            builder.AddAttribute(1, "class", "form-label");
            builder.AddContent(2, L10n[labelKey]);
            builder.CloseElement();
        }

        /// <summary>
        /// Used for the free-text Name and Number fields. The value is bound one way, so the input
        /// shows whatever the values object holds after each re-render.
        /// </summary>
        private void BuildInputField(RenderTreeBuilder builder, string labelKey, string value, Func<ChangeEventArgs, Task> onChange)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", FieldStyle);
            builder.OpenRegion(2);
            BuildLabel(builder, labelKey);
            builder.CloseRegion();

            builder.OpenElement(3, "input");
            builder.AddAttribute(4, "class", "form-input");
            builder.AddAttribute(5, "value", value);
            builder.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onChange));
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Each option shows a localized label but submits the raw option string, so the values
        /// object always stores the untranslated key.
        /// </summary>
        private void BuildSelectField(RenderTreeBuilder builder, string labelKey, string value, IEnumerable<string> options, Func<ChangeEventArgs, Task> onChange)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", FieldStyle);
            builder.OpenRegion(2);
            BuildLabel(builder, labelKey);
            builder.CloseRegion();

            builder.OpenElement(3, "select");
            builder.AddAttribute(4, "class", "form-select");
            builder.AddAttribute(5, "value", value);
            builder.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onChange));
            foreach (var option in options)
            {
                builder.OpenElement(7, "option");
                builder.AddAttribute(8, "value", option);
                builder.AddContent(9, Loc(option));
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Looks the raw key up in the localizer and falls back to the key itself when the lookup
        /// comes back null or empty. For an option with no translation, the raw option text is
        /// shown.
        /// </summary>
        private string Loc(string raw)
        {
            var lZh = L10n[raw];
            return string.IsNullOrEmpty(lZh) ? raw : lZh;
        }

        /// <summary>
        /// A null event value is stored as an empty string, so the text properties never receive
        /// null from these handlers. The null-forgiving access is only reached through Apply, which
        /// checks Values first.
        /// </summary>
        private Task OnNameChanged(ChangeEventArgs e)   => Apply(() => Values!.Name   = e.Value?.ToString() ?? string.Empty);
        private Task OnNumberChanged(ChangeEventArgs e) => Apply(() => Values!.Number = e.Value?.ToString() ?? string.Empty);
        private Task OnCustomPromptChanged(ChangeEventArgs e) => Apply(() => Values!.CustomPrompt = e.Value?.ToString() ?? string.Empty);

        /// <summary>
        /// Select changes go through ApplySelect instead of Apply so the dropdown is blurred after
        /// the update.
        /// </summary>
        private Task OnColorChanged(ChangeEventArgs e)  => ApplySelect(() => Values!.Color   = e.Value?.ToString() ?? string.Empty);
        private Task OnSceneChanged(ChangeEventArgs e)  => ApplySelect(() => Values!.Scene   = e.Value?.ToString() ?? string.Empty);
        private Task OnWeatherChanged(ChangeEventArgs e) => ApplySelect(() => Values!.Weather = e.Value?.ToString() ?? string.Empty);

        private Task ToggleInterest(string interest) => Apply(() => Values!.ToggleInterest(interest));

        /// <summary>
        /// If Values has been cleared, the mutation and the notification are both skipped.
        /// Otherwise the mutation happens first, so the parent sees the updated values when the
        /// callback runs.
        /// </summary>
        private async Task Apply(Action mutate)
        {
            if (Values is null) return;
            mutate();
            await OnChanged.InvokeAsync();
        }

        /// <summary>
        /// Select-specific Apply: after the panel re-renders (which updates
        /// the select's displayed value), blur the select via JS so the
        /// next touch starts fresh instead of being captured by a still-
        /// open native dropdown overlay.
        /// </summary>
        private async Task ApplySelect(Action mutate)
        {
            await Apply(mutate);
            try
            {
                // Optional chaining turns the call into a no-op when no element has focus.
                await JS.InvokeVoidAsync("eval", "document.activeElement?.blur()");
            }
            catch
            {
                // Blur failure is cosmetic — a second tap on the wrong row
                // is less harmful than bubbling an exception up to the caller.
            }
        }
    }
}
