/*
 * Renders a labelled select that picks which AI effect of the current event a layer uses, and
 * writes that pick back into the layer's settings JSON. Each time parameters are set, the assigned
 * cloud ID is read from SettingsJson and the option list is rebuilt from the service's
 * current-event collection. A change handler on that collection is added in OnInitialized and
 * removed in Dispose; it rebuilds the list and rerenders. Choosing an option produces updated JSON
 * through AiEffectLayerSettings and raises SettingsJsonChanged for the parent.
 */
using System.Collections.Specialized;
using GalriVio.Client.AiEffectLibrary.Models;
using GalriVio.Client.AiEffectLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GalriVio.Client.AiEffectLibrary.UI.MAUI.Blazor.Components
{
    /// <summary>
    /// Blazor properties panel for an <c>ai-effect</c> track layer. Exposes a dropdown of the
    /// current event's AI effects — keyed by their stable cloud ID, not their index or local
    /// primary key — so picking one stores exactly which effect runs for that layer.
    /// </summary>
    public class AiEffectLayerPropertiesPanel : ComponentBase, IDisposable
    {
        [Parameter] public string? SettingsJson { get; set; }
        [Parameter] public EventCallback<string?> SettingsJsonChanged { get; set; }

        [Inject] private SettingsL10n L10n { get; set; } = default!;
        [Inject] private AiEffectService Effects { get; set; } = default!;

        /// <summary>Non-null while a layer is assigned.</summary>
        private string? _assigned;

        /// <summary>
        /// Replaced as a whole, never edited in place, both when parameters are set and when the
        /// collection changes.
        /// </summary>
        private List<(string CloudId, string Label)> _options = new();

        /// <summary>
        /// A layer can be assigned for a brief window while the current event's effect list is
        /// still loading, or after its effect is archived/deleted — show it explicitly so a stale
        /// assignment isn't silently masked.
        /// </summary>
        private bool IsMissing
            => _assigned is not null && !_options.Any(o => o.CloudId == _assigned);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "te-props-row");
            builder.AddAttribute(2, "style", "margin-top:6px;");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "te-props-field");

            builder.OpenElement(5, "label");
            builder.AddContent(6, T("LayerAssignedEffect"));
            builder.CloseElement();
            builder.AddMarkupContent(7, "\r\n        ");

            builder.OpenElement(8, "select");
            builder.AddAttribute(9, "class", "te-props-select");
            // An unassigned layer gives an empty value here, which selects the leading placeholder
            // option.
            builder.AddAttribute(10, "value", _assigned ?? string.Empty);
            builder.AddAttribute(11, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnEffectChangedAsync));

            builder.OpenElement(12, "option");
            builder.AddAttribute(13, "value");
            builder.AddContent(14, T("LayerAssignedEffectGuest"));
            builder.CloseElement();

            // Every loop pass reuses sequence numbers 15 to 17, which Blazor accepts for repeated
            // content inside a loop.
            foreach (var option in _options)
            {
                builder.OpenElement(15, "option");
                builder.AddAttribute(16, "value", option.CloudId);
                builder.AddContent(17, option.Label);
                builder.CloseElement();
            }

            // If the assigned ID matches no option, an extra option carrying that ID is added so
            // the select still shows the assignment.
            if (IsMissing)
            {
                builder.OpenElement(18, "option");
                builder.AddAttribute(19, "value", _assigned);
                builder.AddContent(20, T("LayerAssignedEffectMissing"));
                builder.CloseElement();
            }

            builder.CloseElement();

            // The same check swaps the normal grey hint for an amber warning.
            if (IsMissing)
            {
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "style", "font-size:11px; color:#B54708; margin-top:4px; line-height:1.4;");
                builder.AddContent(23, T("LayerAssignedEffectMissingHint"));
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "style", "font-size:11px; color:#667085; margin-top:4px; line-height:1.4;");
                builder.AddContent(26, T("LayerAssignedEffectHint"));
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Dispose removes this handler, so the service's collection stops calling a discarded
        /// panel.
        /// </summary>
        protected override void OnInitialized()
            => Effects.AiEffectsOfCurrentEvent.CollectionChanged += OnEffectsChanged;

        protected override void OnParametersSet()
        {
            // Runs on every parameter update, so new JSON from the parent overrides any value set
            // locally in OnEffectChangedAsync.
            _assigned = AiEffectLayerSettings.ReadEffectCloudId(SettingsJson);
            _options  = BuildOptions();
        }

        /// <summary>
        /// Snapshots the collection, then skips entries without a non-blank cloud ID. For example,
        /// an entry with blank Title, Name "Glow" and CloudId "c1" becomes ("c1", "Glow").
        /// </summary>
        private List<(string CloudId, string Label)> BuildOptions()
            => Effects.AiEffectsOfCurrentEvent
                .ToList()
                .Where(x => !string.IsNullOrWhiteSpace(x.AiEffect?.CloudId))
                .Select(x => (x.AiEffect.CloudId!, string.IsNullOrWhiteSpace(x.Title) ? (x.AiEffect.Name ?? string.Empty) : x.Title))
                .ToList();

        private Task OnEffectChangedAsync(ChangeEventArgs e)
        {
            var json = AiEffectLayerSettings.WriteEffectCloudId(SettingsJson, e.Value?.ToString());
            // Read back from the written JSON so _assigned matches what the settings now hold.
            _assigned = AiEffectLayerSettings.ReadEffectCloudId(json);

            return SettingsJsonChanged.InvokeAsync(json);
        }

        private void OnEffectsChanged(object? sender, NotifyCollectionChangedEventArgs e)
            => InvokeAsync(() =>
            {
                _options = BuildOptions();
                StateHasChanged();
            });

        private string T(string key) => L10n.Text(key, "AiEffect");

        public void Dispose() => Effects.AiEffectsOfCurrentEvent.CollectionChanged -= OnEffectsChanged;
    }
}
