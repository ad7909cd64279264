/*
 * Code-behind for a Blazor video settings tab that keeps a list of video effect segments in step
 * with the settings service and the shared session view model. On initialization it loads the view
 * model's settings, then reads the stored segments or builds one Slow segment from the view
 * model's slow-motion values, and subscribes to view model and culture changes so the tab
 * re-renders. Edited segment lists are clamped to the clip duration and saved, and the first Slow
 * segment's bounds are copied back into the view model. Segments are read from or saved to
 * settings only while an event is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Run.Session;
using Microsoft.AspNetCore.Components;

namespace GalriVio.Client.VideoRenderLibrary.UI.MAUI.Blazor.Pages;

/// <summary>
///     Video settings tab: duration, codec, quality, effects, music, audio.
/// </summary>
#nullable enable
    public partial class SessionSettingsVideoTab : ComponentBase, IDisposable
    {
        [Microsoft.AspNetCore.Components.Inject]
        private GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services.SettingsL10n L10n { get; set; } = default!;

        [Microsoft.AspNetCore.Components.Inject]
        private ISettingsService SettingsService { get; set; } = default!;

        [Inject]
        private SessionSettingsMainViewModel ViewModel { get; set; } = default!;

        /// <summary>
        /// Replaced rather than edited on load and on each change; after loading it can be the very
        /// list held by the stored settings object.
        /// </summary>
        private List<VideoEffectSegment> _segments = new();

        protected override void OnInitialized()
        {
            ViewModel.LoadSettings();
            // Runs after LoadSettings so that the fallback reads the slow-motion range and
            // duration that were just loaded.
            LoadVideoEffectSegmentsFromSettings();
            ViewModel.PropertyChanged += OnViewModelChanged;
            L10n.CultureChanged += OnCultureChanged;
        }

        private void LoadVideoEffectSegmentsFromSettings()
        {
            try
            {
                if (!SettingsService.IsEventSelected())
                {
                    _segments = new List<VideoEffectSegment>();
                    return;
                }
                var settings = SettingsService.GetValue<VideoEffectSegmentSettings>("VideoEffectSegments");
                // A missing settings object, a null list and an empty list all fall through to the
                // fallback below.
                if (settings?.Segments != null && settings.Segments.Count > 0)
                {
                    _segments = settings.Segments;
                    return;
                }

                // Fallback: build a single Slow segment from the legacy SlowMotion toggle and persist it.
                _segments = new List<VideoEffectSegment>();
                // An active toggle with start 2 and end 5 gives one segment from 2 to 5 at factor
                // 4; an inactive toggle or an empty range leaves the list empty and saves nothing.
                if (ViewModel.SlowMotionActive && ViewModel.SlowEnd > ViewModel.SlowStart)
                {
                    _segments.Add(new VideoEffectSegment
                    {
                        Start = ViewModel.SlowStart,
                        End = ViewModel.SlowEnd,
                        Effect = "Slow",
                        Factor = 4
                    });
                    // The task is discarded, so an exception raised after the save has started is
                    // not handled by the catch below.
                    _ = SettingsService.SaveSettingAsync("VideoEffectSegments", new VideoEffectSegmentSettings
                    {
                        ClipDuration = ViewModel.VideoDuration,
                        Segments = _segments
                    });
                }
            }
            catch
            {
                // Any exception during loading leaves the tab with no segments.
                _segments = new List<VideoEffectSegment>();
            }
        }

        private async Task OnVideoEffectSegmentsChanged(List<VideoEffectSegment> list)
        {
            _segments = list ?? new List<VideoEffectSegment>();

            var duration = ViewModel.VideoDuration;
            // Clamps in place: with duration 10, a segment from 12 to 15 becomes 10 to 10, and the
            // last rule gives min(10.25, 10), so it stays zero-length; a segment from 3 to 3
            // becomes 3 to 3.25.
            foreach (var s in _segments)
            {
                if (s.Start > duration) s.Start = duration;
                if (s.End > duration) s.End = duration;
                if (s.End <= s.Start) s.End = Math.Min(s.Start + 0.25, duration);
            }

            try
            {
                // With no event selected, the clamped list is kept only in memory.
                if (!SettingsService.IsEventSelected()) return;

                await SettingsService.SaveSettingAsync("VideoEffectSegments", new VideoEffectSegmentSettings
                {
                    ClipDuration = ViewModel.VideoDuration,
                    Segments = _segments
                });

                var firstSlow = _segments.FirstOrDefault(x =>
                    string.Equals(x.Effect, "Slow", StringComparison.OrdinalIgnoreCase));
                if (firstSlow != null)
                {
                    ViewModel.SlowStart = firstSlow.Start;
                    ViewModel.SlowEnd = firstSlow.End;
                }
            }
            catch { }

            // Re-renders even when saving was skipped or threw.
            await InvokeAsync(StateHasChanged);
        }

        private void OnSlowMotionToggled(bool value)
        {
            ViewModel.SlowMotionActive = value;
        }

        private void OnVideoDurationChanged(ChangeEventArgs e)
        {
            // Text that does not parse and values below 1 are ignored, so the previous duration is
            // kept.
            if (int.TryParse(e.Value?.ToString(), out var v) && v >= 1)
            {
                ViewModel.VideoDuration = v;
            }
        }

        private async void OnViewModelChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // InvokeAsync runs StateHasChanged on the component's dispatcher, whatever thread
            // raised the event.
            await InvokeAsync(StateHasChanged);
        }

        private async void OnCultureChanged()
        {
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Removes both handlers added in OnInitialized, so the view model and the localization
        /// service stop calling back into this component.
        /// </summary>
        public void Dispose()
        {
            ViewModel.PropertyChanged -= OnViewModelChanged;
            L10n.CultureChanged -= OnCultureChanged;
        }
    }
