#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.VideoToAiVideoLibrary.Models;
using GalriVio.Client.VideoToAiVideoLibrary.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GalriVio.Client.VideoToAiVideoLibrary.UI.MAUI.Blazor.Components
{
    /// <summary>
    /// Type-specific layer-properties panel for video-to-ai-video layers
    /// (the video-effect picker). The host editor mounts this
    /// panel when the selected layer's type is
    /// <c>VideoToAiVideoLayerComposer.LayerType</c>; it contributes a
    /// single read/write of <c>LayerSettingsDto.VideoToAiVideoCloudId</c>
    /// via a caller-wired <see cref="SettingsJsonChanged"/> — same
    /// load/save/dirty contract as every other sibling-library panel.
    ///
    /// The pick source is the prepared effects: only effects the
    /// host has prepared into CurrentEvent (i.e. the ones carrying a Cloud
    /// ID) are selectable, mirroring the album-picker's "Ready" rule. Unlike
    /// album, a layer may outlive its effect — so an assigned-but-unprepared
    /// id is shown as a dedicated missing state instead of being cleared, and
    /// stays overridable (the host gates preparation by layer assignment, so
    /// un-assigning releases that effect on the next Apply).
    /// </summary>
    public class VideoToAiVideoLayerPropertiesPanel : ComponentBase, IDisposable
    {
        [Inject] private SettingsL10n L10n { get; set; } = null!;
        [Inject] private VideoToAiVideoService Effects { get; set; } = null!;

        [Parameter]
        public string? SettingsJson { get; set; }

        [Parameter]
        public EventCallback<string?> SettingsJsonChanged { get; set; }

        private string? _assigned;
        private List<(string cloudId, string title)> _options = new();

        /// <summary>
        /// An assignment counts as missing only when an id is set but no prepared option carries
        /// it. Null means the guest picks, so it is never missing.
        /// </summary>
        private bool IsMissing => _assigned != null && !_options.Any(o => o.cloudId == _assigned);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "te-props-row");
            builder.AddAttribute(2, "style", "margin-top:6px;");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "te-props-field");

            builder.OpenElement(5, "label");
            builder.AddContent(6, T("LayerAssignedVideoEffect"));
            builder.CloseElement();
            builder.AddMarkupContent(7, "\r\n        ");

            builder.OpenElement(8, "select");
            builder.AddAttribute(9, "class", "te-props-select");
            builder.AddAttribute(10, "value", _assigned ?? string.Empty);
            builder.AddAttribute(11, "onchange",
                EventCallback.Factory.Create<ChangeEventArgs>(this, OnEffectChangedAsync));

            // Empty value: the guest picks the effect.
            builder.OpenElement(12, "option");
            builder.AddAttribute(13, "value");
            builder.AddContent(14, T("LayerAssignedVideoEffectGuest"));
            builder.CloseElement();

            foreach (var (cloudId, title) in _options)
            {
                builder.OpenElement(15, "option");
                builder.AddAttribute(16, "value", cloudId);
                builder.AddContent(17, title);
                builder.CloseElement();
            }

            if (IsMissing)
            {
                // This gives the select an option matching its assigned value. The stale
                // assignment then stays visible instead of looking like the guest choice, and
                // picking another option still overrides it.
                builder.OpenElement(18, "option");
                builder.AddAttribute(19, "value", _assigned);
                builder.AddContent(20, T("LayerAssignedVideoEffectMissing"));
                builder.CloseElement();
            }

            builder.CloseElement();

            if (IsMissing)
            {
                builder.OpenElement(21, "div");
                // The warning-coloured hint replaces the normal hint while the assignment is
                // missing.
                builder.AddAttribute(22, "style", "font-size:11px; color:#B54708; margin-top:4px; line-height:1.4;");
                builder.AddContent(23, T("LayerAssignedVideoEffectMissingHint"));
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "style", "font-size:11px; color:#667085; margin-top:4px; line-height:1.4;");
                builder.AddContent(26, T("LayerAssignedVideoEffectHint"));
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            // CurrentEvent changes re-stamp selectability (a prepare/release
            // lands this effect in/out of the list).
            Effects.VideoToAiVideosOfCurrentEvent.CollectionChanged += OnEffectsChanged;
        }

        protected override void OnParametersSet()
        {
            // Both fields are rebuilt from the incoming JSON on every parameter set, so the host's
            // settings stay the only source of the assignment.
            _assigned = VideoToAiVideoLayerSettings.ReadEffectCloudId(SettingsJson);
            _options = BuildOptions();
        }

        private List<(string cloudId, string title)> BuildOptions()
        {
            // The collection is copied before filtering. Only effects with a non-blank Cloud ID
            // are offered. The title falls back to the effect name, then to an empty string.
            return Effects.VideoToAiVideosOfCurrentEvent
                .ToList()
                .Where(x => !string.IsNullOrWhiteSpace(x.VideoToAiVideo?.CloudId))
                .Select(x => (cloudId: x.VideoToAiVideo.CloudId!,
                              title: !string.IsNullOrWhiteSpace(x.Title)
                                  ? x.Title!
                                  : x.VideoToAiVideo.Name ?? string.Empty))
                .ToList();
        }

        private Task OnEffectChangedAsync(ChangeEventArgs e)
        {
            var updated = VideoToAiVideoLayerSettings.WriteEffectCloudId(SettingsJson, e.Value?.ToString());
            // The value is read back from the written JSON rather than taken from the option, so
            // the panel matches what was actually stored.
            _assigned = VideoToAiVideoLayerSettings.ReadEffectCloudId(updated);
            return SettingsJsonChanged.InvokeAsync(updated);
        }

        private void OnEffectsChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // The collection can raise this off the renderer's context. InvokeAsync marshals the
            // rebuild and re-render back onto it. The task is discarded deliberately.
            _ = InvokeAsync(() =>
            {
                _options = BuildOptions();
                StateHasChanged();
            });
        }

        private string T(string key) => L10n.Text(key, "VideoToAiVideo");

        public void Dispose()
        {
            // This detaches from the service's collection, so later prepare or release events no
            // longer reach this disposed panel.
            Effects.VideoToAiVideosOfCurrentEvent.CollectionChanged -= OnEffectsChanged;
        }
    }
}
