/*
 * Copies the user's cover choice onto a motion entity, relays change notifications from the video
 * service and settings service to bound properties, and tears down on dispose. ApplyCoverToEntity
 * reads the pending cover video, the pending cover image, the removal flag and the test result,
 * all held elsewhere in the class. Dispose undoes the browse-modal gate and detaches both event
 * handlers, so those handlers stop firing for this instance.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.AiMotionVideoLibrary.Core.Enums;
using GalriVio.AiMotionVideoLibrary.Core.Models;
using GalriVio.AiMotionVideoLibrary.Core.Models.Api;
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.Client.AiMotionVideoLibrary.Models.Entities;
using GalriVio.Client.AiMotionVideoLibrary.Models.ViewModels;
using GalriVio.Client.AiMotionVideoLibrary.Services;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Storage;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace GalriVio.Client.AiMotionVideoLibrary.UI.MAUI.Blazor.ViewModels
{
    public partial class AiVideoViewModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// Pairs a form entity with its clone-mode flag in one immutable value.
        /// </summary>
        private sealed record TestFormSnapshot(AiMotionVideoLocalEntity Form, bool IsCloneMode);

        /// <summary>
        /// Static, so every instance shares one list; its order is the order in which the three
        /// ratios are offered.
        /// </summary>
        public static IReadOnlyList<AiMotionAspectRatio> AspectRatioOptions { get; } =
            [AiMotionAspectRatio.Auto, AiMotionAspectRatio.Landscape16x9, AiMotionAspectRatio.Portrait9x16];

        /// <summary>
        /// Checks the sources in a fixed order and the first match wins: pending video, then
        /// pending image, then explicit removal, then a finished test result. If a video and an
        /// image are both pending, the video is used. If none applies, the entity's cover fields
        /// are left as they were.
        /// </summary>
        private void ApplyCoverToEntity(AiMotionVideoLocalEntity motion)
        {
            // End/middle video bytes (or generated video URL) flow through CoverMedia* — server resolves which source feeds the cover render.
            if (_pendingCoverVideo is not null)
            {
                motion.CoverMediaLocalId = _pendingCoverVideo.LocalId;
                // A null cloud id becomes an empty string, so these branches never store null.
                motion.CoverMediaCloudId = _pendingCoverVideo.CloudId ?? string.Empty;
                motion.CoverMediaType    = MediaType.Video;
                motion.SelectedCoverMediaOptionType = CoverMediaOptionType.UserSelectedCoverMedia;
                return;
            }

            if (_pendingCoverImage is not null)
            {
                motion.CoverMediaLocalId = _pendingCoverImage.LocalId;
                motion.CoverMediaCloudId = _pendingCoverImage.CloudId ?? string.Empty;
                motion.CoverMediaType    = MediaType.Image;
                motion.SelectedCoverMediaOptionType = CoverMediaOptionType.UserSelectedCoverMedia;
                return;
            }

            // User explicitly removed the cover thumbnail; server falls back to the first source image.
            if (_coverExplicitlyRemoved)
            {
                // Removal clears both ids, 0 and empty, instead of leaving the previous cover in
                // place.
                motion.CoverMediaLocalId = 0;
                motion.CoverMediaCloudId = string.Empty;
                motion.CoverMediaType    = MediaType.Video;
                motion.SelectedCoverMediaOptionType = CoverMediaOptionType.DefaultFirstSourceMedia;
                return;
            }

            // Fall back to the run's generated cover video only when a test run already produced one.
            if (_testResultEntity is not null && _testResultEntity.ResultMediaLocalId > 0 &&
                !string.IsNullOrEmpty(_testResultEntity.ResultMediaCloudId))
            {
                motion.CoverMediaLocalId = _testResultEntity.ResultMediaLocalId;
                motion.CoverMediaCloudId = _testResultEntity.ResultMediaCloudId;
                motion.CoverMediaType    = MediaType.Video;
                motion.SelectedCoverMediaOptionType = CoverMediaOptionType.DefaultFirstSourceMedia;
            }
        }

        internal BlazorMediaHelperService? MediaHelper { get; set; } = default!;

        /// <summary>
        /// The event arguments are ignored, so any service property change raises all four
        /// notifications.
        /// </summary>
        private void OnServicePropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Propagate AiMotionVideoService property changes that the VM exposes through wrappers.
            OnPropertyChanged(nameof(ActiveVideos));
            OnPropertyChanged(nameof(AllVideos));
            OnPropertyChanged(nameof(DefaultVideos));
            OnPropertyChanged(nameof(FavoriteVideos));
        }

        /// <summary>
        /// Any setting change raises this notification, not only a change to SurpriseEffect.
        /// </summary>
        private void OnSettingChanged(object? sender, SettingValueChangedEventArgs e)
        {
            // Pull SurpriseEffect so the bound checkbox refreshes when the Settings page flips it.
            OnPropertyChanged(nameof(SurpriseEffect));
        }

        public void Dispose()
        {
            // Release modal gate on view dispose so list vitals work again on page reenter.
            if (_showBrowseModal)
            {
                // Clearing the flag first means a second Dispose call does not call
                // SetBrowseGalleriesActive again.
                _showBrowseModal = false;
                _aiMotionVideoService.SetBrowseGalleriesActive(false);
            }

            // Detaching here stops the service and settings events from reaching this view model
            // once it is disposed.
            _aiMotionVideoService.PropertyChanged -= OnServicePropertyChanged;
            _settingsService.AnyValueChanged -= OnSettingChanged;
        }
    }
}
