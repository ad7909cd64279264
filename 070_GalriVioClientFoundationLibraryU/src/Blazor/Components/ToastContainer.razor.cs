/*
 * Re-renders whenever the injected ToastService raises PropertyChanged, subscribing on init and
 * unsubscribing on dispose.
 */
using System;
using System.ComponentModel;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Services;
using Microsoft.AspNetCore.Components;

namespace GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Components
{
    public partial class ToastContainer : IDisposable
    {
        [Inject] private ToastService ToastService { get; set; } = null!;

        protected override void OnInitialized() => ToastService.PropertyChanged += OnToastChanged;

        /// <summary>
        /// InvokeAsync runs StateHasChanged on the component's dispatcher, whatever thread raised
        /// the event.
        /// </summary>
        private async void OnToastChanged(object? sender, PropertyChangedEventArgs e) => await InvokeAsync(StateHasChanged);

        public void Dispose() => ToastService.PropertyChanged -= OnToastChanged;
    }
}
