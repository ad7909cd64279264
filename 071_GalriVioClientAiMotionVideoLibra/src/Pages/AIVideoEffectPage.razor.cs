using GalriVio.Client.AiMotionVideoLibrary.Services;
using GalriVio.Client.AiMotionVideoLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AppInformationLibrary.Models;
using GalriVio.Client.AudioProcessorLibrary.Services;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Services;
using global::GalriVio.Client.AuthLibrary.Extensions;
using global::GalriVio.Client.InAppLibrary.Interfaces;
using global::GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components;
using global::GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Styles;
using global::GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;
using global::GalriVio.Client.RemoteControlLibrary.UI.MAUI.Blazor.Components;
using global::GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using global::GalriVio.RemoteControlLibrary.Core.Enums;
using global::GalriVio.RemoteControlLibrary.Core.Models;
using global::GalriVio.UserDataLibrary.Core.Models.Dto;
using global::Microsoft.AspNetCore.Components;
using global::Microsoft.AspNetCore.Components.Web;
using global::Microsoft.JSInterop;
using global::Microsoft.Maui.Devices;
using global::System;
using global::System.Collections.Generic;
using global::System.Linq;
using global::System.Threading.Tasks;

namespace GalriVio.Client.AiMotionVideoLibrary.UI.MAUI.Blazor.Pages
{
    /// <summary>
    /// AI video efekt seçim ekranı. Efekt listesi masonry ızgara yerleşimiyle
    /// (.effects-masonry; Swiper yok) gösterilir; kart tıklaması Selection.SelectByJunction çağırır.
    /// Kiosk başarı overlay'i (SelfiePage kopyası, video seçim yönetimi).
    /// </summary>
    public partial class AIVideoEffectPage : ComponentBase, IDisposable
    {
        /// <summary>
        /// Keeps the leading '#' for the JS calls; the markup trims it for the element id, so both
        /// always point at the same grid.
        /// </summary>
        private const string MasonrySelector = "#aiVideoEffectMasonry";

        /// <summary>
        /// Read once per process; every page instance shares the same column layout.
        /// </summary>
        private static readonly bool _isMobile = DeviceInfo.Idiom == DeviceIdiom.Phone;

        private bool _masonryInitialized;

        // CollectionChanged aboneliği (async'ten sonra gelen motifler için).
        private System.Collections.Specialized.NotifyCollectionChangedEventHandler _motionsCollectionChanged;

        // ===== KİOSK BAŞARI OVERLAY'İ (SelfiePage kopyası — video seçim yönetimi) =====
        private bool _showSuccessOverlay;
        private bool _successActive;
        private bool _successHandled;
        private string _cloudImportSuccessText = string.Empty;

        // ===== UZAKTAN KUMANDA =====
        // Choices = ekrandaki efekt listesi (Motions); "choice" = kart tıklamasıyla aynı çağrı.
        private const string RemoteBack = "back";

        /// <summary>
        /// A missing licence manager, current licence or licence data all pass null to
        /// IsFeatureAllowed.
        /// </summary>
        private bool RemoteAiAllowed => (RemoteLicense?.Current?.LicenseData).IsFeatureAllowed("aifeatures");

        private KioskState BuildRemoteState()
        {
            var state = new KioskState
            {
                Title = ViewModel.AIVideoTitleText,
                Actions = { new RemoteAction { Id = RemoteBack, Label = ViewModel.GoBackButtonText, Style = RemoteActionStyle.Danger } }
            };

            // Without the aifeatures licence the phone gets only the Back action and no choices,
            // matching the FeatureGate lock on the grid.
            if (!RemoteAiAllowed) return state;

            // Ids are written with the invariant culture, and ExecuteRemoteAsync parses them the
            // same way, so a choice round-trips to the same LocalId.
            state.Choices = ViewModel.Motions.Select(m => new RemoteChoice
            {
                Id = m.LocalId.ToString(System.Globalization.CultureInfo.InvariantCulture),
                Label = m.ShowTitle ? m.Title : string.Empty,
                ImageCloudId = m.AiMotionVideo?.CoverMediaCloudId,
                ImageMediaType = m.MediaType == MediaType.Video ? RemoteMediaType.Video : RemoteMediaType.Image,
            }).ToList();

            return state;
        }

        /// <summary>Telefon komutu yürütücüsü: sadece mevcut seçenekler; Back = GoBack;
        /// Choice = kart tıklamasıyla aynı çağrı (SelectMotion).</summary>
        private Task<bool> ExecuteRemoteAsync(string actionId, IReadOnlyDictionary<string, string> args)
        {
            if (actionId == RemoteBack)
            {
                GoBack();
                return Task.FromResult(true);
            }

            // The licence and the id are checked again here because a phone may send a stale or
            // unlicensed choice; an id missing from the current Motions returns false and selects
            // nothing.
            if (actionId == "choice" && RemoteAiAllowed
                && args != null && args.TryGetValue("id", out var idStr) && int.TryParse(idStr, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var localId)
                && ViewModel.Motions.Any(x => x.LocalId == localId))
            {
                SelectMotion(localId);
                return Task.FromResult(true);
            }

            return Task.FromResult(false);
        }

        async Task OnTimeoutExpiredAsync()
        {
            AppNav.NavigateToHome();
            await InvokeAsync(StateHasChanged);
        }

