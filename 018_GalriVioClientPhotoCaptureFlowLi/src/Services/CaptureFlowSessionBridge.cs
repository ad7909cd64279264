/*
 * Connects session manager events and the capture flow navigator to the app's in-app navigation
 * and route-notification interfaces. A session change makes the flow evaluate its steps again.
 * When a session completes, a leftover payment dialog is closed and the app may go home. On each
 * flow route change, the bridge closes that dialog if the route is home, drives the session
 * playlist, and then notifies CurrentRoute, NavEpoch and RouteChanged listeners. The dialog and
 * audio services are looked up through ServiceHelper at call time, and their exceptions are caught
 * so they do not reach the navigation handlers.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.InAppLibrary.Interfaces;
using GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Services;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Services;

/// <summary>
/// CaptureFlow'un çekim oturumuna ve uygulama içi gezinmeye köprüsü.
///
/// <para>
/// Oturum değişiminde akış yeniden değerlendirilir; adım sırası <c>ICaptureFlowPolicy</c>'e aittir.
/// Rota değişimleri <see cref="INotifyPropertyChanged"/> ve <see cref="RouteChanged"/> olarak yayılır.
/// </para>
/// </summary>
public class CaptureFlowSessionBridge : INotifyPropertyChanged, IInAppNavigator, IScreenRouteNotifier
{
    private readonly SessionManagerService _sessionManagerService;
    private readonly ISecureNavigationService _secureNavigationService;
    private readonly ICaptureFlowNavigator _flow;
    private readonly ICaptureFlowPolicy _policy;

    public event EventHandler<string>? RouteChanged;
    public event PropertyChangedEventHandler? PropertyChanged;

    public CaptureFlowSessionBridge(
        SessionManagerService sessionManagerService,
        ISecureNavigationService secureNavigationService,
        ICaptureFlowNavigator flow,
        ICaptureFlowPolicy policy)
    {
        _sessionManagerService = sessionManagerService;
        _secureNavigationService = secureNavigationService;
        _flow = flow;
        _policy = policy;

        // Subscribing in the constructor means flow and session events start arriving as soon as
        // the bridge is created.
        _flow.RouteChanged += OnFlowRouteChanged;
        _sessionManagerService.SessionCreated += OnSessionCreated;
        _sessionManagerService.SessionChanged += OnSessionChanged;
        _sessionManagerService.SessionCompleted += OnSessionCompleted;
    }

    /// <summary>
    /// Both values are read live from the flow navigator, so the PropertyChanged calls in
    /// OnFlowRouteChanged are what make bindings read them again.
    /// </summary>
    public string CurrentRoute => _flow.CurrentRoute;
    public int NavEpoch => _flow.NavEpoch;

    private void OnFlowRouteChanged(object? sender, string route)
    {
        // Ana ekrana her geçişte açık kalmış bayat oturum penceresi kapatılır.
        if (route == _policy.GetHomeRoute())
        {
            // Closing the dialog and updating the playlist happen before listeners are notified,
            // so RouteChanged subscribers see the route after these side effects have run.
            DismissStaleSessionDialog("home_route");
        }

        NotifyPlaylist(route);

        OnPropertyChanged(nameof(CurrentRoute));
        OnPropertyChanged(nameof(NavEpoch));
        RouteChanged?.Invoke(this, route);
    }

    /// <summary>
    /// Session creation alone does not move the flow; only SessionChanged and SessionCompleted act
    /// here.
    /// </summary>
    private void OnSessionCreated(object? sender, SessionResultEntity e)
    {
    }

    private void OnSessionChanged(object? sender, SessionResultEntity e)
    {
        ChangePage();
    }

    private void OnSessionCompleted(object? sender, SessionResultEntity e)
    {
        // Oturum tamamlandıysa açık kalmış ödeme bekleme penceresi kapatılır.
        DismissStaleSessionDialog("session_completed");
        // Completion returns home only when the session manager reports IsHomeScreen; otherwise
        // the current route stays as it is.
        if (_sessionManagerService.IsHomeScreen)
        {
            NavigateToHome();
        }
    }

    /// <summary>
    /// Ödeme iptal mesajını taşıyan açık pencere varsa kapatır; kapatılamazsa durumu loglar.
    /// </summary>
    private static void DismissStaleSessionDialog(string reason)
    {
        try
        {
            var dialogs = ServiceHelper.GetService<GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Services.BlazorUserDialogService>();
            // If no dialog service is registered or no dialog is open, there is nothing to close.
            if (dialogs?.Active is null)
            {
                return;
            }

            // The text compared against is the localized value for the current language, looked up
            // on every call.
            var paymentWaitingMessage = GalriVio.Client.LocalizationLibrary.UI.MAUI.Services.LocalizationService
                .GetValue("PaymentWillBeCanceledMessage", "Settings");

            // Only a dialog whose message equals that text in an ordinal comparison is closed. On
            // failure, the trace records the active dialog's title and whether its message
            // matched.
            if (!dialogs.DismissActive(d => string.Equals(d.Message, paymentWaitingMessage, StringComparison.Ordinal), reason))
            {
                Trace.WriteLine($"[Dialog] acik pencere kapatilmadi reason={reason} title='{dialogs.Active?.Title}' esles={string.Equals(dialogs.Active?.Message, paymentWaitingMessage, StringComparison.Ordinal)}");
            }
        }
        catch (Exception ex)
        {
            // Only the exception type name is logged, and the calling handler carries on.
            Trace.WriteLine($"[Dialog] eski oturum penceresi kapatilamadi ({ex.GetType().Name})");
        }
    }

    /// <summary>
    /// This is the same policy value that OnFlowRouteChanged compares against to detect the home
    /// route.
    /// </summary>
    public string GetStartScreenRoute() => _policy.GetHomeRoute();

    public void ChangePage()
    {
        // Session changes and leaving the gallery both end here, so the flow, not the caller,
        // picks the next route.
        _flow.Evaluate();
    }

    public void NavigateTo(string route) => _flow.NavigateTo(route);

    /// <summary>
    /// <c>shooting</c> rotasında oturum müziği başlar, <c>welcomescreen</c> rotasında durur ve
    /// sıradakine geçer; diğer rotalarda tepki verilmez.
    /// </summary>
    private void NotifyPlaylist(string route)
    {
        try
        {
            var player = ServiceHelper.GetService<GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services.Audio.SessionPlaylistPlayer>();
            if (player is null)
            {
                return;
            }

            // Route ids are compared with exact, case-sensitive string equality.
            if (route == "shooting")
            {
                player.StartForSession();
            }
            else if (route == "welcomescreen")
            {
                player.StopAndAdvance();
            }
        }
        catch (Exception)
        {
            // oynatıcı hataları sessizce yok sayılır
        }
    }

    public void NavigateToDashboard()
    {
        Trace.WriteLine("[DashNav] IInAppNavigator.NavigateToDashboard -> Settings");
        // A dashboard request goes to the settings screen through secure navigation instead of
        // through a flow route.
        _secureNavigationService.NavigateToSettingsAsync();
    }
    /// <summary>
    /// Gallery, drawing and payment are reached through fixed route ids in the flow, while home
    /// uses the flow's own home navigation.
    /// </summary>
    public void NavigateToGallery() => NavigateTo("gallery");
    public void NavigateToDrawing() => NavigateTo("drawing");
    public void NavigateToPayment() => NavigateTo("photopayment");
    public void NavigateToHome() => _flow.NavigateToHome();
    /// <summary>
    /// Leaving the gallery does not restore a remembered route; it re-evaluates the flow the same
    /// way a session change does.
    /// </summary>
    public void NavigateBackFromGallery() => ChangePage();

    protected void OnPropertyChanged([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
