/*
 * Mirrors the lightbox's open state to JavaScript: after each render it works out whether the box
 * should be open and calls the page script only when that differs from the last value it sent.
 */
using System;
using System.Threading.Tasks;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Components
{
    public partial class MediaLightbox
    {
        /// <summary>
        /// Last open state passed to JavaScript; it starts false, so nothing is sent until the box
        /// first opens.
        /// </summary>
        private bool _jsOpen;

        [Parameter] public bool Visible { get; set; }

        /// <summary>Kaynak. Videoda bu, burada oynatılan videonun KENDISI — goruntulenen kucultulmus bir sey degil.</summary>
        [Parameter] public string? Src { get; set; }

        /// <summary>true = video, false = goruntu.</summary>
        [Parameter] public bool IsVideo { get; set; }

        [Parameter] public EventCallback OnClose { get; set; }

        /// <summary>Varsa tikladiginda bu calisir (bulunan urun). Yoksa indirme butonu hic gosterilmez.</summary>
        [Parameter] public EventCallback OnDownload { get; set; }

        [Inject] private IJSRuntime JS { get; set; } = null!;
        [Inject] private FoundationL10n L10n { get; set; } = null!;

        private Task Close() => OnClose.InvokeAsync();

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Visible with a null or empty Src still counts as closed.
            var open = Visible && !string.IsNullOrEmpty(Src);
            if (open == _jsOpen) return;
            // Stored before the await, so renders that happen while the call is pending do not
            // send it again.
            _jsOpen = open;

            try { await JS.InvokeVoidAsync("AiAssetsUtils.setPreviewLightbox", open); }
            catch (JSDisconnectedException) { }
            catch (ObjectDisposedException) { }
            catch (TaskCanceledException) { }
        }
    }
}