        protected override void OnInitialized()
        {
            // Ekran yönlendirmesi (Yönlendirmeler > video effect seçme): açılışta sesli rehberlik.
            GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services.Audio.VoiceGuidanceHelper.PlayVoiceIfEnabled(
                GalriVio.Client.CommonLibrary.Helpers.ServiceHelper.GetService<GalriVio.Client.SettingsLibrary.Interfaces.ISettingsService>(),
                GalriVio.Client.CommonLibrary.Helpers.ServiceHelper.GetService<GalriVio.Client.AudioProcessorLibrary.Services.AudioProcessorLocalService>(),
                "VoiceSelectEffect");

            // Kiosk başarı overlay'i (SelfiePage kopyası — video seçim yönetimi): Selection.IsSuccessNeeded
            // ise ekran AÇILIRKEN göster + "SelectNextVideoEffect" yazısı (OnAfterRenderAsync animasyonları tetikler).
            if (Selection.IsSuccessNeeded)
            {
                _showSuccessOverlay = true;
                _cloudImportSuccessText = Texts.Get("SelectNextVideoEffect");
            }
            // ViewModel.Motions boş başlıyor: motifler async dolar. Durum değişince yeniden çiz;
            // liste değişince yeniden çiz + masonry rebuild.
            ViewModel.StateChanged += OnStateChanged;
            // Kept in a field so Dispose can detach the same delegate. Yield lets the render add
            // the new cards before the JS rebuild measures them.
            _motionsCollectionChanged = async (_, __) =>
            {
                try
                {
                    await InvokeAsync(StateHasChanged);
                    await System.Threading.Tasks.Task.Yield();
                    await JS.InvokeVoidAsync("MasonryGallery.rebuild", MasonrySelector);
                }
                catch
                {
                    // Renderer gone or script call failed; a later render rebuilds the layout.
                }
            };
            ViewModel.Motions.CollectionChanged += _motionsCollectionChanged;
        }

        /// <summary>
        /// Runs after every render: the first call creates the masonry, later calls rebuild it so
        /// new or resized cards are placed again.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Masonry: ilk render init, sonrası rebuild (izgara/hizalama) — her render'da çağrılır.
            if (!_masonryInitialized)
            {
                await JS.InvokeVoidAsync("MasonryGallery.init", MasonrySelector, new
                {
                    itemSelector = ".masonry-item",
                    columnWidth = _isMobile ? 130 : 250,
                    gutter = _isMobile ? 12 : 24,
                    minColumns = _isMobile ? 2 : 4,
                    minWidth = _isMobile ? 0 : 250,
                    refreshOnLoad = false,
                    refreshOnResize = false
                });
                _masonryInitialized = true;
            }
            else
            {
                await JS.InvokeVoidAsync("MasonryGallery.rebuild", MasonrySelector);
            }

            await JS.InvokeVoidAsync("AiAssetsUtils.observeViewportVideos", MasonrySelector);

            // ===== KİOSK BAŞARI OVERLAY'İ (SelfiePage kopyası — video seçim yönetimi) =====
            // OnInitialized'da gösterildiyse ilk OnAfterRenderAsync'te animasyonları tetikle:
            // 1.5 sn görünür kal → active kaldır (CSS görünmezlik animasyonu 0.5) → DOM'dan çıkar.
            if (_showSuccessOverlay && !_successHandled)
            {
                // Set before the first await, because each StateHasChanged below renders again and
                // calls this method again; without the flag the fade sequence would restart on
                // every render.
                _successHandled = true;
                _successActive = true;
                await InvokeAsync(StateHasChanged);
                await Task.Delay(1500);
                _successActive = false;
                await InvokeAsync(StateHasChanged);
                // Waits 550 ms, a little longer than the 0.5 s CSS fade, so the element leaves the
                // DOM only after the animation ends.
                await Task.Delay(550);
                _showSuccessOverlay = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        void SelectMotion(int localId)
        {
            Telemetry.Event("ai_video_effect_selected");
            Telemetry.Log("ai_video_effect_selected",
                ("motion_count", ViewModel.Motions.Count));

            // Card taps and remote choices both end here.
            Selection.SelectByJunction(localId);
        }

        void GoBack() => ViewModel.GoBack();

        // Durum değişince (kart seçimi / başlık / alt yazı)
        void OnStateChanged() => InvokeAsync(StateHasChanged);

        public void Dispose()
        {
            ViewModel.StateChanged -= OnStateChanged;
            if (_motionsCollectionChanged != null) ViewModel.Motions.CollectionChanged -= _motionsCollectionChanged;

            // JSInterop async DisposeAsync çağrılmıyor → masonry örneği JS tarafında kalmasın.
            // Açıksa destroy'ı JS'e yolla.
            if (_masonryInitialized)
            {
                // Dispose is synchronous, so the JS call is started and not awaited; the catch
                // only covers a synchronous throw.
                try { _ = JS.InvokeVoidAsync("MasonryGallery.destroy", MasonrySelector); } catch { }
            }
            try { _ = JS.InvokeVoidAsync("AiAssetsUtils.unobserveViewportVideos", MasonrySelector); } catch { }
            // The page disposes the ViewModel, so it must not be shared with another live page.
            ViewModel.Dispose();
        }
    }
}
